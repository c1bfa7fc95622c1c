/*
 * Tracks NPCs for the map: which ones were rescued, which were rescued since the last checkpoint,
 * and in which rooms each NPC's map element was seen. UpdateNpcMapElement, called during room
 * scans, records the original or library room per element id. OnNpcChangeState, subscribed through
 * InitModule, uses those rooms to send exit and enter notifications through MapElementNotifier
 * when an NPC's state changes. The location dictionary is the saved data, and the rescued sets are
 * rolled back or committed by the checkpoint respawn and activation calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class NpcMapModule
    {
        #region Definitions

        [Serializable]
        public class NpcMapModuleSaveState
        {
            /// <summary>
            /// Keyed by the NPC's element id; this is the only data the module persists.
            /// </summary>
            public Dictionary<ObjectId, NpcMapElementLocation> mapElementLocationDictionary = new Dictionary<ObjectId, NpcMapElementLocation>();
        }

        #endregion

        #region Members

        private int m_npcTotalCount;

        private HashSet<ObjectId> m_rescuedNpc = new HashSet<ObjectId>();

        /// <summary>
        /// NPCs rescued since the last activated checkpoint; they are removed from m_rescuedNpc on
        /// respawn.
        /// </summary>
        private HashSet<ObjectId> m_rescuedNpcTransitionState = new HashSet<ObjectId>();

        private Dictionary<ObjectId, NpcMapElementLocation> m_mapElementLocationDictionary = new Dictionary<ObjectId, NpcMapElementLocation>();

        #endregion

        public NpcMapModule()
        {

        }

        public void InitModule()
        {
            ItemChangeStateObserver.Instance.SubscribeToItemChangeStateEvent(OnNpcChangeState);
        }

        public void DestroyModule()
        {
            ItemChangeStateObserver.Instance.UnsubscribeFromItemChangeStateEvent(OnNpcChangeState);
        }

        #region Properties

        public int GetRescuedNpcCount()
        {
            return m_rescuedNpc.Count;
        }

        public int GetNpcTotalCount()
        {
            return m_npcTotalCount;
        }

        public void SetNpcRescued(ObjectId npcId)
        {
            m_rescuedNpc.Add(npcId);
        }

        public void AddNpc()
        {
            m_npcTotalCount++;
        }

        #endregion

        #region SaveState

        /// <summary>
        /// Hands over the live dictionary rather than a copy, so the save state and the module
        /// share one instance until either replaces it.
        /// </summary>
        public void SaveState(NpcMapModuleSaveState moduleSaveState)
        {
            moduleSaveState.mapElementLocationDictionary = m_mapElementLocationDictionary;
        }

        /// <summary>
        /// Adopts the saved dictionary as the module's own, discarding any locations gathered
        /// before the restore.
        /// </summary>
        public void RestoreState(NpcMapModuleSaveState moduleSaveState)
        {
            m_mapElementLocationDictionary = moduleSaveState.mapElementLocationDictionary;
        }

        #endregion

        #region Respawn rewind

        /// <summary>
        /// The transition set is left as it is; a second respawn removes the same ids again, which
        /// changes nothing on a HashSet.
        /// </summary>
        public void RestoreTransitionState()
        {
            foreach(ObjectId rescuedNpcAfterCheckpoint in m_rescuedNpcTransitionState)
            {
                m_rescuedNpc.Remove(rescuedNpcAfterCheckpoint);
            }
        }

        public void ResetTransitionState()
        {
            m_rescuedNpcTransitionState.Clear();
        }

        #endregion

        #region NPC changed state

        private void OnNpcChangeState(EChangingStatusItemType itemType, ObjectId npcId)
        {
            //If the change type is not an NPC, discard it
            if (itemType == EChangingStatusItemType.eNPC)
            {
                Npc.State newState = NPCSystem.Instance.GetNPCState(npcId);

                // READY changes produce no notification; every other state is routed below.
                if (newState != Npc.State.READY)
                {
                    NpcMapElementLocation npcMapElementLocation = null;
                    // A missing entry leaves the location null; in that case the first branch
                    // still marks the NPC rescued but sends no notification.
                    m_mapElementLocationDictionary.TryGetValue(npcId, out npcMapElementLocation);
                    string debugStateName = string.Empty;

                    //Notify the state change
                    bool isInCurrentScene = NPCSystem.Instance.IsInCurrentScene(npcId);
                    // The first non-READY change for an NPC in the current scene marks it rescued.
                    // It leaves its original room's READY marker and, if the library room is
                    // known, appears there as QUEST or ACCOMPLISHED; other states add nothing to
                    // the library.
                    if (isInCurrentScene && !m_rescuedNpc.Contains(npcId))
                    {
                        SetNpcRescued(npcId);
                        m_rescuedNpcTransitionState.Add(npcId);

                        if (npcMapElementLocation != null)
                        {
                            MapLocation originalLocation = npcMapElementLocation.GetOriginalLocation();
                            MapElementNotifier.Instance.NotifyExitElement(originalLocation.SceneId, originalLocation.RoomId, npcId, MapElementType.NPC_READY);

                            MapLocation libraryLocation = npcMapElementLocation.GetLibraryLocation();
                            if (libraryLocation.IsValid)
                            {
                                if (newState == Npc.State.QUEST)
                                {
                                    MapElementNotifier.Instance.NotifyEnterElement(libraryLocation.SceneId, libraryLocation.RoomId, npcId, MapElementType.NPC_QUEST);
                                }
                                else if (newState == Npc.State.ACCOMPLISHED)
                                {
                                    MapElementNotifier.Instance.NotifyEnterElement(libraryLocation.SceneId, libraryLocation.RoomId, npcId, MapElementType.NPC_ACCOMPLISHED);
                                }
                            }
                        }
                    }
                    else if (npcMapElementLocation != null)
                    {
                        // Reached for NPCs already rescued or outside the current scene whose
                        // location is recorded in the dictionary.
                        MapLocation libraryLocation = npcMapElementLocation.GetLibraryLocation();
                        // Later changes move the NPC between markers in its library room: QUEST
                        // adds the quest marker, WAITING removes it, ACCOMPLISHED swaps it for the
                        // accomplished marker, and FINISHED removes that one.
                        switch (newState)
                        {
                            case Npc.State.QUEST:
                                {
                                    MapElementNotifier.Instance.NotifyEnterElement(libraryLocation.SceneId, libraryLocation.RoomId, npcId, MapElementType.NPC_QUEST);
                                }
                                break;
                            case Npc.State.WAITING:
                                {
                                    MapElementNotifier.Instance.NotifyExitElement(libraryLocation.SceneId, libraryLocation.RoomId, npcId, MapElementType.NPC_QUEST);
                                }
                                break;
                            case Npc.State.ACCOMPLISHED:
                                {
                                    MapElementNotifier.Instance.NotifyExitElement(libraryLocation.SceneId, libraryLocation.RoomId, npcId, MapElementType.NPC_QUEST);
                                    MapElementNotifier.Instance.NotifyEnterElement(libraryLocation.SceneId, libraryLocation.RoomId, npcId, MapElementType.NPC_ACCOMPLISHED);
                                }
                                break;
                            case Npc.State.FINISHED:
                                {
                                    MapElementNotifier.Instance.NotifyExitElement(libraryLocation.SceneId, libraryLocation.RoomId, npcId, MapElementType.NPC_ACCOMPLISHED);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
        }

		#endregion

		/// <summary>
		/// Called once for each NPC element overlapping an entered room. An element seen while in
		/// the library updates the library room, otherwise the original room. For example, seen
		/// first in room A it gives original A; seen later in library room L it gives library L and
		/// keeps A.
		/// </summary>
		public void UpdateNpcMapElement(ObjectId m_sceneId, ObjectId m_roomId, MapElement mapElement, out bool npcReady, out bool npcQuest, out bool npcAccomplished)
		{
			NpcMapElement npcMapElement = mapElement as NpcMapElement;

			NpcMapElementLocation npcMapElementLocation = null;
			if (!m_mapElementLocationDictionary.TryGetValue(npcMapElement.ElementId, out npcMapElementLocation))
			{
				npcMapElementLocation = new NpcMapElementLocation();
			}

			//We start including the "In Library" virtual state
			if (npcMapElement.IsInLibrary())
			{
				npcMapElementLocation.SetLibraryLocation(m_sceneId, m_roomId);
			}
			else
			{
				npcMapElementLocation.SetOriginalLocation(m_sceneId, m_roomId);
			}
			// Stores new entries; for an existing id it writes back the same object already
			// changed above.
			m_mapElementLocationDictionary[npcMapElement.ElementId] = npcMapElementLocation;

            // The three flags come straight from the element and decide which of the notifier's
            // lists the id joins.
            npcReady = npcMapElement.IsNpcInReadyState();
            npcQuest = npcMapElement.IsNpcInQuestState();
            npcAccomplished = npcMapElement.IsNpcInAccomplishedState();
        }
	}
}
