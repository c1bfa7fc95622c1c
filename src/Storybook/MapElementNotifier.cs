/*
 * Scans the room the player enters for map elements, broadcasts what it found, and relays NPC
 * enter and exit notifications to subscribers. A room enter from RoomCoordinator only caches the
 * room and enables the component; the next LateUpdate does the scan and disables it again. NPC and
 * chest elements are passed to their modules, which record where they were seen, and the results
 * go out through the visiting-room event. Checkpoint respawns and activations are forwarded to
 * both modules to undo or commit progress since the last checkpoint, and the NPC location
 * dictionary is saved and restored through the savable object.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Rewired;

namespace Storybook
{
    public class MapElementNotifier : TSingleton<MapElementNotifier>
    {
        #region Definitions

        /// <summary>
        /// Persisted state; only the NPC module's location dictionary is stored in it, and the
        /// chest counts are not.
        /// </summary>
        [System.Serializable]
        public class MapElementNotifierSaveState : SavableData
        {
            public NpcMapModule.NpcMapModuleSaveState npcMapModuleSaveState = new NpcMapModule.NpcMapModuleSaveState();
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Handlers receive the notifier's own list fields by reference, so they can read or even
        /// replace them. The contents are cleared at the start of the next room scan, so a handler
        /// that keeps the data must copy it. The last argument counts the chests in the room that
        /// are not yet open.
        /// </summary>
        public delegate void VisitingRoomEvent(ObjectId sceneId, ObjectId roomId, bool checkpointInside, bool portalInside, ref List<ObjectId> npcReadyList, ref List<ObjectId> npcQuestList, ref List<ObjectId> npcAccomplishedList, int chestToOpenCount);

        public delegate void EnterElementEvent(ObjectId sceneId, ObjectId roomId, ObjectId elementId, MapElementType elementType);

        public delegate void ExitElementEvent(ObjectId sceneId, ObjectId roomId, ObjectId elementId, MapElementType elementType);

        #endregion

        #region Inspector

        [Header("Map element detection")]
        public LayerMask mapElementLayer;

        [Header("Modules")]
        public NpcMapModule NpcMapModule;
        public ChestMapModule ChestMapModule;

        [Header("Save")]
        [Tooltip("Used to restore the rescued NPCs and opened chests")]
        public GameEventObserver gameEventObserver;

        [Tooltip("Use the save the state of this object")]
        public SavableObject savableObject;

        #endregion

        #region Members

        private MapElementNotifierSaveState m_notifierSaveState = new MapElementNotifierSaveState();

        private ObjectId m_sceneId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        private ObjectId m_roomId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        private int m_openedChestCount = 0;

        private int m_chestTotalCount = 0;

        private List<ObjectId> m_npcReadyList = new List<ObjectId>();

        private List<ObjectId> m_npcQuestList = new List<ObjectId>();

        private List<ObjectId> m_npcAccomplishedList = new List<ObjectId>();

        private ContactFilter2D m_contactFilter;

        /// <summary>
        /// Reusable result buffer for the overlap query, sized once in Start from
        /// maxMapElementInARoom.
        /// </summary>
        private Collider2D[] m_mapElementCollider;

        /// <summary>
        /// Room from the latest enter event; if several rooms are entered before the next
        /// LateUpdate, only the last one is scanned.
        /// </summary>
        private RoomActivator m_cachedRoomActivator;

        #endregion

        #region Properties

        /// <summary>
        /// Read only in Start, so changing it later does not resize the buffer; elements beyond
        /// this count in one room are not returned by the overlap query.
        /// </summary>
        public int maxMapElementInARoom = 10;

        #endregion

        #region Events

        private event VisitingRoomEvent m_visitingRoomEvent;
        private event EnterElementEvent m_enterElementEvent;
        private event ExitElementEvent m_exitElementEvent;

        #endregion

        /// <summary>
        /// Forwards an NPC leaving a room's map marker to every exit subscriber; NpcMapModule calls
        /// this when an NPC is rescued or changes quest state.
        /// </summary>
        public void NotifyExitElement(ObjectId sceneId, ObjectId roomId, ObjectId elementId, MapElementType elementType)
        {
            if (m_exitElementEvent != null)
            {
                m_exitElementEvent(sceneId, roomId, elementId, elementType);
            }
        }

        public void NotifyEnterElement(ObjectId sceneId, ObjectId roomId, ObjectId elementId, MapElementType elementType)
        {
            if (m_enterElementEvent != null)
            {
                m_enterElementEvent(sceneId, roomId, elementId, elementType);
            }
        }

        #region Unity

        private void Start()
        {
            // A respawn at a checkpoint rolls back NPC rescues and chest openings made since the
            // last checkpoint; activating a checkpoint keeps them.
            gameEventObserver.SetOnCheckpointRespawn(RestoreTransitionState);
            gameEventObserver.SetOnCheckpointActivated(ResetTransitionState);

            // The scene id is the name of the scene this component lives in, and every element
            // found in a scan is tagged with it.
            m_sceneId.SetId(this.gameObject.scene.name);

            if (savableObject != null)
            {
                StorybookSaveGameDataConfig storybookSaveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
				// The retrieved save data replaces the default instance, and RestoreState then
				// hands its NPC location dictionary to NpcMapModule.
				m_notifierSaveState = savableObject.InitAndRetrieveSavableData(m_notifierSaveState, storybookSaveGameDataConfig.GetCheckpointSectionId(), SaveState, SaveState, SavableObject.SaveMode.SAVE_ALWAYS) as MapElementNotifierSaveState; 
                RestoreState();
            }

            // Only trigger colliders on the map element layer count as elements; the filter must
            // be set before any room scan.
            m_contactFilter.useTriggers = true;
            m_contactFilter.SetLayerMask(mapElementLayer);

            m_mapElementCollider = new Collider2D[maxMapElementInARoom];

            NpcMapModule.InitModule();

            //Init must be done in LateUpdate, we need to be executed after any list wants to subscribe
            RoomCoordinator.Instance.SubscribeToRoomEnterEvent(OnRoomEnterEvent);
            // Stays disabled until a room enter event turns it on, so LateUpdate does no work in
            // frames without one.
            enabled = false;
        }

        private void LateUpdate()
        {
            ProcessRoomEnterEvent();
            enabled = false;
        }

        private void OnDestroy()
        {
            if(m_visitingRoomEvent != null)
            {
                // Removes every handler one by one, so that no subscriber is still referenced once
                // this object is destroyed.
                foreach (VisitingRoomEvent d in m_visitingRoomEvent.GetInvocationList())
                {
                    m_visitingRoomEvent -= d;
                }
            }

            if(m_enterElementEvent != null)
            {
                foreach (EnterElementEvent d in m_enterElementEvent.GetInvocationList())
                {
                    m_enterElementEvent -= d;
                }
            }

            if (m_exitElementEvent != null)
            {
                foreach (ExitElementEvent d in m_exitElementEvent.GetInvocationList())
                {
                    m_exitElementEvent -= d;
                }
            }

            NpcMapModule.DestroyModule();
        }

        #endregion

        #region Event subscriptions

        public void SubscribeToVisitingRoomEvent(VisitingRoomEvent visitingRoomEvent)
        {
            // Delegate equality matches on method and target, so subscribing the same handler
            // twice adds it only once and it is invoked once per event.
            if (m_visitingRoomEvent != null && m_visitingRoomEvent.GetInvocationList().Contains(visitingRoomEvent)) { return; }
            m_visitingRoomEvent += visitingRoomEvent;
        }

        public void UnsubscribeFromVisitingRoomEvent(VisitingRoomEvent visitingRoomEvent)
        {
            if (m_visitingRoomEvent == null) { return; }
            m_visitingRoomEvent -= visitingRoomEvent;
        }

        public void SubscribeToEnterElementEvent(EnterElementEvent enterElementEvent)
        {
            if (m_enterElementEvent != null && m_enterElementEvent.GetInvocationList().Contains(enterElementEvent)) { return; }
            m_enterElementEvent += enterElementEvent;
        }

        public void UnsubscribeFromEnterElementEvent(EnterElementEvent enterElementEvent)
        {
            if (m_enterElementEvent == null) { return; }
            m_enterElementEvent -= enterElementEvent;
        }

        public void SubscribeToExitElementEvent(ExitElementEvent exitElementEvent)
        {
            if (m_exitElementEvent != null && m_exitElementEvent.GetInvocationList().Contains(exitElementEvent)) { return; }
            m_exitElementEvent += exitElementEvent;
        }

        public void UnsubscribeFromExitElementEvent(ExitElementEvent exitElementEvent)
        {
            if (m_exitElementEvent == null) { return; }
            m_exitElementEvent -= exitElementEvent;
        }

        #endregion

        #region SaveState

        private void SaveState()
        {
            NpcMapModule.SaveState(m_notifierSaveState.npcMapModuleSaveState);
        }

        private void RestoreState()
        {
            NpcMapModule.RestoreState(m_notifierSaveState.npcMapModuleSaveState);
        }

        #endregion

        #region Room enter event

        /// <summary>
        /// Only records the room and wakes the component; the scan itself waits for the next
        /// LateUpdate.
        /// </summary>
        private void OnRoomEnterEvent(RoomActivator roomActivator)
        {
            m_cachedRoomActivator = roomActivator;
            enabled = true;
        }

        private void ProcessRoomEnterEvent()
        {
            m_roomId.SetId(m_cachedRoomActivator.GetCorrespongingRoomID());
            Collider2D roomCollider = m_cachedRoomActivator.GetRoomCollider();

            // Returns how many colliders were written into the buffer, at most its length; only
            // that many entries are read below, so stale entries from earlier scans are ignored.
            int overlappingElementsCount = roomCollider.OverlapCollider(m_contactFilter, m_mapElementCollider);
            
            bool hasCheckpoint = false;
            bool hasPortal = false;
            m_npcReadyList.Clear();
            m_npcQuestList.Clear();
            m_npcAccomplishedList.Clear();
            int openedChestCountRelative = 0;

            for (int i = 0; i < overlappingElementsCount; i++)
            {
                // Each collider on the map element layer is expected to carry a MapElement; its
                // type picks the branch.
                MapElement mapElement = m_mapElementCollider[i].GetComponent<MapElement>();
                MapElementType mapElementType = mapElement.ElementType;
                switch (mapElementType)
                {
                    case MapElementType.NPC_READY:
                    case MapElementType.NPC_QUEST:
                    case MapElementType.NPC_ACCOMPLISHED:
                        {
                            bool npcReady;
                            bool npcQuest;
                            bool npcAccomplished;
                            // Records the NPC's original or library room in the module; the id can
                            // join more than one list if several state flags are set.
                            NpcMapModule.UpdateNpcMapElement(m_sceneId, m_roomId, mapElement, out npcReady, out npcQuest, out npcAccomplished);

                            if (npcReady) { m_npcReadyList.Add(mapElement.ElementId); }
                            if (npcQuest) { m_npcQuestList.Add(mapElement.ElementId); }
                            if (npcAccomplished) { m_npcAccomplishedList.Add(mapElement.ElementId); }
                        }
                        break;
                    case MapElementType.CHECKPOINT:
                        {
                            hasCheckpoint = true;
                        }
                        break;
                    case MapElementType.PORTAL:
                        {
                            hasPortal = true;
                        }
                        break;
                    case MapElementType.CHEST:
                        {
                            bool chestOpened;
                            ChestMapModule.UpdateChestMapElement(m_sceneId, m_roomId, mapElement, out chestOpened);
                            // Counts chests that are still closed; for example, three chests with
                            // one open give 2.
                            if (!chestOpened) { openedChestCountRelative++; }
                        }
                        break;
                    default:
                        break;
                }
            }

            // Fires even when the room has no elements, with empty lists and a zero chest count.
            if (m_visitingRoomEvent != null)
            {
                m_visitingRoomEvent(m_sceneId, m_roomId, hasCheckpoint, hasPortal, ref m_npcReadyList, ref m_npcQuestList, ref m_npcAccomplishedList, openedChestCountRelative);
            }
        }

        #endregion

        #region Rescued NPC and opened chests

        /// <summary>
        /// The respawner id is ignored; both modules roll back their progress since the last
        /// checkpoint.
        /// </summary>
        private void RestoreTransitionState(ObjectId respawnerId)
        {
            NpcMapModule.RestoreTransitionState();
            ChestMapModule.RestoreTransitionState();
        }

        private void ResetTransitionState(ObjectId respawnerId)
        {
            NpcMapModule.ResetTransitionState();
            ChestMapModule.ResetTransitionState();
        }

        #endregion
    }
}
