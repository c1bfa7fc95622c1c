/*
 * Drives a wheel formation from brigade input by stepping a set of logic objects. SetupController
 * binds each logic to the wheel formation. StartController takes the jump state from a different
 * previous controller and resets the logics. FixedUpdateController runs the physics steps and
 * UpdateController handles spin, teleport and interaction input; in both, an active spin blocks
 * most other steps. EndController ends the spin, wall-jump and activation logics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class WheelController : ICharacterController
    {
        [NonSerialized]
        private CharacterControllerState m_controllerState;

        [NonSerialized]
        private WheelFormation m_wheelFormation;

        public JumpLogic jumpLogic = new JumpLogic();

        public WheelRunLogic wheelRunLogic = new WheelRunLogic();

        public WheelSpinLogic wheelSpinLogic = new WheelSpinLogic();

        public WheelWallJump wallJumpLogic = new WheelWallJump();

        public WheelMaxFallSpeedLogic wheelMaxFallSpeedLogic = new WheelMaxFallSpeedLogic();

        /// <summary>
        /// Unlike the fields above, these four have no initializer here, so they need a value
        /// before SetupController calls into them.
        /// </summary>
        public TeleportLogic teleportLogic;

        public SkillGameActivationLogic mechanismActivationLogic;

        public SkillGameActivationLogic magicActivationLogic;

        public SkillGameActivationLogic timeBendingActivationLogic;



        // Start action
        public void StartController(ICharacterController previousController, List<Character> characterList)
        {
            // Restarting with the same controller keeps the current state. Only a switch from
            // another controller carries its state over and resets the logics.
            if (previousController != this)
            {
                if (previousController != null)
                {
                    // With no previous controller, m_controllerState keeps whatever it last held.
                    previousController.ExtractControllerState(out m_controllerState);
                }
                ResetController(ref m_controllerState);
            }
        }



        // Setup action
        public void SetupController(IFormation formation)
        {
            m_wheelFormation = formation as WheelFormation;
            jumpLogic.SetupJumpLogic(m_wheelFormation);
            wheelSpinLogic.SetupWheelSpinLogic(m_wheelFormation);
            wallJumpLogic.SetupWallJump(m_wheelFormation);
            wheelMaxFallSpeedLogic.SetupLogic(m_wheelFormation);
            teleportLogic.SetupTeleportLogic(m_wheelFormation);
            mechanismActivationLogic.SetupSkillGameLogic(m_wheelFormation);
            magicActivationLogic.SetupSkillGameLogic(m_wheelFormation);
            timeBendingActivationLogic.SetupSkillGameLogic(m_wheelFormation);
        }



        // Fixed update action
        public void FixedUpdateController()
        {
            if (!wheelSpinLogic.IsSpinActive)
            {
                // While a wall jump is active the run step is skipped, but the jump step still
                // runs.
                if (!wallJumpLogic.IsWallJumpActive)
                    wheelRunLogic.FixedUpdate(Brigade.BrigadeInputManager.Horizontal, m_wheelFormation);
                bool jumpHasToBeCanceled = jumpLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_wheelFormation);
                // When the jump logic reports that the jump has to be canceled, the wall-jump step
                // is skipped for this physics step.
                if (!jumpHasToBeCanceled)
                    wallJumpLogic.FixedUpdate(Brigade.BrigadeInputManager.WallJumpActivation, Time.fixedDeltaTime);
            }
            // These two steps run on every physics step, whether or not a spin is active.
            wheelSpinLogic.FixedUpdate(Time.fixedDeltaTime);
            wheelMaxFallSpeedLogic.FixedUpdate(m_wheelFormation);
        }



        // Update action
        public void UpdateController()
        {
            // Spin input is processed first, so a spin that becomes active here already blocks
            // teleport and interaction input in the same frame.
            wheelSpinLogic.Update(Brigade.BrigadeInputManager.SpinActivation, Brigade.BrigadeInputManager.Horizontal, Time.deltaTime);
            if (!wheelSpinLogic.IsSpinActive)
            {
                teleportLogic.Update(Brigade.BrigadeInputManager.HorizontalTeleportActivation, Brigade.BrigadeInputManager.VerticalTeleportActivation);
                mechanismActivationLogic.Update(Brigade.BrigadeInputManager.Interaction);
                magicActivationLogic.Update(Brigade.BrigadeInputManager.Interaction);
                timeBendingActivationLogic.Update(Brigade.BrigadeInputManager.Interaction);
            }
        }



        // Extract controller state action
        public void ExtractControllerState(out CharacterControllerState controllerState)
        {
            // Only the jump logic writes the state handed to the next controller.
            jumpLogic.SaveState(out controllerState);
        }



        // Reset action
        protected void ResetController(ref CharacterControllerState controllerState)
        {
            // The jump reset uses m_wheelFormation, which SetupController assigns.
            jumpLogic.ResetLogic(m_wheelFormation, ref controllerState);
            wheelSpinLogic.ResetLogic();
            wallJumpLogic.ResetLogic();
            teleportLogic.ResetLogic();
            mechanismActivationLogic.ResetLogic();
            magicActivationLogic.ResetLogic();
            timeBendingActivationLogic.ResetLogic();
        }



        // End action
        public void EndController(List<Character> characterList)
        {
            // The run, jump, teleport and max-fall logics get no end call.
            wheelSpinLogic.EndLogic();
            wallJumpLogic.EndLogic();
            mechanismActivationLogic.EndLogic();
            magicActivationLogic.EndLogic();
            timeBendingActivationLogic.EndLogic();
        }
    }
}
