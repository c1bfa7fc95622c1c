using System;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Wheel Wall Jump Logic.
    /// </summary>
    [Serializable]
    public class WheelWallJump
    {
        /// <summary>
        /// The wheelwall jump state.
        /// </summary>
        public enum WallJumpState
        {
            WAIT_ACTIVATION,
            CHARGING,
            SPINNING,
            EXITING,
            END
        }

        /// <summary>
        /// The wheel wall jump state event.
        /// </summary>
        private EventPublisher<WallJumpState> m_wheelWallJumpStateEvent = new EventPublisher<WallJumpState>(2);

        /// <summary>
        /// The wall jump special identifier.
        /// </summary>
        [Tooltip("ID of the wall jump skill")]
        public ObjectId wallJumpSpecialId   = new ObjectId("Wall Jump special id", ObjectId.Usage.Animator);

        /// <summary>
        /// The jump speed.
        /// </summary>
        [Header("Wall Jump Physics")]
        public float jumpSpeed              = 0.0f;
        /// <summary>
        /// The jump angle.
        /// </summary>
        [Range(0, 90)]
        public float jumpAngle              = 0.0f;

        /// <summary>
        /// The wall jump charge duration.
        /// </summary>
        [Header("Timers")]
        [Tooltip("Duration of the wall jump charge in seconds")]
        public float wallJumpChargeDuration = 1.0f;

        /// <summary>
        /// The spinning duration.
        /// </summary>
        [Tooltip("Spinning duration in seconds")]
        public float spinningDuration       = 2.0f;

        /// <summary>
        /// The graphics rotation speed.
        /// </summary>
        [Header("Speed Acceleration")]
        [Tooltip("Graphics rotation of the chara during the spin")]
        public float graphicsRotationSpeed  = 900.0f;

        /// <summary>
        /// The maximum speed.
        /// </summary>
        [Tooltip("Spin max speed")]
        public float maxSpeed               = 20.0f;

        /// <summary>
        /// The spin acceleration.
        /// </summary>
        [Tooltip("Spin acceleration")]
        public float spinAcceleration       = 900.0f;

        /// <summary>
        /// The current state.
        /// </summary>
        [NonSerialized]
        private WallJumpState m_currentState = WallJumpState.WAIT_ACTIVATION;

        /// <summary>
        /// The wall jump special.
        /// </summary>
        [NonSerialized]
        private ISpecial m_wallJumpSpecial;

        /// <summary>
        /// The wheel formation.
        /// </summary>
        [NonSerialized]
        private WheelFormation m_wheelFormation;

        /// <summary>
        /// The wheel configuration.
        /// </summary>
        [NonSerialized]
        private WheelConfiguration m_wheelConfiguration;

        /// <summary>
        /// The spin physics.
        /// </summary>
        [NonSerialized]
        private WheelSpinPhysics m_spinPhysics;

        /// <summary>
        /// The wall jump active.
        /// </summary>
        [NonSerialized]
        private bool m_wallJumpActive = false;

        /// <summary>
        /// The wall jump charge timer.
        /// </summary>
        [NonSerialized]
        private float m_wallJumpChargeTimer = 0.0f;

        /// <summary>
        /// The spinning timer.
        /// </summary>
        [NonSerialized]
        private float m_spinningTimer       = 0.0f;

        /// <summary>
        /// The spin direction.
        /// </summary>
        [NonSerialized]
        private CharacterSide m_spinDirection;

        /// <summary>
        /// Subscribe to wheel wall jump state event.
        /// </summary>
        /// <param name="stateEventDelegate">The state event delegate.</param>
        public void SubscribeToWheelWallJumpStateEvent(ListenerMethod<WallJumpState> stateEventDelegate)
        {
            // Duplicate subscriptions are ignored so each listener gets one call per state change.
            if (m_wheelWallJumpStateEvent.ContainsListenerMethod(stateEventDelegate))
            {
                return;
            }

            m_wheelWallJumpStateEvent.AddListenerMethod(stateEventDelegate);
        }

        /// <summary>
        /// Unsubscribe from wheel wall jump state event.
        /// </summary>
        /// <param name="stateEventDelegate">The state event delegate.</param>
        public void UnsubscribeFromWheelWallJumpStateEvent(ListenerMethod<WallJumpState> stateEventDelegate)
        {
            m_wheelWallJumpStateEvent.RemoveListenerMethod(stateEventDelegate);
        }

        /// <summary>
        /// Setups the wall jump.
        /// </summary>
        /// <param name="wheelFormation">The wheel formation.</param>
        public void SetupWallJump(IFormation wheelFormation)
        {
            wheelFormation.AddSpecial(wallJumpSpecialId);

            // The cast gives null for anything that is not a WheelFormation, and the next line
            // then throws.
            m_wheelFormation = wheelFormation as WheelFormation;
            m_wheelConfiguration = m_wheelFormation.wheelConfiguration;

            // The physics helper is built only once, so calling setup again keeps its state and
            // settings.
            if (m_spinPhysics == null)
            {
                m_spinPhysics = new WheelSpinPhysics(m_wheelFormation);
                m_spinPhysics.InvertRotationLinearVelocity(true);
                m_spinPhysics.SetConstraintsDuringCharge(RigidbodyConstraints2D.FreezePosition);
            }

            SpecialManager specialManager = Brigade.SpecialManager;
            if (specialManager != null)
            {
                m_wallJumpSpecial = specialManager.GetSpecialById(wallJumpSpecialId);
            }
        }

        /// <summary>
        /// Fixed update.
        /// </summary>
        /// <param name="wallJumpInput">if set to <c>true</c> wall jump input.</param>
        /// <param name="dt">The dt.</param>
        public void FixedUpdate(bool wallJumpInput, float dt)
        {
            if (m_wallJumpSpecial != null && m_wallJumpSpecial.IsUnlocked())
            {
                switch (m_currentState)
                {
                    case WallJumpState.WAIT_ACTIVATION:
                        // Activation needs the wheel airborne and touching a wall; the active
                        // check keeps a running jump from being restarted.
                        if (wallJumpInput && !m_wheelFormation.IsFormationOnGround() && !IsWallJumpActive)
                        {
                            if (m_wheelFormation.IsOnWallLeft() || m_wheelFormation.IsOnWallRight())
                            {
                                // The spin turns away from the wall being touched: a right wall
                                // gives a LEFT spin, which later pushes the jump to the left.
                                m_spinDirection = m_wheelFormation.IsOnWallRight() ? CharacterSide.LEFT : CharacterSide.RIGHT;
                                // The spin direction is set before TryUse, so it is applied even
                                // when the special cannot be used.
                                m_spinPhysics.OverrideInitialRotation(true, m_spinDirection);

                                if (m_wallJumpSpecial.TryUse())
                                {
                                    EnterCharging();
                                }
                            }
                        }
                        break;

                    case WallJumpState.CHARGING:
                        m_wallJumpChargeTimer -= dt;

                        if (m_wallJumpChargeTimer <= 0.0f)
                        {
                            EnterSpinning();
                        }
                        break;

                    case WallJumpState.SPINNING:
                        m_spinningTimer -= dt;

                        if (m_spinningTimer <= 0.0f)
                        {
                            EnterExiting();
                            // The state moves to exiting first, then the velocity is set, so the
                            // exit spin starts from this jump.
                            PerformJump();
                        }
                        break;


                    case WallJumpState.EXITING:
                        if (m_spinPhysics.IsExitEnd())
                        {
                            EnterEnd();
                        }
                        break;

                    // Stays in END until the input is released, so holding the button cannot chain
                    // jumps.
                    case WallJumpState.END:
                        // Wait for activation to end to reactivate the jump
                        if (!wallJumpInput)
                        {
                            EnterWaitActivation();
                        }
                        break;
                }

                // Spin physics advance every step while unlocked, including the exit, whatever the
                // state.
                m_spinPhysics.FixedUpdate(dt);
            }
            
        }

        /// <summary>
        /// Gets the spin angular speed percentage.
        /// </summary>
        /// <returns>System.Single.</returns>
        public float GetSpinAngularSpeedPercentage()
        {
            return m_spinPhysics.GetSpinAngularSpeedPercentage();
        }

        /// <summary>
        /// Gets a value indicating whether this instance is wall jump active.
        /// </summary>
        /// <value><c>true</c> if this instance is wall jump active; otherwise, <c>false</c>.</value>
        public bool IsWallJumpActive
        {
            get { return m_wallJumpActive; }
        }


        /// <summary>
        /// Resets the logic.
        /// </summary>
        public void ResetLogic()
        {
            // Reset and end both go through the exit, which skips straight to END when no jump is
            // running.
            EnterExiting();
        }

        /// <summary>
        /// Ends the logic.
        /// </summary>
        public void EndLogic()
        {
            EnterExiting();
        }

        /// <summary>
        /// Wheels the formation event.
        /// </summary>
        void WheelFormationEvent()
        {

        }

        /// <summary>
        /// Enters the charging state.
        /// </summary>
        private void EnterCharging()
        {
            m_currentState              = WallJumpState.CHARGING;
            m_wallJumpActive            = true;
            m_wallJumpChargeTimer       = wallJumpChargeDuration;
            // The charge spin starts from zero speed and lasts as long as the charge timer, so
            // both finish together.
            m_spinPhysics.EnterSpin(0.0f, wallJumpChargeDuration, graphicsRotationSpeed);
            m_wheelConfiguration.EnterSpin(wallJumpChargeDuration);

            m_wheelWallJumpStateEvent.FireEvent(m_currentState);
        }

        /// <summary>
        /// Enters the spinning state.
        /// </summary>
        private void EnterSpinning()
        {
            m_currentState      = WallJumpState.SPINNING;
            m_spinningTimer     = spinningDuration;
            m_spinPhysics.SetDirection(m_spinDirection, maxSpeed, spinAcceleration);
            m_wheelWallJumpStateEvent.FireEvent(m_currentState);
        }

        /// <summary>
        /// Enters the exiting state.
        /// </summary>
        private void EnterExiting()
        {
            // Only a running jump needs the exit spin; otherwise it goes directly to END and the
            // event is still fired.
            if (m_wallJumpActive)
            {
                m_currentState = WallJumpState.EXITING;
                m_spinPhysics.StartExitSpin(-1.0f);
                m_wheelWallJumpStateEvent.FireEvent(m_currentState);
            }
            else
            {
                // spin wasn't started / already ended 
                // just go to end state
                EnterEnd();
            }
        }

        /// <summary>
        /// Enters the end.
        /// </summary>
        private void EnterEnd()
        {
            m_currentState = WallJumpState.END;
            m_wallJumpActive = false;

            m_wallJumpChargeTimer = 0.0f;
            m_spinningTimer = 0.0f;

            // Exits the configuration spin started in EnterCharging; it is also called when no
            // spin was started.
            m_wheelConfiguration.ExitSpin();


            m_wheelWallJumpStateEvent.FireEvent(m_currentState);
        }

        /// <summary>
        /// Enters the wait activation.
        /// </summary>
        private void EnterWaitActivation()
        {
            m_currentState = WallJumpState.WAIT_ACTIVATION;
            m_wheelWallJumpStateEvent.FireEvent(m_currentState);
        }

        /// <summary>
        /// Performs the jump.
        /// </summary>
        private void PerformJump()
        {
            Vector2 jumpDiretion = Vector2.zero;

            float angleInRad = Mathf.Deg2Rad * jumpAngle;

            // if we where on right wall, (spinning direction was left) we need to push to the left 
            float jumpHorizontalDirection = (m_spinDirection == CharacterSide.RIGHT) ? 1.0f : -1.0f;

            // Unit vector at jumpAngle above horizontal; e.g. 60 degrees to the right gives (0.5,
            // 0.866) before scaling by jumpSpeed.
            jumpDiretion.Set(jumpHorizontalDirection * Mathf.Cos(angleInRad), Mathf.Sin(angleInRad));

            jumpDiretion *= jumpSpeed;


            Rigidbody2D wheelBody = m_wheelConfiguration.GetWheelBody();
            // The wheel body and every character get the same velocity, so the squad leaves the
            // wall together.
            wheelBody.velocity  = jumpDiretion;

            int characterCount = m_wheelFormation.GetCharacterCount();
            for (int iSlot = 0; iSlot < characterCount; iSlot++)
            {
                Character character = m_wheelFormation.GetCharacterInSlot(iSlot);
                Rigidbody2D body    = character.RigidBody;

                body.velocity    = jumpDiretion;
            }
        }
    }
}
