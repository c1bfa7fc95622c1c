using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

namespace Storybook
{
    /// Triggers a sound event via a game event
    public class SoundEventTrigger : MonoBehaviour
    {
        #region Fields
        /// The id of the SoundComponent scene reference
        public ObjectId soundComponentId = new ObjectId("SoundComponent Id", ObjectId.Usage.Animator);
        /// The id of the sound event
        public ObjectId soundEventId = new ObjectId("SoundEvent Id", ObjectId.Usage.Animator);
        /// The sound component to use. If this is not set, it will be searched via the soundComponentId
        public SoundComponent soundComponent;

        /// The type of game event that will play the sound event
        public EmitterGameEvent playEvent;
        /// The type of game event that will stop the sound event
        public EmitterGameEvent stopEvent;
        /// The collision tag the system compares with when triggers a collision event
        public string collisionTag = string.Empty;
        /// If true, restart the event even though it's still playing
        public bool restart;

        /// True if the level has been loaded
        private bool m_levelLoaded;
        /// List of game events that need to be handled when the level is loaded
        private List<EmitterGameEvent> m_onLoadedHandleEventList = new List<EmitterGameEvent>();
        /// Reference to the Sound Component
        private SoundComponent m_soundComponent;
        #endregion

        #region Public methods
        /// Plays the sound event
        public void TriggerPlay()
        {
            // Without restart, a play request is ignored while the event is still playing, so a
            // repeated trigger won't cut the sound off.
            if(!(m_soundComponent.IsPlaying(soundEventId)) || restart)
            {
                m_soundComponent.Play(soundEventId);
            }
        }

        /// Stops the sound event
        public void TriggerStop()
        {
            // Stop is sent even when nothing is playing.
            m_soundComponent.Stop(soundEventId);
        }
        #endregion

        #region Unity Methods
        /// Unity message
        private void Awake()
        {
            // The component is resolved in Awake so it is ready before OnEnable and Start can fire
            // or queue an event.
            CacheSoundComponent();
        }

        /// Unity message
        private void OnEnable()
        {
            // Before the level has loaded, events are kept in arrival order and replayed by
            // LoadCallback.
            if(m_levelLoaded)
            {
                HandleGameEvent(EmitterGameEvent.ObjectEnable);
            }
            else
            {
                m_onLoadedHandleEventList.Add(EmitterGameEvent.ObjectEnable);
            }
        }

        /// Unity message
        private void Start()
        {
            if(m_levelLoaded)
            {
                HandleGameEvent(EmitterGameEvent.ObjectStart);
            }
            else
            {
                m_onLoadedHandleEventList.Add(EmitterGameEvent.ObjectStart);
            }

            // Subscribing happens after ObjectStart is queued, so an immediate load callback still
            // sees it.
            LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
        }

        /// Unity message
        private void OnDisable()
        {
            if(m_levelLoaded)
            {
                HandleGameEvent(EmitterGameEvent.ObjectDisable);
            }
            else
            {
                m_onLoadedHandleEventList.Add(EmitterGameEvent.ObjectDisable);
            }
        }

        /// Unity message
        private void OnDestroy()
        {
            LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
        }

        /// Unity message
        private void OnTriggerEnter2D(Collider2D other)
        {
            // An empty collisionTag accepts any collider; otherwise the tag must match.
            if(string.IsNullOrEmpty(collisionTag) || other.CompareTag(collisionTag))
            {
                if(m_levelLoaded)
                {
                    HandleGameEvent(EmitterGameEvent.TriggerEnter2D);
                }
                else
                {
                    m_onLoadedHandleEventList.Add(EmitterGameEvent.TriggerEnter2D);
                }
            }
        }

        /// Unity message
        private void OnTriggerExit2D(Collider2D other)
        {
            if(string.IsNullOrEmpty(collisionTag) || other.CompareTag(collisionTag))
            {
                if(m_levelLoaded)
                {
                    HandleGameEvent(EmitterGameEvent.TriggerExit2D);
                }
                else
                {
                    m_onLoadedHandleEventList.Add(EmitterGameEvent.TriggerExit2D);
                }
            }
        }

        /// Unity message
        private void OnCollisionEnter2D(Collision2D collision)
        {
            // For collisions the tag is read from the other object's GameObject.
            if(string.IsNullOrEmpty(collisionTag) || collision.gameObject.CompareTag(collisionTag))
            {
                if(m_levelLoaded)
                {
                    HandleGameEvent(EmitterGameEvent.CollisionEnter2D);
                }
                else
                {
                    m_onLoadedHandleEventList.Add(EmitterGameEvent.CollisionEnter2D);
                }
            }
        }

        /// Unity message
        private void OnCollisionExit2D(Collision2D collision)
        {
            if(string.IsNullOrEmpty(collisionTag) || collision.gameObject.CompareTag(collisionTag))
            {
                if(m_levelLoaded)
                {
                    HandleGameEvent(EmitterGameEvent.CollisionExit2D);
                }
                else
                {
                    m_onLoadedHandleEventList.Add(EmitterGameEvent.CollisionExit2D);
                }
            }
        }
        #endregion

        #region Private methods
        /// Handle the game event if it's the same as the one the system is listening
        private void HandleGameEvent(EmitterGameEvent gameEvent)
        {
            // Play is checked before stop, so when playEvent and stopEvent are the same event the
            // sound starts and is then stopped at once.
            if(playEvent == gameEvent)
            {
                TriggerPlay();
            }

            if(stopEvent == gameEvent)
            {
                TriggerStop();
            }
        }

        /// Utility method to cache the SoundComponent
        private void CacheSoundComponent()
        {
            // An assigned soundComponent wins over the scene reference lookup.
            m_soundComponent = soundComponent;
            if(m_soundComponent == null)
            {
                GameObject soundComponentGO = SceneReferenceSystem.Instance.Get(soundComponentId);
                if(soundComponentGO)
                {
                    m_soundComponent = soundComponentGO.GetComponent<SoundComponent>();
                }
            }
        }

        /// Listener of the callback when the level has been loaded
        private void LoadCallback()
        {
            // Set flag
            m_levelLoaded = true;

            // Handle events that were called before the level was loaded
            foreach (EmitterGameEvent gameEvent in m_onLoadedHandleEventList)
            {
                // The queue is not cleared after replay.
                HandleGameEvent(gameEvent);
            }

            // Unregister from callback
            LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
        }
        #endregion
    }
}
