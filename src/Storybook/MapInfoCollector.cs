/*
 * Keeps map data for each room and each world the player meets, and carries it across saves and
 * checkpoint respawns. After each level load it hooks the map element notifier. The notifier's
 * room-visit and element enter/exit events go through the public Set, Increment, Add, Decrement
 * and Remove methods into pooled room and world entries, which are held in two dictionaries with a
 * small recently-used room cache in front. SaveState copies both dictionaries into a serializable
 * save state, and RestoreState resets every entry and rebuilds them from it. Start fetches that
 * state from the savable object, and save-slot loads and checkpoint respawns restore it again.
 * Awake must run before any lookup, since it creates the pools and the cache.
 */
#pragma warning disable 0649
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Storybook
{
    public class MapInfoCollector : MonoBehaviour
    {
        /// <summary>
        /// Serializable snapshot of the whole collector, filled by SaveState and read back by
        /// RestoreState.
        /// </summary>
        [Serializable]
        public class MapInfoCollectorSaveState : SavableData
        {
            /// <summary>
            /// Number of leading m_items entries that RestoreState reads; SaveState keeps it equal
            /// to the rooms dictionary's count.
            /// </summary>
            public int m_roomsCount;
            /// <summary>
            /// Number of leading m_worldItems entries that RestoreState reads, so any surplus
            /// entries past it are ignored.
            /// </summary>
            public int m_worldCount;
            public ObjectId m_currentRoom;
            /// <summary>
            /// Entry objects are reused between saves, not rebuilt, so this list may hold entries
            /// from earlier saves until SaveState trims it.
            /// </summary>
            public List<MapRoomInfoCollectorSaveState> m_items = new List<MapRoomInfoCollectorSaveState>();
            public List<MapWorldInfoCollectorSaveState> m_worldItems = new List<MapWorldInfoCollectorSaveState>();
            public List<ObjectId> m_visitedWorlds = new List<ObjectId>();

            /// <summary>
            /// Clears the room entries and visited worlds only; world entries, the world count and
            /// the saved current room keep their values.
            /// </summary>
            internal void Reset()
            {
                m_roomsCount = 0;
                m_items.Clear();
                m_visitedWorlds.Clear();
            }
        }

        /// <summary>
        /// Serialized copy of one room's counters, NPC lists and visited flag.
        /// </summary>
        [Serializable]
        public class MapRoomInfoCollectorSaveState
        {
            [SerializeField]
            public ObjectId m_roomId;
            [SerializeField]
            public bool m_visited = false;
            [SerializeField]
            public int m_numPortals = 0;
            [SerializeField]
            public int m_numCheckPoints = 0;
            [SerializeField]
            public int m_numChests = 0;
            [SerializeField]
            public List<ObjectId> m_readyNPCs = new List<ObjectId>();
            [SerializeField]
            public List<ObjectId> m_questNPCs = new List<ObjectId>();
            [SerializeField]
            public List<ObjectId> m_accomplishedNPCs = new List<ObjectId>();
        }


        /// <summary>
        /// Serialized copy of one world's total and used counts for NPCs and chests.
        /// </summary>
        [Serializable]
        public class MapWorldInfoCollectorSaveState
        {
            [SerializeField]
            public ObjectId m_Id;
            [SerializeField]
            public int m_numTotalNPCs = 0;
            [SerializeField]
            public int m_numTotalChests = 0;
            [SerializeField]
            public int m_numUsedNPCs = 0;
            [SerializeField]
            public int m_numUsedChests = 0;
        }

        /// <summary>
        /// Raised from VisitingRoomEvent when a room's visited flag changes during a visit.
        /// </summary>
        public delegate void VisitingNewRoomEvent();

        /// <summary>
        /// Set in Awake, so Instance returns null until some collector has woken.
        /// </summary>
        private static MapInfoCollector s_infoCollector;

        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject;

        public GameEventObserver gameEventObserver;

        /// <summary>
        /// Capacity of the recently-used room cache consulted by GetOrAddRoomInfo.
        /// </summary>
        [SerializeField]
        private int m_lastItemsCacheSize = 1;

        /// <summary>
        /// Number of room entries built up front in CreatePool; also the starting capacity of the
        /// rooms dictionary.
        /// </summary>
        [SerializeField]
        private int m_poolSize;

        /// <summary>
        /// Number of world entries built up front in CreatePool.
        /// </summary>
        [SerializeField]
        private int m_worldPoolSize;

        /// <summary>
        /// Recreated in Awake, so whatever it held before Awake is discarded.
        /// </summary>
        [SerializeField]
        private Dictionary<ObjectId, MapRoomInfoCollector> m_roomsMap = new Dictionary<ObjectId, MapRoomInfoCollector>();

        /// <summary>
        /// Spare room entries; GetPoolItem takes from the end and nothing in this class puts
        /// entries back.
        /// </summary>
        private List<MapRoomInfoCollector> m_pool;

        /// <summary>
        /// Most recently used rooms first, capped by m_lastItemsCacheSize; a hit skips the
        /// dictionary lookup.
        /// </summary>
        private List<MapRoomInfoCollector> m_cache;

        private Dictionary<ObjectId, MapWorldInfoCollector> m_worldsMap = new Dictionary<ObjectId, MapWorldInfoCollector>();

        /// <summary>
        /// Spare world entries, drawn by GetWorldPoolItem in the same way as the room pool.
        /// </summary>
        private List<MapWorldInfoCollector> m_worldpool;

        /// LEVEL DATA
        private List<ObjectId> m_visitedWorlds = new List<ObjectId>();

        /// <summary>
        /// Made invalid by Reset; set by VisitRoom and from the save state.
        /// </summary>
        private ObjectId m_currentRoom;

        /// <summary>
        /// Replaced in Start and on a save-slot load by the object that the savable object hands
        /// back.
        /// </summary>
        private MapInfoCollectorSaveState mSaveState = new MapInfoCollectorSaveState();

        private event VisitingNewRoomEvent m_visitingNewRoomEvent;

        /// <summary>
        /// Kept as a field so that OnDestroy unsubscribes the same listener instance that Start
        /// subscribed.
        /// </summary>
        private ListenerMethod<ObjectId, SaveGameMessage> m_onSaveSlotLoadMethod;

        public static MapInfoCollector Instance
        {
            get
            {
                return s_infoCollector;
            }
        }

        /// <summary>
        /// The same handler is added only once, so a repeated subscription does not make it fire
        /// twice per new room.
        /// </summary>
        public void SubscribeToVisitingNewRoomEvent(VisitingNewRoomEvent visitingNewRoomEvent)
        {
            if (m_visitingNewRoomEvent != null && m_visitingNewRoomEvent.GetInvocationList().
                Contains(visitingNewRoomEvent))
                return;

            m_visitingNewRoomEvent += visitingNewRoomEvent;
        }

        /// <summary>
        /// Removing a handler that was never added leaves the event unchanged.
        /// </summary>
        public void UnsubscribeFromVisitingNewRoomEvent(VisitingNewRoomEvent visitingNewRoomEvent)
        {
            if (m_visitingNewRoomEvent == null)
                return;

            m_visitingNewRoomEvent -= visitingNewRoomEvent;
        }

        public ObjectId CurrentRoom
        {
            get { return m_currentRoom; }
        }

        /// <summary>
        /// Covers only worlds entered through VisitRoom or listed in the restored save state.
        /// </summary>
        public bool HasVisitedWorld(ObjectId worldId)
        {
            return m_visitedWorlds.Contains(worldId);
        }

        /// <summary>
        /// For the level that is loaded now the live count comes from the notifier; for any other
        /// world the stored count is returned. Asking about an unknown world adds an entry for it,
        /// and that entry is then saved too.
        /// </summary>
        public int GetTotalNPCCount(ObjectId worldId)
        {
            if (RoomCoordinator.Instance.LevelId == worldId)
            {
                return MapElementNotifier.Instance.NpcMapModule.GetNpcTotalCount();
            }

            MapWorldInfoCollector worldInfo = GetOrAddWorldInfo(worldId);
            return worldInfo.NumTotalNPCs;
        }
        /// <summary>
        /// Same live-or-stored split as GetTotalNPCCount, for chests.
        /// </summary>
        public int GetTotalChestCount(ObjectId worldId)
        {
            if (RoomCoordinator.Instance.LevelId == worldId)
            {
                return MapElementNotifier.Instance.ChestMapModule.GetChestTotalCount();
            }

            MapWorldInfoCollector worldInfo = GetOrAddWorldInfo(worldId);
            return worldInfo.NumTotalChests;
        }
        /// <summary>
        /// Same live-or-stored split, for NPCs counted as rescued.
        /// </summary>
        public int GetFoundNPCCount(ObjectId worldId)
        {
            if (RoomCoordinator.Instance.LevelId == worldId)
            {
                return MapElementNotifier.Instance.NpcMapModule.GetRescuedNpcCount();
            }

            MapWorldInfoCollector worldInfo = GetOrAddWorldInfo(worldId);
            return worldInfo.NumUsedNPCs;
        }
        /// <summary>
        /// Same live-or-stored split, for opened chests.
        /// </summary>
        public int GetOpenedChestCount(ObjectId worldId)
        {
            if (RoomCoordinator.Instance.LevelId == worldId)
            {
                return MapElementNotifier.Instance.ChestMapModule.GetOpenedChestCount();
            }

            MapWorldInfoCollector worldInfo = GetOrAddWorldInfo(worldId);
            return worldInfo.NumUsedChests;
        }
        
        /// <summary>
        /// Entries are wiped in place rather than removed, so the dictionaries keep their keys and
        /// pool items stay taken. Every room is notified so that listeners see its cleared state.
        /// </summary>
        public void Reset()
        {
            m_visitedWorlds.Clear();

            // An invalid id means no current room until a visit or a restore sets one.
            m_currentRoom = new ObjectId(string.Empty, ObjectId.Usage.Animator);
            m_currentRoom.SetInvalid();

            foreach (KeyValuePair<ObjectId, MapRoomInfoCollector> item in m_roomsMap)
            {
                item.Value.DeepReset();
                item.Value.NotifyChanges();
            }

            foreach (KeyValuePair<ObjectId, MapWorldInfoCollector> item in m_worldsMap)
            {
                item.Value.DeepReset();
            }
        }

        /// <summary>
        /// Only the snapshot is cleared; live room and world data are untouched until the next
        /// SaveState or RestoreState.
        /// </summary>
        public void ResetSavedState()
        {
            mSaveState.Reset();
        }

        /// <summary>
        /// Goes through the cache, and adds the room if it is unknown before notifying.
        /// </summary>
        public void NotifyChanges(ObjectId roomId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.NotifyChanges();
        }

        /// <summary>
        /// Copies the notifier's live totals into the world entry, so that they stay available
        /// through the stored counts after the player leaves that level. Does nothing for any world
        /// but the loaded one.
        /// </summary>
        private void CollectCurrentWorldCounts(ObjectId sceneId)
        {
            if (RoomCoordinator.Instance.LevelId == sceneId)
            {
                MapWorldInfoCollector worldInfo = GetOrAddWorldInfo(sceneId);
                
                worldInfo.SetTotalChests(MapElementNotifier.Instance.ChestMapModule.GetChestTotalCount());
                worldInfo.SetTotalNpc(MapElementNotifier.Instance.NpcMapModule.GetNpcTotalCount());
                worldInfo.SetUsedChests(MapElementNotifier.Instance.ChestMapModule.GetOpenedChestCount());
                worldInfo.SetUsedNpc(MapElementNotifier.Instance.NpcMapModule.GetRescuedNpcCount());
            }
        }

        /// <summary>
        /// Goes through GetRoomInfo, so asking about an unknown room creates an entry for it.
        /// </summary>
        public bool GetRoomVisitedInfo(ObjectId roomId)
        {
            MapRoomInfoCollector roomInfo = GetRoomInfo(roomId);

            return roomInfo.IsVisited;
        }

        /// <summary>
        /// The world is recorded once no matter how many of its rooms are visited.
        /// </summary>
        public void VisitRoom(ObjectId sceneId, ObjectId roomId)
        {
            if (!m_visitedWorlds.Contains(sceneId))
            {
                m_visitedWorlds.Add(sceneId);
            }

            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.Visited();

            // Takes the id from the entry, not the argument, so it matches the dictionary key.
            m_currentRoom = roomInfo.Id;
        }

        /// <summary>
        /// Clears the room's counters through its own ResetInfos; the entry stays in the
        /// dictionary.
        /// </summary>
        public void ResetRoom(ObjectId roomId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.ResetInfos();
        }
        /// <summary>
        /// The Increment, Add, Set, Decrement and Remove wrappers below all resolve the room
        /// through the cache and create it if missing, then forward to the matching method on the
        /// entry.
        /// </summary>
        public void IncrementRoomChests(ObjectId roomId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.IncrementChests();
        }

        public void IncrementRoomCheckpoints(ObjectId roomId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.IncrementCheckpoints();
        }

        public void IncrementRoomPortals(ObjectId roomId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.IncrementPortals();
        }

        public void AddRoomReadyNPCs(ObjectId roomId, ObjectId npcId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.AddReadyNPCs(npcId);
        }

        public void AddRoomQuestNPCs(ObjectId roomId, ObjectId npcId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.AddQuestNPCs(npcId);
        }

        public void AddRoomAccomplishedNPCs(ObjectId roomId, ObjectId npcId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.AddAccomplishedNPCs(npcId);
        }

        public void SetRoomChests(ObjectId roomId, int count)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.SetNumChests(count);
        }

        public void SetRoomCheckpoints(ObjectId roomId, int count)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.SetNumCheckpoints(count);
        }

        public void SetRoomPortals(ObjectId roomId, int count)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.SetNumPortals(count);
        }
        
        /// <summary>
        /// The list is passed on by reference to the room entry's own setter, which decides whether
        /// it keeps that list or copies it.
        /// </summary>
        public void SetRoomReadyNPCs(ObjectId roomId, ref List<ObjectId> npcList)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.SetReadyNPCs(ref npcList);
        }

        public void SetRoomQuestNPCs(ObjectId roomId, ref List<ObjectId> npcList)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.SetQuestNPCs(ref npcList);
        }

        public void SetRoomAccomplishedNPCs(ObjectId roomId, ref List<ObjectId> npcList)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.SetAccomplishedNPCs(ref npcList);
        }

        /// <summary>
        /// Mirrors the Increment wrappers for elements that leave a room.
        /// </summary>
        public void DecrementRoomChests(ObjectId roomId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.DecrementChests();
        }

        public void DecrementRoomCheckpoints(ObjectId roomId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.DecrementCheckpoints();
        }

        public void DecrementRoomPortals(ObjectId roomId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.DecrementPortals();
        }

        public void RemoveRoomReadyNPCs(ObjectId roomId, ObjectId npcId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.RemoveReadyNPCs(npcId);
        }

        public void RemoveRoomQuestNPCs(ObjectId roomId, ObjectId npcId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.RemoveQuestNPCs(npcId);
        }

        public void RemoveRoomAccomplishedNPCs(ObjectId roomId, ObjectId npcId)
        {
            MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(roomId, true);

            roomInfo.RemoveAccomplishedNPCs(npcId);
        }

        /// <summary>
        /// Bypasses the cache but still creates an entry for an unknown room, so a lookup never
        /// returns a missing room.
        /// </summary>
        public MapRoomInfoCollector GetRoomInfo(ObjectId roomId)
        {
            return GetOrAddRoomInfo(roomId, false);
        }

        /// <summary>
        /// Runs before Start, so the pools, the cache and the singleton already exist when Start
        /// restores saved data into them.
        /// </summary>
        void Awake()
        {
            s_infoCollector = this;

            m_roomsMap = new Dictionary<ObjectId, MapRoomInfoCollector>(m_poolSize);

            m_cache = new List<MapRoomInfoCollector>(m_lastItemsCacheSize);

            CreatePool();

            if (gameEventObserver != null)
            {
                // A respawn at a checkpoint rolls the map back to the last saved snapshot through
                // OnCheckpointRespawn.
                gameEventObserver.SetOnCheckpointRespawn(new GameEventObserver.OnCheckpointRespawn(OnCheckpointRespawn));
            }
        }

        /// <summary>
        /// Save data is fetched here and not in Awake, so the save system's instance can be used.
        /// </summary>
        void Start()
        {
            m_onSaveSlotLoadMethod = new ListenerMethod<ObjectId, SaveGameMessage>(OnSaveSlotLoadEvent);
            SaveSystem.Instance.SubscribeToSlotLoadEvent(m_onSaveSlotLoadMethod);

            //creatring savable object state
            if (savableObject != null)
            {
                StorybookSaveGameDataConfig saveConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                // SaveState is handed over as both callbacks, so the save system can ask for a
                // fresh snapshot when it saves; the returned object replaces the default state and
                // is read by the RestoreState call that follows.
                mSaveState = savableObject.InitAndRetrieveSavableData(mSaveState,
                                                                      saveConfig.GetCheckpointSectionId(),
                                                                      SaveState,
                                                                      SaveState,
                                                                      SavableObject.SaveMode.SAVE_ALWAYS) as MapInfoCollectorSaveState;

                RestoreState();
            }


            // Element events are hooked only after a level finishes loading, because the notifier
            // belongs to the loaded level.
            LevelSystem.Instance.SubscribeToLoadComplete(SceneLoadedCallback);
        }

        /// <summary>
        /// Drops every subscriber so the event holds no references after this object is gone, and
        /// leaves the save and level systems' events, which outlive it.
        /// </summary>
        void OnDestroy()
        {
            // Either system may already be torn down during shutdown, hence the null checks.
            SaveSystem saveSystem = SaveSystem.Instance;
            if (saveSystem != null)
                saveSystem.UnsubscribeFromSlotLoadEvent(m_onSaveSlotLoadMethod);
            LevelSystem levelSystem = LevelSystem.Instance;
            if (levelSystem != null)
                levelSystem.UnsubscribeFromLoadComplete(SceneLoadedCallback);

            if (m_visitingNewRoomEvent != null)
            {
                Delegate[] tmp = m_visitingNewRoomEvent.GetInvocationList();
                for (int i = 0; i < tmp.Length; i++)
                {
                    m_visitingNewRoomEvent -= (VisitingNewRoomEvent)tmp[i];
                }
            }
        }

        /// <summary>
        /// Runs after every level load, since each level brings its own notifier.
        /// </summary>
        private void SceneLoadedCallback()
        {
            if (MapElementNotifier.Instance != null)
            {
                MapElementNotifier.Instance.SubscribeToVisitingRoomEvent(VisitingRoomEvent);

                // Each handler is removed before being added, so a notifier that survives several
                // loads does not get the handler more than once.
                MapElementNotifier.Instance.UnsubscribeFromEnterElementEvent(EnterElementEvent);
                MapElementNotifier.Instance.SubscribeToEnterElementEvent(EnterElementEvent);
                MapElementNotifier.Instance.UnsubscribeFromExitElementEvent(ExitElementEvent);
                MapElementNotifier.Instance.SubscribeToExitElementEvent(ExitElementEvent);
            }

            if (gameEventObserver != null)
            {
                // Deactivating and then activating again makes the observer pick up the newly
                // loaded level.
                gameEventObserver.Deactivate();
                gameEventObserver.Activate();
            }
        }

        /// <summary>
        /// The checkpoint id is not used; any respawn restores the whole map from the last
        /// snapshot, dropping changes made since then.
        /// </summary>
        public void OnCheckpointRespawn(ObjectId id)
        {
            RestoreState();
        }

        /// <summary>
        /// Rebuilds live data from mSaveState. Rooms and worlds absent from the snapshot stay in
        /// the dictionaries in their reset state.
        /// </summary>
        public void RestoreState()
        {
            // Clearing first stops visited worlds being listed twice and leaves no counters from
            // before the restore.
            Reset();

            m_currentRoom = mSaveState.m_currentRoom;

            m_visitedWorlds.AddRange(mSaveState.m_visitedWorlds);

            // Bounded by m_roomsCount and not by the list size; SaveState trims m_items, so the
            // two match.
            for (int i = 0; i < mSaveState.m_roomsCount; i++)
            {
                // Lookups here skip the cache, so restoring does not reorder or fill it.
                MapRoomInfoCollector roomInfo = GetOrAddRoomInfo(mSaveState.m_items[i].m_roomId, false);

                roomInfo.SetRoomId(mSaveState.m_items[i].m_roomId);

                roomInfo.SetNumChests(mSaveState.m_items[i].m_numChests);
                roomInfo.SetNumPortals(mSaveState.m_items[i].m_numPortals);
                roomInfo.SetNumCheckpoints(mSaveState.m_items[i].m_numCheckPoints);
                roomInfo.SetReadyNPCs(ref mSaveState.m_items[i].m_readyNPCs);
                roomInfo.SetQuestNPCs(ref mSaveState.m_items[i].m_questNPCs);
                roomInfo.SetAccomplishedNPCs(ref mSaveState.m_items[i].m_accomplishedNPCs);

                // Set explicitly either way, because Reset may already have changed the flag.
                if (mSaveState.m_items[i].m_visited)
                {
                    roomInfo.Visited();
                }
                else
                {
                    roomInfo.NotVisited();
                }

                // Each restored room notifies on its own; world entries are not notified.
                roomInfo.NotifyChanges();
            }

            // Only the first m_worldCount entries are read, which skips any surplus left by a save
            // with fewer worlds.
            for (int i = 0; i < mSaveState.m_worldCount; i++)
            {
                MapWorldInfoCollector worldInfo = GetOrAddWorldInfo(mSaveState.m_worldItems[i].m_Id);

                worldInfo.SetWorldId(mSaveState.m_worldItems[i].m_Id);

                worldInfo.SetTotalChests(mSaveState.m_worldItems[i].m_numTotalChests);
                worldInfo.SetTotalNpc(mSaveState.m_worldItems[i].m_numTotalNPCs);
                worldInfo.SetUsedChests(mSaveState.m_worldItems[i].m_numUsedChests);
                worldInfo.SetUsedNpc(mSaveState.m_worldItems[i].m_numUsedNPCs);
            }

        }

        /// <summary>
        /// Writes live data into the existing snapshot, reusing its entry objects. Entries follow
        /// the order in which the dictionaries enumerate.
        /// </summary>
        public void SaveState()
        {
            mSaveState.m_roomsCount = m_roomsMap.Count;
            mSaveState.m_worldCount = m_worldsMap.Count;

            mSaveState.m_currentRoom = m_currentRoom;

            // Copied element by element so the snapshot does not share a list with the live
            // collector.
            mSaveState.m_visitedWorlds.Clear();
            mSaveState.m_visitedWorlds.AddRange(m_visitedWorlds);

            // Entries below listCount are reused in place and later ones are created and appended.
            // With two stored entries and three rooms, indices 0 and 1 are overwritten and the
            // third entry is appended.
            int listCount = mSaveState.m_items.Count;
            int counter = 0;
            foreach (KeyValuePair<ObjectId, MapRoomInfoCollector> item in m_roomsMap)
            {
                MapRoomInfoCollectorSaveState roomInfo = null;
                if (counter < listCount)
                {
                    roomInfo = mSaveState.m_items[counter];
                }
                else
                {
                    roomInfo = new MapRoomInfoCollectorSaveState();
                }

                roomInfo.m_roomId = item.Value.Id;
                roomInfo.m_numPortals = item.Value.NumPortals;
                roomInfo.m_numChests = item.Value.NumChest;
                roomInfo.m_numCheckPoints = item.Value.NumCheckpoints;

                // Cleared and refilled rather than assigned, so the saved entry never holds the
                // live room's list.
                roomInfo.m_readyNPCs.Clear();
                foreach (ObjectId objectId in item.Value.ReadyNPCs)
                {
                    roomInfo.m_readyNPCs.Add(objectId);
                }

                roomInfo.m_questNPCs.Clear();
                foreach (ObjectId objectId in item.Value.QuestNPCs)
                {
                    roomInfo.m_questNPCs.Add(objectId);
                }

                roomInfo.m_accomplishedNPCs.Clear();
                foreach (ObjectId objectId in item.Value.AccomplishedNPCs)
                {
                    roomInfo.m_accomplishedNPCs.Add(objectId);
                }

                roomInfo.m_visited = item.Value.IsVisited;

                // After the increment, counter greater than listCount means this entry was new
                // (its index was at least listCount), so it is appended.
                counter++;
                if (counter > listCount)
                {
                    mSaveState.m_items.Add(roomInfo);
                }
            }

            // Drops entries left from a save with more rooms, so m_items.Count equals
            // m_roomsCount.
            if (counter < mSaveState.m_items.Count)
            {
                mSaveState.m_items.RemoveRange(counter, mSaveState.m_items.Count - counter);
            }

            // World entries go through the same reuse scheme, with no trimming at the end;
            // m_worldCount marks how many are valid.
            listCount = mSaveState.m_worldItems.Count;
            counter = 0;
            foreach (KeyValuePair<ObjectId, MapWorldInfoCollector> item in m_worldsMap)
            {
                MapWorldInfoCollectorSaveState worldInfo = null;
                if (counter < listCount)
                {
                    worldInfo = mSaveState.m_worldItems[counter];
                }
                else
                {
                    worldInfo = new MapWorldInfoCollectorSaveState();
                }

                worldInfo.m_Id = item.Value.Id;
                worldInfo.m_numTotalChests = item.Value.NumTotalChests;
                worldInfo.m_numTotalNPCs = item.Value.NumTotalNPCs;
                worldInfo.m_numUsedChests = item.Value.NumUsedChests;
                worldInfo.m_numUsedNPCs = item.Value.NumUsedNPCs;

                counter++;
                if (counter > listCount)
                {
                    mSaveState.m_worldItems.Add(worldInfo);
                }
            }
        }

        /// <summary>
        /// Building the entries up front keeps room and world creation from allocating while the
        /// level runs, up to the configured sizes.
        /// </summary>
        private void CreatePool()
        {
            m_pool = new List<MapRoomInfoCollector>(m_poolSize);

            for (int i = 0; i < m_poolSize; i++)
            {
                m_pool.Add(new MapRoomInfoCollector());
            }

            m_worldpool = new List<MapWorldInfoCollector>(m_worldPoolSize);
            for (int i = 0; i < m_worldPoolSize; i++)
            {
                m_worldpool.Add(new MapWorldInfoCollector());
            }
        }

        /// <summary>
        /// Takes from the end so that removal does not shift the list.
        /// </summary>
        private MapRoomInfoCollector GetPoolItem()
        {
            if (m_pool.Count > 0)
            {
                MapRoomInfoCollector item = m_pool[m_pool.Count - 1];
                m_pool.RemoveAt(m_pool.Count - 1);
                return item;
            }

            // Once the pool is used up, each new room allocates and logs this warning.
            Debug.LogWarning("No more items in Map info collector pool");
            return new MapRoomInfoCollector();
        }

        private MapWorldInfoCollector GetWorldPoolItem()
        {
            if (m_worldpool.Count > 0)
            {
                MapWorldInfoCollector item = m_worldpool[m_worldpool.Count - 1];
                m_worldpool.RemoveAt(m_worldpool.Count - 1);
                return item;
            }

            Debug.LogWarning("No more items in Map info collector world pool");
            return new MapWorldInfoCollector();
        }

        /// <summary>
        /// With useCache, the recently-used list is searched first and the entry is moved to the
        /// front. Without it, only the dictionary is used and the cache is left alone.
        /// </summary>
        private MapRoomInfoCollector GetOrAddRoomInfo(ObjectId roomId, bool useCache)
        {
            if (useCache)
            {
                for (int i = 0; i < m_cache.Count; i++)
                {
                    // Matches on the inner Id of the ObjectId, while the dictionary below matches
                    // on the ObjectId key itself.
                    if (m_cache[i].Id.Id == roomId.Id)
                    {
                        return m_cache[i];
                    }
                }
            }

            MapRoomInfoCollector roomInfo = null;
            if (!m_roomsMap.TryGetValue(roomId, out roomInfo))
            {
                roomInfo = GetPoolItem();

                roomInfo.SetRoomId(roomId);

                // The key is the id the entry now reports, which SetRoomId just set from roomId.
                m_roomsMap.Add(roomInfo.Id, roomInfo);
            }

            if (useCache)
            {
                // When the cache is full the oldest entry at the end is dropped. With
                // m_lastItemsCacheSize 1, visiting room A then room B leaves only B cached. A size
                // of 0 still keeps one entry, because the removal needs a non-empty list.
                if ((m_cache.Count > 0) && (m_cache.Count >= m_lastItemsCacheSize))
                {
                    m_cache.RemoveAt(m_cache.Count - 1);
                }

                // A miss puts the entry at the front; a hit returns earlier and keeps its place.
                m_cache.Insert(0, roomInfo);
            }

            return roomInfo;
        }

        /// <summary>
        /// Same lookup-or-create as for rooms, without a cache.
        /// </summary>
        private MapWorldInfoCollector GetOrAddWorldInfo(ObjectId sceneId)
        {
            MapWorldInfoCollector worldInfo = null;
            if (!m_worldsMap.TryGetValue(sceneId, out worldInfo))
            {
                worldInfo = GetWorldPoolItem();

                worldInfo.SetWorldId(sceneId);

                m_worldsMap.Add(worldInfo.Id, worldInfo);
            }

            return worldInfo;
        }

        /// <summary>
        /// Both arguments are ignored; the snapshot comes from the savable object and replaces live
        /// data at once.
        /// </summary>
        public void OnSaveSlotLoadEvent(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            if (savableObject == null)
                return;

            mSaveState = savableObject.RetrieveSavableData(null) as MapInfoCollectorSaveState;

            RestoreState();
        }

        /// <summary>
        /// Rebuilds a room from a full description sent by the notifier when the player enters it.
        /// The old visited flag is read first so that a change can be detected after the rebuild.
        /// </summary>
        private void VisitingRoomEvent(ObjectId sceneId, ObjectId roomId, bool checkpointInside, bool portalInside, ref List<ObjectId> npcReadyList, ref List<ObjectId> npcQuestList, ref List<ObjectId> npcAccomplishedList, int chestToOpenCount)
        {
            bool visitedState = GetRoomVisitedInfo(roomId);

            // Clearing before setting means counts from an earlier visit are not added to the new
            // ones.
            ResetRoom(roomId);

            VisitRoom(sceneId, roomId);

            // A room counts at most one checkpoint and one portal here: true maps to 1, false to
            // 0.
            SetRoomCheckpoints(roomId, (checkpointInside ? 1 : 0));
            SetRoomPortals(roomId, (portalInside ? 1 : 0));
            SetRoomReadyNPCs(roomId, ref npcReadyList);
            SetRoomQuestNPCs(roomId, ref npcQuestList);
            SetRoomAccomplishedNPCs(roomId, ref npcAccomplishedList);
            SetRoomChests(roomId, chestToOpenCount);
            // Chests and NPCs in the room affect the world totals, so the world entry is refreshed
            // before listeners are notified.
            CollectCurrentWorldCounts(sceneId);
            NotifyChanges(roomId);

            // Fires only when the visited flag read before the update differs from the one read
            // after it, and only if something is subscribed.
            if (GetRoomVisitedInfo(roomId) != visitedState && m_visitingNewRoomEvent != null)
                m_visitingNewRoomEvent();
        }

        /// <summary>
        /// Counts one element that appears in a room. Element types with no case here change
        /// nothing but still trigger a notify.
        /// </summary>
        private void EnterElementEvent(ObjectId sceneId, ObjectId roomId, ObjectId elementId, MapElementType elementType)
        {
            switch (elementType)
            {
                case MapElementType.CHECKPOINT:
                    IncrementRoomCheckpoints(roomId);
                    break;
                // Chest and NPC changes also refresh the world's stored totals; checkpoints and
                // portals have no world counter.
                case MapElementType.CHEST:
                    IncrementRoomChests(roomId);
                    CollectCurrentWorldCounts(sceneId);
                    break;
                case MapElementType.NPC_READY:
                    AddRoomReadyNPCs(roomId, elementId);
                    CollectCurrentWorldCounts(sceneId);
                    break;
                case MapElementType.NPC_QUEST:
                    AddRoomQuestNPCs(roomId, elementId);
                    CollectCurrentWorldCounts(sceneId);
                    break;
                case MapElementType.NPC_ACCOMPLISHED:
                    AddRoomAccomplishedNPCs(roomId, elementId);
                    CollectCurrentWorldCounts(sceneId);
                    break;
                case MapElementType.PORTAL:
                    IncrementRoomPortals(roomId);
                    break;
            }

            // Listeners are notified once, after whichever change applied.
            NotifyChanges(roomId);
        }

        /// <summary>
        /// Reverses EnterElementEvent for the same element types and also refreshes world totals
        /// for chests and NPCs.
        /// </summary>
        private void ExitElementEvent(ObjectId sceneId, ObjectId roomId, ObjectId elementId, MapElementType elementType)
        {
            switch (elementType)
            {
                case MapElementType.CHECKPOINT:
                    DecrementRoomCheckpoints(roomId);
                    break;
                case MapElementType.CHEST:
                    DecrementRoomChests(roomId);
                    CollectCurrentWorldCounts(sceneId);
                    break;
                case MapElementType.NPC_READY:
                    RemoveRoomReadyNPCs(roomId, elementId);
                    CollectCurrentWorldCounts(sceneId);
                    break;
                case MapElementType.NPC_QUEST:
                    RemoveRoomQuestNPCs(roomId, elementId);
                    CollectCurrentWorldCounts(sceneId);
                    break;
                case MapElementType.NPC_ACCOMPLISHED:
                    RemoveRoomAccomplishedNPCs(roomId, elementId);
                    CollectCurrentWorldCounts(sceneId);
                    break;
                case MapElementType.PORTAL:
                    DecrementRoomPortals(roomId);
                    break;
            }

            NotifyChanges(roomId);
        }
    }
}
