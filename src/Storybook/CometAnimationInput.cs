/*
 * Runs the per-frame comet animation: it skips while paused or inactive, updates the dead state,
 * and while alive runs only the tint-effect and heal-effect checks.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class CometAnimationInput : BrigadeAnimationInput
    {
        #region Methods
        protected override void OnAnimationInputEnabled()
        {
            base.OnAnimationInputEnabled();
        }

        private void LateUpdate()
        {
            // Skip AnimationUpdate if brigade is paused or inactive
            if (character.IsPaused || !character.gameObject.activeInHierarchy)
            {
                return;
            }

            CheckDead();

            if (!character.IsDead)
            {
                CheckTintEffects();
                CheckIsHealing();
            }
        }
        #endregion
    }
}
