/*
 * Shows one page at a time from a type-to-page list, hiding each change behind an
 * InGameMenuPageCover. SwitchPage records the wanted type and switches either at once or after
 * m_waitBeforeUpdate seconds. The cover then closes; once it is full, the old page is deactivated,
 * the new one is activated, and the cover reopens unless no page was chosen. Cover events disable
 * input on the page being covered and enable it on the page being revealed. If another type was
 * requested in the meantime, the cover's exited event starts that switch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class InGameMenuPageSelector : MonoBehaviour
    {
        [Serializable]
        public class ItToPage
        {
            [SerializeField] private EInGameMenuPageTypes m_pageType;
            [SerializeField] private ViewController m_page;

            public EInGameMenuPageTypes Type { get { return m_pageType; } }
            public ViewController Page { get { return m_page; } }
        }

        public Action<ViewController> OnPageSelectedEvent;

        [SerializeField] private InGameMenuPageCover m_covePage;
        [SerializeField] private List<ItToPage> m_pages = new List<ItToPage>();
        [SerializeField] private float m_waitBeforeUpdate;
        [SerializeField] private EInGameMenuPageTypes m_defaultPage = EInGameMenuPageTypes.eNone;

        protected EInGameMenuPageTypes m_currentPageType = EInGameMenuPageTypes.eNone;
        private float m_currentTime;
        private bool m_locked;
        private ViewController m_currentPage;
        private bool m_newPagePending;
        private bool m_nextIsShowImmidiatly;
        private EInGameMenuPageTypes m_nextPageType = EInGameMenuPageTypes.eNone;

        /// <summary>
        /// True when the cover is fully closed and no page is current; the menu waits for this on
        /// both sides before exiting.
        /// </summary>
        public bool IsCoveredAndEmpty { get { return m_covePage.IsFull && m_currentPageType == EInGameMenuPageTypes.eNone; } }

        public bool IsCurrentPageShowed { get { return m_covePage.IsEmpty && m_currentPageType != EInGameMenuPageTypes.eNone; } }

        private void Awake()
        {
            // Removing before adding ensures no handler is subscribed twice.
            m_covePage.OnCoverEnter -= OnCoverEnter;
            m_covePage.OnCoverEnter += OnCoverEnter;

            m_covePage.OnCoverEntered -= OnCoverEntered;
            m_covePage.OnCoverEntered += OnCoverEntered;

            m_covePage.OnCoverExit -= OnCoverExit;
            m_covePage.OnCoverExit += OnCoverExit;

            m_covePage.OnCoverExited -= OnCoverExited;
            m_covePage.OnCoverExited += OnCoverExited;
        }

        /// <summary>
        /// Activates the cover object and switches straight to the default page if one is set; a
        /// locked selector ignores that switch.
        /// </summary>
        public void OnEnable()
        {
            m_covePage.gameObject.SetActive(true);
            m_nextIsShowImmidiatly = false;
            if (m_defaultPage != EInGameMenuPageTypes.eNone)
            {
                SwitchPage(m_defaultPage, true);
            }
        }

        /// <summary>
        /// One-shot: the next SwitchPage that is not blocked by the lock is immediate, and then the
        /// flag clears.
        /// </summary>
        public void NextSelectionIsImmediate()
        {
            m_nextIsShowImmidiatly = true;
        }

        public void LockSelection()
        {
            m_locked = true;
        }

        public void UnlockSelection()
        {
            m_locked = false;
        }

        /// <summary>
        /// Only starts closing a cover that is open or opening; a full or closing cover is left
        /// alone.
        /// </summary>
        public void ForceCoverToFull()
        {
            if (m_covePage.IsEmpty || m_covePage.IsMovingToEmpty)
            {
                ShowCover();
            }
        }

        /// <summary>
        /// OnSwitchPage sees every accepted request before any change, even delayed ones. A second
        /// call during the delay replaces the requested type and restarts the timer.
        /// </summary>
        public void SwitchPage(EInGameMenuPageTypes page, bool showImmidiatly = false)
        {
            if (m_locked)
            {
                return;
            }

            m_nextPageType = page;
            OnSwitchPage(m_nextPageType);
            if (showImmidiatly || m_nextIsShowImmidiatly)
            {
                m_nextIsShowImmidiatly = false;
                DoPageSwitch();
            }
            else
            {
                m_newPagePending = true;
                m_currentTime = 0;
            }
        }

        private void Update()
        {
            if (m_newPagePending)
            {
                // Example: with m_waitBeforeUpdate 0.3, the switch runs on the first frame where
                // the summed frame time reaches 0.3 s.
                m_currentTime += Time.deltaTime;
                if (m_currentTime >= m_waitBeforeUpdate)
                {
                    m_newPagePending = false;
                    DoPageSwitch();
                }
            }
        }

        /// <summary>
        /// If the cover is already full, pages are swapped now; if it is closing, its full event
        /// will swap them; if it is open or opening, it starts closing.
        /// </summary>
        private void DoPageSwitch()
        {
            if (m_covePage.IsFull)
            {
                OnCoverEntered();
            }
            else if (!m_covePage.IsMovingToFull)
            {
                ShowCover();
            }
        }

        private void ShowCover()
        {
            m_covePage.ShowCover();
        }

        private void HideCover()
        {
            m_covePage.HideCover();
        }

        private void OnCoverEnter()
        {
            if (m_currentPage != null)
            {
                m_currentPage.DisableInput();
            }
        }

        /// <summary>
        /// The requested type is applied here, so any pending delayed switch is cleared. With no
        /// page chosen the cover stays closed, which is what IsCoveredAndEmpty reports.
        /// </summary>
        private void OnCoverEntered()
        {
            ExitCurrentPage();
            EnterNewPage();

            m_newPagePending = false;
            m_currentTime = 0;

            if (m_currentPageType != EInGameMenuPageTypes.eNone)
            {
                HideCover();
            }
        }

        private void OnCoverExit()
        {
            if (m_currentPage != null)
            {
                m_currentPage.EnableInput();
            }
        }

        /// <summary>
        /// Example: page A was entered, but SwitchPage(B) changed the requested type while the
        /// cover was opening; when opening finishes, B is switched to at once.
        /// </summary>
        private void OnCoverExited()
        {
            if (m_currentPageType != m_nextPageType)
            {
                SwitchPage(m_nextPageType, true);
            }
        }

        public void ExitCurrentPage()
        {
            if (m_currentPage != null)
            {
                m_currentPage.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A type missing from the list leaves m_currentPage and m_currentPageType unchanged. The
        /// selected event is raised before the page object is activated.
        /// </summary>
        public void EnterNewPage()
        {
            if (m_nextPageType == EInGameMenuPageTypes.eNone)
            {
                m_currentPage = null;
                m_currentPageType = EInGameMenuPageTypes.eNone;
            }
            else
            {
                ItToPage itToPage = m_pages.Find(a => a.Type == m_nextPageType);
                if (itToPage != null)
                {
                    m_currentPage = itToPage.Page;
                    m_currentPageType = m_nextPageType;
                    OnPageSelected(itToPage.Page);
                    itToPage.Page.gameObject.SetActive(true);
                }
            }
        }

        protected virtual void OnPageSelected(ViewController page)
        {
            if (OnPageSelectedEvent != null)
            {
                OnPageSelectedEvent(page);
            }
        }

        /// <summary>
        /// Hook for subclasses, called with each accepted request; the base does nothing.
        /// </summary>
        protected virtual void OnSwitchPage(EInGameMenuPageTypes m_nextPageType)
        {
        }
    }
}
