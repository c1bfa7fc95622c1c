/*
 * Invokes an Inspector-assigned UnityEvent on each frame the configured input action is first
 * pressed.
 */
using Rewired;
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    public class InputListenerUI : MonoBehaviour
    {
        //-----------------------------------------------------
        [SerializeField]
        private string m_inputBtn;
        //-----------------------------------------------------
        [SerializeField]
        [ActionIdProperty(typeof(InputConsts.Action))]
        private int m_action;
        //-----------------------------------------------------
        [SerializeField]
        private UnityEvent m_evnt = null;
        //-----------------------------------------------------
        private void Update()
        {
            // GetButtonDown is true only on the frame the press begins, so holding the button does
            // not repeat the event.
            if (InputReader.Instance.GetButtonDown(m_action))
                m_evnt.Invoke();
        }
        //-----------------------------------------------------

    }

}
