/*
 * Animates a character in a line formation. On enable, it subscribes TeleportEvent to the line
 * controller's teleport logic before calling the base; disable unsubscribes first. Each frame it
 * sets grounded state, speed, facing and the pull and hang parameters, then runs the shared
 * checks. Depth order follows slot index when facing right and is reversed otherwise.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class LineAnimationInput : BrigadeAnimationInput
    {
        #region Variables
        [HeaderAttribute("Line Options")]
        public ObjectId charaHangParam = new ObjectId("Chara hang bool", ObjectId.Usage.Animator);
        public ObjectId charaPullParam = new ObjectId("Chara pull float", ObjectId.Usage.Animator);

        private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod;
        #endregion

        #region Methods
        protected override void OnAnimationInputEnabled()
        {
            if (m_formationModule != null)
            {
                LineController lineController = m_formationModule.Formation.GetFormationController() as LineController;
                if (lineController != null)
                {
                    // The delegate is cached so the same listener instance can be unsubscribed
                    // later.
                    if (m_teleportEventMethod == null) { m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>(TeleportEvent); }
                    lineController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
                }
            }

            base.OnAnimationInputEnabled();
        }

        protected override void OnAnimationInputDisabled()
        {
            if (m_formationModule != null)
            {
                LineController lineController = m_formationModule.Formation.GetFormationController() as LineController;
                if (lineController != null)
                {
                    lineController.teleportLogic.UnsubscribeFromTeleportEvent(m_teleportEventMethod);
                }
            }
            base.OnAnimationInputDisabled();
        }

        protected override void ConfigureRenderingOrder()
        {
            if (character != null)
            {
                Vector3 pos = character.transform.localPosition;

                // Facing right, z = slot × offset; otherwise it is reversed, so with 4 characters,
                // slot 0 facing left gets 3 × offset.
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
                bool hanging = m_charaFormationModule.IsCharaHanging;
                bool pulling = m_charaFormationModule.IsCharaPulling;

                if (charaRigidBody != null)
                {
                    // A hanging character is reported as grounded to the animator even when it is
                    // off the ground.
                    SetOnGround(onGround || hanging);
                    CheckDoubleJump();

                    // Grounded state for speed uses IsOnGround alone, not the hanging flag passed
                    // to SetOnGround.
                    var velocity = !character.IsOnGround ? charaRigidBody.velocity : character.GroundRelativeSpeed;
                    SetSpeed(velocity);

                    // Facing priority: an attack that overrides the side wins, then the pull side,
                    // then input; a hanging character keeps its current facing.
                    AttackModule currentAttackModule = m_attackModuleManager.GetActiveModule();
                    bool attackOverride = (currentAttackModule != null && currentAttackModule.AttackOverrideSide);
                    if (attackOverride)
                    {
                        Vector3 newScale = character.transform.localScale;
                        float directionMultiplier = (currentAttackModule.OverridenSide == CharacterSide.RIGHT) ? 1 : -1;
                        newScale.x = Mathf.Abs(newScale.x) * directionMultiplier;
                        character.transform.localScale = newScale;
                    }
                    else if (pulling)
                    {
                        UpdateFacingPull(charaRigidBody);
                    }
                    else if (!hanging)
                    {
                        UpdateFacing(charaRigidBody);
                    }

                    // The heal check runs only when the character has a rigidbody.
                    CheckIsHealing();
                }

                // Pull and hang parameters are written even when the rigidbody is null.
                m_animator.SetFloat(charaPullParam.Id, pulling ? 1 : 0);
                m_animator.SetBool(charaHangParam.Id, hanging);

                CheckMermanSong();
                CheckBerseker();
                CheckAttack();
                CheckAttackReceived();

                CheckTintEffects();
            }
        }
        #endregion
    }
}
