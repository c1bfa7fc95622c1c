/*
 * Closes a credits modal by firing the Animator's "Exit" trigger at most once per enable. It calls
 * the m_onDisable callback whenever the component is disabled.
 */
using System;
using UnityEngine;

namespace Storybook
{
    public class CreditsUIModal : MonoBehaviour
    {
        [SerializeField]
        private Animator m_animator;
        public Action m_onDisable;
        /// <summary>
        /// Reset in OnEnable, so repeated Exit calls during one showing fire the trigger only once.
        /// </summary>
        private bool m_exitCalled = false;

        public void Exit()
        {
            if (!m_exitCalled)
            {
                m_exitCalled = true;
                m_animator.SetTrigger("Exit");
            }
        }

        void OnEnable()
        {
            m_exitCalled = false;
        }

        void OnDisable()
        {
            if(m_onDisable != null)
            {
                m_onDisable();
            }
        }
    }
}
