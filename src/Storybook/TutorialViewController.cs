/*
 * Menu page listing every tutorial from MenuDB. Enabling clears the list's selection and reloads
 * it, and selecting an item shows that tutorial in the right-hand selector. Input toggling affects
 * only the item list.
 */
using UnityEngine;

namespace Storybook
{
	public class TutorialViewController : ViewController {

		[SerializeField]
		private InfiniteItemListUI m_itemList;

		[SerializeField]
		private InGameMenuRightSelector m_selector;

		void OnEnable()
		{
			base.OnEnable();


			m_selector.NextSelectionIsImmediate ();
			TutorialUI_DB [] data = MenuDB.Instance.TutorialUIDB.ToArray ();

			m_itemList.ResetSelection ();
			m_itemList.SetDataItems (data);

		}

		public void TutorialItemSelected (TutorialListItemUI item)
		{
			Debug.Log ("BrigadePageViewController item selected" + item.name);

			if (m_selector)
			{
				// Uses the Id of the item's cached TutorialUI_DB, so the item must already have
				// been filled by UpdateFromDB.
				m_selector.ShowItem (EInGameMenuItemType.eTutorial, item.TutorialItem.Id, false);
			}
		}

		public override void EnableInput ()
		{
			m_itemList.EnableInput = true;
		}

		public override void DisableInput ()
		{
			m_itemList.EnableInput = false;
		}
	}


}
