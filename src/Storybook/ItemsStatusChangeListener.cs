/*
 * Item kinds reach SetItemChanged either directly or through ItemChangeStateObserver, which Start
 * subscribes to; SetFlag then writes the live dictionary and raises the redraw event. For saving,
 * PrepareSaveState copies the dictionary into the parallel lists of m_saveState, and
 * RestoreSaveState rebuilds the dictionary from them, both at Start and on each slot load. Awake
 * registers with the SceneReferenceSystem, Start wires the observer and save callbacks, and
 * OnDestroy unwires both. The live flags and the saved lists are separate copies, so clearing one
 * leaves the other untouched.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Keeps the "new" flags of the menu items of some kinds (its main type and any other types of
    /// its mask). An item is flagged when ItemChangeStateObserver reports a change of a kind it
    /// listens to, and unflagged when the menu resets it after showing it. OnItemFlagChanded tells
    /// the markers (AnyChangedStatusListener) to redraw. The flags are kept in the checkpoint
    /// section of the save and read back when a slot loads.
    /// </summary>
    public class ItemsStatusChangeListener : MonoBehaviour, ISceneReference
    {
        [Serializable]
        public class ItemsStatusChangeListenerSaveState : SavableData
        {
            /// <summary>
            /// Parallel lists: m_flags[i] is the flag of m_items[i].
            /// </summary>
            public List<ObjectId> m_items = new List<ObjectId>();
            public List<bool> m_flags = new List<bool>();

            /// <summary>
            /// Both lists are cleared together so that they stay the same length and index i still
            /// pairs an item with its flag.
            /// </summary>
            internal void Reset()
            {
                m_items.Clear();
                m_flags.Clear();
            }
        }

        public delegate void ItemFlagChangedEvent();

        /// <summary>
        /// Raised whenever a flag is set or cleared.
        /// </summary>
        public event ItemFlagChangedEvent OnItemFlagChanded;

        [Tooltip("Id under which the SceneReferenceSystem knows this listener")]
        [SerializeField]
        private ObjectId m_referenceId = new ObjectId("Items Status Change Listener", ObjectId.Usage.Animator);

        [Tooltip("The kind of item this listener is for")]
        [SerializeField]
        private EChangingStatusItemType m_mainType = EChangingStatusItemType.eNone;

        [Tooltip("Other kinds listened to, OR-ed together")]
        [SerializeField]
        private EChangingStatusItemType m_otherTypes = EChangingStatusItemType.eNone;

        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject;

        /// <summary>
        /// Live flags by item id; an entry stays after it is reset and then holds false, so the
        /// dictionary can hold more ids than are flagged.
        /// </summary>
        private Dictionary<ObjectId, bool> m_itemFlags = new Dictionary<ObjectId, bool>();

        /// <summary>
        /// Replaced in Start by the object the savable object returns, so later fills and reads go
        /// through that object.
        /// </summary>
        private ItemsStatusChangeListenerSaveState m_saveState = new ItemsStatusChangeListenerSaveState();

        /// <summary>
        /// Kept in a field so that OnDestroy unsubscribes the same delegate instance that Start
        /// subscribed.
        /// </summary>
        private ListenerMethod<ObjectId, SaveGameMessage> m_onSaveSlotLoadMethod;

        public EChangingStatusItemType MainType
        {
            get { return m_mainType; }
        }

        public bool IsAnyChanged
        {
            get
            {
                // Returns true at the first set flag; an empty dictionary or one with only false
                // values gives false.
                foreach (KeyValuePair<ObjectId, bool> itemFlag in m_itemFlags)
                {
                    if (itemFlag.Value)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public bool IsListeningTo(EChangingStatusItemType itemType)
        {
            // eNone is refused explicitly, and the mask test requires every bit of itemType to be
            // covered: with main eA and others eB|eC, eB passes but eB|eD fails because eD is not
            // listened to.
            return itemType != EChangingStatusItemType.eNone && ((m_mainType | m_otherTypes) & itemType) == itemType;
        }

        public bool IsChanged(ObjectId itemId)
        {
            bool changed;
            // An id that was never flagged is not in the dictionary and counts as unchanged.
            return m_itemFlags.TryGetValue(itemId, out changed) && changed;
        }

        /// <summary>
        /// Flags the item as new, if this listener listens to its kind.
        /// </summary>
        public void SetItemChanged(EChangingStatusItemType itemType, ObjectId itemId)
        {
            if (!IsListeningTo(itemType))
            {
                return;
            }

            SetFlag(itemId, true);
        }

        public void ResetItemStatus(ObjectId itemId)
        {
            // Only a flagged item is cleared, so a reset of an unflagged item neither adds an
            // entry nor raises the event.
            if (IsChanged(itemId))
            {
                SetFlag(itemId, false);
            }
        }

        /// <summary>
        /// Clears every flag.
        /// </summary>
        public void Reset()
        {
            // Only the live flags are cleared; the saved lists keep their content until
            // PrepareSaveState refills them.
            m_itemFlags.Clear();
            RaiseItemFlagChanged();
        }

        public void ResetSavedState()
        {
            // Clears only the saved lists, leaving the live flags and markers as they are.
            m_saveState.Reset();
        }

        public ObjectId GetReferenceId()
        {
            return m_referenceId;
        }

        public GameObject GetGameObject()
        {
            return gameObject;
        }

        private void Awake()
        {
            SceneReferenceSystem sceneReferenceSystem = SceneReferenceSystem.Instance;
            if (sceneReferenceSystem != null)
            {
                sceneReferenceSystem.RegisterObject(this);
            }
        }

        private void Start()
        {
            ItemChangeStateObserver itemChangeStateObserver = ItemChangeStateObserver.Instance;
            if (itemChangeStateObserver != null)
            {
                itemChangeStateObserver.SubscribeToItemChangeStateEvent(OnItemChangeState);
            }

            // The delegate is created once and stored so the same instance can be unsubscribed in
            // OnDestroy.
            m_onSaveSlotLoadMethod = new ListenerMethod<ObjectId, SaveGameMessage>(OnSaveSlotLoadEvent);
            SaveSystem.Instance.SubscribeToSlotLoadEvent(m_onSaveSlotLoadMethod);

            if (savableObject != null)
            {
                StorybookSaveGameDataConfig saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                // The same PrepareSaveState is given for both callbacks, so whichever one the
                // savable object invokes refills the lists from the live flags.
                m_saveState = savableObject.InitAndRetrieveSavableData(m_saveState, saveGameDataConfig.GetCheckpointSectionId(),
                    PrepareSaveState, PrepareSaveState, SavableObject.SaveMode.SAVE_ALWAYS) as ItemsStatusChangeListenerSaveState;

                // The saved flags replace whatever flags were already in memory.
                RestoreSaveState();
            }
        }

        private void OnDestroy()
        {
            ItemChangeStateObserver itemChangeStateObserver = ItemChangeStateObserver.Instance;
            if (itemChangeStateObserver != null)
            {
                itemChangeStateObserver.UnsubscribeFromItemChangeStateEvent(OnItemChangeState);
            }

            SaveSystem saveSystem = SaveSystem.Instance;
            if (saveSystem != null && m_onSaveSlotLoadMethod != null)
            {
                saveSystem.UnsubscribeFromSlotLoadEvent(m_onSaveSlotLoadMethod);
            }
        }

        private void OnItemChangeState(EChangingStatusItemType itemType, ObjectId itemId)
        {
            SetItemChanged(itemType, itemId);
        }

        private void OnSaveSlotLoadEvent(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            if (savableObject != null)
            {
                m_saveState = savableObject.RetrieveSavableData(null) as ItemsStatusChangeListenerSaveState;
                RestoreSaveState();
            }
        }

        private void SetFlag(ObjectId itemId, bool changed)
        {
            // A copy of the id is kept, as callers reuse their ObjectId objects.
            m_itemFlags[new ObjectId(itemId)] = changed;
            RaiseItemFlagChanged();
        }

        private void RaiseItemFlagChanged()
        {
            if (OnItemFlagChanded != null)
            {
                OnItemFlagChanded();
            }
        }

        private void PrepareSaveState()
        {
            // Clearing first keeps the lists from growing with each save; each dictionary entry
            // then adds one item and one flag at the same index.
            m_saveState.Reset();
            foreach (KeyValuePair<ObjectId, bool> itemFlag in m_itemFlags)
            {
                m_saveState.m_items.Add(itemFlag.Key);
                m_saveState.m_flags.Add(itemFlag.Value);
            }
        }

        private void RestoreSaveState()
        {
            m_itemFlags.Clear();
            // The shorter list bounds the loop, so 3 items with 2 flags restore only the first 2
            // pairs.
            int count = Mathf.Min(m_saveState.m_items.Count, m_saveState.m_flags.Count);
            for (int i = 0; i < count; ++i)
            {
                m_itemFlags[new ObjectId(m_saveState.m_items[i])] = m_saveState.m_flags[i];
            }
            // One event is raised after the whole restore rather than one for each item.
            RaiseItemFlagChanged();
        }
    }
}
