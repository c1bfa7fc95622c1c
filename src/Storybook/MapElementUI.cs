/*
 * Ties one room's map drawing to its room data for as long as the element is enabled. Awake
 * registers with the parent MapWorldUI once. OnEnable fetches the room data from MapInfoCollector,
 * subscribes Refresh and Release to its events, and draws the room at once. OnDisable, or the room
 * data's own release event, goes through Release, which unsubscribes both handlers and drops the
 * link.
 */
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// One room on a world map. It registers with the MapWorldUI above it and draws the room from
    /// MapInfoCollector's data: hidden until visited, then with an icon for each kind of element the
    /// room holds. It redraws when the room's data reports a change.
    /// </summary>
    public class MapElementUI : MonoBehaviour
    {
        [SerializeField] private ObjectId m_roomId = null;
        [SerializeField] private GameObject m_visitedRoot = null;
        [SerializeField] private GameObject m_focusMarker = null;
        [SerializeField] private GameObject m_portalIcon = null;
        [SerializeField] private GameObject m_checkpointIcon = null;
        [SerializeField] private GameObject m_chestIcon = null;
        [SerializeField] private GameObject m_readyNPCIcon = null;
        [SerializeField] private GameObject m_questNPCIcon = null;
        [SerializeField] private GameObject m_accomplishedNPCIcon = null;

        private MapRoomInfoCollector m_roomInfo;

        public ObjectId RoomId
        {
            get { return m_roomId; }
        }

        public void SetFocused(bool focused)
        {
            if (m_focusMarker != null)
            {
                m_focusMarker.SetActive(focused);
            }
        }

        private void Awake()
        {
            // Awake runs once per object, so the element registers a single time however often it
            // is enabled or disabled; nothing here unregisters it.
            MapWorldUI world = GetComponentInParent<MapWorldUI>();
            if (world != null)
            {
                world.AddElement(this);
            }
        }

        private void OnEnable()
        {
            if (MapInfoCollector.Instance != null && m_roomId != null)
            {
                m_roomInfo = MapInfoCollector.Instance.GetRoomInfo(m_roomId);
                // Removing before adding keeps at most one subscription of each handler, so one
                // change never runs Refresh twice.
                m_roomInfo.OnChange -= Refresh;
                m_roomInfo.OnChange += Refresh;
                m_roomInfo.OnRelease -= Release;
                m_roomInfo.OnRelease += Release;
            }
            // Refresh runs even with no collector or no room id, drawing the room as not visited.
            Refresh();
        }

        private void OnDisable()
        {
            Release();
        }

        /// <summary>
        /// Also the OnRelease handler: once the room data releases, later Refreshes draw the room
        /// as not visited until OnEnable fetches data again.
        /// </summary>
        private void Release()
        {
            if (m_roomInfo != null)
            {
                m_roomInfo.OnChange -= Refresh;
                m_roomInfo.OnRelease -= Release;
                m_roomInfo = null;
            }
        }

        /// <summary>
        /// Without room data the room is drawn as not visited.
        /// </summary>
        private void Refresh()
        {
            // When visited is false, each && below stops early, so m_roomInfo is never read while
            // null.
            bool visited = m_roomInfo != null && m_roomInfo.IsVisited;
            SetShown(m_visitedRoot, visited);
            SetShown(m_portalIcon, visited && m_roomInfo.HasPortals);
            SetShown(m_checkpointIcon, visited && m_roomInfo.HasCheckpoints);
            SetShown(m_chestIcon, visited && m_roomInfo.HasChests);
            SetShown(m_readyNPCIcon, visited && m_roomInfo.HasReadyNPCs);
            SetShown(m_questNPCIcon, visited && m_roomInfo.HasQuestNPCs);
            SetShown(m_accomplishedNPCIcon, visited && m_roomInfo.HasAccomplishedNPCs);
        }

        private static void SetShown(GameObject shownObject, bool shown)
        {
            if (shownObject != null)
            {
                shownObject.SetActive(shown);
            }
        }
    }
}
