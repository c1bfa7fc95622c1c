/*
 * Drives the in-game pause menu, which is built from a top tab bar and left and right page
 * selectors. Top-bar navigation stays off until the enter animation ends. Exiting is staged:
 * StartExitAnimation clears and locks both selectors, and Update waits until both covers are full
 * with no page. It then plays the top-bar and base exit animations, and the root canvas is hidden
 * when they finish. The exit dialog's answer decides which transition rule the animation callback
 * triggers. Pages chosen on the left recolor both borders.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class InGameMenuPage : ViewController
    {
        /// <summary>
        /// Pairs a page view with the border color used while it is selected on the left.
        /// </summary>
        [Serializable]
        public class ViewControllerColorBinding
        {
            [SerializeField] private ViewController m_view;
            [SerializeField] private Color m_color;

            public ViewController View { get { return m_view; } }
            public Color BindedColor { get { return m_color; } }
        }

        [SerializeField] private InGameTopMenu m_topBarSelector;
        [SerializeField] private InGameMenuLeftSelector m_leftSelector;
        [SerializeField] private InGameMenuRightSelector m_rightSelector;
        [SerializeField] private Canvas m_rootCanvas;
        [SerializeField] private TriggerTransitionRule m_pauseToGameRule;
        [SerializeField] private TriggerTransitionRule m_pauseToExitRule;
        [SerializeField] private InGameMenuBorderColor m_leftBorderColor;
        [SerializeField] private InGameMenuBorderColor m_rightBorderColor;
        [SerializeField] private List<ViewControllerColorBinding> m_viewToColorBinding = new List<ViewControllerColorBinding>();

        /// <summary>
        /// True from StartExitAnimation until both selectors are covered and empty; Update polls
        /// it.
        /// </summary>
        private bool m_exiting;
        /// <summary>
        /// Set by the exit dialog, then read and reset once by OnAnimationSwitchGameStateCallback.
        /// </summary>
        private bool m_exitGame;

        /// <summary>
        /// Pages are cleared before locking because a locked selector ignores SwitchPage; the base
        /// exit animation is started later from Update.
        /// </summary>
        public override void StartExitAnimation()
        {
            m_leftSelector.SwitchPage(EInGameMenuPageTypes.eNone, true);
            m_rightSelector.SwitchPage(EInGameMenuPageTypes.eNone, true);
            m_leftSelector.LockSelection();
            m_rightSelector.LockSelection();
            m_topBarSelector.SetNavigationActive(false);
            m_exiting = true;
        }

        public override void EnterAnimationFinished()
        {
            base.EnterAnimationFinished();
            m_topBarSelector.SetNavigationActive(true);
        }

        public override void ExitAnimationFinished()
        {
            base.ExitAnimationFinished();
            if (m_rootCanvas != null)
            {
                m_rootCanvas.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A confirmed exit fires the exit rule and resets the flag; otherwise, including after a
        /// canceled dialog, the back-to-game rule fires.
        /// </summary>
        public void OnAnimationSwitchGameStateCallback()
        {
            if (m_exitGame)
            {
                m_exitGame = false;
                if (m_pauseToExitRule != null)
                {
                    m_pauseToExitRule.Trigger();
                }
            }
            else if (m_pauseToGameRule != null)
            {
                m_pauseToGameRule.Trigger();
            }
        }

        public void OnDialogExitGameConfirmed()
        {
            m_exitGame = true;
            ExitView();
        }

        public void OnDialogExitGameCanceled()
        {
            m_exitGame = false;
            ExitView();
        }

        public void OnPagesFadeOutDone()
        {
            m_leftSelector.SwitchPage(EInGameMenuPageTypes.eNone, true);
            m_rightSelector.SwitchPage(EInGameMenuPageTypes.eNone, true);
        }

        protected override void OnExitView()
        {
            base.OnExitView();
            m_leftSelector.SwitchPage(EInGameMenuPageTypes.eNone, true);
            m_rightSelector.SwitchPage(EInGameMenuPageTypes.eNone, true);
        }

        /// <summary>
        /// Only the left selector's choice drives the border colors.
        /// </summary>
        private void Awake()
        {
            base.Awake();
            m_leftSelector.OnPageSelectedEvent += OnLeftPageSelected;
        }

        private void OnLeftPageSelected(ViewController view)
        {
            Color newColor = ViewToColor(view);
            if (m_leftBorderColor != null)
            {
                m_leftBorderColor.SetColor(newColor);
            }

            if (m_rightBorderColor != null)
            {
                m_rightBorderColor.SetColor(newColor);
            }
        }

        /// <summary>
        /// Undoes the locks from a previous exit and keeps navigation off until
        /// EnterAnimationFinished turns it on.
        /// </summary>
        private void OnEnable()
        {
            base.OnEnable();
            m_leftSelector.UnlockSelection();
            m_rightSelector.UnlockSelection();
            m_topBarSelector.SetNavigationActive(false);
            m_exiting = false;

            base.OnEnable();
        }

        private void Update()
        {
            // While a dialog is open, neither tab navigation nor the exit check runs, so a pending
            // exit waits for the dialog to close.
            if (DialogUI.HasDialogActive == false)
            {
                if (MyInputReader.GetButtonDown(30))
                {
                    m_topBarSelector.SelectNext();
                }
                else if (MyInputReader.GetButtonDown(29))
                {
                    m_topBarSelector.SelectPrev();
                }

                if (m_exiting)
                {
                    // Until both sides are covered with no page, each frame asks any open or
                    // opening cover to close. Clearing m_exiting makes the real exit start only
                    // once.
                    if (m_leftSelector.IsCoveredAndEmpty && m_rightSelector.IsCoveredAndEmpty)
                    {
                        m_exiting = false;
                        m_topBarSelector.DoExitAnimation();
                        base.StartExitAnimation();
                    }
                    else
                    {
                        m_leftSelector.ForceCoverToFull();
                        m_rightSelector.ForceCoverToFull();
                    }
                }
            }
        }

        /// <summary>
        /// The first binding whose view matches wins; a view with no binding gets white.
        /// </summary>
        private Color ViewToColor(ViewController view)
        {
            for (int i = 0; i < m_viewToColorBinding.Count; ++i)
            {
                var binding = m_viewToColorBinding[i];

                if (binding.View == view)
                {
                    return binding.BindedColor;
                }
            }

            return Color.white;
        }
    }
}
