/*
 * Component for one world map. It holds the inspector settings MapPage reads when showing the
 * world: start zoom, default target, which counters to show, and the title text id. It also keeps
 * a room-id lookup of map elements filled through AddElement, and tracks one focused element at a
 * time.
 */
using UnityEngine;
using UnityEngine.UI;

using System.Collections.Generic;

#region Storybook
namespace Storybook
{
	public class MapWorldUI : MonoBehaviour
	{
		[SerializeField]
		private ObjectId						m_worldId				= null;

		[SerializeField]
		private MapElementUI					m_defaultTarget			= null;

		[SerializeField]
		private float							m_startZoom				= 1.0f;

		[SerializeField]
		private bool							m_showNPCsCounts		= true;

		[SerializeField]
		private bool							m_showChestsCounts		= true;

		[SerializeField]
		private ObjectId						m_worldTitleText		= null;

		/// <summary>
		/// Filled only by AddElement and read through GetElementFromId.
		/// </summary>
		Dictionary<ObjectId, MapElementUI> 		m_roomIdToElementsDict	= new Dictionary<ObjectId, MapElementUI>();
		MapElementUI							m_focusedItem			= null;

		#region Accessors
		public ObjectId WorldId {
			get {
				return m_worldId;
			}
		}

		public MapElementUI DefaultTarget {
			get
			{
				return m_defaultTarget;
			}
		}

		public float StartZoom{
			get
			{
				return m_startZoom;
			}
		}

		public bool ShowChestsCounts
		{
			get
			{
				return m_showChestsCounts;
			}
		}

		public bool ShowNPCsCounts
		{
			get
			{
				return m_showNPCsCounts;
			}
		}

		public ObjectId WorldTitleText {
			get {
				return m_worldTitleText;
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Dictionary.Add throws ArgumentException if an element with the same RoomId was already
		/// added.
		/// </summary>
		public void AddElement( MapElementUI mapElementUI ) {
			m_roomIdToElementsDict.Add(mapElementUI.RoomId, mapElementUI);
		}

		/// <summary>
		/// Returns null when no element is registered for id, which lets callers fall back to a
		/// default target.
		/// </summary>
		public MapElementUI GetElementFromId( ObjectId id ) {
			MapElementUI element = null;
			m_roomIdToElementsDict.TryGetValue(id, out element);
			return element;
		}

		/// <summary>
		/// Unfocuses the previous element before focusing the new one, so at most one element shows
		/// focus; passing null just clears it.
		/// </summary>
		internal void SetFocusedRoom(MapElementUI currentRoomElem)
		{
			if ( m_focusedItem != null ) {
				m_focusedItem.SetFocused(false);
			}
			m_focusedItem = currentRoomElem;
			if ( m_focusedItem != null ) {
				m_focusedItem.SetFocused(true);
			}
		}

		#endregion Public Methods

	}
}
#endregion
