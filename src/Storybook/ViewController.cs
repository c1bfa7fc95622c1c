/*
 * Base view that tracks a four-step lifecycle: closed, entering, idle, exiting. It raises both C#
 * and UnityEvent callbacks when the enter and exit animations finish. Enabling starts the enter
 * phase and disabling returns to closed. EnterAnimationFinished and ExitAnimationFinished are
 * public and are not called within this class. ExitView starts the exit once, firing the
 * animator's Exit trigger, and subclasses override the virtual hooks.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Storybook
{
    [RequireComponent(typeof(Animator))]
    public class ViewController : MonoBehaviour
    {
        protected SoundComponentUI MySoundComponent { get { return m_soundComponent; } }

        InputReader m_inputReader;
        SoundComponentUI m_soundComponent;

        public Action OnEnterAnimationDone;
        public Action OnExitAnimationDone;
        public UnityEvent OnEnterAnimationDoneEvent;
        public UnityEvent OnExitAnimationDoneEvent;

        [SerializeField]
        Animator m_animator;
        public Animator MyAnimator { get { return m_animator; } }

        FlowPage m_flowPage;
        public FlowPage MyFlowPage { get { return m_flowPage; } set { m_flowPage = value; } }

        [SerializeField]
        EStatus m_status = EStatus.eClosed;

        public bool IsIdle { get { return m_status == EStatus.eIdle; } }
        public bool IsEntering { get { return m_status == EStatus.eEntering; } }
        public bool IsExiting { get { return m_status == EStatus.eExiting; } }
        public bool IsClosed { get { return m_status == EStatus.eClosed; } }

        protected InputReader MyInputReader { get { return m_inputReader; } }

        public enum EStatus
        {
            eClosed,
            eEntering,
            eIdle,
            eExiting,
        }

        protected void Awake()
        {
            // Falls back to the Animator on this object, which RequireComponent ensures is
            // present.
            if (m_animator == null)
            {
                m_animator = GetComponent<Animator>();
            }

            m_inputReader = InputReader.Instance;
            // Null when no SoundComponentUI is on the object; users such as ToggleItemUI check for
            // that.
            m_soundComponent = GetComponent<SoundComponentUI>();
        }

        protected void OnEnable()
        {
            StartEnterAnimation();
        }

        protected void OnDisable()
        {
            m_status = EStatus.eClosed;
        }

        public void ExitView()
        {
            // Ignored when closed or already exiting, so repeated calls don't re-run OnExitView or
            // fire the trigger again.
            if (!IsClosed && !IsExiting)
            {
                OnExitView();
                StartExitAnimation();
            }
        }

        protected virtual void OnExitView()
        {

        }

        public virtual void StartEnterAnimation()
        {
            m_status = EStatus.eEntering;
        }

        public virtual void EnterAnimationFinished()
        {
            m_status = EStatus.eIdle;
            OnEnterAnimationDone?.Invoke();
            OnEnterAnimationDoneEvent.Invoke();
        }
        public virtual void StartExitAnimation()
        {
            m_status = EStatus.eExiting;
            if (m_animator != null)
            {
                m_animator.SetTrigger("Exit");
            }
        }

        /// <summary>
        /// The status stays at exiting after this; only OnDisable sets it back to closed.
        /// </summary>
        public virtual void ExitAnimationFinished()
        {
            OnExitAnimationDone?.Invoke();
            OnExitAnimationDoneEvent.Invoke();
        }

        public virtual void EnableInput()
        {

        }

        public virtual void DisableInput()
        {

        }
    }
}
