namespace Storybook
{
    /// <summary>
    /// The right half of the in-game menu. Besides plain pages it shows the details of the item
    /// picked on the left: the details page is filled in while the cover hides it.
    /// </summary>
    public class InGameMenuRightSelector : InGameMenuPageSelector
    {
        private EInGameMenuItemType m_itemType = EInGameMenuItemType.eInvalid;
        private ObjectId m_itemId;

        /// <summary>
        /// Switches to the details page for the item; as with SwitchPage, a quick run of calls
        /// loads only the last item.
        /// </summary>
        public void ShowItem(EInGameMenuItemType itemType, ObjectId itemId, bool showImmediately)
        {
            m_itemType = itemType;
            m_itemId = itemId;
            SwitchPage(EInGameMenuPageTypes.eItemsDetail, showImmediately);
        }

        protected override void OnPageSelected(ViewController page)
        {
            InGameDetailsPageViewController detailsPage = page as InGameDetailsPageViewController;
            if (detailsPage != null && m_itemType != EInGameMenuItemType.eInvalid)
            {
                detailsPage.UpdateFrom(m_itemType, m_itemId);
            }

            base.OnPageSelected(page);
        }
    }
}
