/*
 * Page controller for the credits. It hides its root canvas when the exit animation ends. An
 * animation callback raises a serialized event and then fires the transition rule back to the
 * game, when one is assigned.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Storybook
{
    public class CreditsPage : ViewController
    {
        [SerializeField]
        public UnityEvent OnAnimationSwitchEvent;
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


            // Hides the whole canvas only after the exit animation has finished.
            if (m_rootCanvas != null)
                m_rootCanvas.gameObject.SetActive(false);


        }

        public void OnAnimationSwitchGameStateCallback()
        {
            // The event is raised before the transition rule is triggered.
            OnAnimationSwitchEvent.Invoke();
            if (m_pauseToGameRule != null)
                m_pauseToGameRule.Trigger();
        }

    }
}
