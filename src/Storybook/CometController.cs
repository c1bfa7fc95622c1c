/*
 * Drives every character of a comet formation along the vertical axis only. Each fixed step zeroes
 * horizontal velocity and adds downward acceleration until the fall reaches cometMaxSpeed, then
 * hands that same cap to the shared max-fall-speed logic. ResetController starts an initial phase,
 * with its length read from the formation. During that phase no extra force is applied and slot
 * 0's position is only sampled. After it, the distance slot 0 travels is summed each step for
 * GetDistanceCovered. EndController scales vertical velocity down on exit.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {

    /// <summary>
    /// This is a special controller that will move charas upwards
    /// </summary>
    [System.Serializable]
    public class CometController : CharacterControllerWrapper, ICharacterController {

        /// <summary>
        /// Also written into maxFallSpeedLogic each fixed step, so it both caps the fall and stops
        /// the extra downward force.
        /// </summary>
        [Tooltip("Max vertical speed during comet")]
        public float cometMaxSpeed;

        [Tooltip("Acceleration during comet")]
        public float cometAcceleration;

        /// <summary>
        /// Multiplier applied to vertical velocity at exit; 0.2 turns -10 into -2.
        /// </summary>
        [Tooltip("Damping applied on the vertical component of the velocity when the comet will terminate")]
        public float dampingOnExit = 0.2f;

        // Reference to formation
        [System.NonSerialized]
        private CometFormation m_cometFormation;

        /// <summary>
        /// Seconds left in the initial phase, set by ResetController and reduced by fixedDeltaTime
        /// each step.
        /// </summary>
        [System.NonSerialized]
        private float m_initPhaseTimer;

        /// <summary>
        /// Sampled during the initial phase so the first distance step after it starts from where
        /// the phase ended.
        /// </summary>
        [System.NonSerialized]
        private Vector2 m_prevFirstCharaPosition;

        /// <summary>
        /// Total path length of slot 0 since the last reset, summed from per-step displacements.
        /// </summary>
        [System.NonSerialized]
        private float m_distanceCovered;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void SetupController(IFormation formation) {

            // The cast gives null when the formation is not a CometFormation.
            m_cometFormation = formation as CometFormation;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void FixedUpdateController() {

            bool disableGravity = false;

            // If this is active we will disable the attraction of the center of mass 
            // and we will do it until the first chara has passed a certain distance
            if (m_initPhaseTimer > 0f) {

                m_initPhaseTimer -= Time.fixedDeltaTime;
                // While the phase lasts, the downward force and the distance tracking below are
                // both skipped for the whole step.
                disableGravity = true;

                m_prevFirstCharaPosition = m_cometFormation.GetCharacterInSlot(0).transform.position;
            }

            int characterCount = m_cometFormation.GetCharacterCount();
            for (int i = 0; i < characterCount; ++i) {

                // Get the character
                var ch = m_cometFormation.GetCharacterInSlot(i);

                // Get its rigidbody
                var rigidbody = ch.RigidBody;

                // Disable horizontal movements
                var velocity = rigidbody.velocity;
                // Horizontal velocity is zeroed for every character every step, so characters move
                // only vertically.
                velocity.Set(0, velocity.y);
                rigidbody.velocity = velocity;

                if (!disableGravity) {

                    // Read again after the assignment above so the speed check uses the zeroed x.
                    velocity = rigidbody.velocity;
                    // Apply additional vertical movements
                    if (velocity.y > -cometMaxSpeed) {

                        // Multiplying by mass in AddForce makes the added acceleration
                        // cometAcceleration whatever each rigidbody's mass. The force stops once
                        // downward speed reaches cometMaxSpeed.
                        Vector2 force = Vector2.down * cometAcceleration;
                        rigidbody.AddForce(force * rigidbody.mass);
                    }
                }
            }

            // Apply max fall speed logic
            maxFallSpeedLogic.maxFallSpeed = cometMaxSpeed;
            // Runs after the forces so the cap applies to every character in the formation.
            maxFallSpeedLogic.FixedUpdate(m_cometFormation);

            if (!disableGravity) {

                Vector2 firstCharaPosition = m_cometFormation.GetCharacterInSlot(0).transform.position;
                // Adds the length of slot 0's movement, so distance grows whichever way it moved.
                m_distanceCovered += (m_prevFirstCharaPosition - firstCharaPosition).magnitude;
                m_prevFirstCharaPosition = firstCharaPosition;
            }
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void UpdateController() {
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void ExtractControllerState(out CharacterControllerState controllerState) {
            // Reports a neutral jump state: jump released, zero input timer, no double jump.
            controllerState.jumpHasBeenReleased = true;
            controllerState.jumpInputTimer = 0.0f;
            controllerState.canDoubleJump = false;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public float GetDistanceCovered() {
            return m_distanceCovered;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        protected override void ResetController(ref CharacterControllerState controllerState) {

            // Take the init phase duration
            m_initPhaseTimer = m_cometFormation.GetInitPhaseDuration();

            // Set distance covered to zero
            m_distanceCovered = 0;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void EndController(List<Character> characterList) {

            // Works on the list passed in rather than on the cached formation.
            for (int i = 0; i < characterList.Count; ++i) {
                // Get the character
                var ch = characterList[i];

                // Get its rigidbody
                var rigidbody = ch.RigidBody;

                // Further reduce the vertical movement
                var velocity = rigidbody.velocity;
                var velocityY = velocity.y;
                // Only the vertical part is damped; horizontal velocity is kept as it is.
                velocity.Set(velocity.x, velocityY * dampingOnExit);
                rigidbody.velocity = velocity;
            }
        }
    }
}
