/*
 * Movie page that, when its exit animation ends, triggers the transition back to the game and
 * hides its root canvas, if either is assigned.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Storybook
{
    public class CutsceneViewController : MovieViewController
    {
        [SerializeField]
        private TriggerTransitionRule m_pauseToGameRule;
        [SerializeField]
        private Canvas m_rootCanvas;

        public override void EnterAnimationFinished()
        {
            base.EnterAnimationFinished();
        }
        public override void ExitAnimationFinished()
        {
            base.ExitAnimationFinished();
            // Runs only after the base exit handling has finished.
            if (m_pauseToGameRule != null)
                m_pauseToGameRule.Trigger();

            if (m_rootCanvas!=null)
                m_rootCanvas.gameObject.SetActive(false);


        }

    }
}
