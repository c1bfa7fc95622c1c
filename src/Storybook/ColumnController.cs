/*
 * Drives the column formation from brigade input. Setup binds each sub-logic to the formation. At
 * the physics step, input goes to running, jumping, gliding and fall-speed capping. Each frame,
 * input goes to teleport, hang, attack and the skill activations. The jump logic's saved state is
 * the piece this controller hands to the next one, and it is fed back into the jump reset when
 * this controller takes over from another.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;

namespace Storybook
{
    [Serializable]
    public class ColumnController : CharacterControllerWrapper, ICharacterController
    {
        public TeleportLogic teleportLogic;

        public JumpLogic jumpLogic = new JumpLogic();
        public GlideActivationLogic glideActivationLogic = new GlideActivationLogic();
        public ColumnRunLogic runLogic = new ColumnRunLogic();
        public ColumnAttack attackLogic = new ColumnAttack();
        public HangActivationLogic hangActivationLogic = new HangActivationLogic();
        public SkillGameActivationLogic mechanismActivationLogic;
        public SkillGameActivationLogic magicActivationLogic;
        public SkillGameActivationLogic timeBendingActivationLogic;
        public BersekerActivationLogic bersekerActivationLogic;
        public MermanSongLogic mermanSongLogic;

        /// <summary>
        /// Setup expects a ColumnFormation. With any other formation this stays null, and the
        /// character count call at the end of setup throws.
        /// </summary>
        [NonSerialized]
        private ColumnFormation m_columnFormation;

        /// <summary>
        /// Must run before StartController, because the base start calls ResetController, which
        /// passes this cached formation to the jump and run logic.
        /// </summary>
        public void SetupController(IFormation formation)
        {
            m_columnFormation = formation as ColumnFormation;
            jumpLogic.SetupJumpLogic(m_columnFormation);
            attackLogic.SetupColumnAttack();
            glideActivationLogic.SetupGlideLogic(formation);
            teleportLogic.SetupTeleportLogic(formation);
            mechanismActivationLogic.SetupSkillGameLogic(formation);
            magicActivationLogic.SetupSkillGameLogic(formation);
            timeBendingActivationLogic.SetupSkillGameLogic(formation);
            bersekerActivationLogic.SetupBersekerLogic(formation);
            mermanSongLogic.SetupMermanSongLogic(formation);

            // Hang activation is bound to the last character of the column; with five characters
            // it gets index 4.
            int lastChara = m_columnFormation.GetCharacterCount() - 1;
            hangActivationLogic.SetupHangLogic(formation, lastChara, HangActivationLogic.ACTIVATION_MODE.TO_HANG);
        }

        public void FixedUpdateController()
        {
            // Run, jump and glide read their input at the fixed physics step. Glide runs after
            // jump and receives the same Jump input, and the fall speed is capped last, after all
            // movement for the step.
            runLogic.FixedUpdate(Brigade.BrigadeInputManager.Horizontal, m_columnFormation);
            jumpLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_columnFormation);
            glideActivationLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_columnFormation);
            maxFallSpeedLogic.FixedUpdate(m_columnFormation);
        }

        public void UpdateController()
        {
            // Discrete activations are polled every frame instead of every physics step. Hang and
            // the three skill-game logics all read the same Interaction input in this order.
            teleportLogic.Update(Brigade.BrigadeInputManager.HorizontalTeleportActivation, Brigade.BrigadeInputManager.VerticalTeleportActivation);
            hangActivationLogic.Update(Brigade.BrigadeInputManager.Interaction, m_columnFormation);
            attackLogic.Update(Brigade.BrigadeInputManager.NormalAttack, Brigade.BrigadeInputManager.CannonAttack, m_columnFormation);
            mechanismActivationLogic.Update(Brigade.BrigadeInputManager.Interaction);
            magicActivationLogic.Update(Brigade.BrigadeInputManager.Interaction);
            timeBendingActivationLogic.Update(Brigade.BrigadeInputManager.Interaction);
            bersekerActivationLogic.Update(Brigade.BrigadeInputManager.BersekerActivation);
            mermanSongLogic.Update(Brigade.BrigadeInputManager.MermanSongActivation);
        }

        /// <summary>
        /// The base StartController of the next controller receives this jump state through its out
        /// parameter.
        /// </summary>
        public void ExtractControllerState(out CharacterControllerState controllerState)
        {
            jumpLogic.SaveState(out controllerState);
        }

        /// <summary>
        /// Called from the base StartController only when switching from another controller. Only
        /// the jump logic consumes the handed-over state; the run logic gets the formation, and the
        /// rest reset with no arguments.
        /// </summary>
        protected override void ResetController(ref CharacterControllerState controllerState)
        {
            jumpLogic.ResetLogic(m_columnFormation, ref controllerState);
            runLogic.ResetLogic(m_columnFormation);
            glideActivationLogic.ResetLogic();
            hangActivationLogic.ResetLogic();
            teleportLogic.ResetLogic();
            mechanismActivationLogic.ResetLogic();
            magicActivationLogic.ResetLogic();
            timeBendingActivationLogic.ResetLogic();
            bersekerActivationLogic.ResetLogic();
            mermanSongLogic.ResetLogic();
        }

        /// <summary>
        /// Hides the empty base EndController instead of overriding it. Calls through
        /// ICharacterController reach this version because the class lists that interface. Only the
        /// skill-game and berserker logics are ended here.
        /// </summary>
        public void EndController(List<Character> characterList)
        {
            mechanismActivationLogic.EndLogic();
            magicActivationLogic.EndLogic();
            timeBendingActivationLogic.EndLogic();
            bersekerActivationLogic.EndLogic();
        }
    }
}
