/*
 * Connects the brigade grid, the right-hand selector, the details page and the brigade status
 * view. A purchase reported by the details controller starts the unlock animation in the grid and
 * the memory animation in the status view. Selecting a grid item shows that item in the selector.
 * Buying is allowed only while the selector shows the current page and the grid and details agree
 * on the selected item. Input enabling is passed straight to the grid.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace Storybook
{
    public class BrigadePageViewController : ViewController
    {
        [SerializeField]
        private InGameMenuRightSelector m_selector;
        [SerializeField]
        private InGameDetailsPageViewController m_detailsViewController;

        [SerializeField]
        private BrigadeInfo m_brigadeInfos;
		[SerializeField]
		private BrigadeStatusUI m_brigadeStatus;

        protected void Awake()
        {
            base.Awake();
            // The details controller calls CheckIfCanBuy through this delegate, which is set once
            // for the controller's lifetime.
            m_detailsViewController.SetCheckIfCanBuyDelegate(CheckIfCanBuy);
        }

        void OnEnable()
        {
            base.OnEnable();
            m_selector.NextSelectionIsImmediate();
            // Subscribed on enable and removed on disable, so re-enabling the page does not stack
            // handlers.
            m_detailsViewController.OnItemBougth += ItemBougth;
        }

        void OnDisable()
        {
            base.OnDisable();            
            m_detailsViewController.OnItemBougth -= ItemBougth;
        }

        public void ItemBougth(ObjectId item)
        {
            m_brigadeInfos.StartUnlockAnimaton(item);

			m_brigadeStatus.StartMemoryChangedAnimation();


        }

        public void BrigadeInfoItemSelected(BrigadeComponentItem item)
        {
            Debug.Log("BrigadePageViewController item selected" + item.name);
            // Does nothing to the selector when none is assigned.
            if (m_selector)
            {
                m_selector.ShowItem(item.MyType, item.MyItemId, false);
            }
        }

        public bool CheckIfCanBuy()
        {
            // Both sides must show the same item id. Otherwise a purchase would apply to an item
            // other than the one focused in the grid.
            return (m_selector.IsCurrentPageShowed && m_brigadeInfos.SelectedItemId == m_detailsViewController.SelectedItemId);
        }

        #region ViewController Overrides

        public override void EnableInput()
        {
            m_brigadeInfos.EnableInput = true;
        }
        public override void DisableInput()
        {
            m_brigadeInfos.EnableInput = false;
        }

        #endregion
    }
}
