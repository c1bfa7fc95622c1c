/*
 * List entry for one tutorial. UpdateFromDB shows the tutorial's name when it is unlocked, or a
 * shared locked text otherwise. It sets a "new" marker when the tutorial status-change listener
 * reports a change. Selecting and deselecting raise inspector-wired events with this item.
 */
using UnityEngine;
using System;

namespace Storybook
{
	[Serializable]
	public class TutorialListItemSelectedEvent : UnityEngine.Events.UnityEvent<TutorialListItemUI>
	{}

	public class TutorialListItemUI : NewLockableButtonItemUI {

		[SerializeField]
		private TutorialListItemSelectedEvent OnSelectedEvent;

		[SerializeField]
		private TutorialListItemSelectedEvent OnDeselectEvent;

		[SerializeField]
		private TextMeshLocalizer m_text;


		private TutorialUI_DB m_item;

		private ItemsStatusChangeListener m_statuChangeListener;

		public TutorialUI_DB TutorialItem	{ get { return m_item; } }

		public void UpdateFromItem (ScriptableObject obj)
		{
			UpdateFromDB (obj as TutorialUI_DB);
		}

		public void UpdateFromDB (TutorialUI_DB tutorial)
		{
			m_item = tutorial;

			// The unlock state is checked through the tutorial's UnlockedById, not its own Id.
			if (TutorialStatusProxy.IsTutorialUnlocked (tutorial.UnlockedById))
			{
				m_text.TextId = tutorial.NameTextId;
			}
			else
			{
				m_text.TextId = MenuDB.Instance.CommonLockedItemsInfoUIDB.LockedTutorialText;
			}

			if (GetStatusListener () != null && GetStatusListener ().IsChanged (m_item.Id)) // blink new mark
				SetNew ();
			else
				SetOld ();
		}

		public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
		{
			base.OnSelect(eventData);
			OnSelectedEvent.Invoke(this);
		}
		
		public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
		{
			base.OnDeselect(eventData);
			// Unlike the marker below, the change status is cleared even while the marker is
			// frozen, but only once a listener has been cached by an earlier lookup.
			if (m_statuChangeListener != null)
			{
				m_statuChangeListener.ResetItemStatus (m_item.Id);
			}

			if (!IsNewMarkerFreezed)
				SetOld();
			
			OnDeselectEvent.Invoke(this);
		}

		/// <summary>
		/// Caches the eTutorial listener after the first non-null lookup; a null result is looked
		/// up again on the next call.
		/// </summary>
		private ItemsStatusChangeListener GetStatusListener ()
		{
			if (m_statuChangeListener == null)
				m_statuChangeListener = ItemsStatusChangeListenerSystem.Instance.GetListenerOfMainType (EChangingStatusItemType.eTutorial);
			
			return m_statuChangeListener;
		}

	}

}
