using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Holds the ItemsStatusChangeListeners of the menus and hands them out by item kind.
    /// </summary>
    public class ItemsStatusChangeListenerSystem : MonoBehaviour
    {
        private static ItemsStatusChangeListenerSystem s_instance = null;

        [SerializeField]
        private List<ItemsStatusChangeListener> m_listeners = new List<ItemsStatusChangeListener>();

        public static ItemsStatusChangeListenerSystem Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// The first listener that listens to the kind, as its main type or among its others;
        /// null if none does.
        /// </summary>
        public ItemsStatusChangeListener GetListenerOfType(EChangingStatusItemType itemType)
        {
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null && m_listeners[i].IsListeningTo(itemType))
                {
                    return m_listeners[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The listener whose main type is the kind; null if none.
        /// </summary>
        public ItemsStatusChangeListener GetListenerOfMainType(EChangingStatusItemType itemType)
        {
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null && m_listeners[i].MainType == itemType)
                {
                    return m_listeners[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Clears the flags of every listener.
        /// </summary>
        public void Reset()
        {
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null)
                {
                    m_listeners[i].Reset();
                }
            }
        }

        /// <summary>
        /// Clears what every listener holds for the save.
        /// </summary>
        public void ResetSavedState()
        {
            for (int i = 0; i < m_listeners.Count; ++i)
            {
                if (m_listeners[i] != null)
                {
                    m_listeners[i].ResetSavedState();
                }
            }
        }

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Debug.LogError("ItemsStatusChangeListenerSystem: an instance of this singleton already exists.");
                Destroy(this);
                return;
            }

            s_instance = this;
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }
    }
}
