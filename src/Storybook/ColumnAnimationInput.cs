/*
 * Animates a character in a column formation, where slot 0 is the base character on the ground and
 * the other slots ride on top of it. On enable, it casts the formation modules to their column
 * types, caches the base character, and subscribes TeleportEvent to the column controller's
 * teleport logic before calling the base; disable unsubscribes before calling the base. Each
 * LateUpdate picks the base or on-top update path, then runs the shared attack, tint and heal
 * checks.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class ColumnAnimationInput : BrigadeAnimationInput
    {
        #region Variables
        /// <summary>
        /// Rotation, in degrees, at which the column angle float reaches ±1.
        /// </summary>
        public float maxAngle;

        /// <summary>
        /// Resolved once on enable; UpdateTopCharaFacing dereferences it, so it must be set before
        /// any on-top character updates.
        /// </summary>
        Character m_baseChara = null;
        CharaColumnModule m_charaColumnModule = null;
        ColumnModule m_ColumnModule = null;

        [HeaderAttribute("Column parameters")]
        public ObjectId baseCharaParam = new ObjectId("Base chara float", ObjectId.Usage.Animator);
        public ObjectId columnAngle = new ObjectId("Column angle float", ObjectId.Usage.Animator);

        private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod;
        #endregion

        #region Methods
        protected override void OnAnimationInputEnabled()
        {
            // Both casts give null when the formation modules are of other types.
            m_charaColumnModule = m_charaFormationModule as CharaColumnModule;
            m_ColumnModule = m_formationModule as ColumnModule;
            if (m_ColumnModule != null)
            {
                m_baseChara = m_ColumnModule.GetBaseCharacter();
            }

            if (m_formationModule != null)
            {
                ColumnController columnController = m_formationModule.Formation.GetFormationController() as ColumnController;
                if (columnController != null)
                {
                    if (m_teleportEventMethod == null) { m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent); }
                    columnController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
                }
            }

            base.OnAnimationInputEnabled();
        }

        protected override void OnAnimationInputDisabled()
        {
            if (m_formationModule != null)
            {
                ColumnController columnController = m_formationModule.Formation.GetFormationController() as ColumnController;
                if (columnController != null)
                {
                    columnController.teleportLogic.UnsubscribeFromTeleportEvent(m_teleportEventMethod);
                }
            }

            base.OnAnimationInputDisabled();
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
                // Slot 0 is treated as the base character and sets the base float to 1; every
                // other slot sets it to 0.
                bool firstCharaIsWalking = (m_charaColumnModule.PositionInsideFormation == 0);
                m_animator.SetFloat(baseCharaParam.Id, firstCharaIsWalking ? 1 : 0);

                if (firstCharaIsWalking)
                {
                    UpdateBaseChara();
                }
                else
                {
                    UpdateOnTopChara();
                }        

                CheckMermanSong();
                CheckBerseker();
                CheckAttack();
                CheckAttackReceived();

                CheckTintEffects();
                CheckIsHealing();
            }
        }

        void UpdateBaseChara()
        {
            Rigidbody2D charaRigidBody = character.RigidBody;
            if (charaRigidBody != null)
            {
                SetOnGround(character.IsOnGround);
                CheckDoubleJump();

                // In the air it uses the rigidbody velocity; on the ground it uses the character's
                // ground-relative speed.
                var velocity = !character.IsOnGround ? charaRigidBody.velocity : character.GroundRelativeSpeed;
                SetSpeed(velocity);

                UpdateFacing(charaRigidBody);
            }
        }

        void UpdateOnTopChara()
        {
            Rigidbody2D charaRigidBody = character.RigidBody;
            if (charaRigidBody != null)
            {
                // On-top characters take their grounded state from the whole formation, not from
                // their own contact.
                SetOnGround(m_formationModule.IsFormationOnGround());
                CheckDoubleJump();
                SetSpeed(charaRigidBody.velocity);

                UpdateTopCharaFacing(m_baseChara);

                // Set column angle
                float angleSign = Mathf.Sign(charaRigidBody.rotation);
                float directionSign = (character.GetCharacterSide == CharacterSide.RIGHT) ? -1 : 1;
                // With rotation 20, maxAngle 40 and side RIGHT: angleSign 1, directionSign -1,
                // Clamp01(0.5) = 0.5, so the factor is 0.5, or -0.5 for the other side. With
                // rotation -60 on the RIGHT side, the ratio clamps to 1 and the factor is -1. Zero
                // rotation gives 0.
                float angleFactor = -angleSign * directionSign * Mathf.Clamp01((angleSign * charaRigidBody.rotation / maxAngle));
                m_animator.SetFloat(columnAngle.Id, angleFactor);
            }
        }

        void UpdateTopCharaFacing(Character baseChara)
        {
            // Copying the base's whole localScale makes on-top characters mirror the base's facing
            // exactly.
            character.transform.localScale = baseChara.transform.localScale;
            ConfigureRenderingOrder();
        }

        #endregion
    }
}
