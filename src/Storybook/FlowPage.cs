/*
 * Runs one page of a flow: once its view controller's exit animation finishes, it tells the parent
 * FlowManager which transition to fire. The page can exit on its own after a countdown. The
 * countdown is taken from m_autoProceedDeltaTime each time the page is enabled, or from a time set
 * by CallExitAnimation. The countdown calls ExitView once. The exit-done callback then sends the
 * stored ExitTransition if one is set, otherwise the next-page event.
 */
using UnityEngine;
using UnityEngine.Events;
namespace Storybook
{
    [RequireComponent(typeof(ViewController))]
    public class FlowPage : MonoBehaviour
    {
        //-----------------------------------------------------
        [SerializeField]
        private ViewController m_viewController = null;
        //-----------------------------------------------------
        [SerializeField]
        private FlowManager m_flowManager = null;
        //-----------------------------------------------------
        [Tooltip("Autoproceed after time in seconds, disabled if 0")]
        [SerializeField]
        private float m_autoProceedDeltaTime = 0f;
        //-----------------------------------------------------
        private float m_currentTime = 0f;
        //-----------------------------------------------------        
        private bool m_prooceedCalled = false;
        //-----------------------------------------------------
        private string m_exitTransition = null;
        /// <summary>
        /// Set before the page exits to fire a named FSM event instead of ToNextPage. It is cleared
        /// once used.
        /// </summary>
        public string ExitTransition { get { return m_exitTransition; } set { m_exitTransition = value; } }
        //-----------------------------------------------------
        private float m_exitAfterTime = 0f; // exit wait time to override given in Editor
        //-----------------------------------------------------
        public void CallExitAnimation(float waitTime)
        {
            // A positive waitTime restarts the countdown from zero, and zero or less stops it.
            // m_prooceedCalled is not reset here, so after one timed exit no second ExitView
            // happens until the page is re-enabled.
            m_exitAfterTime = waitTime;
            m_currentTime = 0f;
        }
        //-----------------------------------------------------
        private void Awake()
        {
            if (m_flowManager == null)
                m_flowManager = GetComponentInParent<FlowManager>();

            if( m_viewController == null)
            {
                m_viewController = GetComponent<ViewController>();
                m_viewController.MyFlowPage = this;
            }

            // Removing each handler before adding it keeps a single subscription on the
            // controller.
            m_viewController.OnEnterAnimationDone -= OnEnterAnimationFinished;
            m_viewController.OnEnterAnimationDone += OnEnterAnimationFinished;

            m_viewController.OnExitAnimationDone -= OnExitAnimationFinished;
            m_viewController.OnExitAnimationDone += OnExitAnimationFinished;
        }
        //-----------------------------------------------------
        private void OnEnable()
        {
            // Each activation restarts the auto-proceed countdown, and a value of 0 keeps it off.
            // Example: with 3, ExitView runs on the first frame after more than 3 seconds of
            // enabled time.
            m_exitAfterTime = m_autoProceedDeltaTime;
            m_currentTime = 0f;
            m_prooceedCalled = false;
        }
        //-----------------------------------------------------
        private void Update()
        {
            if( m_exitAfterTime > 0f)
            {
                m_currentTime += Time.deltaTime;
                // The strict comparison together with the flag makes ExitView run once per
                // countdown, on the first frame the elapsed time passes the limit.
                if( m_currentTime > m_exitAfterTime && !m_prooceedCalled)
                {
                    m_viewController.ExitView();
                    m_prooceedCalled = true;
                }
            }
        }
        //-----------------------------------------------------
        private void OnEnterAnimationFinished()
        {
            // called after display method animation is finished        
        }
        //-----------------------------------------------------
        private void OnExitAnimationFinished()
        {
            // called after dismiss method animation is finished    
            if(m_exitTransition != null)
            {
                // The override is consumed here, so a later exit falls back to ProceedTransition
                // unless a new one is set.
                m_flowManager.MakeTransition(m_exitTransition);
                m_exitTransition = null;
            }
            else
            {
                m_flowManager.ProceedTransition();
            }
        }
        //-----------------------------------------------------

    }
}
