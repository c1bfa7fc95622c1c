using System;
using UnityEngine;

namespace Storybook {

    /// <summary>
    /// Horizontal motion and balance for a stacked column, with slot 0 as the base.
    /// </summary>
    [Serializable]
    public class ColumnRunLogic {
        
        /// <summary>
        /// Header marking the column movement fields.
        /// </summary>
        [HeaderAttribute("Column normal movements")]
        public float maxAcceleration = 600f;
        /// <summary>
        /// Scales both the air speed target and the air force.
        /// </summary>
        public float onAirSpeedMultiplier = 0.8f;
        /// <summary>
        /// Normal speed cap.
        /// </summary>
        public float MaxHorizontalSpeed = 4f;
        /// <summary>
        /// Cap while attacking.
        /// </summary>
        public float maxAttackHorizontalSpeed = 2f;
        /// <summary>
        /// Cap while stunned, taking priority over the attack cap.
        /// </summary>
        public float maxStunnedHorizontalSpeed = 2f;
        /// <summary>
        /// Dead zone on the absolute horizontal input.
        /// </summary>
        public float stopZoneThreshold = 0.1f;

        /// <summary>
        /// Header marking the instability fields.
        /// </summary>
        [Header("Column instability")]
        [Tooltip("If the horizontal input reaches this threshold the timer will start")]
        public float fullThrottleThreshold = 0.8f;

        /// <summary>
        /// The timer is clamped to this value once exceeded.
        /// </summary>
        [Tooltip("If the horizontal input is greater than fullThrottleThreshold for fullThrottleTime seconds the stability joint will be disabled after a check on the speed")]
        public float fullThrottleTime = 2f;

        /// <summary>
        /// Compared with the projected target speed, not the measured speed.
        /// </summary>
        [Tooltip("The stability joint will be disabled if the time is elapsed and if the speed is greater then this value")]
        public float instabilitySpeed = 3.8f;

        /// <summary>
        /// Speed share for the top character; lower slots interpolate toward 1.
        /// </summary>
        [Range(0.0f, 1f)]
        public float topCharaPercentageSpeed = 0.8f;
        /// <summary>
        /// Rises while throttle is held and falls back to no less than 0.
        /// </summary>
        private float m_fullThrottleTimer = 0f;

        /// <summary>
        /// Header marking the stability fields.
        /// </summary>
        [Header("Column stability")]
        [Tooltip("If the stability joint is disabled and the speed become smaller then this value the joint will be enabled after a check on the angle")]
        public float stabilitySpeed = 2.5f;
        /// <summary>
        /// Angle in degrees from world up to the base-to-top vector.
        /// </summary>
        [Tooltip("If the angle between the base and top chara is smaller then this value the brake factor will be applied to the velocity of the charas")]
        public float brakeAngleThreshold = 3f;
        /// <summary>
        /// Fraction of velocity removed each step, for example 0.03 keeps 97 percent.
        /// </summary>
        public float brakeFactor = 0.03f;
        /// <summary>
        /// In degrees per second.
        /// </summary>
        [Tooltip("If the angular velocity is smaller than this value and the check on angle is passed the stability joint will be enabled")]
        public float angularSpeedTh = 1;

        /// <summary>
        /// Must be seeded by ResetLogic, or the first angular speed is spurious.
        /// </summary>
        private float m_prevAngle = 0f;
        /// <summary>
        /// Must be seeded by ResetLogic, or the first velocity sample is huge.
        /// </summary>
        private Vector2 m_prevPosition = Vector2.zero;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void FixedUpdate(float horizontal, ColumnFormation formation) {

            //Do not run during the merge or split
            if (formation.IsInTransition())
            {
                // Returns early, so m_prevPosition and m_prevAngle go stale and the first step
                // after a transition measures a jump.
                return;
            }

            //Detect if the formation is in its tagert shape
            var isInTargetShape = !formation.IsInTargetShape();

            //Detect if the formationg is on the ground
            bool isFormationOnGround = formation.IsFormationOnGround();

            //The horizontal speed will change according to charas actual situation
            var formationModule = formation.GetFormationModule();
            // Attack and stun change the cap.
            var isPerformingAttack = formationModule.IsPerformingAttack();
            // Stun wins over attack.
            var isStunned = formationModule.IsStunned();
            // Attack cap first.
            var maxSpeed = isPerformingAttack ? maxAttackHorizontalSpeed : MaxHorizontalSpeed;
            // Stun overrides it.
            maxSpeed = isStunned ? maxStunnedHorizontalSpeed : maxSpeed;
            // Signed target speed, for example input -0.5 with cap 4 gives -2.
            var maxHorizontalSpeed = horizontal * maxSpeed;


            //Retrieve the character zero
            var charaZero = formation.GetCharacterInSlot(0);

            //Retrieve its rigidbody
            var rb = charaZero.RigidBody;

            // Velocity measured from displacement, not the rigidbody's own velocity, so teleports
            // show up as speed.
            var velo = (rb.position - m_prevPosition) / Time.fixedDeltaTime;

            // Stored for the next step.
            m_prevPosition = rb.position;
            
            // Update if the character overcame the velocity limit
            var horizontalSpeed = Mathf.Abs(velo.x);
            // Moving against the input faster than 0.3 counts as overcome, which allows force to
            // reverse direction.
            bool hasOvercomeMaxSpeed = horizontalSpeed > 0.3f && velo.x * horizontal < 0f;

            // Holds the target velocity; it stays the measured velocity when no branch changes it.
            var projectedVelocity = velo;
            // Zero when no branch applies.
            var force = Vector2.zero;
         
            // If the base chara is on the ground then we want to always move on the ground
            
            var accel = !isInTargetShape ? maxAcceleration : maxAcceleration * 0.1f;
            // Acceleration is cut to 10 percent while the column is in its target shape, since the
            // flag variable is negated.
            if (isFormationOnGround) {
                // Target along the ground slope; with horizontal 0 the left direction times 0
                // gives zero.
                projectedVelocity = horizontal > 0 ? charaZero.GroundDirectionRight * maxHorizontalSpeed : charaZero.GroundDirectionLeft * maxHorizontalSpeed;

                // If we are overcoming the max speed we will not add any additional acceleration
                if (hasOvercomeMaxSpeed || horizontalSpeed < Mathf.Abs(projectedVelocity.x)) {
                    // Multiplying by horizontal sets both the size and sign of the force.
                    force = horizontal > 0 ? charaZero.GroundDirectionRight * accel : charaZero.GroundDirectionLeft * accel;
                    // Scaled by input.
                    force *= horizontal;
                }
            }
            // Handle the scenario where the dog is in the air, we don't want to break it 
            else if (((horizontal >= 0f) || !charaZero.IsOnWallLeft) && ((horizontal <= 0f) || !charaZero.IsOnWallRight)) {
                
                // No air steering while stunned.
                if (!isStunned) {
                    // Air target speed.
                    projectedVelocity.x = horizontal * onAirSpeedMultiplier * maxSpeed;

                    // If we are overcoming the max speed we will not add any additional acceleration
                    if (hasOvercomeMaxSpeed || Mathf.Abs(velo.x) < Mathf.Abs(projectedVelocity.x)) {
                        // Only x is set.
                        force.Set(horizontal * onAirSpeedMultiplier * accel, 0.0f);
                    }
                } 
            }

            // Apply horizontal force
            rb.velocity += force * Time.fixedDeltaTime;

            // Detect the instability condition
            int charaCount = formation.GetCharacterCount();
            // Absolute input, reused by the dead-zone checks below.
            float horizontalInput = Mathf.Abs(horizontal);
            // The timer rises at full throttle and decays at the same rate otherwise.
            if (horizontalInput > fullThrottleThreshold) {
                // Grows.
                m_fullThrottleTimer += Time.fixedDeltaTime;              
            }
            else {
                // Floored at zero.
                m_fullThrottleTimer = Mathf.Max(m_fullThrottleTimer - Time.fixedDeltaTime, 0f);
            }

            // Take the projected horizontal velocity
            float refSpeed = Mathf.Abs(projectedVelocity.x);
            // Clamping keeps the timer from building up, so releasing the input drops it below the
            // threshold within one step.
            if (m_fullThrottleTimer > fullThrottleTime) {
                // Clamp.
                m_fullThrottleTimer = fullThrottleTime;
                // Compared with the target speed.
                if (refSpeed > instabilitySpeed) {

                    // Disable the joint
                    formation.columnConfiguration.DisableStabilityJoint();

                    // Set the velocity of the charas constant
                    for (int i = 1; i < charaCount; ++i) {
                        // Slot 0 is left out.
                        var ch = formation.GetCharacterInSlot(i);
                        // Velocity of the upper characters is set directly.
                        var chRb = ch.RigidBody;
                        // Only x is changed.
                        var chVel = chRb.velocity;
                        // In target shape every slot copies the base speed.
                        if (isInTargetShape){
                            // Same as the base.
                            chVel.x = velo.x;
                        }
                        else {
                            // Otherwise slower with height, for example with 4 characters and 0.8,
                            // slot 2 gets (1-0.1)^2 = 0.81 of the base speed.
                            chVel.x = velo.x * Mathf.Pow(1f - (i * (1f - topCharaPercentageSpeed) / charaCount), 2f);
                        }
                        // Write back.
                        chRb.velocity = chVel;
                    }
                }
            }

            // Detect the stability condition
            var topChara = formation.GetCharacterInSlot(charaCount - 1);
            // Base-to-top vector.
            var upVector = topChara.transform.position - charaZero.transform.position;
            // Unsigned angle in degrees, 0 to 180, so a lean either way reads the same.
            var currentAngle = Vector3.Angle(Vector3.up, upVector);
            // Positive while the column is straightening.
            var angularSpeed = (m_prevAngle - currentAngle) / Time.fixedDeltaTime;
            // Stored for the next step.
            m_prevAngle = currentAngle;
            var projectedAngle = currentAngle;
            // The brake zone is near upright.
            bool isInBrakeZone = projectedAngle < brakeAngleThreshold;
            
            //if the formation is not in target shape the joint is not enambled for balance reasons
            if (!isInTargetShape && refSpeed < stabilitySpeed) {

                // This block only runs out of target shape, yet the checks inside require target
                // shape, so its body never acts.
                if (isInBrakeZone) {
                    for (int i = 1; i < charaCount; ++i) {
                        var ch = formation.GetCharacterInSlot(i);
                        var chRb = ch.RigidBody;
                        var chVel = chRb.velocity;

                        // If we are not forcing a split/merge we want to brake the formation
                        if (formation.IsInTargetShape()) {
                            // Braking factor applied to the velocity.
                            chRb.velocity = (1f - brakeFactor) * chVel;
                        }
                    }

                    // If we are not forcing a split/merge and there is no rotation momentum we want to regain the hard joint
                    if (formation.IsInTargetShape() && !formation.IsInTransition() && Mathf.Abs(angularSpeed) < angularSpeedTh) {
                        // Restores the joint.
                        formation.columnConfiguration.EnableStabilityJoint();
                    }
                }
            }

            // Reset movement on Y axis if the character is moving on the ground
            if (!isStunned && horizontalInput < stopZoneThreshold) {
                
                // Slot 0 only.
                var ch = formation.GetCharacterInSlot(0);
                if (ch.IsOnGround) {
                    var chGroundSpeed = ch.GroundRelativeSpeed;
                    // Direction picked from the sign of the ground-relative speed.
                    var groundedDir = chGroundSpeed.x < 0f ? ch.GroundDirectionLeft : ch.GroundDirectionRight;
                    // Component along the ground.
                    var normalizedSpeed = Vector2.Dot(chGroundSpeed, groundedDir) * groundedDir;

                    var chRb = ch.RigidBody;
                    // Removing it stops sliding along the slope with no input.
                    chRb.velocity -= normalizedSpeed;
                }
            }

            // Clamp the speed if we are moving along the input direction faster than allowed
            if (horizontalInput > stopZoneThreshold)
            {
                
                // Clamp only when moving with the input.
                var horSpeed = velo.x;
                var horSpeedSign = Mathf.Sign(velo.x);
                // A zero speed has sign 1.
                var sameSign = horSpeedSign * Mathf.Sign(horizontal) > 0f;
                
                // Over the cap in the input direction.
                var currentCharge = (sameSign && horSpeedSign * horSpeed > maxSpeed);
                
                // Only then.
                if(currentCharge){
                    
                    // Clamped to the cap, written as the base velocity from the measured velocity,
                    // so this also overwrites y.
                    velo.Set(horSpeedSign * maxSpeed, velo.y);
                    // Write back.
                    rb.velocity = velo;
                }
            }
        }
        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void ResetLogic(IFormation formation) {

            // Full throttle must be held again after a reset.
            m_fullThrottleTimer = 0f;

            // With one character, the top slot is slot 0 and the angle from a zero vector is 0.
            int charaCount = formation.GetCharacterCount();

            // Base.
            var charaZero = formation.GetCharacterInSlot(0);
            // Top.
            var topChara = formation.GetCharacterInSlot(charaCount - 1);

            //compute previous angle
            var upVector = topChara.transform.position - charaZero.transform.position;
            // Seeds the angular speed.
            m_prevAngle = Vector3.Angle(Vector3.up, upVector);

            // Seeds the velocity sample so the first step does not measure from the origin.
            m_prevPosition = charaZero.RigidBody.position;
        }
    }
}
