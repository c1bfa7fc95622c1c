/*
 * Drives a page flow through a PlayMaker state machine on the same object. On Awake, when enabled,
 * it deactivates every FlowPage under it and leaves the FSM to turn pages on. Pages and other
 * callers advance the flow by sending named events to the FSM.
 */
using UnityEngine;

namespace Storybook
{
    [RequireComponent(typeof(PlayMakerFSM))]
    public class FlowManager : MonoBehaviour
    {
        //-----------------------------------------------------
        [SerializeField]
        private PlayMakerFSM m_fsm = null;
        //-----------------------------------------------------
        [SerializeField]
        private bool m_enabled = true;
        //-----------------------------------------------------
        public PlayMakerFSM myFSM { get { return m_fsm; } }
        //-----------------------------------------------------
        private void Awake()
        {
            m_fsm = GetComponent<PlayMakerFSM>();

            // With m_enabled off, child pages keep whatever active state they had in the scene.
            if (m_enabled)
            {
                FlowPage[] pages = GetComponentsInChildren<FlowPage>();
                foreach (var page in pages)
                    page.gameObject.SetActive(false);
            }
        }
        //-----------------------------------------------------
        public void ProceedTransition()
        {
            // ToNextPage is the event a FlowPage sends when it has no exit transition of its own
            // set.
            MakeTransition("ToNextPage");
        }
        //-----------------------------------------------------
        public void MakeTransition(string transition)
        {
            m_fsm.SendEvent(transition);
        }
        //-----------------------------------------------------
    }

}
