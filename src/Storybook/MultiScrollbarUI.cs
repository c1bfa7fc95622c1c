/*
 * Manages a set of scrollbars of which at most one is shown, chosen by index, along with optional
 * blinker objects. SetValue writes the same size to every scrollbar unless the value is frozen, so
 * switching the shown bar keeps the displayed amount. The hidden flag keeps SetActiveBar from
 * showing anything until ShowBar clears it. FreezeValue and UnfreezeValue let an animation hold
 * the value still, as ScrollBarUpgradeAnimationHandler does while an upgrade plays.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Storybook
{
    public class MultiScrollbarUI : MonoBehaviour
    {
        [SerializeField]
        private List<Scrollbar> m_scrollbars;
        [SerializeField]
        private List<GameObject> m_blinkers;
        [SerializeField]
        private int m_idx;
        [SerializeField]
        private bool m_freezed;
        [SerializeField]
        private bool m_hidden;

        /// <summary>
        /// Turns everything off first, then shows only the requested bar; the index is kept even
        /// while hidden so ShowBar can restore it.
        /// </summary>
        public void SetActiveBar(int idx)
        {
            m_idx = idx;
            DisableAll();
            if(!m_hidden)
            {
                m_scrollbars[idx].gameObject.SetActive(true);
            }
        }

        public void HideBar()
        {
            m_hidden = true;
            DisableAll();
        }

        /// <summary>
        /// Activates the remembered bar without turning the others off first.
        /// </summary>
        public void ShowBar()
        {
            m_hidden = false;            
            m_scrollbars[m_idx].gameObject.SetActive(true);
        }

        public void FreezeValue()
        {
            m_freezed = true;
        }

        public void UnfreezeValue()
        {
            m_freezed = false;
        }
        
        public bool IsFreezed
        {
            get {return m_freezed;}
        }

        /// <summary>
        /// Every bar gets the value, not just the visible one; calls made while frozen are dropped,
        /// not queued.
        /// </summary>
        public void SetValue(float val)
        {
            if(!m_freezed)
            {
                for(int i=0;i<m_scrollbars.Count;++i)
                {
                    m_scrollbars[i].size = val;
                }                
            }
        }

        /// <summary>
        /// Blinkers are indexed alongside scrollbars, and having fewer blinkers than bars is
        /// allowed.
        /// </summary>
        private void DisableAll()
        {
            for(int i=0;i<m_scrollbars.Count;++i)
            {
                m_scrollbars[i].gameObject.SetActive(false);
                if(m_blinkers.Count > i)
                {
                    m_blinkers[i].SetActive(false);            
                }
            }
        }

        /// <summary>
        /// Toggles every blinker, whichever bar is active.
        /// </summary>
        internal void Blink(bool v)
        {
            for(int i=0;i<m_blinkers.Count;++i)
            {
                m_blinkers[i].SetActive(v);            
            }
        }
    }
}
