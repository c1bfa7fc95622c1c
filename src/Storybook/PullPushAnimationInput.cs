/*
 * Animates a character in a pull-push formation. Speed passes through a per-frame lerp filter,
 * facing comes from the pull side with its sign inverted, and depth puts the middle slot in front
 * of both sides.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class PullPushAnimationInput : BrigadeAnimationInput
    {
        #region Variables
        [HeaderAttribute("Pull Push Options")] 
        public ObjectId charaPullParam = new ObjectId("Chara pull float", ObjectId.Usage.Animator);
        [RangeAttribute(0,1)]
        [TooltipAttribute("Used to avoid animation flickering, is used to lerp the previous velocity with the current one")]
        public float filterSpeedFactor = 0.8f;

        /// <summary>
        /// Reset to zero on enable, so filtering restarts from rest.
        /// </summary>
        private Vector2 m_filteredVelocity = Vector2.zero;

        private PullPushModule m_pullPushModule = null;
        #endregion

        #region Methods
        protected override void OnAnimationInputEnabled()
        {
            // The cast gives null for other formations, and ConfigureRenderingOrder dereferences
            // the result.
            m_pullPushModule = m_formationModule as PullPushModule;
            m_filteredVelocity = Vector2.zero;

            base.OnAnimationInputEnabled();
        }

        /// <summary>
        /// The middle slot always gets (count - 1) × offset. A right-facing character uses its slot
        /// index, minus one past the middle; a left-facing one uses the reversed index. For
        /// example, with 5 characters and middle slot 2: facing right, slot 3 gives 2 × offset;
        /// facing left, slot 1 maps to index 2 and gives (5 - 1 - 2) × offset.
        /// </summary>
        protected override void ConfigureRenderingOrder()
        {
            if (character != null)
            {
                int charCount = m_formationModule.Formation.GetCharacterCount();
                int midIndex = m_pullPushModule.GetPullPushSlotIndex();

                Vector3 pos = character.transform.localPosition;

                if (m_charaFormationModule.PositionInsideFormation == midIndex)
                {
                    pos.z = ((charCount - 1) * characterZOffset);
                }
                else if (character.GetCharacterSide == CharacterSide.RIGHT)
                {
                    int charIndex = m_charaFormationModule.PositionInsideFormation <= midIndex ? m_charaFormationModule.PositionInsideFormation : m_charaFormationModule.PositionInsideFormation - 1;
                    pos.z = (charIndex * characterZOffset);
                }
                else
                {
                    int charIndex = m_charaFormationModule.PositionInsideFormation >= midIndex ? m_charaFormationModule.PositionInsideFormation : m_charaFormationModule.PositionInsideFormation + 1;
                    pos.z = ((charCount - 1 - charIndex) * characterZOffset);
                }

                character.transform.localPosition = pos;
            }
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
                bool onGround = character.IsOnGround;
                bool pulling = m_charaFormationModule.IsCharaPulling;

                if (charaRigidBody != null)
                {
                    var velocity = !character.IsOnGround ? charaRigidBody.velocity : character.GroundRelativeSpeed;
                    // With factor 0.8, a filtered velocity of (0,0) and a current velocity of
                    // (5,0) give (4,0), and the next frame gives (4.8,0).
                    m_filteredVelocity = Vector2.Lerp(m_filteredVelocity, velocity, filterSpeedFactor);
                    SetSpeed(m_filteredVelocity);

                    // Passing -1 flips UpdateFacingPull's mapping, so PullSide RIGHT yields a
                    // positive scale.x here.
                    UpdateFacingPull(charaRigidBody,-1);

                    CheckIsHealing();
                }

                m_animator.SetFloat(charaPullParam.Id, pulling ? 1 : 0);

                CheckTintEffects();
            }
        }
        #endregion
    }
}
