/*
 * Unlocks a final hint once all quests are done, choosing between a verified and a not-verified
 * condition from exploration progress. Start subscribes to chest exits, NPC item state changes and
 * RETURN task completions. Each of these registers the component with LastUpdateObserver.
 * LastFrameUpdate then runs DoEvaluation and unregisters. The verified hint needs every listed
 * world visited, every chest in them opened and every NPC outside the library world found.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class FinalPlotHintUnlocker : MonoBehaviour, ILastUpdateListener
    {
        private static ObjectId OZ_NPC_CHARACTER_ID = new ObjectId("Oz", ObjectId.Usage.Animator);
        private static List<ObjectId> WORLD_ID_LIST = new List<ObjectId>
        {
            new ObjectId("libraryLevel", ObjectId.Usage.Animator),
            new ObjectId("medievalLevel", ObjectId.Usage.Animator),
            new ObjectId("seaLevel", ObjectId.Usage.Animator),
            new ObjectId("ancientLevel", ObjectId.Usage.Animator),
            new ObjectId("victorianLevel", ObjectId.Usage.Animator)
        };
        /// <summary>
        /// The evaluation loop compares each world id to this one to leave the library's NPCs out
        /// of the NPC counts.
        /// </summary>
        private static ObjectId WORLD_LIBRARY_ID = new ObjectId("libraryLevel", ObjectId.Usage.Animator);

        [SerializeField]
        ObjectId verifiedConditionId;
        [SerializeField]
        ObjectId notVerifiedConditionId;

        HintSystem m_hintSystem;
        MapElementNotifier m_mapElementNotifier;
        ItemChangeStateObserver m_itemChangeStateObserver;
        QuestSystem m_questSystem;

        public void LastFrameUpdate()
        {
            DoEvaluation();
            LastUpdateObserver.Instance.Unregister(gameObject);
        }

        void Start()
        {
            m_hintSystem = HintSystem.Instance;

            m_mapElementNotifier = TSingleton<MapElementNotifier>.Instance;
            m_mapElementNotifier.SubscribeToExitElementEvent(ExitElementEvent);

            m_itemChangeStateObserver = ItemChangeStateObserver.Instance;
            m_itemChangeStateObserver.SubscribeToItemChangeStateEvent(ItemChangeStateEvent);

            m_questSystem = QuestSystem.Instance;
            m_questSystem.SubscribeToTaskCompletedEvent(TaskCompletedEvent);
        }

        /// <summary>
        /// These null checks cover the case where Start never ran, so the subscriptions were never
        /// made.
        /// </summary>
        void OnDestroy()
        {
            if (m_mapElementNotifier != null)
            {
                m_mapElementNotifier.UnsubscribeFromExitElementEvent(ExitElementEvent);
            }

            if (m_itemChangeStateObserver != null)
            {
                m_itemChangeStateObserver.UnsubscribeFromItemChangeStateEvent(ItemChangeStateEvent);
            }

            if (m_questSystem != null)
            {
                m_questSystem.UnsubscribeFromTaskCompletedEvent(TaskCompletedEvent);
            }
        }

        /// <summary>
        /// Only chest exits matter here; other map element types are ignored.
        /// </summary>
        void ExitElementEvent(ObjectId sceneId, ObjectId roomId, ObjectId elementId, MapElementType elementType)
        {
            if (elementType == MapElementType.CHEST)
            {
                LastUpdateObserver.Instance.Register(gameObject, this);
            }
        }

        void ItemChangeStateEvent(EChangingStatusItemType itemType, ObjectId itemId)
        {
            if (itemType == EChangingStatusItemType.eNPC)
            {
                LastUpdateObserver.Instance.Register(gameObject, this);
            }
        }

        void TaskCompletedEvent(ObjectId npcId, ObjectId questId, Task.TaskType taskType)
        {
            if (taskType == Task.TaskType.RETURN)
            {
                LastUpdateObserver.Instance.Register(gameObject, this);
            }
        }

        void DoEvaluation()
        {
            bool allQuestsCompleted = QuestSystem.Instance.IsAllQuestsCompleted();
            // While any quest is still open, no hint is unlocked, not even the not-verified one.
            if (allQuestsCompleted)
            {
                bool verified = true;
                MapInfoCollector mapInfoCollector = MapInfoCollector.Instance;
                int totalChest = 0;
                int found = 0;
                int totalNpcs = 0;
                int foundNpcs = 0;
                foreach (ObjectId worldId in WORLD_ID_LIST)
                {
                    // Once an unvisited world is met, verified stays false and the loop breaks.
                    // Later worlds add nothing to the counts.
                    verified &= mapInfoCollector.HasVisitedWorld(worldId);
                    if (verified)
                    {
                        totalChest += mapInfoCollector.GetTotalChestCount(worldId);
                        found += mapInfoCollector.GetOpenedChestCount(worldId);
                        if (worldId != WORLD_LIBRARY_ID)
                        {
                            totalNpcs += mapInfoCollector.GetTotalNPCCount(worldId);
                            foundNpcs += mapInfoCollector.GetFoundNPCCount(worldId);
                        }
                    }
                    else
                    {
                        break;
                    }
                }

                // For example, 10 chests with 10 opened passes, 9 of 10 fails, and 0 of 0 fails
                // because at least one chest must have been opened.
                verified &= found > 0 && totalChest == found;
                // Applies the same rule to NPCs, counted only outside the library world. At least
                // one NPC must have been found and all of them must be found.
                verified &= foundNpcs > 0 && totalNpcs == foundNpcs;

                if (verified)
                {
                    m_hintSystem.UnlockHint(verifiedConditionId);
                }
                else
                {
                    m_hintSystem.UnlockHint(notVerifiedConditionId);
                }
            }
        }
    }
}
