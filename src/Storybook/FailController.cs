/*
 * Runs line-style running, jumping, glide activation, the fall-speed cap, a stuck solver and
 * standard attacks for one formation, all reading the brigade's shared input manager. The physics
 * logics run in a fixed order in FixedUpdateController, while the attack reads the normal attack
 * input in UpdateController. SetupController must run before any update, and it sizes the jump aid
 * before the jump logic is set up. A reset hands the incoming controller state to the jump logic
 * and resets glide activation.
 */
using UnityEngine;

namespace Storybook {
    //=========================================================================
    // This class container the controller of all strange logics
    //=========================================================================
    [System.Serializable]
    public class FailController : CharacterControllerWrapper, ICharacterController {

        /// <summary>
        /// Set up with the formation and stepped last in each fixed update.
        /// </summary>
        public StuckSolver stuckSolverLogic;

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
        public StandardAttack attackLogic = new StandardAttack();

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void SetupController(IFormation formation) {

            m_formation = formation;

            // Runs before SetupJumpLogic so the aid array is already allocated and filled.
            ConfigureJumpAid();
            jumpLogic.SetupJumpLogic(m_formation);
            glideActivationLogic.SetupGlideLogic(formation);
            stuckSolverLogic.SetupStuckSolver(formation);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void FixedUpdateController() {

            // Order per step: run, jump, glide activation, fall-speed cap, then the stuck solver.
            runLogic.FixedUpdate(Brigade.BrigadeInputManager.Horizontal, m_formation);
            jumpLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_formation);
            glideActivationLogic.FixedUpdate(Brigade.BrigadeInputManager.Jump, m_formation);
            maxFallSpeedLogic.FixedUpdate(m_formation);

            // Standard formation avatar logics FixedUpdate
            stuckSolverLogic.FixedUpdate(m_formation);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void UpdateController() {
            // The attack is driven every frame rather than per physics step.
            attackLogic.Update(Brigade.BrigadeInputManager.NormalAttack, m_formation);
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
            // An empty formation allocates no jump aid at all.
            if (charaCount > 0) {

                int lastCharaSlot = charaCount - 1;

                jumpLogic.AllocateJumpAid(charaCount);

                // With 4 characters this sets slots 1 and 2. With 1 or 2 characters no slot is
                // set, although the array is still allocated.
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

            // Glide activation is reset after the jump logic has taken the controller state.
            glideActivationLogic.ResetLogic();
        }
    }
}
