/*
 * Turns a standard formation's state into one character's animator values on each LateUpdate:
 * speaking, on-top, ground, speed, hang, pull, facing and testudo flags, plus the base class
 * checks. While enabled, it listens for teleport events from the formation controller, subscribing
 * in OnAnimationInputEnabled and unsubscribing the same listener in OnAnimationInputDisabled.
 * Testudo data flows both ways: the module's active and time-up flags go into the animator, and
 * the animator's terminated and exiting booleans are copied back into the module. During testudo,
 * a received attack can spawn shield effects chosen by its parry layer.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Storybook
{
    [System.Serializable]
    public class StandardAnimationInput : BrigadeAnimationInput
    {
        StandardModule m_standardModule = null;

        [Header("Standard Options")]
        public ObjectId onTopFloatParam = new ObjectId("On top float", ObjectId.Usage.Animator);
        public ObjectId charaHangParam = new ObjectId("Chara hang bool", ObjectId.Usage.Animator);
        public ObjectId charaPullParam = new ObjectId("Chara pull float", ObjectId.Usage.Animator);
        public ObjectId charaSpeakingParam = new ObjectId("Chara speaking bool", ObjectId.Usage.Animator);

        [Header("Testudo Parameters")]
        public ObjectId isTestudoParam = new ObjectId("Is Testudo bool", ObjectId.Usage.Animator);
        public ObjectId isTestudoTerminatedParam = new ObjectId("Is Testudo Terminated bool", ObjectId.Usage.Animator);
        public ObjectId isTestudoExitingParam = new ObjectId("Is Testudo Exiting bool", ObjectId.Usage.Animator);
        public ObjectId isTestudoTimeUpParam = new ObjectId("Is Testudo Time Up bool", ObjectId.Usage.Animator);

        /// <summary>
        /// One shield effect entry. It is spawned when a received attack's parry layer shares at
        /// least one flag with effectParryLayer.
        /// </summary>
        [System.Serializable]
        private class TestudoShieldEffect
        {
            public ObjectId effectId = new ObjectId("Effect Id", ObjectId.Usage.Animator);

            [BitMask(typeof(BitMask), typeof(ParryLayerAssociation))]
            public BitMask effectParryLayer;

            /// <summary>
            /// Compared with the sign of the attack impulse's x. When the signs differ the spawned
            /// effect is mirrored, and a value of 0 turns mirroring off.
            /// </summary>
            public int defaultFacingAttackImpulseSign = 0;
        }

        [Header("Effects")]

        [SerializeField]
        private List<TestudoShieldEffect> testudoShieldEffectList = new List<TestudoShieldEffect>();

        /// <summary>
        /// Created only once and then reused, so repeated enable and disable calls subscribe and
        /// unsubscribe the same instance.
        /// </summary>
        private ListenerMethod<TeleportLogic.TeleportState> m_teleportEventMethod = null;

        protected override void OnAnimationInputEnabled ()
        {
            m_standardModule = m_formationModule as StandardModule;

            if (m_formationModule != null)
            {
                StandardController standardController = m_formationModule.Formation.GetFormationController() as StandardController;
                if (standardController != null)
                {
                    if (m_teleportEventMethod == null)
                    {
                        m_teleportEventMethod = new ListenerMethod<TeleportLogic.TeleportState>( TeleportEvent );
                    }
                    standardController.teleportLogic.SubscribeToTeleportEvent(m_teleportEventMethod);
                }
            }

            base.OnAnimationInputEnabled ();
        }

        protected override void OnAnimationInputDisabled()

        {
            if (m_formationModule != null)
            {
                // The same cast as in OnAnimationInputEnabled, so the listener is removed from the
                // controller it was added to.
                StandardController standardController = m_formationModule.Formation.GetFormationController() as StandardController;
                if (standardController != null)
                {
                    standardController.teleportLogic.UnsubscribeFromTeleportEvent(m_teleportEventMethod);
                }
            }

            base.OnAnimationInputDisabled();
        }

        /// <summary>
        /// For a right-facing character, depth is slot index times the offset. For a left-facing
        /// one, base slots are reversed and top slots count down from characterCount-1. For
        /// example, with base 3, 5 characters and an offset of 0.1: slot 0 gets 0.2, slot 2 gets 0,
        /// slot 3 gets 0.4 and slot 4 gets 0.3.
        /// </summary>
        protected override void ConfigureRenderingOrder ()
        {
            if (character != null)
            {
                Vector3 pos = character.transform.localPosition;
                if (character.GetCharacterSide == CharacterSide.RIGHT)
                {
                    pos.z = m_charaFormationModule.PositionInsideFormation * characterZOffset;
                }
                else
                {
                    int characterCount = m_standardModule.Formation.GetCharacterCount();
                    int baseCharaCount = m_standardModule.GetBaseCharaCount();

                    if (m_charaFormationModule.PositionInsideFormation < baseCharaCount)
                    {
                        pos.z = ((baseCharaCount-1) - m_charaFormationModule.PositionInsideFormation) * characterZOffset;
                    }
                    else
                    {
                        pos.z = ((characterCount-1) - (m_charaFormationModule.PositionInsideFormation - baseCharaCount)) * characterZOffset;
                    }
                }

                character.transform.localPosition = pos;
            }
        }

        private void LateUpdate ()
        {
            if (character.IsPaused || character.gameObject.activeInHierarchy == false)
            {
                return;
            }

            CheckDead ();

            if (!character.IsDead)
            {
                // While the entity speaks, the character is forced into a grounded, non-hanging
                // pose, and the movement, facing and check updates below are skipped for that
                // frame.
                if (character.entitySpeaker.IsSpeaking() == true)
                {
                    SetOnGround(true);
                    m_animator.SetBool(charaHangParam.Id, false);
                    m_animator.SetBool(charaSpeakingParam.Id, true);
                }
                else
                {
                    m_animator.SetBool(charaSpeakingParam.Id, false);

                    int baseCharaCount = m_standardModule.GetBaseCharaCount();
                    int posInsideFormation = m_charaFormationModule.PositionInsideFormation;
                    // Slots at or after the base count hold the characters standing on top.
                    bool isOnTop = (posInsideFormation >= baseCharaCount);
                    SetOnTop( isOnTop );

                    Rigidbody2D rigidBody = character.RigidBody;

                    bool onGround  = m_formationModule.IsFormationOnGround();
                    bool hang = m_charaFormationModule.IsCharaHanging;
                    bool pull = m_charaFormationModule.IsCharaPulling;
                    if (rigidBody != null)
                    {
                        // Hanging counts as grounded for the animator.
                        SetOnGround(onGround || hang);

                        CheckDoubleJump();

                        // A top character reads the speed of the base character at slot (pos -
                        // base count). For example, base 3 and pos 4 give slot 1. If that
                        // character is airborne, this character's own rigidbody velocity is used
                        // instead.
                        Character speedCharacter = character;
                        if (isOnTop)
                        {
                            int topPositionInsideFormation = posInsideFormation - baseCharaCount;
                            speedCharacter = m_standardModule.StandardFormation.GetCharacterInSlot(topPositionInsideFormation);
                        }

                        Vector2 characterSpeed = (speedCharacter.IsOnGround) ? speedCharacter.GroundRelativeSpeed : rigidBody.velocity;
                        SetSpeed(characterSpeed);

                        //Attack override sprite side
                        AttackModule attackModule = m_attackModuleManager.GetActiveModule();
                        // An attack that overrides the side sets the facing itself and takes
                        // precedence over the pull and walk facing. While testudo is active and no
                        // attack overrides the side, facing is left to CheckTestudo.
                        bool isAttacking = (attackModule != null && attackModule.AttackOverrideSide == true);
                        if (isAttacking)
                        {
                            Vector3 charaScale = character.transform.localScale;
                            float sideSign = (attackModule.OverridenSide == CharacterSide.RIGHT) ? 1.0f : -1.0f;
                            charaScale.x = Mathf.Abs(charaScale.x) * sideSign;
                            character.transform.localScale = charaScale;
                        }
                        else if(m_standardModule.IsTestudoActive == false)
                        {
                            if (pull == true)
                            {
                                // While hanging without pulling, the current facing is kept.
                                UpdateFacingPull(rigidBody, 1.0f);
                            }
                            else if (hang == false)
                            {
                                UpdateFacing(rigidBody);
                            }
                        }
                    }

                    // The pull and hang parameters are written even when the rigidbody is missing.
                    m_animator.SetFloat(charaPullParam.Id, !pull ? 0.0f : 1.0f);
                    m_animator.SetBool(charaHangParam.Id, hang);

                    CheckMermanSong();
                    CheckBerseker();
                    CheckTestudo();
                    CheckAttack();
                    CheckAttackReceived();
                    CheckTintEffects();
                    CheckIsHealing();
                }

                // The module's speaking state turns the character toward the speaker side, but
                // only while its horizontal speed is below 0.1.
                if(m_standardModule.IsSpeaking)
                {
                    if(Mathf.Abs(character.RigidBody.velocity.x) < 0.1f)
                    {
                        ForceFacing(m_standardModule.SpeakingSide);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the base handling first. Then, during testudo and for a valid received attack, it
        /// spawns every listed effect whose parry layer matches, at the rigidbody's world centre of
        /// mass. For example, an effect sign of 1 with an impulse x of -3 gives differing signs, so
        /// the x scale becomes negative. Mathf.Sign returns 1 for zero, so an impulse x of 0 counts
        /// as positive.
        /// </summary>
        protected void CheckAttackReceived()
        {
            base.CheckAttackReceived();

            if(m_standardModule.IsTestudoActive == true)
            {
                AttackInfo attackInfo = character.ReceivedAttackInfo;
                if(attackInfo.IsValid == true)
                {
                    foreach(TestudoShieldEffect testudoShieldEffect in testudoShieldEffectList)
                    {
                        if(BitMaskUtil.HasCommonFlags(attackInfo.ParryLayer,testudoShieldEffect.effectParryLayer))
                        {
                            GameObject effectGo = EffectSystem.Instance.SpawnGfxEffect(testudoShieldEffect.effectId,character.RigidBody.worldCenterOfMass,Quaternion.identity,0);
                            if (testudoShieldEffect.defaultFacingAttackImpulseSign != 0)
                            {
                                Vector3 flipScale = effectGo.transform.localScale;
                                flipScale.x = Mathf.Abs(flipScale.x) * (Mathf.Sign((float)testudoShieldEffect.defaultFacingAttackImpulseSign) != Mathf.Sign (attackInfo.Impulse.x) ?
                                    -1.0f : 1.0f);
                                effectGo.transform.localScale = flipScale;
                            }
                        }
                    }
                }
            }
        }

        private void SetOnTop(bool onTop)
        {
            // The animator receives 1 for a top character and 0 for a base character.
            m_animator.SetFloat(onTopFloatParam.Id, !onTop ? 0 : 1);
        }

        void CheckTestudo()
        {
            bool isInTestudoDangerTime = m_standardModule.IsTestudoTimeUp;
            m_animator.SetBool(isTestudoTimeUpParam.Id, isInTestudoDangerTime);

            bool isInTestudo = m_standardModule.IsTestudoActive;
            m_animator.SetBool(isTestudoParam.Id, isInTestudo);

            // Testudo Terminated
            m_standardModule.IsTestudoTerminated = m_animator.GetBool(isTestudoTerminatedParam.Id);
            // Exit Testudo
            m_standardModule.IsTestudoExiting = m_animator.GetBool(isTestudoExitingParam.Id);

            AttackModule activeAttackModule = m_attackModuleManager.GetActiveModule();
            bool isAttackOverridingSide = (activeAttackModule != null && activeAttackModule.AttackOverrideSide == true);
            // Facing is forced whenever testudo is not terminated and no active attack overrides
            // the side. This check does not test whether testudo is active.
            if(m_standardModule.IsTestudoTerminated == false && isAttackOverridingSide == false)
            {
                int baseCharaCount = m_standardModule.GetBaseCharaCount();
                // The left half of the base and the left half of the top face left, with halves
                // rounded down. For example, with base 4 and top 3: slots 0-1 face left, 2-3 face
                // right, slot 4 faces left and slots 5-6 face right. Because the top test uses >,
                // the first top slot always faces left.
                int baseLeftCharaCount = (int)(baseCharaCount * 0.5f);

                int topCharaCount = m_standardModule.GetTopCharaCount();
                int topLeftCharaCount = (int)(topCharaCount * 0.5f);

                int posInsideFormation = m_charaFormationModule.PositionInsideFormation;

                CharacterSide side = CharacterSide.LEFT;

                if ((posInsideFormation < baseCharaCount && posInsideFormation >= baseLeftCharaCount)
                || (posInsideFormation > baseCharaCount && posInsideFormation >= baseCharaCount + topLeftCharaCount))
                {
                    side = CharacterSide.RIGHT;
                }

                Vector3 charaScale = character.transform.localScale;
                float sideSign = (side == CharacterSide.RIGHT)?1.0f:-1.0f;
                charaScale.x = Mathf.Abs (charaScale.x) * sideSign;
                character.transform.localScale = charaScale;
            }
        }
    }
}
