/*
 * Keeps one persistent instance that relays item state changes, an item type plus an ObjectId, to
 * subscribed delegates. Subscribers register through SubscribeToItemChangeStateEvent and callers
 * raise the event through NotifyItemStateChanged. The first instance to wake survives scene loads
 * and later ones destroy themselves. Instance stays null until that Awake runs.
 */
using System.Linq;
using UnityEngine;

namespace Storybook {
    public class ItemChangeStateObserver : MonoBehaviour {
        public delegate void ItemChangeStateEvent(EChangingStatusItemType itemType,ObjectId itemId);

        private static ItemChangeStateObserver s_instance;
        public static ItemChangeStateObserver Instance => s_instance;
        
        private event ItemChangeStateEvent m_itemChangeStateEvent;

        public void SubscribeToItemChangeStateEvent(ItemChangeStateEvent itemChangeStateEventDelegate) {
            // Contains uses delegate equality, so the same method on the same target is not added
            // twice.
            if (m_itemChangeStateEvent != null && m_itemChangeStateEvent.GetInvocationList().Contains(itemChangeStateEventDelegate)) {
                return;
            }

            m_itemChangeStateEvent += itemChangeStateEventDelegate;
        }

        public void UnsubscribeFromItemChangeStateEvent(ItemChangeStateEvent itemChangeStateEventDelegate) {
            if (m_itemChangeStateEvent == null) {
                return;
            }

            m_itemChangeStateEvent -= itemChangeStateEventDelegate;
        }

        public void NotifyItemStateChanged(EChangingStatusItemType itemType, ObjectId itemId) {
            if (m_itemChangeStateEvent != null) {
                m_itemChangeStateEvent(itemType, itemId);
            }
        }

        private void Awake() {
            if (s_instance == null) {       
                if (Application.isPlaying) {
                    // Only while playing, since DontDestroyOnLoad applies to play mode.
                    DontDestroyOnLoad(gameObject);
                }
                
                s_instance = this;
            }
            else if (s_instance != this) {
                // This destroys the whole duplicate GameObject, including any other components on
                // it.
                Destroy(gameObject);
            }
        }
    }
}
