/*
 * Keeps the animator's petrified bool true while this input is enabled, clears it every frame once
 * the character is dead, and clears it again before the base disable runs. Its LateUpdate checks
 * only pause and death.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class PetrifiedAnimationInput : BrigadeAnimationInput
    {
        #region Variables
        [HeaderAttribute("Petrified Options")]
        public ObjectId petrifiedBoolParam;

        #endregion

        #region Methods
        protected override void OnAnimationInputEnabled()
        {
            base.OnAnimationInputEnabled();

            if (m_animator != null)
            {
                m_animator.SetBool(petrifiedBoolParam.Id, true);
            }
        }

        private void LateUpdate()
        {
            // Skip AnimationUpdate if brigade is paused
            if (character.IsPaused)
            {
                return;
            }

            CheckDead();

            if (character.IsDead)
            {
                // Once dead, the bool is cleared again on every following frame.
                m_animator.SetBool(petrifiedBoolParam.Id, false);
            }
        }

        protected override void OnAnimationInputDisabled()
        {
            if (m_animator != null)
            {
                m_animator.SetBool(petrifiedBoolParam.Id, false);
            }

            base.OnAnimationInputDisabled();
        }
        #endregion
    }
}
