/*
 * Keeps a registry of respawn points keyed by an ObjectId built from each point's GameObject name,
 * and tracks which point is active. It publishes an activation event when TryActivate switches to
 * a different registered point and a respawn event when SignalRespawn runs. A point must be added
 * through PublishRespawnPoint before it can be activated; GetActiveRespawnPoint then looks up the
 * active one.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class GenericRespawnSystem
    {
        /// <summary>
        /// Set only by TryActivate; OnDestroy clears the map but leaves this id as it is.
        /// </summary>
        ObjectId mLastId;
        Dictionary<ObjectId, RespawnPoint> mMapRespawnPoints = new Dictionary<ObjectId, RespawnPoint>();

        private EventPublisher<ObjectId> m_activationEventPublisher = new EventPublisher<ObjectId>(1000);

        private EventPublisher<ObjectId> m_respawnEventPublisher = new EventPublisher<ObjectId>(1000);

        public void SubscribeToActivation(ListenerMethod<ObjectId> ActivationDelegate)
        {
            // A listener that is already present is skipped, so subscribing twice still fires it
            // once per event.
            if (m_activationEventPublisher.ContainsListenerMethod(ActivationDelegate))
            {
                return;
            }
            m_activationEventPublisher.AddListenerMethod(ActivationDelegate);
        }

        public void UnsubscribeToActivation(ListenerMethod<ObjectId> ActivationDelegate)
        {
            m_activationEventPublisher.RemoveListenerMethod(ActivationDelegate);
        }

        public void SubscribeToRespawn(ListenerMethod<ObjectId> RespawnDelegate)
        {
            if (m_respawnEventPublisher.ContainsListenerMethod(RespawnDelegate))
            {
                return;
            }
            m_respawnEventPublisher.AddListenerMethod(RespawnDelegate);
        }

        public void UnsubscribeToRespawn(ListenerMethod<ObjectId> RespawnDelegate)
        {
            m_respawnEventPublisher.RemoveListenerMethod(RespawnDelegate);
        }

        public ObjectId ActiveId { get { return mLastId; } }

        /// <summary>
        /// Returns true only when the id is registered and differs from the current one. For
        /// example, activating A and then A again returns true, then false, and fires the
        /// activation event once.
        /// </summary>
        public bool TryActivate(ObjectId id)
        {
            if (!mMapRespawnPoints.ContainsKey(id))
            {
                Debug.LogError("Map does not contain key" + id);
                return false;
            }

            if (mLastId != id)
            {
                mLastId = id;
                m_activationEventPublisher.FireEvent(id);
                return true;
            }

            return false;
        }

        public RespawnPoint GetActiveRespawnPoint()
        {
            RespawnPoint result = null;

            if (ActiveId == null)
            {
                Debug.LogError("No Active Checkpoint found!");
                return null;
            }

            if (!mMapRespawnPoints.TryGetValue(ActiveId, out result))
            {
                Debug.LogError("Cannot find active Checkpoint in map!");
            }

            return result;
        }

        public void PublishRespawnPoint(RespawnPoint checkpoint)
        {
            // The key comes from the GameObject name, so a second point with the same name
            // collides with the first and is rejected with an error.
            ObjectId id = new ObjectId(checkpoint.gameObject.name, ObjectId.Usage.Animator);

            if (mMapRespawnPoints.ContainsKey(id))
            {
                Debug.LogErrorFormat("Checkpoint already present! {0}", checkpoint.gameObject.name);
                return;
            }

            mMapRespawnPoints[id] = checkpoint;
        }

        public void SignalRespawn(RespawnType respawnType)
        {
            // Listeners receive the last activated id before the camera is updated; a DEATH
            // respawn also drops the temporary room before the room camera is applied.
            m_respawnEventPublisher.FireEvent(mLastId);
            CameraSystem.CameraSystem system = CameraSystem.CameraSystem.Instance;

            if (respawnType == RespawnType.DEATH)
            {
                system.RemoveTemporaryRoom();
            }

            system.ApplyRoomCamera();
        }

        /// <summary>
        /// Only the point map is cleared; subscribers and the active id stay.
        /// </summary>
        public void OnDestroy()
        {
            mMapRespawnPoints.Clear();
        }
    }
}
