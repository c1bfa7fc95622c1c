using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Marks a NewLockableItemUI as new while any of its status change listeners reports a change,
    /// and as old otherwise.
    /// </summary>
    public class AnyChangedStatusListener : MonoBehaviour
    {
        #region Inspector

        /// <summary>
        /// A reference to the NewLockableItem component of this gameobject (if this gameobject has one)
        /// If it has a reference, when any listener changes the status of item, it changes the state of the NewLockableItem component
        /// </summary>
        [SerializeField]
        private NewLockableItemUI m_newLockableItem = null;

        //Status change listeners already placed in the scene
        [SerializeField]
        private List<ItemsStatusChangeListener> m_statusChangeListeners = new List<ItemsStatusChangeListener>();

        /// <summary>
        /// The list of IDs the listeners to be added.
        /// When running, the IDs are converted into references using the SceneReferenceSystem
        /// This is to solve the issue when adding a reference to another scene or object without marking the scene dirty or not selecting the object
        /// </summary>
        [SerializeField]
        private List<ObjectId> m_statusChangeListenersIDs = new List<ObjectId>();

        #endregion

        #region Members

        //Status change listener references go here. This is only updated in the first SceneLoadedCallback
        private List<ItemsStatusChangeListener> m_resolvedStatusChangeListeners = new List<ItemsStatusChangeListener>();

        /// <summary>
        /// Guards SceneLoadedCallback so IDs are resolved and subscriptions added only on the first
        /// post-load callback.
        /// </summary>
        private bool m_listenersResolved = false;

        #endregion

        #region Unity

        private void Start()
        {
            for (int i = 0; i < m_statusChangeListeners.Count; i++)
            {
                //Override the change status event regardless if it has already subscribed; this is to avoid multiple subscriptions
                m_statusChangeListeners[i].OnItemFlagChanded -= OnItemChanged;
                m_statusChangeListeners[i].OnItemFlagChanded += OnItemChanged;
            }

            //The level must be complete to extract the item by reference
            LevelSystem.Instance.SubscribeToPostLoadComplete(SceneLoadedCallback);
        }

        private void SceneLoadedCallback()
        {
            //Only update once
            if (!m_listenersResolved)
            {
                for (int i = 0; i < m_statusChangeListenersIDs.Count; i++)
                {
                    // IDs with no registered object in SceneReferenceSystem are skipped without
                    // error.
                    if (SceneReferenceSystem.Instance.Has(m_statusChangeListenersIDs[i]))
                    {
                        GameObject itemsStatusChangeListenerGO = SceneReferenceSystem.Instance.Get(m_statusChangeListenersIDs[i]);
                        ItemsStatusChangeListener statusChangeListener = itemsStatusChangeListenerGO.GetComponent<ItemsStatusChangeListener>();

                        //Always happens when a referenced gameobject is moved to other scene between level creationes (e.g. ReturnToMAP the user changes a reference to a library of different scene/room)
                        if(statusChangeListener != null)
                        {
                            //Override the change status event regardless if it has already subscribed; this is to avoid multiple subscriptions
                            statusChangeListener.OnItemFlagChanded -= OnItemChanged;
                            statusChangeListener.OnItemFlagChanded += OnItemChanged;

                            // Kept so OnDestroy can unsubscribe from listeners found only by ID.
                            m_resolvedStatusChangeListeners.Add(statusChangeListener);
                        }
                    }
                }

                m_listenersResolved = true;

                //Just in case, executes this method at the scene load complete, if for some reason listeners changed state in the time between the scene start and the scene load complete.
                OnItemChanged();
            }
        }

        private void OnDestroy()
        {
            for (int i = 0; i < m_statusChangeListeners.Count; i++)
            {
                m_statusChangeListeners[i].OnItemFlagChanded -= OnItemChanged;
            }

            for (int i = 0; i < m_resolvedStatusChangeListeners.Count; i++)
            {
                // Unsubscribing here stops destroyed listeners' events from calling back into this
                // object.
                m_resolvedStatusChangeListeners[i].OnItemFlagChanded -= OnItemChanged;
            }
        }

        private void OnEnable()
        {
            // Refreshes the marker whenever the object is shown again, since changes may have
            // happened while it was disabled.
            OnItemChanged();
        }

        #endregion

        private void OnItemChanged()
        {
            // Without a target marker or any listener there is nothing to update, and the marker
            // keeps its state.
            if (m_newLockableItem == null || (m_statusChangeListeners.Count == 0 && m_resolvedStatusChangeListeners.Count == 0))
            {
                return;
            }

            bool itemChanged = false;
            for (int i = 0; i < m_statusChangeListeners.Count; i++)
            {
                // One changed listener is enough to mark the item as new.
                itemChanged |= m_statusChangeListeners[i].IsAnyChanged;
            }

            for (int i = 0; i < m_resolvedStatusChangeListeners.Count; i++)
            {
                itemChanged |= m_resolvedStatusChangeListeners[i].IsAnyChanged;
            }

            if (itemChanged)
            {
                m_newLockableItem.SetNew();
            }
            else
            {
                m_newLockableItem.SetOld();
            }
        }
    }
}
