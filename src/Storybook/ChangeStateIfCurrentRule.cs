/*
 * Transition rule that passes when the game is in the configured state, either on every evaluation
 * or, with the one-time option, only on the first evaluation after Init.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(fileName = "ChangeStateIfCurrentRule", menuName = "GameDB/TransitionRule/ChangeStateIfCurrentRule")]
    public class ChangeStateIfCurrentRule : TransitionRule
    {
        [SerializeField]
        private bool m_oneTimeCheck;
        [SerializeField]
        private GameState.EState m_currentState;

        private bool m_checked = false;

        public override void Init()
        {
            m_checked = false;
        }

        public override bool Evaluate()
        {
            // With m_oneTimeCheck set, the first evaluation after Init is the only chance, because
            // m_checked becomes true even when that check fails.
            bool evaluateResult = (m_oneTimeCheck && !m_checked || !m_oneTimeCheck) && GameState.Instance.State == m_currentState;
            
            if(!m_checked)
            {
                m_checked = true;
            }

            return evaluateResult;
        }
    }
}
