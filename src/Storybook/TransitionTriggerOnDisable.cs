/*
 * Fires the assigned transition rule whenever this component is disabled, which includes
 * deactivation or destruction of its object.
 */
using UnityEngine;

namespace Storybook
{
    public class TransitionTriggerOnDisable : MonoBehaviour
    {
        [SerializeField]
        TriggerTransitionRule m_onDisableTrigger;

        private void OnDisable()
        {
            if (m_onDisableTrigger != null)
            {
                m_onDisableTrigger.Trigger();
            }
        }
    }
}
