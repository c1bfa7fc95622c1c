/*
 * Singleton that tracks which hint is active for each level. In Start, FillHintMap builds a
 * per-level table from condition id to hint id out of the serialized hintList. UnlockHint looks up
 * a condition in every level's table, records the matching hint as that level's current hint, and
 * raises the unlock event. Current hints are copied into the save state on checkpoint activation
 * and when the save system prepares data. They are copied back at Start and on checkpoint respawn.
 * Tutorial item changes unlock hints using the item id as the condition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class HintSystem : MonoBehaviour
    {
        [SerializeField]
        List<HintLevelData> hintList;
        [SerializeField]
        GameEventObserver gameEventObserver;
        [SerializeField]
        SavableObject savableObject;

        private static HintSystem m_instance;

        /// <summary>
        /// Maps a level id to a table of condition id to hint id, filled only by FillHintMap.
        /// </summary>
        Dictionary<ObjectId, Dictionary<ObjectId, ObjectId>> m_hintMap = new Dictionary<ObjectId, Dictionary<ObjectId, ObjectId>>();
        /// <summary>
        /// Maps a level id to the hint most recently unlocked for it. This is the data that is
        /// saved and restored.
        /// </summary>
        Dictionary<ObjectId, ObjectId> m_currentHintMap = new Dictionary<ObjectId, ObjectId>();

        HintSystemSaveState m_saveState = new HintSystemSaveState();

        ObjectId m_currentLevelId;

        public delegate void UnlockHintEvent(ObjectId hintId, ObjectId levelId);
        event UnlockHintEvent m_unlockHintEvent;

        /// <summary>
        /// Skips a handler that is already in the invocation list, so subscribing twice does not
        /// make it fire twice.
        /// </summary>
        public void SubscribeToUnlockHintEventEvent(UnlockHintEvent unlockHintEvent)
        {
            if (m_unlockHintEvent != null &&
                Array.Exists(m_unlockHintEvent.GetInvocationList(), e => e == (Delegate)unlockHintEvent))
            {
                return;
            }

            m_unlockHintEvent += unlockHintEvent;
        }

        public void UnsubscribeFromUnlockHintEventEvent(UnlockHintEvent unlockHintEvent)
        {
            if (m_unlockHintEvent == null)
            {
                return;
            }

            m_unlockHintEvent -= unlockHintEvent;
        }

        public static HintSystem Instance
        {
            get
            {
                return m_instance;
            }
        }

        /// <summary>
        /// One condition can appear in several levels' tables. Each matching level gets its current
        /// hint replaced and one event raised. A condition found in no table does nothing.
        /// </summary>
        public void UnlockHint(ObjectId conditionId)
        {
            foreach (KeyValuePair<ObjectId, Dictionary<ObjectId, ObjectId>> hintConditionIdMap in m_hintMap)
            {
                ObjectId hintId = null;
                if (hintConditionIdMap.Value.TryGetValue(conditionId, out hintId))
                {
                    m_currentHintMap[hintConditionIdMap.Key] = hintId;
                    if (m_unlockHintEvent != null)
                    {
                        m_unlockHintEvent(hintId, hintConditionIdMap.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when Start found no RoomCoordinator, or before Start has set the level id.
        /// </summary>
        public ObjectId GetActiveHint()
        {
            if (m_currentLevelId == null)
            {
                return null;
            }

            return GetActiveHint(m_currentLevelId);
        }

        /// <summary>
        /// Logs an error and returns null when no hint has been unlocked or restored for the level
        /// yet.
        /// </summary>
        public ObjectId GetActiveHint(ObjectId levelId)
        {
            ObjectId hintId = null;
            if (!m_currentHintMap.TryGetValue(levelId, out hintId))
            {
                string levelIdValue = string.Empty;
                Debug.LogErrorFormat("Can't find level with Id {0} in configuration.", levelIdValue);
            }

            return hintId;
        }

        [Serializable]
        public class HintSystemSaveState : SavableData
        {
            public Dictionary<ObjectId, ObjectId> currentHintMap = new Dictionary<ObjectId, ObjectId>();
        }

        [Serializable]
        struct HintConditionData
        {
            public ObjectId conditionId;
            public ObjectId hintId;
        }

        [Serializable]
        struct HintLevelData
        {
            public ObjectId levelId;
            public List<HintConditionData> hintList;
        }

        void Awake()
        {
            // A second instance destroys its own component and throws before hooking checkpoints.
            // Only the first instance stays reachable through Instance.
            if (m_instance != null && m_instance != this)
            {
                Destroy(this);
                throw new Exception("An instance of this singleton already exists.");
            }
            else
            {
                m_instance = this;
            }

            gameEventObserver.SetOnCheckpointRespawn(OnCheckpointRespawn);
            gameEventObserver.SetOnCheckpointActivated(OnCheckpointActivation);
        }

        // Use this for initialization
        void Start()
        {
            // Without a SavableObject, the save state stays empty and nothing is restored at
            // startup.
            if (savableObject)
            {
                StorybookSaveGameDataConfig saveGameDataConfig =
                    SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

                // PrepareSaveState is passed for both save callbacks. The returned object replaces
                // m_saveState and is then copied into m_currentHintMap.
                m_saveState = savableObject.InitAndRetrieveSavableData(
                    m_saveState, saveGameDataConfig.GetCheckpointSectionId(),
                    PrepareSaveState, PrepareSaveState,
                    SavableObject.SaveMode.SAVE_ALWAYS) as HintSystemSaveState;
                RestoreSaveState();
            }

            FillHintMap();

            RoomCoordinator roomCoordinator = RoomCoordinator.Instance;
            if (roomCoordinator != null)
            {
                m_currentLevelId = roomCoordinator.LevelId;
            }

            ItemChangeStateObserver itemChangeStateObserver = ItemChangeStateObserver.Instance;
            if (itemChangeStateObserver != null)
            {
                itemChangeStateObserver.SubscribeToItemChangeStateEvent(ItemChangeStateEvent);
            }
        }

        void OnDestroy()
        {
            ItemChangeStateObserver itemChangeStateObserver = ItemChangeStateObserver.Instance;
            if (itemChangeStateObserver != null)
            {
                itemChangeStateObserver.UnsubscribeFromItemChangeStateEvent(ItemChangeStateEvent);
            }
        }

        /// <summary>
        /// Copies entries over without clearing, so a level saved earlier but missing now keeps its
        /// saved hint.
        /// </summary>
        void PrepareSaveState()
        {
            foreach (KeyValuePair<ObjectId, ObjectId> entry in m_currentHintMap)
            {
                m_saveState.currentHintMap[entry.Key] = entry.Value;
            }
        }

        /// <summary>
        /// Overwrites the current hint for each saved level. Levels whose hint changed but were
        /// never saved keep their newer hint.
        /// </summary>
        void RestoreSaveState()
        {
            foreach (KeyValuePair<ObjectId, ObjectId> entry in m_saveState.currentHintMap)
            {
                m_currentHintMap[entry.Key] = entry.Value;
            }
        }

        void OnCheckpointRespawn(ObjectId id)
        {
            RestoreSaveState();
        }

        void OnCheckpointActivation(ObjectId id)
        {
            PrepareSaveState();
        }

        /// <summary>
        /// A later entry with the same level id replaces the earlier table. A repeated condition id
        /// within one level keeps the last hint.
        /// </summary>
        void FillHintMap()
        {
            foreach (HintLevelData hintEntry in hintList)
            {
                Dictionary<ObjectId, ObjectId> hintConditionIdMap = new Dictionary<ObjectId, ObjectId>();
                foreach (HintConditionData hintConditionIdEntry in hintEntry.hintList)
                {
                    hintConditionIdMap[hintConditionIdEntry.conditionId] = hintConditionIdEntry.hintId;
                }

                m_hintMap[hintEntry.levelId] = hintConditionIdMap;
            }
        }

        /// <summary>
        /// For tutorial items, the item id itself is used as the condition id.
        /// </summary>
        void ItemChangeStateEvent(EChangingStatusItemType itemType, ObjectId itemId)
        {
            if (itemType == EChangingStatusItemType.eTutorial)
            {
                UnlockHint(itemId);
            }
        }
    }
}
