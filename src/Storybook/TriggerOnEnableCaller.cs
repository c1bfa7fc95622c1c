/*
 * Calls Trigger on the assigned TriggerTransitionRule each time this component is enabled, if a
 * rule is assigned.
 */
using UnityEngine;

namespace Storybook
{
    public class TriggerOnEnableCaller : MonoBehaviour
    {
        [SerializeField]
        TriggerTransitionRule m_triggerRule;

        void OnEnable()
        {
            if (m_triggerRule != null)
            {
                m_triggerRule.Trigger();
            }
        }
    }
}
