using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Knows the level being played and the room the brigade is in. RoomActivators report the
    /// brigade entering and leaving their rooms, and the room-enter event passes each new room on
    /// to its subscribers (MapElementNotifier).
    /// </summary>
    public class RoomCoordinator : MonoBehaviour
    {
        public delegate void RoomEnterEvent(RoomActivator roomActivator);

        private static RoomCoordinator s_instance = null;

        private ObjectId m_levelId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        private RoomActivator m_currentRoom = null;

        /// <summary>
        /// Rooms whose trigger holds the brigade, in the order it entered them; rooms overlap at
        /// their borders.
        /// </summary>
        private List<RoomActivator> m_occupiedRooms = new List<RoomActivator>();

        private event RoomEnterEvent m_roomEnterEvent;

        /// <summary>The level's objects that take their warm-up calls from the coordinator.</summary>
        private List<IWarmUp> m_warmUps = new List<IWarmUp>();

        public static RoomCoordinator Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// The id of the level's scene name, the same id the map uses for the scene.
        /// </summary>
        public ObjectId LevelId
        {
            get { return m_levelId; }
        }

        public void SubscribeToRoomEnterEvent(RoomEnterEvent roomEnterEvent)
        {
            // A handler already subscribed is not added twice.
            if (m_roomEnterEvent != null && m_roomEnterEvent.GetInvocationList().Contains(roomEnterEvent))
            {
                return;
            }

            m_roomEnterEvent += roomEnterEvent;
        }

        /// <summary>
        /// Called by a RoomActivator when the brigade enters its room; entering the room it is
        /// already in is not reported again.
        /// </summary>
        public void EnterRoom(RoomActivator roomActivator)
        {
            m_occupiedRooms.Remove(roomActivator);
            m_occupiedRooms.Add(roomActivator);

            SetCurrentRoom(roomActivator);
        }

        /// <summary>
        /// Called by a RoomActivator when the brigade leaves its room. Leaving the current room
        /// while still inside an overlapping one makes that one current.
        /// </summary>
        public void ExitRoom(RoomActivator roomActivator)
        {
            m_occupiedRooms.Remove(roomActivator);

            if (roomActivator == m_currentRoom && m_occupiedRooms.Count > 0)
            {
                SetCurrentRoom(m_occupiedRooms[m_occupiedRooms.Count - 1]);
            }
        }

        private void SetCurrentRoom(RoomActivator roomActivator)
        {
            if (roomActivator == m_currentRoom)
            {
                return;
            }

            m_currentRoom = roomActivator;

            if (m_roomEnterEvent != null)
            {
                m_roomEnterEvent(roomActivator);
            }
        }

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Debug.LogError("RoomCoordinator: an instance of this singleton already exists.");
                Destroy(this);
                return;
            }

            s_instance = this;
            m_levelId.SetId(gameObject.scene.name);
        }

        /// <summary>
        /// Warms the level's objects up once the whole level exists: their Awake, then their Start;
        /// each frame an enabled one gets its Update (the map elements disable themselves after it).
        /// </summary>
        private void Start()
        {
            m_warmUps = FindObjectsOfType<MonoBehaviour>().OfType<IWarmUp>().ToList();
            m_warmUps.ForEach(w => w.WarmUpAwake());
            m_warmUps.ForEach(w => w.WarmUpStart());
        }

        private void Update()
        {
            m_warmUps.Where(w => (w as MonoBehaviour) != null && ((MonoBehaviour)w).isActiveAndEnabled).ToList().ForEach(w => w.WarmUpUpdate());
        }

        private void OnDestroy()
        {
            m_warmUps.Where(w => (w as MonoBehaviour) != null).ToList().ForEach(w => w.WarmUpOnDestroy());
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }
}
