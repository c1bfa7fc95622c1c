using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// The tab bar of the in-game menu: moves its item selector one tab at a time and switches the
    /// left half to the page of the tab reached.
    /// </summary>
    public class InGameTopMenu : MonoBehaviour
    {
        [Serializable]
        public class ItemToPage
        {
            [SerializeField] private ItemUI m_item;
            [SerializeField] private EInGameMenuPageTypes m_pageType;

            public ItemUI Item { get { return m_item; } }
            public EInGameMenuPageTypes Type { get { return m_pageType; } }
        }

        [SerializeField] private ItemSelectorUI m_selector;
        [SerializeField] private InGameMenuLeftSelector m_leftSelector;
        [SerializeField] private List<ItemToPage> m_pages = new List<ItemToPage>();
        [SerializeField] private Animator m_animator;

        public void SetNavigationActive(bool active)
        {
            m_selector.SetNavigationActive(active);
        }

        public void SelectNext()
        {
            ItemUI previousItem = m_selector.CurrenItem;
            m_selector.SelectNext();
            OnItemChanged(previousItem);
        }

        public void SelectPrev()
        {
            ItemUI previousItem = m_selector.CurrenItem;
            m_selector.SelectPrev();
            OnItemChanged(previousItem);
        }

        public void DoExitAnimation()
        {
            if (m_animator != null)
            {
                // The animator needs a trigger parameter named "Exit".
                m_animator.SetTrigger("Exit");
            }
        }

        /// <summary>
        /// Nothing happens when the selection stayed (navigation off, or no tab that way); a tab
        /// with no page leaves the left half as it is.
        /// </summary>
        private void OnItemChanged(ItemUI previousItem)
        {
            ItemUI currentItem = m_selector.CurrenItem;
            if (currentItem == previousItem || m_leftSelector == null)
            {
                return;
            }

            ItemToPage itemToPage = m_pages.Find(a => a.Item == currentItem);
            if (itemToPage != null)
            {
                m_leftSelector.SwitchPage(itemToPage.Type);
            }
        }
    }
}
