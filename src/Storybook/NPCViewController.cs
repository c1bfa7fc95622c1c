/*
 * Menu page listing every NPC entry from MenuDB. Enabling clears the list's selection and reloads
 * it, and a selected item shows that NPC in the right-hand selector.
 */
using UnityEngine;

namespace Storybook {
	public class NPCViewController : ViewController {

		[SerializeField]
		private InGameMenuRightSelector m_selector;

		[SerializeField]
		private InfiniteItemListUI	m_itemList;

		public void NPCItemSelected(NPCListItem item)
		{
			Debug.Log("BrigadePageViewController item selected" + item.name);
			if (m_selector)
			{
				m_selector.ShowItem(EInGameMenuItemType.eNPC, item.NPC_Id, false);
			}
			
		}

		/// <summary>
		/// Input toggling here affects only the item list.
		/// </summary>
		public override void EnableInput()
		{
			m_itemList.EnableInput = true;
		}
		
		public override void DisableInput()
		{
			m_itemList.EnableInput = false;
		}

		void OnEnable()
		{
			base.OnEnable();

			m_selector.NextSelectionIsImmediate ();
			m_itemList.ResetSelection ();
			m_itemList.SetDataItems (MenuDB.Instance.NPCHaractesUIDB.ToArray ());
		}
	}

}
