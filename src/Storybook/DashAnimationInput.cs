/*
 * Animates a dashing character whose facing follows the DashModule's dash direction instead of
 * input. Depth order is mirrored for characters not facing right. Unlike most formations, its
 * LateUpdate skips only while paused, not while inactive.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class DashAnimationInput : BrigadeAnimationInput
    {
        #region Variables
        DashModule m_dashModule = null;
        #endregion

        #region Methods
        protected override void OnAnimationInputEnabled()
        {
            // The cast gives null for non-dash formations; UpdateDashFacing dereferences the
            // result.
            m_dashModule = m_formationModule as DashModule;

            base.OnAnimationInputEnabled();
        }

        /// <summary>
        /// Facing right, z = slot × offset; otherwise the order is reversed. With 4 characters,
        /// slot 1 facing left gets (4 - 1 - 1) × offset = 2 × offset.
        /// </summary>
        protected override void ConfigureRenderingOrder()
        {
            if (character != null)
            {
                Vector3 pos = character.transform.localPosition;

                if (character.GetCharacterSide == CharacterSide.RIGHT)
                {
                    pos.z = (m_charaFormationModule.PositionInsideFormation * characterZOffset);
                }
                else
                {
                    int charCount = m_formationModule.Formation.GetCharacterCount();
                    pos.z = ((charCount - 1 - m_charaFormationModule.PositionInsideFormation) * characterZOffset);
                }

                character.transform.localPosition = pos;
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

            if (!character.IsDead)
            {
                Rigidbody2D charaRigidBody = character.RigidBody;
                if (charaRigidBody != null)
                {
                    UpdateDashFacing(charaRigidBody);
                }
            }
        }

        private void UpdateDashFacing(Rigidbody2D charaRigidBody)
        {
            Vector3 newScale = character.transform.localScale;
            // Here RIGHT maps to +1, the opposite of the mapping in UpdateFacingPull.
            float directionMultiplier = (m_dashModule.GetDashDirection() == CharacterSide.RIGHT) ? 1 : -1;
            newScale.x = Mathf.Abs(newScale.x) * directionMultiplier;
            character.transform.localScale = newScale;
            ConfigureRenderingOrder();
        }
        #endregion
    }
}
