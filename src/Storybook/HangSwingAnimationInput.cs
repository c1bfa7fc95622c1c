/*
 * Animates a character in a hanging swing. Characters other than slot 0 may flip to follow
 * horizontal input only while slot 0 is tilted past a threshold, and only once a timer exceeds
 * facingTime. Depth order is reversed so that slot 0 gets the largest z, and it is reapplied every
 * frame.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class HangSwingAnimationInput : BrigadeAnimationInput
    {
        #region Variables
        private float m_facingTimer = 0.0f;

        /// <summary>
        /// Absolute rotation of slot 0, in degrees, that must be exceeded before others may flip.
        /// </summary>
        public float facingAngleThreshold = 15;
        /// <summary>
        /// Minimum number of seconds between flips.
        /// </summary>
        public float facingTime = 0.5f;
        #endregion

        #region Methods
        protected override void OnAnimationInputEnabled()
        {
            base.OnAnimationInputEnabled();
            m_facingTimer = 0.0f;

            ConfigureRenderingOrder();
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
                Rigidbody2D charaRigidBody = character.RigidBody;
                if (charaRigidBody != null)
                {
                    UpdateFacing(charaRigidBody);
                }
                // Unlike the base, depth is refreshed every frame rather than only on a facing
                // change.
                ConfigureRenderingOrder();

                CheckAttack();
                CheckAttackReceived();

                CheckTintEffects();
                CheckIsHealing();
            }
        }

        /// <summary>
        /// Has the same signature as the base override and hides it, so this class's LateUpdate
        /// calls this version. The timer runs on every call, even for slot 0, and resets only when
        /// a flip happens: with 0.5, at most one flip occurs per half second.
        /// </summary>
        protected void UpdateFacing(Rigidbody2D charaRigidBody)
        {
            m_facingTimer += Time.deltaTime;

            Character firstCharacter = m_formationModule.Formation.GetCharacterInSlot(0);
            if (firstCharacter != this.character)
            {
                Rigidbody2D firstCharaRigidbody = firstCharacter.RigidBody;

                float absHorizontal = Mathf.Abs(Brigade.BrigadeInputManager.Horizontal);
                if (Mathf.Abs(firstCharaRigidbody.rotation) > facingAngleThreshold
                    && m_facingTimer > facingTime
                    && absHorizontal > 0.1f)
                {
                    m_facingTimer = 0.0f;

                    Vector3 newScale = character.transform.localScale;
                    float directionMultiplier = Mathf.Sign(Brigade.BrigadeInputManager.Horizontal);
                    newScale.x = Mathf.Abs(newScale.x) * directionMultiplier;
                    character.transform.localScale = newScale;
                }
            }
        }

        protected override void ConfigureRenderingOrder()
        {
            if (character != null)
            {
                Vector3 pos = character.transform.localPosition;
                
                // With 4 characters, charCount is 3, so slot 0 gets z = 3 × offset and slot 3 gets
                // z = 0.
                int charCount = m_formationModule.Formation.GetCharacterCount() - 1;
                pos.z = ((charCount - m_charaFormationModule.PositionInsideFormation) * characterZOffset);

                character.transform.localPosition = pos;
            }
        }
        #endregion
    }
}
