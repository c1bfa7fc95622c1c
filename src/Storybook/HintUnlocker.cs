/*
 * Trigger listener that passes its configured condition id to HintSystem.UnlockHint when something
 * enters the trigger. Exit and stay do nothing.
 */
using Storybook.Triggers.Base;
using UnityEngine;

namespace Storybook
{
    public class HintUnlocker : TriggerListener
    {
        [SerializeField]
        private ObjectId conditionId;

        private HintSystem m_hintSystem;

        public override void OnEnter(Trigger origin, GameObject target)
        {
            // The system is cached in Start, so an enter before Start, or with no HintSystem
            // present, is ignored.
            if (m_hintSystem != null)
            {
                m_hintSystem.UnlockHint(conditionId);
            }
        }

        public override void OnExit(Trigger origin, GameObject target)
        {
            // nothing to do
        }

        public override void OnStay(Trigger origin, GameObject target)
        {
            // nothing to do
        }

        private void Start()
        {
            m_hintSystem = HintSystem.Instance;
        }
    }
}
