/*
 * Transition rule fired from code. Trigger sets a flag, the next Evaluate returns true once and
 * clears it, and Init resets it to false.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(
        fileName = "TriggerTransitionRule",
        menuName = "GameDB/TransitionRule/TriggerTransitionRule")
    ]
    public class TriggerTransitionRule : TransitionRule
    {
        bool m_trigger;

        public override void Init()
        {
            m_trigger = false;
        }

        public override bool Evaluate()
        {
            // Reading and clearing together means repeated Trigger calls before one evaluation
            // count as a single firing.
            bool trigger = m_trigger;
            m_trigger = false;
            return trigger;
        }

        public void Trigger()
        {
            m_trigger = true;
        }
    }
}
