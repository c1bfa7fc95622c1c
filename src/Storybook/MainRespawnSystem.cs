using System;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Scene singleton that owns the checkpoint and quick-respawn systems and publishes respawn
    /// start and end events.
    /// </summary>
    public class MainRespawnSystem : MonoBehaviour
    {
        #region MemberVariables
        /**
        Singleton instance
        */
        static MainRespawnSystem m_instance;

        /**
         * Checkpoint System Adapter
         */
        public CheckpointSystem CheckpointSystem = new CheckpointSystem();

        /**
         * Quick Respawn System Adapter
         */
        public QuickRespawnSystem QuickRespawnSystem = new QuickRespawnSystem();

        /**
         * Event Publisher for Respawn End
         **/
        private EventPublisher<RespawnType> mEndRespawnEvent = new EventPublisher<RespawnType>(200);

        /**
         * Event Publisher for Respawn Start
         */
        private EventPublisher<RespawnType> mStartRespawnEvent = new EventPublisher<RespawnType>(200);
        #endregion

        #region MemberFunctions

        /// <summary>
        /// Private constructor; Unity still creates the component, and Awake enforces the single
        /// instance.
        /// </summary>
        private MainRespawnSystem()
        {
            
        }

        /// <summary>
        /// The first Awake claims the slot. A later duplicate destroys only this component and
        /// throws, so code after its Awake does not run.
        /// </summary>
        private void Awake()
        {
            if (m_instance == null)
            {
                m_instance = this;
            }
            else if (m_instance != this)
            {
                // Then destroy this. This enforces our singleton pattern,
                // meaning there can only ever be one instance of this object.
                Destroy(this);

                throw new Exception("An instance of this singleton already exists.");
            }
        }

        /// <summary>
        /// Null before the first Awake and after the owner is destroyed; every caller has to check.
        /// </summary>
        public static MainRespawnSystem Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Subscribe to start respawn events
        /// </summary>
        public void SubscribeToStartRespawn(ListenerMethod<RespawnType> StartRespawnDelegate)
        {
            // A duplicate subscription is logged and ignored, so a listener never gets the event
            // twice.
            if (mStartRespawnEvent.ContainsListenerMethod(StartRespawnDelegate))
            {
                Debug.LogError("Multiple Subscription to Respawn found");
                return;
            }
            mStartRespawnEvent.AddListenerMethod(StartRespawnDelegate);


        }

        /// <summary>
        /// Unsubscribe from start respawn events
        /// </summary>
        public void UnsubscribeToStartRespawn(ListenerMethod<RespawnType> StartRespawnDelegate)
        {
            // The publishers are built in field initialisers and never reassigned in this class,
            // so this branch only guards against outside changes.
            if (mStartRespawnEvent == null)
            {
                Debug.LogWarning("Nothing to remove, event is null!");
                return;
            }

            mStartRespawnEvent.RemoveListenerMethod(StartRespawnDelegate);
        }

        /// <summary>
        /// Subscribe to End Respawn events
        /// </summary>
        public void SubscribeToEndRespawn(ListenerMethod<RespawnType> RespawnEndDelegate)
        {
            if (mEndRespawnEvent.ContainsListenerMethod(RespawnEndDelegate))
            {
                Debug.LogError("Multiple Subscription to Respawn found");
                return;
            }
            mEndRespawnEvent.AddListenerMethod(RespawnEndDelegate);
        }

        /// <summary>
        /// Unsubscribe from respawn events
        /// </summary>
        public void UnsubscribeToEndRespawn(ListenerMethod<RespawnType> RespawnEndDelegate)
        {
            if (mEndRespawnEvent == null)
            {
                Debug.LogWarning("Nothing to remove, event is null!");
                return;
            }

            mEndRespawnEvent.RemoveListenerMethod(RespawnEndDelegate);
        }

        /// <summary>
        /// Signals subscribers that a respawn starts
        /// </summary>
        public void SignalStartRespawn(RespawnType type)
        {
            mStartRespawnEvent.FireEvent(type);
        }

        /// <summary>
        /// Signals subscribers that a respawn has ended
        /// </summary>
        public void SignalEndRespawn(RespawnType type)
        {
            mEndRespawnEvent.FireEvent(type);
        }

        /// <summary>
        /// Resets all event systems in a clean state
        /// </summary>
        public void OnDestroy()
        {
            // Clears both point maps first; the static slot is released only when this object owns
            // it, so a destroyed duplicate does not clear the live instance.
            CheckpointSystem.OnDestroy();
            QuickRespawnSystem.OnDestroy();

            if (m_instance == this)
            {
                m_instance = null;
            }
        }

        #endregion
    }
}
