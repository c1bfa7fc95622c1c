using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// A menu item with a "new" marker and a lock marker. The lock flag can change without
    /// touching the icon (updateIcon false), so an unlock can be played on the animator instead.
    /// </summary>
    public class NewLockableItemUI : ItemUI
    {
        [SerializeField]
        private GameObject m_newMarker = null;
        [SerializeField]
        private GameObject m_lockMarker = null;
        [SerializeField]
        private Animator m_animator = null;

        private bool m_isNew = false;
        private bool m_isLocked = false;
        private bool m_newMarkerFreezed = false;

        public bool IsLocked
        {
            get { return m_isLocked; }
        }

        /// <summary>
        /// While frozen, deselecting the item leaves its "new" marker as it is.
        /// </summary>
        protected bool IsNewMarkerFreezed
        {
            get { return m_newMarkerFreezed; }
        }

        public override void FreezeNewMarker()
        {
            m_newMarkerFreezed = true;
        }

        public override void UnfreezeNewMarker()
        {
            m_newMarkerFreezed = false;
        }

        public void OnEnable()
        {
            // The markers show the flags set while the item was hidden.
            ShowNewMarker();
            ShowLockMarker();
        }

        public void SetNew()
        {
            m_isNew = true;
            ShowNewMarker();
        }

        public void SetOld()
        {
            m_isNew = false;
            ShowNewMarker();
        }

        public void SetLocked(bool updateIcon)
        {
            m_isLocked = true;
            if (updateIcon)
            {
                ShowLockMarker();
                OnSetLocked();
            }
        }

        public void SetUnlocked(bool updateIcon)
        {
            m_isLocked = false;
            if (updateIcon)
            {
                ShowLockMarker();
                OnSetUnlocked();
            }
        }

        /// <summary>
        /// Plays the unlock on the animator and leaves the item in its unlocked look.
        /// </summary>
        protected void SetUnlockedOnAnimator()
        {
            m_isLocked = false;
            if (m_animator != null)
            {
                // The animator needs a trigger parameter named "Unlock".
                m_animator.SetTrigger("Unlock");
            }
            ShowLockMarker();
            OnSetUnlocked();
        }

        protected virtual void OnSetLocked()
        {
        }

        protected virtual void OnSetUnlocked()
        {
        }

        private void ShowNewMarker()
        {
            if (m_newMarker != null)
            {
                m_newMarker.SetActive(m_isNew);
            }
        }

        private void ShowLockMarker()
        {
            if (m_lockMarker != null)
            {
                m_lockMarker.SetActive(m_isLocked);
            }
        }
    }
}
