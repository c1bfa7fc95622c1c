/*
 * List entry for one non-player character. UpdateFromDB shows either the name or a shared locked
 * text, sets a quest-state icon, and sets a "new" marker when the NPC status-change listener
 * reports a change for that character. Selecting raises an event with this item. Deselecting
 * clears the change status and the marker unless the marker is frozen.
 */
using UnityEngine;
using System;

namespace Storybook
{
	[Serializable]
	public class NPCListItemSelectedEvent : UnityEngine.Events.UnityEvent<NPCListItem>
	{}

	public class NPCListItem : NewLockableButtonItemUI {

		[SerializeField]
		private NPCListItemSelectedEvent OnSelectedEvent;

		[SerializeField]
		private NPCListItemSelectedEvent OnDeselectEvent;

		[SerializeField]
		private TextMeshLocalizer m_text;

		[SerializeField]
		private UnityEngine.UI.Image m_questIcon;

		/// <summary>
		/// Reads the cached NPCharacterUI_DB, so it works only after UpdateFromDB has received a
		/// non-null character.
		/// </summary>
		public ObjectId NPC_Id				{ get { return m_item.Id; } }

		private NPCharacterUI_DB m_item;

		private ItemsStatusChangeListener m_statuChangeListener;

		public void UpdateFromItem (ScriptableObject obj)
		{
			UpdateFromDB (obj as NPCharacterUI_DB);
		}

		public void UpdateFromDB(NPCharacterUI_DB character)
		{
			// A null object, or one that is not an NPCharacterUI_DB, leaves the item's text, icon
			// and marker as they were.
			if (character != null)
			{
				m_item = character;
				
				Npc.State npcState = NPCStatusProxy.GetNPCState(character.Id);

				// The character is shown as locked only if its state calls for hiding and it is
				// not unlocked through its secondary id.
				if( character.CheckHideState( npcState ) && !NPCStatusProxy.IsNPCUnlockedWithSecondaryId( m_item ) )
				{
					m_text.TextId = MenuDB.Instance.CommonLockedItemsInfoUIDB.LockedNPCText;
					m_questIcon.gameObject.SetActive (false);
				}
				else
				{
					m_text.TextId = character.NameTextId;

					// Only QUEST, WAITING, ACCOMPLISHED and RETURN set a sprite; any other state besides
					// FINISHED and NONE shows the icon with its previous sprite.
					if (npcState != Npc.State.FINISHED && npcState != Npc.State.NONE)
					{
						switch(npcState)
						{
						case Npc.State.QUEST:
							m_questIcon.sprite = MenuDB.Instance.NPCCommonInfoUIDB.QuestGiveImg;
							break;
						case Npc.State.WAITING:
							m_questIcon.sprite = MenuDB.Instance.NPCCommonInfoUIDB.QuestWaitingImg;
							break;
						case Npc.State.ACCOMPLISHED:
						case Npc.State.RETURN:
							m_questIcon.sprite = MenuDB.Instance.NPCCommonInfoUIDB.QuestReturnImg;
							break;
						}
						m_questIcon.gameObject.SetActive(true);
					}
					else{
						m_questIcon.gameObject.SetActive(false);
					}

					m_text.TextId = character.NameTextId;
				}

				
				// The listener is looked up lazily and may be null, in which case the marker is
				// set to old.
				if (GetStatusListener () != null && GetStatusListener ().IsChanged (character.Id)) // blink new mark
					SetNew ();
				else
					SetOld();
			}
		}

		public override void OnSelect(UnityEngine.EventSystems.BaseEventData eventData)
		{
			base.OnSelect(eventData);
			OnSelectedEvent.Invoke(this);
		}
		
		public override void OnDeselect(UnityEngine.EventSystems.BaseEventData eventData)
		{
			base.OnDeselect(eventData);

			// While the marker is frozen, deselecting keeps both the listener's change status and
			// the marker.
			if (!IsNewMarkerFreezed)
			{
				if (GetStatusListener () != null)
					m_statuChangeListener.ResetItemStatus(m_item.Id);
				SetOld();
			}
			
			OnDeselectEvent.Invoke(this);
		}

		/// <summary>
		/// Caches the eNPC listener after the first non-null lookup; a null result is looked up
		/// again on the next call.
		/// </summary>
		private ItemsStatusChangeListener GetStatusListener ()
		{
			if (m_statuChangeListener == null)
				m_statuChangeListener = ItemsStatusChangeListenerSystem.Instance.GetListenerOfMainType (EChangingStatusItemType.eNPC);

			return m_statuChangeListener;
		}

	}

}
