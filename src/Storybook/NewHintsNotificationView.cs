/*
 * Timed notification with no content of its own. Enabling clears any pending Exit trigger and
 * starts the inherited exit countdown, which is held while the game is paused.
 */
using UnityEngine;

namespace Storybook
{
    public class NewHintsNotificationView : ViewWithExitTimeController
    {
        private PausableObject			m_pausableObject  = new PausableObject();

        void OnEnable ()
        {
            // The animator may be absent, so it is checked before each use in this class.
            if (MyAnimator != null)
                MyAnimator.ResetTrigger ("Exit");

            base.OnEnable ();

            m_pausableObject.SubscribeToGamePauseEvent ();
        }
				
        void OnDisable ()
        {
            base.OnDisable ();
            m_pausableObject.UnsubscribeFromGamePauseEvent ();
        }
		
        protected void Update ()
        {
            if (m_pausableObject.IsPaused)
                PauseTime ();
            else
                UnpauseTime ();

            base.Update ();
        }
		
        /// <summary>
        /// Clears the Exit trigger and the timer before deactivating, so a later enable does not
        /// exit at once.
        /// </summary>
        internal void ForceDisable ()
        {

            if (MyAnimator != null)
                MyAnimator.ResetTrigger ("Exit");

            ResetExit ();
            gameObject.SetActive (false);
        }
	
    }
}
