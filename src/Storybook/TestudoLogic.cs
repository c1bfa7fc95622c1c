using System;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Handles Testudo logic.  
    /// </summary>
    [Serializable]
    public class TestudoLogic
    {
        /// <summary>
        /// The protection module identifier.
        /// </summary>
        [Header("General")]
        [Tooltip("Protection modules Id to activate/deactivate on brigade charas")]
        public ObjectId protectionModuleId = new ObjectId("Protection Module id", ObjectId.Usage.Animator);

        /// <summary>
        /// The testudo special identifier.
        /// </summary>
        [Tooltip("ID of the testudo skill")]
        public ObjectId testudoSpecialId = new ObjectId("Testudo special id", ObjectId.Usage.Animator);

        /// <summary>
        /// The testudo maximum duration.
        /// </summary>
        [Tooltip("Testudo max duration")]
        public float maxDuration;

        /// <summary>
        /// The time up state duration.
        /// </summary>
        [Tooltip("Testudo time up state duration")]
        public float timeUpStateDuration;

        /// <summary>
        /// The testudo effect identifier.
        /// </summary>
        [Header("Attack section")]
        [Tooltip("Id of the testudo attack effect")]
        public ObjectId testudoEffectId = new ObjectId("Testudo Effect ID", ObjectId.Usage.Animator);

        /// <summary>
        /// The attack data.
        /// </summary>
        [Tooltip("Attack data relative to the testudo attack")]
        public AttackData attackData = null;

        /// <summary>
        /// The stun information.
        /// </summary>
        [Tooltip("Stun info relative to the testudo attack")]
        public StunInfo stunInfo;

        /// <summary>
        /// The collision layer mask.
        /// </summary>
        [Tooltip("Physics layer identifing the objects that will be hit")]
        public LayerMask collisionLayerMask;

        /// <summary>
        /// The attack scale.
        /// </summary>
        [Tooltip("Scale of the testudo attack effect and hit bounding box")]
        public float attackScale;

        /// <summary>
        /// The attack offset.
        /// </summary>
        [Tooltip("Offset, relative to formation baricentric position, of the testudo attack")]
        public Vector3 attackOffset = Vector3.zero;

        /// <summary>
        /// The testudo state event.
        /// </summary>
        private EventPublisher<TestudoState> m_testudoStateEvent = new EventPublisher<TestudoState>(1);

        /// <summary>
        /// The brigade.
        /// </summary>
        [NonSerialized]
        private Brigade m_brigade;

        /// <summary>
        /// The testudo special.
        /// </summary>
        [NonSerialized]
        private ISpecial m_testudoSpecial;

        /// <summary>
        /// The formation module.
        /// </summary>
        [NonSerialized]
        private FormationModule m_formationModule;

        /// <summary>
        /// The testudo activation pressed.
        /// </summary>
        [NonSerialized]
        private bool m_testudoActivationPressed = false;

        /// <summary>
        /// The testudo activation released.
        /// </summary>
        [NonSerialized]
        private bool m_testudoActivationReleased = true;

        /// <summary>
        /// The testudo attack performed.
        /// </summary>
        [NonSerialized]
        private bool m_testudoAttackPerformed = false;

        /// <summary>
        /// The testudo attack position.
        /// </summary>
        [NonSerialized]
        private Vector3 m_testudoAttackPosition = Vector3.zero;

        /// <summary>
        /// The wait for testudo terminated.
        /// </summary>
        [NonSerialized]
        private bool m_waitForTestudoTerminated = false;

        /// <summary>
        /// The maximum duration timer.
        /// </summary>
        [NonSerialized]
        private float m_maxDurationTimer = -1.0f;

        /// <summary>
        /// The time up state duration timer.
        /// </summary>
        [NonSerialized]
        private float m_timeUpStateDurationTimer = -1.0f;

        /// <summary>
        /// Enumerator for testudo states.
        /// </summary>
        public enum TestudoState
        {
            /// <summary>
            /// The protection
            /// </summary>
            PROTECTION,

            /// <summary>
            /// The attack
            /// </summary>
            ATTACK
        }

        /// <summary>
        /// Subscribe to testudo state event.
        /// </summary>
        /// <param name="stateEventDelegate">The state event delegate.</param>
        public void SubscribeToTestudoStateEvent(ListenerMethod<TestudoState> stateEventDelegate)
        {
            // A delegate already registered is ignored, so it is notified once per state change
            // even if subscribed twice.
            if (m_testudoStateEvent.ContainsListenerMethod(stateEventDelegate))
            {
                return;
            }

            m_testudoStateEvent.AddListenerMethod(stateEventDelegate);
        }

        /// <summary>
        /// Unsubscribe from testudo state event.
        /// </summary>
        /// <param name="stateEventDelegate">The state event delegate.</param>
        public void UnsubscribeFromTestudoStateEvent(ListenerMethod<TestudoState> stateEventDelegate)
        {
            m_testudoStateEvent.RemoveListenerMethod(stateEventDelegate);
        }

        /// <summary>
        /// Setups the testudo logic.
        /// </summary>
        /// <param name="formation">The formation.</param>
        public void SetupTestudoLogic(IFormation formation)
        {
            // The special is registered on the formation before it is looked up, so the lookup
            // below can find it.
            formation.AddSpecial(testudoSpecialId);

            SpecialManager specialManager = Brigade.SpecialManager;
            // Without a special manager the special stays null and Update treats it as locked.
            if (specialManager != null)
            {
                m_testudoSpecial = specialManager.GetSpecialById(testudoSpecialId);
            }

            m_formationModule = formation.GetFormationModule();

            FormationManager formationManager = formation.GetFormationManager();
            // Without a formation manager the brigade stays null, and Update, ResetLogic and
            // EndLogic all dereference it.
            if (formationManager)
            {
                m_brigade = formationManager.brigade;
            }
        }

        /// <summary>
        /// Fixed update.
        /// </summary>
        /// <param name="dt">The dt.</param>
        public void FixedUpdate(float dt)
        {
            // The timer only counts while the formation is active; once it reaches zero or below
            // it stays there until the next successful activation.
            if (m_formationModule.IsTestudoActive && m_maxDurationTimer > 0.0f)
            {
                m_maxDurationTimer -= dt;
                if (m_maxDurationTimer <= 0.0f)
                {
                    // Running out of time ends the testudo like a release does: the time-up state
                    // begins and the logic then waits for the formation to report termination.
                    m_timeUpStateDurationTimer      = timeUpStateDuration;
                    m_formationModule.IsTestudoTimeUp = true;
                    m_waitForTestudoTerminated      = true;
                    m_formationModule.IsTestudoActive = false;
                }
            }

            // The time-up state is counted down on its own, so it can end while the logic is still
            // waiting for termination.
            if (m_timeUpStateDurationTimer > 0.0f)
            {
                m_timeUpStateDurationTimer -= dt;
                if (m_timeUpStateDurationTimer <= 0.0f)
                {
                    m_formationModule.IsTestudoTimeUp = false;
                }
            }
        }

        /// <summary>
        /// Updates the specified testudo activation.
        /// </summary>
        /// <param name="testudoActivation">If set to <c>true</c> testudo activation.</param>
        /// <param name="dt">The dt.</param>
        public void Update(bool testudoActivation, float dt)
        {
            // A petrified brigade ignores input and does not advance the exit sequence, so the
            // attack and termination are delayed until petrification ends.
            if (m_brigade.IsPetrified)
            {
                return;
            }

            // Input is ignored while a previous testudo is still exiting, so a new one cannot
            // start before the last has terminated.
            if (!m_waitForTestudoTerminated)
            {
                if (m_testudoSpecial != null && m_testudoSpecial.IsUnlocked())
                {
                    if (testudoActivation)
                    {
                        // Acts on the press edge only; holding the button does not retry a failed
                        // TryUse every frame.
                        if (!m_testudoActivationPressed)
                        {
                            if (m_testudoSpecial.TryUse())
                            {
                                EnableTestudoAndShield(true);
                                m_testudoAttackPerformed = false;
                                // Motion stays blocked from activation until the formation reports
                                // termination.
                                m_formationModule.IsMotionBlocked = true;

                                m_maxDurationTimer = maxDuration;
                                m_formationModule.IsTestudoTimeUp = false;
                            }

                            // Set even when TryUse fails, so a denied press must be released
                            // before another attempt.
                            m_testudoActivationPressed = true;
                        }
                    }
                    else
                    {
                        if (m_testudoActivationPressed)
                        {
                            m_testudoActivationPressed = false;

                            // Releasing only starts the exit when the testudo is still active;
                            // after a time-up or a hit the exit is already under way.
                            if (m_formationModule.IsTestudoActive)
                            {
                                m_waitForTestudoTerminated = true;
                                m_formationModule.IsTestudoActive = false;
                            }
                        }
                    }
                }
            }
            else
            {
                // Releasing the button cuts the time-up state short instead of letting its timer
                // run out.
                if (m_timeUpStateDurationTimer > 0.0f && !testudoActivation)
                {
                    m_timeUpStateDurationTimer = 0.0f;
                    m_formationModule.IsTestudoTimeUp = false;
                }

                bool testudoExiting = m_formationModule.IsTestudoExiting;
                // The attack fires once per exit, on the first frame the formation reports it is
                // exiting.
                if (!m_testudoAttackPerformed && testudoExiting)
                {
                    PerformTestudoAttack();
                    m_testudoAttackPerformed = true;
                }

                bool testudoTerminated = m_formationModule.IsTestudoTerminated;
                // Motion and stamina refill come back only here, once the formation has finished
                // terminating.
                if (testudoTerminated)
                {
                    m_waitForTestudoTerminated = false;
                    m_formationModule.IsMotionBlocked = false;

                    EnableTestudoAndShield(false);
                }
            }
        }

        /// <summary>
        /// Resets the logic.
        /// </summary>
        public void ResetLogic()
        {
            m_testudoActivationPressed = false;

            EnableTestudoAndShield(false);

            m_formationModule.IsMotionBlocked = false;
            m_waitForTestudoTerminated        = false;
            m_testudoAttackPerformed          = false;
            
            // The damage listener is added on every reset and removed only in EndLogic, so each
            // reset must be paired with an EndLogic to avoid adding it twice.
            m_brigade.brigadeDamageEvent.damageEvent.AddListener(OnTestudoAttacked);
        }

        /// <summary>
        /// Ends the logic.
        /// </summary>
        public void EndLogic()
        {
            EnableProtectionModule(false);

            m_brigade.brigadeDamageEvent.damageEvent.RemoveListener(OnTestudoAttacked);
        }

        /// <summary>
        /// Called when [testudo attacked].
        /// </summary>
        /// <param name="parameters">The parameters.</param>
        private void OnTestudoAttacked(EventParameters parameters)
        {
            // Only an unparried hit on an active testudo breaks it; it then goes straight to the
            // wait-for-termination phase, without the release step.
            if (m_formationModule.IsTestudoActive)
            {
                bool parried = parameters.GetBoolParameter(DamageEvent.PARRIED);
                if (!parried)
                {
                    EnableTestudoAndShield(false);
                    m_waitForTestudoTerminated = true;
                }
            }
        }

        /// <summary>
        /// Enables the protection module.
        /// </summary>
        /// <param name="enableModule">If set to <c>true</c> [enable module].</param>
        private void EnableProtectionModule(bool enableModule)
        {
            IFormation formation = m_formationModule.Formation;
            for (int iChara = 0; iChara < formation.GetCharacterCount(); iChara++)
            {
                Character character = formation.GetCharacterInSlot(iChara);
                character.parryModule.EnableProtectionModule(protectionModuleId, enableModule);
            }

            // Only enabling fires an event; disabling the protection is not announced.
            if (enableModule)
            {
                m_testudoStateEvent.FireEvent(TestudoState.PROTECTION);
            }
        }

        /// <summary>
        /// Enables the testudo and shield.
        /// </summary>
        /// <param name="enableTestudo">If set to <c>true</c> [enable testudo].</param>
        private void EnableTestudoAndShield(bool enableTestudo)
        {
            m_formationModule.IsTestudoActive = enableTestudo;

            EnableProtectionModule(enableTestudo);

            if (enableTestudo)
            {
                // Stamina does not refill while the shield is up and resumes when it drops.
                m_brigade.brigadeStatistics.StaminaRefillStop();
            }
            else
            {
                m_brigade.brigadeStatistics.StaminaRefillStart();
            }

            m_brigade.IsTestudo = enableTestudo;
        }

        /// <summary>
        /// Performs the testudo attack.
        /// </summary>
        private void PerformTestudoAttack()
        {
            EffectSystem       effectSystem = EffectSystem.Instance;
            GameObject         effectGO     = effectSystem.SpawnBombEffect(testudoEffectId);
            // If no effect can be spawned the attack is skipped, and the ATTACK event is not
            // fired.
            if (effectGO == null)
            {
                return;
            }

            m_testudoAttackPosition = Vector3.zero;

            IFormation formation = m_formationModule.Formation;
            // The attack is centred on the average character position, e.g. characters at x = 0, 2
            // and 4 give x = 2, before the offset is added.
            for (int iChar = 0; iChar < formation.GetCharacterCount(); iChar++)
            {
                m_testudoAttackPosition += formation.GetCharacterInSlot(iChar).transform.position;
            }

            // An empty formation would divide by zero here and give a NaN position.
            m_testudoAttackPosition /= formation.GetCharacterCount();

            effectGO.transform.position = (m_testudoAttackPosition + attackOffset);

            ExplosionEffect explosionEffect = effectGO.GetComponent<ExplosionEffect>();
            explosionEffect.SetParams(attackScale, false);
            explosionEffect.attackTechnique.attackData = attackData;
            explosionEffect.attackTechnique.stunInfo   = stunInfo;
            explosionEffect.collisionMaskLayer         = collisionLayerMask;

            // All parameters are set before activation so the explosion uses these values from its
            // first frame.
            effectGO.SetActive(true);

            m_testudoStateEvent.FireEvent(TestudoState.ATTACK);
        }
    }
}
