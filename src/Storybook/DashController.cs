/*
 * Pushes every character of a dash formation in the formation's direction on each fixed step. For
 * each rigidbody, it first clamps horizontal speed to dashMaxSpeed. While grounded and below the
 * limit in total speed, it then adds acceleration along the ground direction. While airborne, not
 * pressed against a wall on the dash side, and slower than the limit horizontally, it adds plain
 * horizontal acceleration instead. The shared max-fall-speed logic runs after all characters, and
 * EndController damps horizontal velocity when the dash ends.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {

    /// <summary>
    /// This is a special controller that will move charas over ground
    /// </summary>
    [System.Serializable]
    public class DashController : CharacterControllerWrapper, ICharacterController {

        [Tooltip("Max speed during dash")]
        // Max horizontal speed during dash
        public float dashMaxSpeed;

        /// <summary>
        /// Works as an acceleration, since the force is scaled by each rigidbody's mass before
        /// AddForce.
        /// </summary>
        [Tooltip("Acceleration during dash")]
        public float dashAcceleration;

        /// <summary>
        /// 0.2 turns a horizontal speed of 8 into 1.6 on exit.
        /// </summary>
        [Tooltip("Damping applied on the horizontal component of the velocity when the dash will terminate")]
        public float dampingOnExit = 0.2f;

        // Reference to formation
        [System.NonSerialized]
        private DashFormation m_dashFormation;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void SetupController(IFormation formation) {

            // The cast gives null when the formation is not a DashFormation.
            m_dashFormation = formation as DashFormation;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void FixedUpdateController() {
            int characterCount = m_dashFormation.GetCharacterCount();

            var dashModule = (m_dashFormation.GetFormationModule() as DashModule);

            // Wall contact comes from the dash module, not from each character, so all characters
            // share the same wall state.
            bool isOnWallRight = dashModule.IsOnWallRight;
            bool isOnWallLeft = dashModule.IsOnWallLeft;

            // +1 for CharacterSide.RIGHT and -1 for any other side.
            float dirModifier = m_dashFormation.GetDirection() == CharacterSide.RIGHT ? 1f : -1f;

            // Signed limit; below, only its square is used, so the sign has no effect there.
            float maxSpeed = dirModifier * dashMaxSpeed;
            float accel = dashAcceleration;

            for (int i = 0; i < characterCount; ++i) {

                // Get the character
                var ch = m_dashFormation.GetCharacterInSlot(i);

                // Get its rigidbody
                var rigidbody = ch.RigidBody;

                //Compute character horizontal projected speed
                var velocity = rigidbody.velocity;
                // Squared magnitude of the whole velocity, vertical part included, compared later
                // against the squared limit.
                var projectedVelocity = velocity.sqrMagnitude;

                var horizontalForce = Vector2.zero;

                // Never let the dog exceed its max dash speed when starting a dash
                var currentSpeed = velocity.x;
                var currentSpeedSign = Mathf.Sign(currentSpeed);
                // The clamp keeps the sign. For example, vx = -12 with dashMaxSpeed 8 gives -1 *
                // -12 = 12 > 8, so vx becomes -8.
                if (currentSpeedSign * currentSpeed > dashMaxSpeed) {
                    velocity.Set(currentSpeedSign * dashMaxSpeed, velocity.y);//do not allow it to be too fast
                    rigidbody.velocity = velocity;
                    // Recomputed so the ground check below sees the clamped speed.
                    projectedVelocity = velocity.sqrMagnitude;
                }

                // Handle strange being on the ground
                if (ch.IsOnGround) {

                    float maxHorizontalSpeedSqr = (maxSpeed * maxSpeed);
                    // Grounded characters are pushed only while their total speed, not just the
                    // horizontal part, is below dashMaxSpeed.
                    if (projectedVelocity < maxHorizontalSpeedSqr) {

                        // The chosen ground direction is scaled by accel and then by dirModifier,
                        // so on a left dash GroundDirectionLeft is multiplied by -1.
                        horizontalForce = dirModifier > 0 ? ch.GroundDirectionRight : ch.GroundDirectionLeft;
                        horizontalForce *= accel;
                        horizontalForce *= dirModifier;
                    }
                }
                // Handle the scenario where the strange is in the air
                else if (((dirModifier >= 0f) || !isOnWallLeft) && ((dirModifier <= 0f) || !isOnWallRight)) {

                    //Compute dog horizontal speed
                    float horizontalSpeed = dirModifier * dashMaxSpeed;

                    // Check if we want to increase speed
                    if (Mathf.Abs(velocity.x) < Mathf.Abs(horizontalSpeed)) {
                        // The air force is purely horizontal and added only while horizontal speed
                        // is below dashMaxSpeed.
                        horizontalForce.Set(dirModifier * accel, 0.0f);
                    }
                }

                // Apply the force         
                rigidbody.AddForce(horizontalForce * rigidbody.mass);
            }

            // Apply max fall speed logic
            maxFallSpeedLogic.FixedUpdate(m_dashFormation);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void UpdateController() {
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void ExtractControllerState(out CharacterControllerState controllerState) {
            controllerState.jumpHasBeenReleased = true;
            controllerState.jumpInputTimer = 0.0f;
            controllerState.canDoubleJump = false;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void EndController(List<Character> characterList) {

            for (int i = 0; i < characterList.Count; ++i) {
                // Get the character
                var ch = characterList[i];

                // Get its rigidbody
                var rigidbody = ch.RigidBody;

                // Further reduce the horizontal movement
                var velocity = rigidbody.velocity;
                var velocityX = velocity.x;
                // Only the horizontal part is damped; vertical velocity is kept.
                velocity.Set(velocityX * dampingOnExit, velocity.y);
                rigidbody.velocity = velocity;
            }
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        protected override void ResetController(ref CharacterControllerState controllerState) {
        }
    }
}
