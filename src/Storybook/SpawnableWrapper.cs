using UnityEngine;

namespace Storybook
{
    public abstract class SpawnableWrapper : MonoBehaviour, ISpawnable
    {
        public abstract Rigidbody2D RigidBody { get; set; }
        public abstract EventWithParameters EndEvent { get; }

        // Subscribe to the end event.
        // Currently only the last Spawner can be subscribed to this method!
        public void SubscribeToEndEvent(Spawner spawner)
        {
            if (m_lastSpawner != null)
            {
                EndEvent.RemoveListener(m_lastSpawner.OnEndEvent);
                // The previous spawner no longer owns this object.
                m_lastSpawner.ForgetSpawnedObject(gameObject);
            }

            EndEvent.AddListener(spawner.OnEndEvent);
            m_lastSpawner = spawner;
        }

        /// <summary>
        /// Clears the remembered spawner even if a different one was passed in.
        /// </summary>
        public void UnsubscribeFromEndEvent(Spawner spawner)
        {
            EndEvent.RemoveListener(spawner.OnEndEvent);
            m_lastSpawner = null;
        }

        private Spawner m_lastSpawner = null;
    }

} // Storybook
