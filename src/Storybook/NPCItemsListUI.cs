/*
 * Fills each visible window slot by casting it to NPCListItem and passing it the data object.
 */
using UnityEngine;

namespace Storybook {
	public class NPCItemsListUI : InfiniteItemListUI {

		public override void UpdateItemFromData(int itemIdx, ScriptableObject item)
		{
			(m_windowItemsList[itemIdx] as NPCListItem).UpdateFromItem(item);
		}
	
	}
}
