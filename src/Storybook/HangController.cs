/*
 * Combines four hang logics for a hang formation. The ring follower, swing and jump run in each
 * fixed step before the max fall speed, while activation reads the interaction input every frame.
 * Setup prepares the jump logic and configures activation on the last slot in RESET_HANG mode. A
 * reset touches only the ring follower.
 */
using UnityEngine;

namespace Storybook {

    [System.Serializable]
    public class HangController : CharacterControllerWrapper, ICharacterController {

        [Header("Hang formation parameters")]

        public HangActivationLogic hangActivationLogic = new HangActivationLogic();
        /// <summary>
        /// Swing and jump read the horizontal and jump inputs respectively on each fixed step.
        /// </summary>
        public HangSwingLogic hangSwingLogic = new HangSwingLogic();
        public HangJumpLogic hangJumpLogic = new HangJumpLogic();
        public HangRingFollower hangRingFollower = new HangRingFollower();

        // Reference to formation
        [System.NonSerialized]
        private HangFormation m_hangFormation;

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void SetupController(IFormation formation) {

            // Cache reference to hang formation
            m_hangFormation = formation as HangFormation;

            // Setup formation logic
            hangJumpLogic.SetupJumpLogic(m_hangFormation);

            // Index of the last slot; an empty formation gives -1.
            int slotToUse = m_hangFormation.GetCharacterCount() - 1;
            // Receives the formation as IFormation, not the cast HangFormation.
            hangActivationLogic.SetupHangLogic(formation, slotToUse, HangActivationLogic.ACTIVATION_MODE.RESET_HANG);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void FixedUpdateController() {

            // The ring follower runs first, so swing and jump act after it in the same step.
            hangRingFollower.FixedUpdate(m_hangFormation);
            hangSwingLogic.FixedUpdate(Brigade.BrigadeInputManager.Horizontal, m_hangFormation);
            hangJumpLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_hangFormation);
            maxFallSpeedLogic.FixedUpdate(m_hangFormation);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void UpdateController() {

            // Logics UPDATE
            hangActivationLogic.Update(Brigade.BrigadeInputManager.Interaction, m_hangFormation);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void ExtractControllerState(out CharacterControllerState controllerState) {

            // Fill the controller state
            controllerState.jumpHasBeenReleased = true;
            // Reports a neutral jump state: released, zero timer, no double jump.
            controllerState.jumpInputTimer = 0.0f;
            controllerState.canDoubleJump = false;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        protected override void ResetController(ref CharacterControllerState controllerState) {

            // Only the ring follower is reset; the swing, jump and activation logics keep their
            // state.
            hangRingFollower.ResetLogic();
        }
    }
}
