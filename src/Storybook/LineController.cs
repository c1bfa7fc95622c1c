/*
 * Main controller for the line formation, gathering run, jump, glide and attack logics plus
 * abilities: teleport, dash, pull-push, three skill-game activations, berseker and merman song.
 * SetupController wires each logic to the formation, and FixedUpdateController steps movement,
 * jump, glide and the fall-speed cap. UpdateController gives each logic its own brigade input
 * every frame. ResetController resets the jump state and most logics, and EndController forces the
 * end of abilities that cannot be interrupted directly.
 */
using UnityEngine;

namespace Storybook {
    //=========================================================================
    // This class container the controller of all strange logics
    //=========================================================================
    [System.Serializable]
    public class LineController : CharacterControllerWrapper, ICharacterController {

        public DashLogic dashLogic;
        public PullPushActivationLogic pullPushLogic;
        public TeleportLogic teleportLogic;
        /// <summary>
        /// Three instances of the same type, each set up, updated, reset and ended separately.
        /// </summary>
        public SkillGameActivationLogic mechanismActivationLogic;
        public SkillGameActivationLogic magicActivationLogic;
        public SkillGameActivationLogic timeBendingActivationLogic;
        /// <summary>
        /// Its Update starts berseker mode only when the brigade is not already in it and the
        /// berseker special can be used.
        /// </summary>
        public BersekerActivationLogic bersekerActivationLogic;
        public MermanSongLogic mermanSongLogic;

        /// <summary>
        /// Jump aid given to every slot except the first and the last.
        /// </summary>
        public float centralJumpAid;

        // Reference to formation
        [System.NonSerialized]
        private IFormation m_formation;

        public JumpLogic jumpLogic = new JumpLogic();
        public GlideActivationLogic glideActivationLogic = new GlideActivationLogic();
        public LineRunLogic runLogic = new LineRunLogic();
        public LineAttack attackLogic = new LineAttack();

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void SetupController(IFormation formation) {

            m_formation = formation;

            // Runs before SetupJumpLogic so the aid array is already allocated and filled.
            ConfigureJumpAid();
            jumpLogic.SetupJumpLogic(m_formation);
            glideActivationLogic.SetupGlideLogic(formation);
            // Prepares the attack logic, which receives both the normal and the cannon attack
            // input in UpdateController.
            attackLogic.SetupLineAttack();

            // Standard formation avatar logics setup
            dashLogic.SetupDashLogic(formation);
            pullPushLogic.SetupPullPushLogic(formation);
            teleportLogic.SetupTeleportLogic(formation);
            mechanismActivationLogic.SetupSkillGameLogic(formation);
            magicActivationLogic.SetupSkillGameLogic(formation);
            timeBendingActivationLogic.SetupSkillGameLogic(formation);
            // Also adds the berseker special to the formation's special list and, when a
            // SpecialManager exists, looks up the berseker character id.
            bersekerActivationLogic.SetupBersekerLogic(formation);
            mermanSongLogic.SetupMermanSongLogic(formation);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void FixedUpdateController() {

            // Order per step: run, jump, glide activation, then the fall-speed cap.
            runLogic.FixedUpdate(Brigade.BrigadeInputManager.Horizontal, m_formation);
            jumpLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_formation);
            glideActivationLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_formation);
            maxFallSpeedLogic.FixedUpdate(m_formation);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void UpdateController() {

            // Update attack logic
            attackLogic.Update(
                Brigade.BrigadeInputManager.NormalAttack,
                Brigade.BrigadeInputManager.CannonAttack,
                m_formation);

            // Standard formation avatar logics update
            teleportLogic.Update(
                Brigade.BrigadeInputManager.HorizontalTeleportActivation,
                Brigade.BrigadeInputManager.VerticalTeleportActivation);
            
            // Dash reads the horizontal axis as well as its own activation input.
            dashLogic.Update(
                Brigade.BrigadeInputManager.Horizontal,
                Brigade.BrigadeInputManager.DashActivation);
           
            pullPushLogic.Update(
                Brigade.BrigadeInputManager.PullPushActivation,
                m_formation);
          
            // All three skill-game logics receive the same Interaction input, in this order.
            mechanismActivationLogic.Update(
                 Brigade.BrigadeInputManager.Interaction);

            magicActivationLogic.Update(
                 Brigade.BrigadeInputManager.Interaction);

            timeBendingActivationLogic.Update(
                 Brigade.BrigadeInputManager.Interaction);

            // Once berseker starts, its character's formation module is flagged and berseker event
            // listeners are notified.
            bersekerActivationLogic.Update(
                 Brigade.BrigadeInputManager.BersekerActivation);

            mermanSongLogic.Update(
                Brigade.BrigadeInputManager.MermanSongActivation);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void ExtractControllerState(out CharacterControllerState controllerState) {

            // Fill the controller state
            jumpLogic.SaveState(out controllerState);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        private void ConfigureJumpAid() {
            int charaCount = m_formation.GetCharacterCount();
            if (charaCount > 0) {

                int lastCharaSlot = charaCount - 1;

                jumpLogic.AllocateJumpAid(charaCount);

                // With 4 characters this sets slots 1 and 2; with 1 or 2 characters no slot is
                // set.
                for (int i = 1; i < lastCharaSlot; ++i) {
                    jumpLogic.SetJumpAid(i, centralJumpAid);
                }
            }
        }

       //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        protected override void ResetController(ref CharacterControllerState controllerState) {
            // Apply controller state
            jumpLogic.ResetLogic(m_formation, ref controllerState);

            glideActivationLogic.ResetLogic();

            // Ability logics are reset after the jump state and glide activation.
            teleportLogic.ResetLogic();        
            dashLogic.ResetLogic();
           
            mechanismActivationLogic.ResetLogic();
            magicActivationLogic.ResetLogic();
            timeBendingActivationLogic.ResetLogic();
            // Berseker's ResetLogic has an empty body, so this call changes nothing.
            bersekerActivationLogic.ResetLogic();
            mermanSongLogic.ResetLogic();
        }

        //---------------------------------------------------------------------
        // We can use this function to perform some force quit tasks
        //---------------------------------------------------------------------
        public void EndController(System.Collections.Generic.List<Character> characterList) {

            // Force the end of special abilities which can't be directly interrupted
            // For example if the dash finishes while it's rotating a book it will be
            // blocked due to the strangeness of the overlapping
            dashLogic.EndLogic();
            pullPushLogic.EndLogic();
            mechanismActivationLogic.EndLogic();
            magicActivationLogic.EndLogic();
            timeBendingActivationLogic.EndLogic();
            // Berseker's EndLogic also has an empty body.
            bersekerActivationLogic.EndLogic();
        }
    }
}
