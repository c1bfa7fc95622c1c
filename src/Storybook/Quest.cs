/*
 * Serializable quest record with an id, the NPC it belongs to, a type and a list of tasks.
 * Completion is derived from the tasks: the quest is done when every task is done, and tasks of
 * one type can be checked or completed on their own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class Quest
    {
        [SerializeField]
        private ObjectId m_id;
        [SerializeField]
        private ObjectId m_NPCId;
        [SerializeField]
        private QuestType m_type;
        [SerializeField]
        private List<Task> m_taskList = new List<Task>();

        public Quest(ObjectId id)
        {
            m_id = id;
        }

        public List<Task> TaskList { get { return m_taskList; } }
        public ObjectId Id { get { return m_id; } }
        public ObjectId NPCId 
        {
            get { return m_NPCId; }
            set { m_NPCId = value; }
        }

        public QuestType Type 
        {
            get { return m_type; }
            set { m_type = value; }
        }

        /// <summary>
        /// An empty task list counts as completed.
        /// </summary>
        public bool IsCompleted()
        {
            foreach(Task task in m_taskList)
            {
                if(task.Completed == false) return false;
            }
            return true;
        }

        /// <summary>
        /// Only tasks of the given type are checked, so a type no task has returns true. Example:
        /// with FIND done and RETURN open, FIND gives true and RETURN gives false.
        /// </summary>
        public bool IsTasksCompleted(Task.TaskType taskType)
        {
            foreach (Task task in m_taskList)
            {
                if(task.Type == taskType)
                {
                    if(task.Completed == false) return false;
                }
                
            }
            return true;
        }

        /// <summary>
        /// Completes only the first open task of that type, in list order, and returns false when
        /// none is left. A quest with two FIND tasks therefore needs two calls.
        /// </summary>
        public bool SetTaskCompleted(Task.TaskType taskType)
        {
            bool taskCompleted = false;
            foreach (Task task in m_taskList)
            {
                if(task.Completed == false && task.Type == taskType)
                {
                    task.Completed = true;
                    taskCompleted = true;
                    break;
                }
            }
            return taskCompleted;
        }

        public enum QuestType
        {
            INVALID,
            LOST_OBJECT
        }

    }
}
