/*
 * Tracks a page cover that an Animator moves between full (covering the page) and empty. ShowCover
 * and HideCover only set animator triggers. The state flags change, and the four events fire, only
 * when the ToFull/ToEmpty start and end methods are called. The cover begins as full and not
 * moving.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [RequireComponent(typeof(Animator))]
    public class InGameMenuPageCover : MonoBehaviour
    {
        public Action OnCoverEnter;
        public Action OnCoverEntered;
        public Action OnCoverExit;
        public Action OnCoverExited;

        [SerializeField] private Animator m_animator;

        private bool m_isFull = true;
        private bool m_isEmpty;
        private bool m_movingToFull;
        private bool m_movingToEmpty;

        public bool IsFull { get { return m_isFull; } }
        public bool IsEmpty { get { return m_isEmpty; } }
        public bool IsMovingToFull { get { return m_movingToFull; } }
        public bool IsMovingToEmpty { get { return m_movingToEmpty; } }

        private void Start()
        {
            if (m_animator == null)
            {
                m_animator = GetComponent<Animator>();
            }
        }

        /// <summary>
        /// Disabling marks the cover as full and still, so the selector's next switch swaps pages
        /// at once instead of waiting for a fade.
        /// </summary>
        private void OnDisable()
        {
            m_isFull = true;
            m_movingToFull = false;
            m_movingToEmpty = false;
        }

        /// <summary>
        /// The opposite trigger is reset so a fade to empty that is already queued cannot run after
        /// this request.
        /// </summary>
        public void ShowCover()
        {
            m_animator.ResetTrigger("FadeToEmpty");
            m_animator.SetTrigger("FadeToFull");
        }

        public void HideCover()
        {
            m_animator.ResetTrigger("FadeToFull");
            m_animator.SetTrigger("FadeToEmpty");
        }

        /// <summary>
        /// Leaving the empty state raises OnCoverEnter, which the selector uses to disable input on
        /// the page being covered.
        /// </summary>
        public void ToFullAnimationStart()
        {
            m_isEmpty = false;
            m_movingToFull = true;
            if (OnCoverEnter != null)
            {
                OnCoverEnter();
            };
        }

        public void ToFullAnimationEnded()
        {
            m_isFull = true;
            m_movingToFull = false;
            if (OnCoverEntered != null)
            {
                OnCoverEntered();
            };
        }

        public void ToEmptyAnimationStart()
        {
            m_isFull = false;
            m_movingToEmpty = true;
            if (OnCoverExit != null)
            {
                OnCoverExit();
            };
        }

        /// <summary>
        /// Only this method sets IsEmpty, which ForceCoverToFull and IsCurrentPageShowed depend on.
        /// </summary>
        public void ToEmptyAnimationEnded()
        {
            m_isFull = false;
            m_isEmpty = true;
            m_movingToEmpty = false;
            if (OnCoverExited != null)
            {
                OnCoverExited();
            };
        }
    }
}
