/*
 * Activates a list of GameObjects while another 2D collider is inside this object's trigger and
 * deactivates them on exit. On the first LastUpdateObserver pass after Start, it deactivates them
 * if no trigger entry has happened yet, then unregisters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {
    
    [RequireComponent(typeof(Rigidbody2D))]
    [RequireComponent(typeof(BoxCollider2D))]
    public class GameObjectCullingGroup : MonoBehaviour, ILastUpdateListener {
        [SerializeField] private List<GameObject> gameObjectGroupList;

        private bool m_insideTrigger;

        public void LastFrameUpdate() {
            if (!m_insideTrigger) {
                foreach (var gameObject in gameObjectGroupList) {
                    gameObject.SetActive(false);
                }
            }

            // Removal is queued and applied before the next pass, so this check runs once per
            // registration.
            LastUpdateObserver.Instance.Unregister(gameObject);
        }

        private void Start() {
            LastUpdateObserver.Instance.Register(gameObject, this);
        }

        private void OnTriggerEnter2D(Collider2D collision) {
            foreach (var gameObject in gameObjectGroupList) {
                gameObject.SetActive(true);
            }

            // One exit clears this even if other colliders still overlap.
            m_insideTrigger = true;
        }

        private void OnTriggerExit2D(Collider2D collision) {
            foreach (var gameObject in gameObjectGroupList) {
                gameObject.SetActive(false);
            }
            
            m_insideTrigger = false;
        }
    }
}
