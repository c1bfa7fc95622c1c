/*
 * Moves a wheel formation from a horizontal input on each physics step. Torque spins the wheel up
 * to an angular limit, and a push is added straight to velocity until the linear speed implied by
 * that limit and the wheel radius is reached. On the ground the push follows the ground
 * directions; in the air it is horizontal only and is skipped while stunned.
 */
using System;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Handles Wheel Formation underground run.
    /// </summary>
    [Serializable]
    public class WheelRunLogic
    {
        #pragma warning disable 1591
        public float maxTorque          = 500.0f;
        public float maxAngularVelocity = 180.0f;
        public float maxAcceleration    = 500.0f;
        public float onAirSpeedMultiplier = 0.8f;
        #pragma warning restore 1591

        /// <summary>
        /// Rewritten from the stun state on every call with input before it is read, so in the air
        /// it simply means "not stunned".
        /// </summary>
        private bool m_onGroundAfterStunned;

        /// <summary>
        /// Fixed update.
        /// </summary>
        /// <param name="horizontal">The horizontal.</param>
        /// <param name="formation">The formation.</param>
        public void FixedUpdate(float horizontal, WheelFormation formation)
        {
            if(formation.IsInTransition())
                return;
        
            // in joystick you get non-linear deadzones
            if (Mathf.Abs(horizontal) > 0.05f)
            {
                //Disable movements when the wheel formation is on the wall and attempts to continue pushing it
                if (horizontal < 0.0f   &&  formation.IsOnWallLeft())
                    return;

                if (horizontal > 0.0f   &&  formation.IsOnWallRight())
                    return;

                Rigidbody2D     wheelBody = formation.wheelConfiguration.GetWheelBody();

                FormationModule formationModule = formation.GetFormationModule();

                bool            isStunned = formationModule.IsStunned();
                m_onGroundAfterStunned = !isStunned;

                // The sign is flipped, so a rightward input gives negative torque. Torque is only
                // added while angular velocity is below the cap in that direction; at 190 deg/s
                // with a 180 cap, positive torque is skipped.
                float torque    = -horizontal * maxTorque;
                if (torque > 0.0f && wheelBody.angularVelocity < maxAngularVelocity ||
                    torque < 0.0f && wheelBody.angularVelocity > -maxAngularVelocity)
                {
                    wheelBody.AddTorque(torque);
                }

                Vector2 wheelVelocity = wheelBody.velocity;
                float wheelSqrVelocity =  wheelVelocity.sqrMagnitude;
                bool  _opposite    = wheelVelocity.x * horizontal < 0;

                // Converts the degree cap to rim speed: 180 deg/s on a 0.5 radius wheel gives
                // about 1.57 units/s.
                float maxAngularLinearSpeed = Mathf.Deg2Rad * maxAngularVelocity * formation.wheelConfiguration.GetRadius();
                Vector2 maxSpeed   = Vector2.zero;
                Vector2 totalForce = Vector2.zero;

                if (formation.IsFormationOnGround())
                {
                    m_onGroundAfterStunned = true;
                    maxSpeed = horizontal > 0 ? formation.RightGroundDirection : formation.LeftGroundDirection;
                    // Only the squared length of this vector is used below, so the sign that
                    // horizontal gives it has no effect.
                    maxSpeed = maxSpeed * (horizontal * maxAngularLinearSpeed);

                    // Pushes when moving against the input or while still slower than the cap.
                    if (_opposite || wheelSqrVelocity < maxSpeed.sqrMagnitude)
                    {
                        totalForce = maxAcceleration * (formation.RightGroundDirection + formation.LeftGroundDirection).normalized;
                        totalForce = totalForce * horizontal;
                    }
                }
                else if (m_onGroundAfterStunned)
                {
                    //formation is in the air : only horizontal speed is taken into account 
                    //(the turn is not affected by the ice in the air)
                    maxSpeed.x = horizontal * onAirSpeedMultiplier * maxAngularLinearSpeed;

                    if (_opposite || Mathf.Abs(wheelVelocity.x) <  Mathf.Abs(maxSpeed.x))
                    {
                        // With full input, 0.8 × 500 gives 400, which adds 8 units/s per step at a
                        // 0.02 s fixed step.
                        totalForce.Set(horizontal * onAirSpeedMultiplier * maxAcceleration, 0);
                    }
                }
                // apply
                wheelBody.velocity = wheelVelocity + totalForce * Time.fixedDeltaTime;
            }
        }
    }
}
