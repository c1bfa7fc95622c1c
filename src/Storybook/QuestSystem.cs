/*
 * Scene-wide singleton that tracks quests by id, answers completion queries, marks tasks done and
 * ties quest progress to checkpoints. Start loads the saved quests, then adds each Inspector quest
 * whose id is not present yet. Activating a checkpoint snapshots the live quests into the save
 * state, and respawning at a checkpoint copies that snapshot back over them. SetTaskCompleted
 * raises the task-completed event and can notify the item-state observer about the quest's NPC.
 * gameEventObserver must be assigned before Awake runs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class QuestSystem : MonoBehaviour
    {
        /// <summary>
        /// Authoring list only. Queries go through m_questMap, which Start fills from this list.
        /// </summary>
        [HideInInspector]
        public List<Quest> questList;
        public GameEventObserver gameEventObserver;
        public SavableObject savableObject;
        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so it is null before the first Awake runs and
        /// after the instance is destroyed.
        /// </summary>
        private static QuestSystem m_instance;

        public delegate void TaskCompletedEvent(ObjectId npcId,ObjectId questId,Task.TaskType taskType);
        /// <summary>
        /// Live quests by id. Their tasks change as play goes on, while m_saveState holds separate
        /// copies.
        /// </summary>
        private Dictionary<ObjectId, Quest> m_questMap = new Dictionary<ObjectId, Quest>();
        private QuestSystemSaveState m_saveState = new QuestSystemSaveState();
        private event TaskCompletedEvent e_taskCompletedEvent;

        public QuestSystem()
        {

        }

        [System.Serializable]
        public class QuestSystemSaveState : SavableData
        {
            public Dictionary<ObjectId,Quest> questMap = new Dictionary<ObjectId, Quest>();
        }

        public static QuestSystem Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// A delegate that is already subscribed is ignored, so each subscriber is called once per
        /// completed task. Delegate equality compares target and method, so a new delegate for the
        /// same method on the same object counts as present.
        /// </summary>
        public void SubscribeToTaskCompletedEvent(TaskCompletedEvent taskCompletedEvent)
        {
            if (e_taskCompletedEvent != null)
            {
                var invocationList = e_taskCompletedEvent.GetInvocationList();
                bool existsInList = 0 < System.Linq.Enumerable.Count(invocationList, (del) => { return del == taskCompletedEvent; });
                if (existsInList == true) return;
            }
            e_taskCompletedEvent += taskCompletedEvent;
        }

        /// <summary>
        /// Removing a delegate that was never added leaves the event unchanged.
        /// </summary>
        public void UnsubscribeFromTaskCompletedEvent(TaskCompletedEvent taskCompletedEvent)
        {
            if (e_taskCompletedEvent == null) return;

            e_taskCompletedEvent -= taskCompletedEvent;
        }

        /// <summary>
        /// An empty map gives true. The loop stops at the first unfinished quest.
        /// </summary>
        public bool IsAllQuestsCompleted()
        {
            bool isAllQuestsCompleted = true;
            foreach (KeyValuePair<ObjectId, Quest> kv in m_questMap)
            {
                if(kv.Value.IsCompleted() == false)
                {
                    isAllQuestsCompleted = false;
                    break;
                }
            }

            return isAllQuestsCompleted;
        }
        /// <summary>
        /// An unknown id logs an error through GetQuest and returns false.
        /// </summary>
        public bool IsQuestCompleted(ObjectId questId)
        {
            bool isCompleted = false;
            Quest quest = GetQuest(questId);
            if (quest != null)
            {
                isCompleted = quest.IsCompleted();
            }

            return isCompleted;
        }

        /// <summary>
        /// Returns false for an unknown quest, but true for a known quest that has no task of the
        /// given type.
        /// </summary>
        public bool IsTasksOfQuestCompleted(ObjectId questId,Task.TaskType taskType)
        {
            bool isCompleted = false;
            Quest quest = GetQuest(questId);
            if (quest != null)
            {
                isCompleted = quest.IsTasksCompleted(taskType);
            }

            return isCompleted;
        }

        /// <summary>
        /// The event fires only when a task actually changed from open to done, and it passes the
        /// quest's NPC id. An unknown quest id only logs.
        /// </summary>
        public void SetTaskCompleted(ObjectId questId,Task.TaskType taskType)
        {
            Quest quest = GetQuest(questId);
            if(quest != null)
            {
                if(quest.SetTaskCompleted(taskType))
                {
                    e_taskCompletedEvent?.Invoke(quest.NPCId,questId, taskType);
                }

                // Runs on every FIND call for a quest with a valid NPC id, even when no task
                // changed. It notifies the item-state observer only when the NPC system reports
                // the NPC as ACCOMPLISHED.
                if(quest.NPCId.IsInvalid() == false && taskType == Task.TaskType.FIND)
                {
                    var npcSystem = NPCSystem.Instance;
                    if (npcSystem != null)
                    {
                        var state = npcSystem.GetNPCState(quest.NPCId);
                        if(state == Npc.State.ACCOMPLISHED)
                        {
                            var itemChangeStateObserver = ItemChangeStateObserver.Instance;
                            if(itemChangeStateObserver != null)
                            {
                                itemChangeStateObserver.NotifyItemStateChanged(EChangingStatusItemType.eNPC, quest.NPCId);
                            }
                        }
                    }
                }
            }
        }

        private void Awake()
        {
            // A second instance destroys itself and throws, so the event hooks below are never set
            // up for it.
            if (m_instance != null && m_instance != this)
            {
                Destroy(this);
                throw new System.Exception("An instance of this singleton already exists.");
            }
            else
            {
                m_instance = this;
            }

            // A respawn restores quests from the last checkpoint snapshot, and an activation takes
            // a new snapshot.
            gameEventObserver.SetOnCheckpointRespawn(new GameEventObserver.OnCheckpointRespawn(OnCheckpointRespawn));
            gameEventObserver.SetOnCheckpointActivated(new GameEventObserver.OnCheckpointActivated(OnCheckpointActivation));
        }

        void Start()
        {
            if (savableObject != null)
            {
                var saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                // FillSaveState is passed for both callbacks. The returned data replaces
                // m_saveState, and RestoreSaveState then copies its quests into the map.
                m_saveState = savableObject.InitAndRetrieveSavableData(m_saveState, saveGameDataConfig.GetCheckpointSectionId(), FillSaveState, FillSaveState, SavableObject.SaveMode.SAVE_ALWAYS) as QuestSystemSaveState;
                RestoreSaveState(null);
            }

            // Runs after the restore, so saved progress takes precedence over the Inspector quest
            // with the same id.
            foreach (Quest quest in questList)
            {
                if (m_questMap.ContainsKey(quest.Id) == false)
                {
                    m_questMap[quest.Id] = quest;
                }
            }
        }

        private void OnDestroy()
        {
            if (m_instance == this)
            {
                m_instance = null;
            }
        }

        /// <summary>
        /// Returns null for an unknown id after logging an error, and every caller in this class
        /// checks for null.
        /// </summary>
        private Quest GetQuest(ObjectId questId)
        {
            Quest quest = null;
            bool exists = m_questMap.TryGetValue(questId, out quest);
            if (exists == false)
            {
                string name = string.Empty;
                Debug.LogErrorFormat("Quest {0} not found.", name);
            }
            return quest;
        }

        /// <summary>
        /// Entries are added or replaced but never removed. Copies are stored, so later task
        /// changes do not reach the snapshot.
        /// </summary>
        private void FillSaveState()
        {
            foreach (KeyValuePair<ObjectId, Quest> kv in m_questMap)
            {
                m_saveState.questMap[kv.Key] = Copy(kv.Value);
            }
        }

        /// <summary>
        /// Deep copy of the quest and its tasks, so the live map and the snapshot share no Task
        /// objects.
        /// </summary>
        private static Quest Copy(Quest quest)
        {
            Quest copy = new Quest(quest.Id) { NPCId = quest.NPCId, Type = quest.Type };
            foreach (Task task in quest.TaskList)
            {
                copy.TaskList.Add(new Task(task.Id) { Type = task.Type, Completed = task.Completed });
            }
            return copy;
        }

        /// <summary>
        /// Each saved id gets a fresh copy, so the snapshot stays intact for later respawns. Quests
        /// in the map with no saved entry are left as they are.
        /// </summary>
        private void RestoreSaveState(ObjectId Id)
        {
            foreach (KeyValuePair<ObjectId, Quest> kv in m_saveState.questMap)
            {
                m_questMap[kv.Key] = Copy(kv.Value);
            }
        }

        private void OnCheckpointRespawn(ObjectId id)
        {
            RestoreSaveState(id);
        }

        private void OnCheckpointActivation(ObjectId id)
        {
            FillSaveState();
        }
    }
}
