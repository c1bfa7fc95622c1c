/*
 * Serializable task with a fixed id, a type and a completion flag. Quest reads and sets the flag
 * to track progress, and the serialized fields let tasks be edited in the Inspector.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class Task
    {
        [SerializeField]
        private ObjectId m_id;
        [SerializeField]
        private bool m_completed;
        [SerializeField]
        private TaskType m_type;

        public Task(ObjectId id)
        {
            m_id = id;
        }

        public ObjectId Id { get { return m_id; } }
        public TaskType Type 
        {
            get { return m_type; }
            set { m_type = value; } 
        }

        public bool Completed 
        { 
            get { return m_completed; }
            set { m_completed = value; }
        }

        public enum TaskType
        {
            INVALID,
            FIND,
            RETURN
        }
    }
}
