/*
 * A singleton that calls LastFrameUpdate on each registered listener once per LateUpdate, keyed by
 * the GameObject's instance ID, so a second Register for the same object replaces the first.
 * Unregister only queues the ID. The queue is applied at the start of the next Register or
 * LateUpdate, and iteration runs over a copy, so listeners may register or unregister inside their
 * callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {
    public class LastUpdateObserver : MonoBehaviour {
        private static LastUpdateObserver s_instance;

        public static LastUpdateObserver Instance => s_instance;

        private Dictionary<int, ILastUpdateListener> lastUpdateListeners =
            new Dictionary<int, ILastUpdateListener>();

        private List<int> m_toRemoveList = new List<int>();

        public void Register(GameObject gameObject, ILastUpdateListener listener) {
            // Flushing first means an object unregistered and re-registered in one frame stays
            // registered.
            ProcessRemoveList();
            var instanceID = gameObject.GetInstanceID();
            lastUpdateListeners[instanceID] = listener;
        }

        public void Unregister(GameObject gameObject) {
            var instanceID = gameObject.GetInstanceID();
            m_toRemoveList.Add(instanceID);
        }

        private void Awake() {
            if (s_instance != null && s_instance != this) {
                // Destroy(this) removes only this component; the exception then stops Awake, so
                // s_instance keeps the first instance.
                Destroy(this);
                throw new Exception("An instance of this singleton already exists.");
            }

            s_instance = this;
        }

        private void OnDestroy() {
            if (s_instance == this) {
                s_instance = null;
            }
        }

        private void LateUpdate() {
            ProcessRemoveList();

            foreach (var keyValuePair in new List<KeyValuePair<int, ILastUpdateListener>>(lastUpdateListeners)) {
                keyValuePair.Value.LastFrameUpdate();
            }
        }

        private void ProcessRemoveList() {
            if (m_toRemoveList.Count > 0) {
                foreach (var id in m_toRemoveList) {
                    lastUpdateListeners.Remove(id);
                }
                m_toRemoveList.Clear();
            }
        }
    }
}
