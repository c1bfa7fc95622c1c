/*
 * Fills each visible window slot by casting it to TutorialListItemUI and passing it the data
 * object.
 */
using UnityEngine;

namespace Storybook {
	public class TutorialItemsListUI : InfiniteItemListUI {

		public override void UpdateItemFromData(int itemIdx, ScriptableObject item)
		{
			(m_windowItemsList[itemIdx] as TutorialListItemUI).UpdateFromItem(item);
		}
	}
}
