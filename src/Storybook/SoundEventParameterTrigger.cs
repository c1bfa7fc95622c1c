using System.Collections.Generic;
using UnityEngine;
using FMODUnity;

namespace Storybook
{
    /// Triggers a sound event parameters via a game event
    public class SoundEventParameterTrigger : MonoBehaviour
    {
        #region Fields
        /// The id of the SoundComponent scene reference
        public ObjectId soundComponentId = new ObjectId("SoundComponent Id", ObjectId.Usage.Animator);
        /// The id of the sound event
        public ObjectId soundEventId = new ObjectId("SoundEvent Id", ObjectId.Usage.Animator);
        /// The sound component to use. If this is not set, it will be searched via the soundComponentId
        public SoundComponent soundComponent;

        /// The type of game event the system listens to
        public EmitterGameEvent triggerEvent;
        /// The collision tag the system compares with when triggers a collision event
        public string collisionTag = string.Empty;
        /// The parameter list that will be trigger when the event is handled
        public List<SoundEventParameter> parameterList;

        /// True if the level has been loaded
        private bool m_levelLoaded;
        /// List of game events that need to be handled when the level is loaded
        private List<EmitterGameEvent> m_onLoadedHandleEventList = new List<EmitterGameEvent>();
        /// Reference to the Sound Component
        private SoundComponent m_soundComponent;
        #endregion

        /// <summary>
        /// Sends every entry of parameterList in list order, each with its own id and value; an
        /// empty list sends nothing.
        /// </summary>
        public void TriggerParameters()
        {
            foreach(SoundEventParameter parameter in parameterList)
            {
                // m_soundComponent is only set in Awake, so if neither the field nor the scene
                // reference gave a SoundComponent this throws on the first parameter.
                m_soundComponent.SetParameter(soundEventId, parameter.id, parameter.value);
            }
        }

        #region Unity Methods
        /// Unity message
        private void Awake()
        {
            // The component is resolved in Awake so it is ready before OnEnable and Start can fire
            // an event or queue one.
            CacheSoundComponent();
        }

        /// Unity message
        private void OnEnable()
        {
            // Until the level has loaded the event is only recorded; LoadCallback replays the
            // recorded events in the order they arrived.
            if (m_levelLoaded)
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
            if (m_levelLoaded)
            {
                HandleGameEvent(EmitterGameEvent.ObjectStart);
            }
            else
            {
                m_onLoadedHandleEventList.Add(EmitterGameEvent.ObjectStart);
            }

            // Subscribing happens after the Start event is queued, so a load that completes inside
            // this call still finds ObjectStart in the list. OnEnable runs before Start, so an
            // enable that happens first is always queued.
            LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
        }

        /// Unity message
        private void OnDisable()
        {
            if (m_levelLoaded)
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
        public void OnTriggerEnter2D(Collider2D other)
        {
            // An empty collisionTag accepts any collider; otherwise only colliders with that tag
            // count.
            if (string.IsNullOrEmpty(collisionTag) || other.CompareTag(collisionTag))
            {
                if (m_levelLoaded)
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
        public void OnTriggerExit2D(Collider2D other)
        {
            if (string.IsNullOrEmpty(collisionTag) || other.CompareTag(collisionTag))
            {
                if (m_levelLoaded)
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
            // The tag is checked on the other object's GameObject, not on the collider that was
            // hit.
            if (string.IsNullOrEmpty(collisionTag) || collision.gameObject.CompareTag(collisionTag))
            {
                if (m_levelLoaded)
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
            if (string.IsNullOrEmpty(collisionTag) || collision.gameObject.CompareTag(collisionTag))
            {
                if (m_levelLoaded)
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
            // Only the single configured triggerEvent sets parameters; every other event is
            // dropped, even when it was queued.
            if (triggerEvent == gameEvent)
            {
                TriggerParameters();
            }
        }

        /// Utility method to cache the SoundComponent
        private void CacheSoundComponent()
        {
            // An assigned soundComponent wins over the scene reference lookup.
            m_soundComponent = soundComponent;
            if (m_soundComponent == null)
            {
                GameObject soundComponentGO = SceneReferenceSystem.Instance.Get(soundComponentId);
                // Unity's implicit bool conversion on the GameObject also treats a destroyed
                // object as missing.
                if (soundComponentGO)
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
            foreach(EmitterGameEvent gameEvent in m_onLoadedHandleEventList)
            {
                // Queued events are never removed, so a second load callback before unsubscribing
                // would replay them again.
                HandleGameEvent(gameEvent);
            }

            // Unregister from callback
            LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
        }
        #endregion
    }
}
