/*
 * Runs an endlessly scrolling credits list from a fixed pool of CreditsItem objects. OnEnable
 * deactivates the pool and seeds the first entry. Each Update moves every visible item up, then
 * UpdateViewList recycles items that have left the top and fills the bottom with the next entries.
 * When filling passes the last entry it wraps to the first and raises loopPointReached. The
 * entries come from a CreditsUI_DB chosen from the game's in-game credits type. The pool size caps
 * how many items can be on screen at once.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Events;

namespace Storybook
{
    public class CreditsUI : MonoBehaviour
    {
        /// <summary>
        /// eTop places the first item at y 0, the panel's top edge; eBottom places it one panel
        /// height lower, so the credits scroll in from below.
        /// </summary>
        public enum EStartPosition
        {
            eTop,
            eBottom,
        };
        [SerializeField]
        private EStartPosition m_startPos = EStartPosition.eTop;
        /// <summary>
        /// Raised each time filling wraps back to entry 0.
        /// </summary>
        [SerializeField]
        private UnityEvent loopPointReached;
        /// <summary>
        /// Anchored-position units added per second of Time.deltaTime.
        /// </summary>
        [SerializeField]
        private float autoscrollSpeed = 1f;
        /// <summary>
        /// Inactive items wait here, and items move between this list and m_itemsInView, so the
        /// total number stays fixed.
        /// </summary>
        [SerializeField]
        private List<CreditsItem> m_poolItemsList = new List<CreditsItem>();
        /// <summary>
        /// Kept in order from top to bottom: removal checks only from the front, and filling
        /// continues from the last element.
        /// </summary>
        private List<CreditsItem> m_itemsInView = new List<CreditsItem>();
        private int m_currentIndex = 0;

        private void OnEnable()
        {
            m_currentIndex = 0;
            DisableAllInPool();
            UpdateViewList();
        }

        /// <summary>
        /// Returns every visible item to the pool, so the next OnEnable starts with the full pool
        /// again.
        /// </summary>
        private void OnDisable()
        {
            while(m_itemsInView.Count > 0)
            {
                m_poolItemsList.Add(m_itemsInView[m_itemsInView.Count - 1]);
                m_itemsInView[m_itemsInView.Count - 1].gameObject.SetActive(false);
                m_itemsInView.RemoveAt(m_itemsInView.Count-1);
            }
        }

        private void DisableAllInPool()
        {
            for(int i=0;i < m_poolItemsList.Count;++i)
            {
                m_poolItemsList[i].gameObject.SetActive(false);
            }
        }

        private void Update()
        {
            // UpdateViewList reads its data from MenuDB, so nothing moves until MenuDB exists.
            if(MenuDB.Instance == null)
            {
                return;
            }

            float screenHeight = (transform as RectTransform).sizeDelta.y;
            for(int i=0;i<m_itemsInView.Count;++i)
            {
                RectTransform itemRT = m_itemsInView[i].transform as RectTransform;
                Vector2 pos = itemRT.anchoredPosition;
                pos.y += autoscrollSpeed * Time.deltaTime;
                itemRT.anchoredPosition = pos;
            }

            UpdateViewList();
        }

        private void UpdateViewList()
        {
            CreditsUI_DB db = null;
            // REAL selects the real credits data and FAKE selects the fake credits data.
            InGameCreditsType inGameCredits = GameDB.Instance.inGameCredits.InGameCreditsType;
            switch(inGameCredits)
            {
            case InGameCreditsType.REAL: db = MenuDB.Instance.CreditsUI; break;
            case InGameCreditsType.FAKE: db = MenuDB.Instance.FakeCreditsUI; break;
            }

            // Seeds the list with entry 0 at the configured start position when nothing is
            // visible.
            if(m_itemsInView.Count == 0)
            {
                CreditsItem item = AddViewElement();
                if(item != null)
                {
                    item.SetFontSize(db.Entries[0].FontSize);
                    item.SetBold(db.Entries[0].Bold);
                    item.SetText(db.Entries[0].TextId,db.Entries[0].IsVersionNumber);
                    item.DataIdx = 0;

                    RectTransform rt = item.transform as RectTransform;
                    Vector2 pos = rt.anchoredPosition;
                    if(m_startPos == EStartPosition.eTop)
                    {
                        pos.y = 0;
                    }
                    else if(m_startPos == EStartPosition.eBottom)
                    {
                        Vector2 screenSize = (transform as RectTransform).sizeDelta;
                        pos.y = -screenSize.y;
                    }
                    rt.anchoredPosition = pos;
                }
            }

            //clear out of view items
            for(int i=0;i<m_itemsInView.Count;)
            {
                RectTransform rt = m_itemsInView[i].transform as RectTransform;
                Vector2 pos = rt.anchoredPosition;
                // An item leaves once its bottom edge, y minus Height, is above the panel top. For
                // example, y 50 with Height 40 gives 10 > 0, so it is recycled. The loop stops at
                // the first item still visible because the items are ordered top to bottom.
                if(pos.y-m_itemsInView[i].Height > 0)
                {
                    m_poolItemsList.Add(m_itemsInView[i]);
                    m_itemsInView[i].gameObject.SetActive(false);
                    m_itemsInView.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }            

            //fill in lists
            RectTransform poolRT = transform as RectTransform;
            // The lowest visible item anchors the fill loop.
            CreditsItem prevItem = m_itemsInView[m_itemsInView.Count-1];
            RectTransform prevItemRT = prevItem.transform as RectTransform;
            // Keeps adding while the lowest item's bottom is above the panel's bottom. With a
            // panel height of 600 and the last item at y -500 with Height 80, the bottom is -580 >
            // -600, so another item goes at y -580.
            while(prevItemRT.anchoredPosition.y-prevItem.Height > -poolRT.sizeDelta.y)
            {
                CreditsItem item = AddViewElement();
                if(item != null)
                {
                    RectTransform itemRT = item.transform as RectTransform;

                    // Wraps around, e.g. with 10 entries the entry after index 9 is index 0.
                    int nextIdx = prevItem.DataIdx+1 >= db.Entries.Count ? 0 : prevItem.DataIdx+1;
                    if (nextIdx == 0)
                    {
                        loopPointReached.Invoke();
                    }

                    item.SetFontSize(db.Entries[nextIdx].FontSize);
                    item.SetBold(db.Entries[nextIdx].Bold);
                    item.SetText(db.Entries[nextIdx].TextId,db.Entries[nextIdx].IsVersionNumber);
                    item.DataIdx = nextIdx;

                    Vector2 pos = itemRT.anchoredPosition;
                    Vector2 prevPos = prevItemRT.anchoredPosition;
                    pos.y = prevPos.y - prevItem.Height;
                    itemRT.anchoredPosition = pos;

                    prevItem = item;
                    prevItemRT = itemRT;
                }
                else
                {
                    // The pool is exhausted, so filling stops for this frame.
                    break;
                }
            }
        }

        /// <summary>
        /// Takes the item at the end of the pool, activates it and appends it to the view list;
        /// returns null when the pool is empty.
        /// </summary>
        private CreditsItem AddViewElement()
        {
            if(m_poolItemsList.Count > 0)
            {
                CreditsItem result = m_poolItemsList[m_poolItemsList.Count-1];
                m_poolItemsList.RemoveAt(m_poolItemsList.Count-1);
                result.gameObject.SetActive(true);
                m_itemsInView.Add(result);
                return result;
            }

            return null;
        }
    }
}
