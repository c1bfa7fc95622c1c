/*
 * Glide controller. Each fixed step passes the horizontal input to the glide fly-run logic and
 * then applies the max fall speed. A reset calls the logic's vertical stop on the cached
 * formation.
 */
namespace Storybook {

    [System.Serializable]
    public class GlideController : CharacterControllerWrapper, ICharacterController {

        // Reference to formation
        [System.NonSerialized]
        private GlideFormation m_glideFormation;

        public GlideFlyRunLogic glideFlyRunLogic = new GlideFlyRunLogic();

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void SetupController(IFormation formation) {

            // Cache reference to glide formation
            m_glideFormation = formation as GlideFormation;

        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void FixedUpdateController() {

            // Movement logic runs before the fall-speed cap on each step.
            glideFlyRunLogic.FixedUpdate(Brigade.BrigadeInputManager.Horizontal, m_glideFormation);
            maxFallSpeedLogic.FixedUpdate(m_glideFormation);
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void UpdateController() {

        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        public void ExtractControllerState(out CharacterControllerState controllerState) {

            // Fill the controller state
            controllerState.jumpHasBeenReleased = false;
            // Unlike the dash, comet and hang controllers, this one reports the jump as not
            // released, together with a zero timer and no double jump.
            controllerState.jumpInputTimer = 0.0f;
            controllerState.canDoubleJump = false;
        }

        //---------------------------------------------------------------------
        //---------------------------------------------------------------------
        protected override void ResetController(ref CharacterControllerState controllerState) {

            // Invoke logic vertical stop
            glideFlyRunLogic.VerticalStop(m_glideFormation);
        }
    }
}
