/*
 * Persists game state as per-section files grouped into save slots, with one persistent instance
 * routing each save, load and delete through a platform module, either through its threaded
 * wrapper (ASYNC) or inline (BLOCKING). Game objects hand their state in through
 * WriteSavableSection, usually while answering the prepare event fired before each section is
 * serialized, and read it back with ReadSavableSection after a load fills the shared section
 * cache. A slot save or load walks the slot's section entries one at a time, each step started by
 * the previous section's success event, while async completions are only flagged by callbacks and
 * dispatched from Update. There is one operation record, one write buffer and one slot cursor, so
 * starting a new operation before the last one finishes replaces that state; IsSystemBusy reports
 * whether the record is pending.
 */
namespace Storybook {
    using Storybook.Serializable;
    using Storybook.SaveSystems;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Security.Cryptography;
    using UnityEngine;

    /// <summary>
    /// Because of ExecuteInEditMode, Awake and the other Unity messages also run in the editor, so
    /// the singleton and the write buffer are set up outside play mode too; DontDestroyOnLoad is
    /// applied only while playing.
    /// </summary>
    [ExecuteInEditMode]
    public class SaveSystem : MonoBehaviour
    {
        /// <summary>
        /// The one live instance, claimed in Awake by whichever SaveSystem wakes first and cleared
        /// in OnDestroy; Instance stays null until some instance's Awake has run.
        /// </summary>
        private static SaveSystem s_instance;
        private SaveErrorDialog m_saveErrorDialog;
        /// <summary>
        /// Single scratch buffer shared by every section save: the first bytes hold the MD5 hash
        /// and the rest the serialized section, and it is handed to the platform module for the
        /// write. Its size is fixed in Awake, and SaveSection refills it from byte zero each time.
        /// </summary>
        private byte[] m_writeBuffer;
        [SerializeField]
        private StorybookSaveGameDataConfig m_storybookSaveGameDataConfig;
        [SerializeField]
        private SlotOnDiskInfo m_slotOnDiskInfo;
        [Header("Error Text IDs"), SerializeField]
        private ErrorTextID m_errorTextId;
        /// <summary>
        /// Multiplied by 1024 * 1024 in Awake; the default 2 gives a 2,097,152 byte buffer, of
        /// which 2,097,136 remain for one section's payload after the 16 hash bytes.
        /// </summary>
        [SerializeField, Tooltip("Size in MB reserved for write buffer, must be enough to store an entire save slot")]
        private int m_writingBufferSizeMB = 2;
        /// <summary>
        /// Set from the serialized Storybook config in Awake and used to create the save data and
        /// to look up the gameplay slot ids and count.
        /// </summary>
        private ISaveGameDataConfig m_saveGameDataConfig;
        private ISaveSystemModule m_platformModule;
        private ThreadedSaveSystemModule m_threadedSaveSystemModule;
        /// <summary>
        /// The single record of the in-flight file operation: marked pending before disk work,
        /// flagged completed by the module callbacks, then read and reset in Update or in the
        /// blocking path.
        /// </summary>
        private SaveSystemOperation m_saveSystemOperation = new SaveSystemOperation();
        private SaveGameData m_saveGameData;
        /// <summary>
        /// True once the current gameplay slot has been fully loaded or saved; cleared when the
        /// current slot is switched or deleted.
        /// </summary>
        private bool m_currentGameplaySlotLoaded;
        /// <summary>
        /// Cache of game state by section id and then by savable Guid. WriteSavableSection and
        /// successful loads fill it, SaveSection serializes one section's inner dictionary from it,
        /// and switching or deleting the current gameplay slot drops that slot's sections.
        /// </summary>
        private Dictionary<ObjectId, Dictionary<Guid, SavableData>> m_savableSectionDictionary = new Dictionary<ObjectId, Dictionary<Guid, SavableData>>();
        /// <summary>
        /// Starts with an empty id and is changed in place through SetId and SetInvalid rather than
        /// being replaced.
        /// </summary>
        private ObjectId m_currentGameplaySlotId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
        /// <summary>
        /// Fallback message used whenever a caller passes none; every such operation reuses it, so
        /// its result code and text are overwritten by the next one.
        /// </summary>
        private SaveGameMessage m_internalSaveGameMessage = new SaveGameMessage();
        /// <summary>
        /// Raised with START before a disk access and END after it; for ASYNC work the END comes
        /// from Update once the completion is picked up.
        /// </summary>
        private event OnFileAccessEvent m_onFileAccessEvent;
        /// <summary>
        /// Fired in SaveSection before serialization with slot id, section id and message, giving
        /// listeners the chance to push their state in through WriteSavableSection.
        /// </summary>
        private EventPublisher<ObjectId, ObjectId, SaveGameMessage> m_prepareSavableDataEvent = new EventPublisher<ObjectId, ObjectId, SaveGameMessage>(0x3e8);
        private EventPublisher<ObjectId, SaveGameMessage> m_onSlotSaved = new EventPublisher<ObjectId, SaveGameMessage>(20);
        private EventPublisher<ObjectId, SaveGameMessage> m_onSlotSavedError = new EventPublisher<ObjectId, SaveGameMessage>(20);
        private EventPublisher<ObjectId, SaveGameMessage> m_onSlotLoaded = new EventPublisher<ObjectId, SaveGameMessage>(20);
        private EventPublisher<ObjectId, SaveGameMessage> m_onSlotLoadedError = new EventPublisher<ObjectId, SaveGameMessage>(20);
        private EventPublisher<ObjectId, ObjectId, SaveGameMessage> m_onSectionSaved = new EventPublisher<ObjectId, ObjectId, SaveGameMessage>(20);
        private EventPublisher<ObjectId, ObjectId, SaveGameMessage> m_onSectionSavedError = new EventPublisher<ObjectId, ObjectId, SaveGameMessage>(20);
        private EventPublisher<ObjectId, ObjectId, SaveGameMessage> m_onSectionLoaded = new EventPublisher<ObjectId, ObjectId, SaveGameMessage>(20);
        private EventPublisher<ObjectId, ObjectId, SaveGameMessage> m_onSectionLoadedError = new EventPublisher<ObjectId, ObjectId, SaveGameMessage>(20);
        private EventPublisher<ObjectId, SaveGameMessage> m_onSlotDeleted = new EventPublisher<ObjectId, SaveGameMessage>(20);
        private EventPublisher<ObjectId, SaveGameMessage> m_onSlotDeletedError = new EventPublisher<ObjectId, SaveGameMessage>(20);
        private EventPublisher<SaveGameMessage> m_onSaveSystemEvent = new EventPublisher<SaveGameMessage>(20);
        /// <summary>
        /// Wrappers around InternalLoadSlot and InternalSaveSlot, created in Start; the same
        /// instances are subscribed and later unsubscribed, so the duplicate checks and the removal
        /// match them.
        /// </summary>
        private ListenerMethod<ObjectId, ObjectId, SaveGameMessage> m_internalLoadSlotListener;
        private ListenerMethod<ObjectId, ObjectId, SaveGameMessage> m_internalSaveSlotListener;
        /// <summary>
        /// Slot and entry cursor of the slot-wide save or load in progress. Dictionary enumerators
        /// are structs, so the cursor lives in this field and is advanced through it; a copy would
        /// not move the shared position. Each SaveSlot or LoadSlot call replaces both.
        /// </summary>
        private SaveSlot m_slotAsyncOpTarget;
        private Dictionary<ObjectId, SaveDataEntry>.Enumerator m_enumeratorAsyncOpTarget;
        /// <summary>
        /// Mode of the last public request; the chained SaveSection and LoadSection calls read it,
        /// so every section of a slot operation uses the mode its starter chose.
        /// </summary>
        private OperationMode m_operationMode;

        public ISaveGameDataConfig SaveGameDataConfig
        {
            get
            {
                return this.m_saveGameDataConfig;
            }
        }

        /// <summary>
        /// These slot queries pass straight to m_slotOnDiskInfo, whose data InitSlots sets up from
        /// the save game data during Initialize.
        /// </summary>
        public long DateCreatedInTicks(ObjectId slotId)
        {
            return this.m_slotOnDiskInfo.DateCreatedInTicks(slotId);
        }

        public long DateModifiedInTicks(ObjectId slotId)
        {
            return this.m_slotOnDiskInfo.DateModifiedInTicks(slotId);
        }

        public float PlaysessionTime(ObjectId slotId)
        {
            return this.m_slotOnDiskInfo.PlaysessionTime(slotId);
        }

        public ObjectId SectorNameId(ObjectId slotId)
        {
            return this.m_slotOnDiskInfo.SectorNameId(slotId);
        }

        public bool IsSlotSaved(ObjectId slotId)
        {
            return this.m_slotOnDiskInfo.DoesSlotExist(slotId);
        }

        public SaveSystemVersion GetSaveSystemVersion(ObjectId slotId)
        {
            return this.m_slotOnDiskInfo.SaveSystemVersion(slotId);
        }

        /// <summary>
        /// Reads the flag from the slot layout that Start built from the config, not from the
        /// on-disk record.
        /// </summary>
        public bool IsSlotGameplaySlot(ObjectId slotId)
        {
            SaveSlot slot = this.m_saveGameData.GetSaveSlot(slotId);
            return slot.IsGameplaySlot;
        }

        public bool IsSectionSaved(ObjectId slotId, ObjectId sectionId)
        {
            return this.m_slotOnDiskInfo.DoesSectionExist(slotId, sectionId);
        }

        /// <summary>
        /// Estimate as buffer size times gameplay slot count; for example 2 MB and 3 gameplay slots
        /// give 6.
        /// </summary>
        public int GetEstimatedMaxSaveDataSizeMB()
        {
            return (this.m_writingBufferSizeMB * this.m_saveGameDataConfig.GetGameplaySlotCount());
        }

        public ObjectId GetCurrentGameplaySlotId()
        {
            return this.m_currentGameplaySlotId;
        }

        public bool IsCurrentGameplayLoaded()
        {
            return this.m_currentGameplaySlotLoaded;
        }

        /// <summary>
        /// Switches the current gameplay slot without touching disk: the previous current slot's
        /// cached sections are dropped, so ReadSavableSection no longer returns its state, the slot
        /// is marked not loaded, and the id is taken from the config's slot at that index. A later
        /// LoadSlot or SaveSlot of a gameplay slot sets the loaded flag again.
        /// </summary>
        public void SetCurrentGameplaySlotByIndex(int gameplaySlotIndex)
        {
            SaveSlot saveSlot = this.m_saveGameData.GetSaveSlot(this.m_currentGameplaySlotId);
            // The current id can be empty or invalid, in which case no slot is found and nothing
            // is removed.
            if (saveSlot != null)
            {
                Dictionary<ObjectId, SaveDataEntry>.Enumerator enumerator = saveSlot.GetSaveDataEntryEnumerator();
                while (enumerator.MoveNext())
                {
                    SaveDataEntry current = enumerator.Current.Value;
                    // The cache is keyed only by section id, so a section id that another slot
                    // also uses is dropped for both.
                    this.m_savableSectionDictionary.Remove(current.SectionId);
                }
            }
            this.m_currentGameplaySlotLoaded = false;
            this.m_currentGameplaySlotId.SetId(this.m_saveGameDataConfig.GetGameplaySlotIdByIndex(gameplaySlotIndex));
        }

        /// <summary>
        /// Stores one object's state under its section, creating the section's inner dictionary on
        /// first use. The key is the Guid from savableData.savableUID, so writing again with the
        /// same UID replaces the earlier entry rather than adding one.
        /// </summary>
        public void WriteSavableSection(SavableData savableData, ObjectId sectionId)
        {
            Dictionary<Guid, SavableData> dictionary;
            if (!this.m_savableSectionDictionary.TryGetValue(sectionId, out dictionary))
            {
                dictionary = new Dictionary<Guid, SavableData>();
                this.m_savableSectionDictionary[sectionId] = dictionary;
            }
            Guid guid = savableData.savableUID.GetGuid();
            dictionary[guid] = savableData;
        }

        /// <summary>
        /// Returns null both when the section has no cached dictionary and when the Guid is absent
        /// from it; the caller cannot tell these two cases apart.
        /// </summary>
        public SavableData ReadSavableSection(Guid uid, ObjectId sectionId)
        {
            SavableData data = null;
            Dictionary<Guid, SavableData> dictionary = null;
            if (this.m_savableSectionDictionary.TryGetValue(sectionId, out dictionary))
            {
                dictionary.TryGetValue(uid, out data);
            }
            return data;
        }

        /// <summary>
        /// Reports the pending state of the shared operation record, which stays set from
        /// SetOperationPending until ResetOperation.
        /// </summary>
        public bool IsSystemBusy()
        {
            return this.m_saveSystemOperation.IsPending;
        }

        /// <summary>
        /// Saves every section entry of the slot in turn. It points the cursor at the slot's
        /// entries, subscribes the internal save listener and starts the chain with no previous
        /// section; each section-saved success event then moves the cursor on, until
        /// InternalSaveSlot finds no further entry and fires the slot-saved event.
        /// </summary>
        public void SaveSlot(ObjectId slotId, SaveGameMessage extSaveGameMessage = null, OperationMode operationMode = OperationMode.ASYNC)
        {
            this.m_operationMode = operationMode;
            SaveGameMessage message = (extSaveGameMessage != null) ? extSaveGameMessage : this.m_internalSaveGameMessage;
            // The slot result starts as SLOT_SAVED; each section save sets it again before its own
            // work, and a failing step overwrites it.
            message.SetResultCode(SaveResultCode.SLOT_SAVED);
            message.Message = string.Empty;
            SaveSlot slot = this.m_saveGameData.GetSaveSlot(slotId);
            string sectionId = string.Empty;
            this.m_enumeratorAsyncOpTarget = slot.GetSaveDataEntryEnumerator();
            this.m_slotAsyncOpTarget = slot;
            // Subscribed before the first section starts, since the chain advances only through
            // this listener.
            this.SubscribeToSectionSavedEvent(this.m_internalSaveSlotListener);
            this.InternalSaveSlot(slotId, null, message);
        }

        /// <summary>
        /// Saves one section of the current gameplay slot. The slot id is taken as a new ObjectId
        /// built from the current one, and passing false makes the result code SINGLE_SECTION_SAVED
        /// instead of SLOT_SAVED.
        /// </summary>
        public void SaveSectionInCurrentSlot(ObjectId sectionId, SaveGameMessage extSaveGameMessage = null, OperationMode operationMode = OperationMode.ASYNC)
        {
            this.m_operationMode = operationMode;
            ObjectId slotId = new ObjectId(this.m_currentGameplaySlotId);
            this.SaveSection(slotId, sectionId, extSaveGameMessage, false);
        }

        /// <summary>
        /// Loads each section entry of the slot in order, chained the same way as SaveSlot, with
        /// the section-loaded event driving InternalLoadSlot. Each loaded section replaces that
        /// section's cache entry, and a gameplay slot becomes the current, loaded slot at the end.
        /// A slot with no entries completes at once and fires the slot-loaded event.
        /// </summary>
        public void LoadSlot(ObjectId slotId, SaveGameMessage extSaveGameMessage = null, OperationMode operationMode = OperationMode.ASYNC)
        {
            this.m_operationMode = operationMode;
            SaveGameMessage message = (extSaveGameMessage != null) ? extSaveGameMessage : this.m_internalSaveGameMessage;
            // Loads start from NO_ERROR, whereas saves start from SLOT_SAVED.
            message.SetResultCode(SaveResultCode.NO_ERROR);
            message.Message = string.Empty;
            SaveSlot slot = this.m_saveGameData.GetSaveSlot(slotId);
            string key = string.Empty;
            this.m_enumeratorAsyncOpTarget = slot.GetSaveDataEntryEnumerator();
            this.m_slotAsyncOpTarget = slot;
            this.SubscribeToSectionLoadedEvent(this.m_internalLoadSlotListener);
            this.InternalLoadSlot(slotId, null, message);
        }

        /// <summary>
        /// Deletes the slot's directory through the platform module. The operation record is marked
        /// pending before anything else, and if the slot is the current gameplay slot its cached
        /// sections are dropped, the current id is invalidated and the loaded flag cleared.
        /// </summary>
        public void DeleteSlot(ObjectId slotId, SaveGameMessage extSaveGameMessage = null, OperationMode operationMode = OperationMode.ASYNC)
        {
            this.m_operationMode = operationMode;
            SaveGameMessage message = (extSaveGameMessage != null) ? extSaveGameMessage : this.m_internalSaveGameMessage;
            message.SetResultCode(SaveResultCode.NO_ERROR);
            message.Message = string.Empty;
            this.m_saveSystemOperation.SetOperationPending(SaveSystemOperation.TYPE.DELETE_SLOT, slotId, null, message);
            SaveSlot slot = this.m_saveGameData.GetSaveSlot(slotId);
            string sectionId = string.Empty;
            if (slot.SaveSlotId == this.m_currentGameplaySlotId)
            {
                Dictionary<ObjectId, SaveDataEntry>.Enumerator enumerator = slot.GetSaveDataEntryEnumerator();
                while (enumerator.MoveNext())
                {
                    SaveDataEntry current = enumerator.Current.Value;
                    this.m_savableSectionDictionary.Remove(current.SectionId);
                }
                this.m_currentGameplaySlotId.SetInvalid();
                this.m_currentGameplaySlotLoaded = false;
            }
            this.SafeInvoke(this.m_onFileAccessEvent, AccessEventType.START);
            // ASYNC returns at once; DeleteSlotCompleted flags the record, and Update then raises
            // END and the deleted or error event.
            if (this.m_operationMode == OperationMode.ASYNC)
            {
                this.m_threadedSaveSystemModule.StartDeleteSlot(new DeleteSlotCompleted(this.DeleteSlotCompleted), this.m_saveGameData.SaveGameDir, slot.SlotDir, message);
            }
            else
            {
                // BLOCKING deletes inline, resets the record and notifies before returning.
                this.m_platformModule.DeleteSlot(this.m_saveGameData.SaveGameDir, slot.SlotDir, message);
                this.m_saveSystemOperation.ResetOperation();
                this.SafeInvoke(this.m_onFileAccessEvent, AccessEventType.END);
                this.NotifyDeleteSlotCompleted(message, slotId);
            }
        }

        /// <summary>
        /// Removes all slots at once and always blocks, without using the operation record, so
        /// IsSystemBusy is not affected. The on-disk record is cleared before the files, with one
        /// START/END pair around both. A delete notification then goes out for each gameplay slot
        /// id from the config, all carrying the same message, so one failure is reported as an
        /// error for every slot.
        /// </summary>
        public void DeleteAllSlots(SaveGameMessage extSaveGameMessage = null)
        {
            SaveGameMessage message = (extSaveGameMessage != null) ? extSaveGameMessage : this.m_internalSaveGameMessage;
            message.SetResultCode(SaveResultCode.NO_ERROR);
            message.Message = string.Empty;
            this.SafeInvoke(this.m_onFileAccessEvent, AccessEventType.START);
            this.m_slotOnDiskInfo.RemoveAllSlot(message);
            this.m_platformModule.DeleteAll(this.m_saveGameData.SaveGameDir, message);
            this.SafeInvoke(this.m_onFileAccessEvent, AccessEventType.END);
            for (int i = 0; i < this.m_saveGameDataConfig.GetGameplaySlotCount(); i++)
            {
                ObjectId slotId = this.m_saveGameDataConfig.GetGameplaySlotIdByIndex(i);
                this.NotifyDeleteSlotCompleted(message, slotId);
            }
        }

        /// <summary>
        /// Start runs the serializer round-trip check, creates the internal listener wrappers,
        /// clears the operation record, builds the save data from the config Awake assigned, then
        /// sets up the platform module and the threaded module around it. Unity runs Awake before
        /// Start, so the config is set by then.
        /// </summary>
        private void Start()
        {
            this.TestSerialization();
            this.m_internalLoadSlotListener = new ListenerMethod<ObjectId, ObjectId, SaveGameMessage>(new Action<ObjectId, ObjectId, SaveGameMessage>(this.InternalLoadSlot));
            this.m_internalSaveSlotListener = new ListenerMethod<ObjectId, ObjectId, SaveGameMessage>(new Action<ObjectId, ObjectId, SaveGameMessage>(this.InternalSaveSlot));
            this.m_saveSystemOperation.ResetOperation();
            this.m_saveGameData = this.m_saveGameDataConfig.CreateSaveGameData();
            this.m_platformModule = new WinSaveSystemModule();
            // Init is called before the threaded wrapper is built around the module.
            this.m_platformModule.Init();
            this.m_threadedSaveSystemModule = new ThreadedSaveSystemModule(this.m_platformModule);
        }

        /// <summary>
        /// Builds the error dialog and fills the on-disk slot record. InitSlots reads
        /// m_saveGameData, which Start creates, so Initialize has to come after Start.
        /// </summary>
        public void Initialize(DialogUI gameSystemDialog)
        {
            this.m_saveErrorDialog = new SaveErrorDialog(gameSystemDialog, this.m_errorTextId);
            this.InitSlots();
        }

        private void InitSlots()
        {
            SaveGameMessage message = new SaveGameMessage();
            // The message is a fresh one, so the result reported below comes only from this
            // initialization.
            this.m_slotOnDiskInfo.InitSlotOnDiskInfo(this.m_saveGameData, message);
            // Any state other than SaveOperationSucceed is reported as SYSTEM_START_FAILED through the same
            // event.
            if (message.GetOperationState() == SaveGameOperationState.SaveOperationSucceed)
            {
                this.m_onSaveSystemEvent.FireEvent(message);
            }
            else
            {
                message.SetResultCode(SaveResultCode.SYSTEM_START_FAILED);
                this.m_onSaveSystemEvent.FireEvent(message);
            }
        }

        /// <summary>
        /// Each frame lets the platform module do its own work and dispatches any completed ASYNC
        /// operation from the main loop.
        /// </summary>
        private void Update()
        {
            if (this.m_platformModule != null)
            {
                this.m_platformModule.ModuleUpdate();
            }
            // A completion flagged by a module callback is handled here rather than in the
            // callback, so listeners are notified from Update.
            if (this.m_saveSystemOperation.IsCompleted)
            {
                // The record's fields are copied before ResetOperation because handlers called
                // below may start the next section, which marks the record pending again;
                // resetting after dispatch would wipe that new operation.
                ObjectId slotId = this.m_saveSystemOperation.SlotId;
                ObjectId sectionId = this.m_saveSystemOperation.SectionId;
                SaveGameMessage saveGameMessage = this.m_saveSystemOperation.SaveGameMessage;
                SaveSystemOperation.TYPE operationType = this.m_saveSystemOperation.OperationType;
                byte[] loadedData = this.m_saveSystemOperation.LoadedData;
                this.m_saveSystemOperation.ResetOperation();
                // END comes before the notification, so a follow-up section's START is raised
                // after this END.
                this.SafeInvoke(this.m_onFileAccessEvent, AccessEventType.END);
                switch (operationType)
                {
                    case SaveSystemOperation.TYPE.LOAD_SECTION:
                        this.ParseAndNotifyLoadSectionCompleted(saveGameMessage, slotId, sectionId, loadedData);
                        break;

                    case SaveSystemOperation.TYPE.SAVE_SECTION:
                        this.NotifySaveSectionCompleted(saveGameMessage, slotId, sectionId);
                        break;

                    case SaveSystemOperation.TYPE.DELETE_SLOT:
                        this.NotifyDeleteSlotCompleted(saveGameMessage, slotId);
                        break;
                }
            }
        }

        public static SaveSystem Instance
        {
            get
            {
                return s_instance;
            }
        }

        /// <summary>
        /// The first instance wins: it allocates the write buffer, becomes the singleton and takes
        /// its config. Any later instance destroys its own GameObject, and a repeated Awake on the
        /// current instance changes nothing.
        /// </summary>
        private void Awake()
        {
            if (s_instance == null)
            {
                if (Application.isPlaying)
                {
                    DontDestroyOnLoad(base.gameObject);
                    SunAOTSupport.PreventCodeStrippingViaReferences.Nop();
                }
                // 0x400 * 0x400 is the number of bytes in one MB, matching the MB unit of
                // m_writingBufferSizeMB.
                this.m_writeBuffer = new byte[this.m_writingBufferSizeMB * 0x400 * 0x400];
                s_instance = this;
                this.m_saveGameDataConfig = this.m_storybookSaveGameDataConfig;
            }
            else if (s_instance != this)
            {
                Destroy(base.gameObject);
            }
        }

        /// <summary>
        /// Only the singleton terminates the platform module and clears Instance; a destroyed
        /// duplicate leaves both alone.
        /// </summary>
        private void OnDestroy()
        {
            if (s_instance == this)
            {
                if (this.m_platformModule != null)
                {
                    this.m_platformModule.Terminate();
                }
                s_instance = null;
            }
        }

        /// <summary>
        /// Each publisher Subscribe method adds the listener only if that publisher does not
        /// already contain it, so subscribing twice does not cause double calls; the Unsubscribe
        /// methods remove without a check.
        /// </summary>
        public void SubscribeToPrepareSavableDataEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> prepareSavableDataDelegate)
        {
            if (!this.m_prepareSavableDataEvent.ContainsListenerMethod(prepareSavableDataDelegate))
            {
                this.m_prepareSavableDataEvent.AddListenerMethod(prepareSavableDataDelegate);
            }
        }

        public void UnsubscribeFromPrepareSavableDataEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> prepareSavableDataDelegate)
        {
            this.m_prepareSavableDataEvent.RemoveListenerMethod(prepareSavableDataDelegate);
        }

        public void SubscribeToSlotSavedEvent(ListenerMethod<ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            if (!this.m_onSlotSaved.ContainsListenerMethod(onSaveGameEventDelegate))
            {
                this.m_onSlotSaved.AddListenerMethod(onSaveGameEventDelegate);
            }
        }

        public void UnsubscribeFromSlotSavedEvent(ListenerMethod<ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            this.m_onSlotSaved.RemoveListenerMethod(onSaveGameEventDelegate);
        }

        public void SubscribeToSaveSlotErrorEvent(ListenerMethod<ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            if (!this.m_onSlotSavedError.ContainsListenerMethod(onSaveGameEventDelegate))
            {
                this.m_onSlotSavedError.AddListenerMethod(onSaveGameEventDelegate);
            }
        }

        public void UnsubscribeFromSaveSlotErrorEvent(ListenerMethod<ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            this.m_onSlotSavedError.RemoveListenerMethod(onSaveGameEventDelegate);
        }

        public void SubscribeToSectionLoadedEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            if (!this.m_onSectionLoaded.ContainsListenerMethod(onSaveGameEventDelegate))
            {
                this.m_onSectionLoaded.AddListenerMethod(onSaveGameEventDelegate);
            }
        }

        public void UnsubscribeFromSectionLoadedEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            this.m_onSectionLoaded.RemoveListenerMethod(onSaveGameEventDelegate);
        }

        public void SubscribeToSectionLoadedErrorEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            if (!this.m_onSectionLoadedError.ContainsListenerMethod(onSaveGameEventDelegate))
            {
                this.m_onSectionLoadedError.AddListenerMethod(onSaveGameEventDelegate);
            }
        }

        public void UnsubscribeFromSectionLoadedErrorEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            this.m_onSectionLoadedError.RemoveListenerMethod(onSaveGameEventDelegate);
        }

        public void SubscribeToSectionSavedEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            if (!this.m_onSectionSaved.ContainsListenerMethod(onSaveGameEventDelegate))
            {
                this.m_onSectionSaved.AddListenerMethod(onSaveGameEventDelegate);
            }
        }

        public void UnsubscribeFromSectionSavedEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            this.m_onSectionSaved.RemoveListenerMethod(onSaveGameEventDelegate);
        }

        public void SubscribeToSectionSavedErrorEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            if (!this.m_onSectionSavedError.ContainsListenerMethod(onSaveGameEventDelegate))
            {
                this.m_onSectionSavedError.AddListenerMethod(onSaveGameEventDelegate);
            }
        }

        public void UnsubscribeFromSectionSavedErrorEvent(ListenerMethod<ObjectId, ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            this.m_onSectionSavedError.RemoveListenerMethod(onSaveGameEventDelegate);
        }

        public void SubscribeToSlotLoadEvent(ListenerMethod<ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            if (!this.m_onSlotLoaded.ContainsListenerMethod(onSaveGameEventDelegate))
            {
                this.m_onSlotLoaded.AddListenerMethod(onSaveGameEventDelegate);
            }
        }

        public void UnsubscribeFromSlotLoadEvent(ListenerMethod<ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            this.m_onSlotLoaded.RemoveListenerMethod(onSaveGameEventDelegate);
        }

        public void SubscribeToLoadSlotErrorEvent(ListenerMethod<ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            if (!this.m_onSlotLoadedError.ContainsListenerMethod(onSaveGameEventDelegate))
            {
                this.m_onSlotLoadedError.AddListenerMethod(onSaveGameEventDelegate);
            }
        }

        public void UnsubscribeFromLoadSlotErrorEvent(ListenerMethod<ObjectId, SaveGameMessage> onSaveGameEventDelegate)
        {
            this.m_onSlotLoadedError.RemoveListenerMethod(onSaveGameEventDelegate);
        }

        public void SubscribeToSlotDeletedEvent(ListenerMethod<ObjectId, SaveGameMessage> slotDeletedListener)
        {
            if (!this.m_onSlotDeleted.ContainsListenerMethod(slotDeletedListener))
            {
                this.m_onSlotDeleted.AddListenerMethod(slotDeletedListener);
            }
        }

        public void UnsubscribeFromSlotDeletedEvent(ListenerMethod<ObjectId, SaveGameMessage> slotDeletedListener)
        {
            this.m_onSlotDeleted.RemoveListenerMethod(slotDeletedListener);
        }

        public void SubscribeToSlotDeletedErrorEvent(ListenerMethod<ObjectId, SaveGameMessage> slotDeleteErrorListener)
        {
            if (!this.m_onSlotDeletedError.ContainsListenerMethod(slotDeleteErrorListener))
            {
                this.m_onSlotDeletedError.AddListenerMethod(slotDeleteErrorListener);
            }
        }

        public void UnsubscribeFromSlotDeletedErrorEvent(ListenerMethod<ObjectId, SaveGameMessage> slotDeleteErrorListener)
        {
            this.m_onSlotDeletedError.RemoveListenerMethod(slotDeleteErrorListener);
        }

        public void SubscribeToSaveSystemEvent(ListenerMethod<SaveGameMessage> saveSystemListener)
        {
            if (!this.m_onSaveSystemEvent.ContainsListenerMethod(saveSystemListener))
            {
                this.m_onSaveSystemEvent.AddListenerMethod(saveSystemListener);
            }
        }

        public void UnsubscribeFromSaveSystemEvent(ListenerMethod<SaveGameMessage> saveSystemListener)
        {
            this.m_onSaveSystemEvent.RemoveListenerMethod(saveSystemListener);
        }

        /// <summary>
        /// A multicast event instead of a publisher: duplicates are found by searching the
        /// invocation list, which compares delegates by target and method, so the same method of
        /// the same object is added once.
        /// </summary>
        public void SubscribeToFileAccessEvent(OnFileAccessEvent onFileAccessEvent)
        {
            if ((this.m_onFileAccessEvent == null) || !((IEnumerable<Delegate>)this.m_onFileAccessEvent.GetInvocationList()).Contains<Delegate>(onFileAccessEvent))
            {
                this.m_onFileAccessEvent += onFileAccessEvent;
            }
        }

        public void UnsubscribeFromFileAccessEvent(OnFileAccessEvent onFileAccessEvent)
        {
            // Removal is skipped while no handler is subscribed.
            if (this.m_onFileAccessEvent != null)
            {
                this.m_onFileAccessEvent -= onFileAccessEvent;
            }
        }

        /// <summary>
        /// Step of the chained slot load, called first by LoadSlot with a null previous section and
        /// then on each section-loaded success event. Events for another slot, or for a section
        /// other than the cursor's current entry, are ignored, so unrelated loads do not advance
        /// the cursor. When the entries run out, the listener is removed, the cursor disposed, a
        /// gameplay slot becomes the current loaded slot, and the slot-loaded event fires.
        /// </summary>
        private void InternalLoadSlot(ObjectId slotId, ObjectId prevSectionId, SaveGameMessage saveGameMessage)
        {
            if (this.m_slotAsyncOpTarget.SaveSlotId == slotId)
            {
                // On the first call the null check short-circuits, so Current.Key is only read
                // once MoveNext has run.
                if ((prevSectionId == null) || (this.m_enumeratorAsyncOpTarget.Current.Key == prevSectionId))
                {
                    // Returns after starting one section; the next step arrives through that
                    // section's loaded event.
                    if (this.m_enumeratorAsyncOpTarget.MoveNext())
                    {
                        ObjectId sectionId = this.m_enumeratorAsyncOpTarget.Current.Key;
                        this.LoadSection(slotId, sectionId, saveGameMessage);
                        return;
                    }
                    // Cleanup happens before the slot-loaded event fires, so a handler may start
                    // another slot operation with a fresh cursor and listener.
                    this.UnsubscribeFromSectionLoadedEvent(this.m_internalLoadSlotListener);
                    this.m_enumeratorAsyncOpTarget.Dispose();
                    if (this.m_slotAsyncOpTarget.IsGameplaySlot)
                    {
                        this.m_currentGameplaySlotId.SetId(slotId);
                        this.m_currentGameplaySlotLoaded = true;
                    }
                    this.m_onSlotLoaded.FireEvent(slotId, saveGameMessage);
                }
            }
        }

        /// <summary>
        /// Save counterpart of InternalLoadSlot with the same matching and cursor rules, driven by
        /// section-saved success events. A failed section raises only error events, which this
        /// listener does not hear, so the chain goes no further after an error. Saving a gameplay
        /// slot also makes it the current, loaded slot.
        /// </summary>
        private void InternalSaveSlot(ObjectId slotId, ObjectId prevSectionId, SaveGameMessage saveGameMessage)
        {
            if (this.m_slotAsyncOpTarget.SaveSlotId == slotId)
            {
                if ((prevSectionId == null) || (this.m_enumeratorAsyncOpTarget.Current.Key == prevSectionId))
                {
                    if (this.m_enumeratorAsyncOpTarget.MoveNext())
                    {
                        ObjectId sectionId = this.m_enumeratorAsyncOpTarget.Current.Key;
                        this.SaveSection(slotId, sectionId, saveGameMessage, true);
                        return;
                    }
                    this.UnsubscribeFromSectionSavedEvent(this.m_internalSaveSlotListener);
                    this.m_enumeratorAsyncOpTarget.Dispose();
                    if (this.m_slotAsyncOpTarget.IsGameplaySlot)
                    {
                        this.m_currentGameplaySlotId.SetId(slotId);
                        this.m_currentGameplaySlotLoaded = true;
                    }
                    this.m_onSlotSaved.FireEvent(slotId, saveGameMessage);
                }
            }
        }

        /// <summary>
        /// Loads one section file. The record is marked LOAD_SECTION and the file name comes from
        /// the slot's entry for the section. ASYNC hands the read to the threaded module and
        /// LoadSectionCompleted stores the bytes for Update; BLOCKING reads inline, resets the
        /// record and parses before returning.
        /// </summary>
        private void LoadSection(ObjectId slotId, ObjectId sectionId, SaveGameMessage saveGameMessage)
        {
            SaveSlot slot;
            string key;
            this.m_saveSystemOperation.SetOperationPending(SaveSystemOperation.TYPE.LOAD_SECTION, slotId, sectionId, saveGameMessage);
            slot = this.m_saveGameData.GetSaveSlot(slotId);
            key = string.Empty;
            SaveDataEntry saveDataEntry = slot.GetSaveDataEntry(sectionId);
            this.SafeInvoke(this.m_onFileAccessEvent, AccessEventType.START);
            if (this.m_operationMode == OperationMode.ASYNC)
            {
                this.m_threadedSaveSystemModule.StartLoad(new LoadCompleted(this.LoadSectionCompleted), this.m_saveGameData.SaveGameDir, slot.SlotDir, saveDataEntry.FileName, saveGameMessage);
            }
            else
            {
                byte[] data = this.m_platformModule.LoadSection(this.m_saveGameData.SaveGameDir, slot.SlotDir, saveDataEntry.FileName, saveGameMessage);
                this.m_saveSystemOperation.ResetOperation();
                this.SafeInvoke(this.m_onFileAccessEvent, AccessEventType.END);
                this.ParseAndNotifyLoadSectionCompleted(saveGameMessage, slotId, sectionId, data);
            }
        }

        /// <summary>
        /// Serializes one cached section and writes it. The record is marked SAVE_SECTION, the
        /// message reset and the prepare event fired; then the section's dictionary is serialized,
        /// hashed and written through the threaded or platform module. calledFromSaveSlot keeps
        /// SLOT_SAVED for slot saves and switches to SINGLE_SECTION_SAVED for a lone section.
        /// </summary>
        private void SaveSection(ObjectId slotId, ObjectId sectionId, SaveGameMessage extSaveGameMessage, bool calledFromSaveSlot)
        {
            SaveSlot slot;
            string key;
            Dictionary<Guid, SavableData> dictionary;
            SaveGameMessage message = (extSaveGameMessage != null) ? extSaveGameMessage : this.m_internalSaveGameMessage;
            this.m_saveSystemOperation.SetOperationPending(SaveSystemOperation.TYPE.SAVE_SECTION, slotId, sectionId, message);
            message.SetResultCode(SaveResultCode.SLOT_SAVED);
            message.Message = string.Empty;
            if (!calledFromSaveSlot)
            {
                message.SetResultCode(SaveResultCode.SINGLE_SECTION_SAVED);
            }
            slot = this.m_saveGameData.GetSaveSlot(slotId);
            key = string.Empty;
            SaveDataEntry saveDataEntry = slot.GetSaveDataEntry(sectionId);
            // The prepare event must come before the cache lookup, so state written by its
            // listeners is part of this write.
            this.m_prepareSavableDataEvent.FireEvent(slotId, sectionId, message);
            // If no listener has written anything for this section, dictionary stays null and
            // nothing is written. In that case the pending operation is reset and completion is
            // reported without touching the disk.
            this.m_savableSectionDictionary.TryGetValue(sectionId, out dictionary);
            if (dictionary != null)
            {
                MD5 md = MD5.Create();
                // MD5 yields 128 bits, so num is a 16-byte header.
                int num = md.HashSize / 8;
                int writeBufferLen = this.m_writeBuffer.Length;
                int count = writeBufferLen - num;
                int num4 = 0;
                bool flag = false;
                try
                {
                    // The stream wraps the shared buffer starting after the hash, with a fixed
                    // capacity of count bytes; a payload that does not fit makes the write throw,
                    // which is caught below as SERIALIZATION_ERROR.
                    MemoryStream stream = new MemoryStream(this.m_writeBuffer, num, count);
                    SolvoRo.SerializationUtility.SerializeValue<Dictionary<Guid, SavableData>>(dictionary, stream);
                    // The stream starts at its own position zero, so its position after
                    // serializing is the payload length.
                    num4 = (int)stream.Position;
                }
                catch (Exception exception)
                {
                    message.SetResultCode(SaveResultCode.SERIALIZATION_ERROR);
                    message.Message = exception.Message;
                    flag = true;
                }
                if (!flag)
                {
                    // The hash covers only the payload: num4 bytes starting at offset num.
                    byte[] buffer2 = md.ComputeHash(this.m_writeBuffer, num, num4);
                    // Bytes to write: with a 500-byte payload, 16 + 500 = 516, covering header and
                    // payload.
                    int num5 = num + num4;
                    // The hash fills bytes 0 to 15, the layout ParseAndNotifyLoadSectionCompleted
                    // expects when it reads the file back.
                    buffer2.CopyTo(this.m_writeBuffer, 0);
                    this.SafeInvoke(this.m_onFileAccessEvent, AccessEventType.START);
                    if (this.m_operationMode == OperationMode.ASYNC)
                    {
                        this.m_threadedSaveSystemModule.StartSave(new SaveCompleted(this.SaveSectionCompleted), this.m_saveGameData.SaveGameDir, slot.SlotDir, saveDataEntry.FileName, this.m_writeBuffer, num5, message);
                    }
                    else
                    {
                        this.m_platformModule.SaveSection(this.m_saveGameData.SaveGameDir, slot.SlotDir, saveDataEntry.FileName, this.m_writeBuffer, num5, message);
                        this.m_saveSystemOperation.ResetOperation();
                        this.SafeInvoke(this.m_onFileAccessEvent, AccessEventType.END);
                        this.NotifySaveSectionCompleted(message, slotId, sectionId);
                    }
                }
            }
            else
            {
                this.m_saveSystemOperation.ResetOperation();
                this.NotifySaveSectionCompleted(message, slotId, sectionId);
            }
        }

        /// <summary>
        /// Calls the file-access handlers if any are subscribed; a null event means there are none.
        /// </summary>
        private void SafeInvoke(OnFileAccessEvent fileAccessEvent, AccessEventType type)
        {
            if (fileAccessEvent != null)
            {
                fileAccessEvent(type);
            }
        }

        /// <summary>
        /// The ASYNC callbacks for load, save and delete only store results in the record and flag
        /// it completed; Update does the resetting and notifying.
        /// </summary>
        private void LoadSectionCompleted(byte[] data, SaveGameMessage saveGameMessage)
        {
            this.m_saveSystemOperation.LoadedData = data;
            this.m_saveSystemOperation.SetOperationCompleted();
        }

        private void SaveSectionCompleted(SaveGameMessage saveGameMessage)
        {
            this.m_saveSystemOperation.SetOperationCompleted();
        }

        private void DeleteSlotCompleted(SaveGameMessage saveGameMessage)
        {
            this.m_saveSystemOperation.SetOperationCompleted();
        }

        /// <summary>
        /// Success fires the section-saved event, which also drives InternalSaveSlot; failure fires
        /// both the section and the slot save error events, even for a lone section save.
        /// </summary>
        private void NotifySaveSectionCompleted(SaveGameMessage saveGameMessage, ObjectId slotId, ObjectId sectionId)
        {
            if (saveGameMessage.GetOperationState() == SaveGameOperationState.SaveOperationSucceed)
            {
                this.m_onSectionSaved.FireEvent(slotId, sectionId, saveGameMessage);
            }
            else
            {
                this.m_onSectionSavedError.FireEvent(slotId, sectionId, saveGameMessage);
                this.m_onSlotSavedError.FireEvent(slotId, saveGameMessage);
            }
        }

        /// <summary>
        /// Only a message still in the success state is parsed. The first 16 bytes are the stored
        /// MD5 hash and the rest the payload; the payload hash is recomputed and compared byte by
        /// byte, and only a match deserializes it into the section cache. A mismatch sets
        /// CORRUPTED, and any exception sets SERIALIZATION_ERROR.
        /// </summary>
        private void ParseAndNotifyLoadSectionCompleted(SaveGameMessage saveGameMessage, ObjectId slotId, ObjectId sectionId, byte[] data)
        {
            if (saveGameMessage.GetOperationState() == SaveGameOperationState.SaveOperationSucceed)
            {
                if (data != null)
                {
                    try
                    {
                        MD5 md = MD5.Create();
                        int num = md.HashSize / 8;
                        byte[] displayBytes = new byte[num];
                        // Copies the stored hash header; with fewer than 16 bytes of data this
                        // throws and ends in SERIALIZATION_ERROR.
                        Array.Copy(data, 0, displayBytes, 0, num);
                        int count = num;
                        byte[] bytes = md.ComputeHash(data, count, data.Length - count);
                        bool flag = (displayBytes == null) || ((bytes == null) || (displayBytes.Length != bytes.Length));
                        // Stops at the first differing byte; flag true means the hashes differ.
                        for (int i = 0; (i < displayBytes.Length) && !flag; i++)
                        {
                            flag = displayBytes[i] != bytes[i];
                        }
                        if (!flag)
                        {
                            MemoryStream stream = new MemoryStream(data, count, data.Length - count);
                            Dictionary<Guid, SavableData> dictionary = SolvoRo.SerializationUtility.DeserializeValue<Dictionary<Guid, SavableData>>(stream);
                            // The whole section is replaced, not merged, so objects absent from
                            // the file disappear from that section's cache.
                            this.m_savableSectionDictionary[sectionId] = dictionary;
                        }
                        else
                        {
                            saveGameMessage.SetResultCode(SaveResultCode.CORRUPTED);
                            saveGameMessage.Message = "SAVE CORRUPTED";
                        }
                    }
                    catch (Exception exception)
                    {
                        saveGameMessage.SetResultCode(SaveResultCode.SERIALIZATION_ERROR);
                        saveGameMessage.Message = exception.Message;
                    }
                }
                else if (this.IsSectionSaved(slotId, sectionId))
                {
                    // No bytes came back for a section the on-disk record lists as saved, which
                    // counts as NO_DATA. If the record does not list it, the load stays successful
                    // and the cache is left as it was.
                    saveGameMessage.SetResultCode(SaveResultCode.NO_DATA);
                    saveGameMessage.Message = "SECTION FILE NOT FOUND";
                }
            }
            // The state is checked again because parsing may have turned success into an error.
            if (saveGameMessage.GetOperationState() == SaveGameOperationState.SaveOperationSucceed)
            {
                this.m_onSectionLoaded.FireEvent(slotId, sectionId, saveGameMessage);
            }
            else
            {
                this.m_onSectionLoadedError.FireEvent(slotId, sectionId, saveGameMessage);
                // A section failure also fires the slot load error; the chain listener hears only
                // success, so the slot load goes no further.
                this.m_onSlotLoadedError.FireEvent(slotId, saveGameMessage);
            }
        }

        /// <summary>
        /// Success or failure is read from the state the module or caller left in the message.
        /// </summary>
        private void NotifyDeleteSlotCompleted(SaveGameMessage saveGameMessage, ObjectId slotId)
        {
            if (saveGameMessage.GetOperationState() == SaveGameOperationState.SaveOperationSucceed)
            {
                this.m_onSlotDeleted.FireEvent(slotId, saveGameMessage);
            }
            else
            {
                this.m_onSlotDeletedError.FireEvent(slotId, saveGameMessage);
            }
        }

        /// <summary>
        /// Builds one section holding a sample object of many savable types, serializes it,
        /// deserializes it, serializes the result again and compares the two byte arrays. A
        /// difference in length or in any byte logs an error; Start continues either way, and an
        /// exception from the serializer is not caught here.
        /// </summary>
        private void TestSerialization()
        {
            ObjectId keySectionId = new ObjectId("serializationSectionId", ObjectId.Usage.Animator);
            Dictionary<Guid, SavableData> dictionary = new Dictionary<Guid, SavableData>();
            Dictionary<ObjectId, Dictionary<Guid, SavableData>> dictionary2 = new Dictionary<ObjectId, Dictionary<Guid, SavableData>>();
            dictionary2[keySectionId] = dictionary;
            SlotOnDiskInfo.SlotInfo info = new SlotOnDiskInfo.SlotInfo();
            info.dateCreated = 1L;
            info.dateModified = 2L;
            info.playsessionTime = 1f;
            info.sectorNameId = new ObjectId("ciao", ObjectId.Usage.Animator);
            info.sectionSavedDictionary[new ObjectId("test", ObjectId.Usage.Animator)] = true;
            info.saveSystemVersion = SaveSystemVersion.SSV_1;
            SlotOnDiskInfo.SlotOnDiskInfoSavable item = new SlotOnDiskInfo.SlotOnDiskInfoSavable();
            item.slotInfoDictionary[new ObjectId("pippo", ObjectId.Usage.Animator)] = info;
            // Each sample gets a fresh Guid, so the bytes differ from run to run; only the two
            // serializations within one run are compared.
            dictionary.Add(Guid.NewGuid(), item);
            AchievementSystem.AchievementSystemSaveState state2 = new AchievementSystem.AchievementSystemSaveState();
            ItemCounterAchievementSaveState state3 = new ItemCounterAchievementSaveState();
            state3.itemCounter = 0;
            ItemCounterWithIdConditionsAchievementSaveState state4 = new ItemCounterWithIdConditionsAchievementSaveState();
            state4.conditionIdCounterList.Add(0);
            state4.conditionGroupCounter = 0;
            AchievementSaveState state5 = new AchievementSaveState();
            state2.achievementSaveStateMap[new ObjectId("elem1", ObjectId.Usage.Animator)] = state3;
            state2.achievementSaveStateMap[new ObjectId("elem2", ObjectId.Usage.Animator)] = state4;
            state2.achievementSaveStateMap[new ObjectId("elem3", ObjectId.Usage.Animator)] = state5;
            dictionary.Add(Guid.NewGuid(), state2);
            Barrier.BarrierSaveState state6 = new Barrier.BarrierSaveState();
            dictionary.Add(Guid.NewGuid(), state6);
            Brigade.BrigadeSaveState state7 = new Brigade.BrigadeSaveState();
            state7.brigadeMemberCharacterList.Add(new ObjectId("testChara", ObjectId.Usage.Animator));
            state7.formationManagerSaveState = new FormationManager.FormationManagerSaveState();
            state7.formationManagerSaveState.availableFormationList.Add(new ObjectId("testFormation", ObjectId.Usage.Animator));
            state7.brigadeStatsSaveState = new BrigadeStats.BrigadeStatsSaveData();
            dictionary.Add(Guid.NewGuid(), state7);
            FormationStartPointSystem.StartPointData state8 = new FormationStartPointSystem.StartPointData();
            dictionary.Add(Guid.NewGuid(), state8);
            SpecialManager.SpecialManagerSaveData state9 = new SpecialManager.SpecialManagerSaveData();
            state9.SetSpecialUnlocked(new ObjectId("testSpecial", ObjectId.Usage.Animator));
            dictionary.Add(Guid.NewGuid(), state9);
            Bumper.BumperSaveState state10 = new Bumper.BumperSaveState();
            dictionary.Add(Guid.NewGuid(), state10);
            EnemyCharacterResetController.EnemyCharacterState state11 = new EnemyCharacterResetController.EnemyCharacterState();
            dictionary.Add(Guid.NewGuid(), state11);
            Npc.NPCSaveState state12 = new Npc.NPCSaveState();
            dictionary.Add(Guid.NewGuid(), state12);
            ShieldCharacterResetController.ShieldCharacterState state13 = new ShieldCharacterResetController.ShieldCharacterState();
            dictionary.Add(Guid.NewGuid(), state13);
            Dialog.DialogSaveState dialogSaveState = new Dialog.DialogSaveState();
            DialogSystem.DialogSystemSaveState state14 = new DialogSystem.DialogSystemSaveState();
            state14.dialogSaveStateList.Add(dialogSaveState);
            dictionary.Add(Guid.NewGuid(), state14);
            Breakable.BreakableSaveState state15 = new Breakable.BreakableSaveState();
            dictionary.Add(Guid.NewGuid(), state15);
            LinearPatternBehavior.LinearPatternBehaviorSaveState state16 = new LinearPatternBehavior.LinearPatternBehaviorSaveState();
            dictionary.Add(Guid.NewGuid(), state16);
            MagicBehavior.MagicPlatformSaveState state17 = new MagicBehavior.MagicPlatformSaveState();
            dictionary.Add(Guid.NewGuid(), state17);
            PortalSystem.PortalSystemSaveData state18 = new PortalSystem.PortalSystemSaveData();
            dictionary.Add(Guid.NewGuid(), state18);
            PullPushObj.PullPushSaveState state19 = new PullPushObj.PullPushSaveState();
            dictionary.Add(Guid.NewGuid(), state19);
            RotateBehavior.RotateBehaviorSaveState state20 = new RotateBehavior.RotateBehaviorSaveState();
            dictionary.Add(Guid.NewGuid(), state20);
            SkillGameObj.SkillObjSaveState state21 = new SkillGameObj.SkillObjSaveState();
            dictionary.Add(Guid.NewGuid(), state21);
            GameTimeManager.GameTimeManagerSaveState state22 = new GameTimeManager.GameTimeManagerSaveState();
            dictionary.Add(Guid.NewGuid(), state22);
            HintSystem.HintSystemSaveState state23 = new HintSystem.HintSystemSaveState();
            state23.currentHintMap.Add(new ObjectId("testkey", ObjectId.Usage.Animator), new ObjectId("testvalue", ObjectId.Usage.Animator));
            dictionary.Add(Guid.NewGuid(), state23);
            NpcMapElementLocation location = new NpcMapElementLocation();
            MapElementNotifier.MapElementNotifierSaveState state24 = new MapElementNotifier.MapElementNotifierSaveState();
            state24.npcMapModuleSaveState.mapElementLocationDictionary.Add(new ObjectId("test", ObjectId.Usage.Animator), location);
            dictionary.Add(Guid.NewGuid(), state24);
            ItemsStatusChangeListener.ItemsStatusChangeListenerSaveState state26 = new ItemsStatusChangeListener.ItemsStatusChangeListenerSaveState();
            state26.m_items.Add(new ObjectId("tada", ObjectId.Usage.Animator));
            state26.m_flags.Add(true);
            dictionary.Add(Guid.NewGuid(), state26);
            MapInfoCollector.MapRoomInfoCollectorSaveState state27 = new MapInfoCollector.MapRoomInfoCollectorSaveState();
            state27.m_roomId = new ObjectId("test", ObjectId.Usage.Animator);
            MapInfoCollector.MapWorldInfoCollectorSaveState state28 = new MapInfoCollector.MapWorldInfoCollectorSaveState();
            state28.m_Id = new ObjectId("ciao", ObjectId.Usage.Animator);
            MapInfoCollector.MapInfoCollectorSaveState state29 = new MapInfoCollector.MapInfoCollectorSaveState();
            state29.m_items.Add(state27);
            state29.m_worldItems.Add(state28);
            state29.m_visitedWorlds.Add(new ObjectId("gigi", ObjectId.Usage.Animator));
            state29.m_currentRoom = new ObjectId("kiko", ObjectId.Usage.Animator);
            dictionary.Add(Guid.NewGuid(), state29);
            NPCSystem.NPCData npcData = new NPCSystem.NPCData();
            npcData.npcId = new ObjectId("ff", ObjectId.Usage.Animator);
            npcData.lostObjectQuestId = new ObjectId("ii", ObjectId.Usage.Animator);
            npcData.npcSavableUID = new SavableUID();
            NPCSystem.NPCSystemSaveState state31 = new NPCSystem.NPCSystemSaveState();
            state31.NPCDataList.Add(npcData);
            dictionary.Add(Guid.NewGuid(), state31);
            Task task = new Task(new ObjectId("task", ObjectId.Usage.Animator));
            Quest quest = new Quest(new ObjectId("quest", ObjectId.Usage.Animator));
            quest.NPCId = new ObjectId("cicci", ObjectId.Usage.Animator);
            quest.TaskList.Add(task);
            QuestSystem.QuestSystemSaveState state34 = new QuestSystem.QuestSystemSaveState();
            state34.questMap.Add(new ObjectId("test", ObjectId.Usage.Animator), quest);
            dictionary.Add(Guid.NewGuid(), state34);
            RewardConfig.RewardConfigSaveState state35 = new RewardConfig.RewardConfigSaveState();
            dictionary.Add(Guid.NewGuid(), state35);
            Storybook.GameEntities.SceneController.SceneControllerSaveState state36 = new Storybook.GameEntities.SceneController.SceneControllerSaveState();
            dictionary.Add(Guid.NewGuid(), state36);
            SectorNameSystem.SectorNameSystemSaveState state37 = new SectorNameSystem.SectorNameSystemSaveState();
            dictionary.Add(Guid.NewGuid(), state37);
            SpawnerCoordinator.SpawnerCoordinatorSaveState state38 = new SpawnerCoordinator.SpawnerCoordinatorSaveState();
            dictionary.Add(Guid.NewGuid(), state38);
            FiringTrap.FiringTrapSaveState state39 = new FiringTrap.FiringTrapSaveState();
            dictionary.Add(Guid.NewGuid(), state39);
            FountainTrap.FountainTrapSaveState state40 = new FountainTrap.FountainTrapSaveState();
            dictionary.Add(Guid.NewGuid(), state40);
            SwingTrap.SwingTrapSaveState state41 = new SwingTrap.SwingTrapSaveState();
            dictionary.Add(Guid.NewGuid(), state41);
            Storybook.Triggers.ButtonTrigger.ButtonTriggerSaveState state42 = new Storybook.Triggers.ButtonTrigger.ButtonTriggerSaveState();
            dictionary.Add(Guid.NewGuid(), state42);
            Storybook.Triggers.HiddenTrigger.HiddenTriggerSaveState state43 = new Storybook.Triggers.HiddenTrigger.HiddenTriggerSaveState();
            dictionary.Add(Guid.NewGuid(), state43);
            Storybook.Triggers.LeverTrigger.LeverTriggerSaveState state44 = new Storybook.Triggers.LeverTrigger.LeverTriggerSaveState();
            dictionary.Add(Guid.NewGuid(), state44);
            // First pass: the original data to bytes.
            MemoryStream stream = new MemoryStream();
            SolvoRo.SerializationUtility.SerializeValue<Dictionary<ObjectId, Dictionary<Guid, SavableData>>>(dictionary2, stream);
            byte[] buffer = stream.ToArray();
            MemoryStream stream2 = new MemoryStream(buffer);
            // Round trip; the comparison below checks that the read-back data serializes to the
            // same bytes.
            Dictionary<ObjectId, Dictionary<Guid, SavableData>> dictionary3 = SolvoRo.SerializationUtility.DeserializeValue<Dictionary<ObjectId, Dictionary<Guid, SavableData>>>(stream2);
            MemoryStream stream3 = new MemoryStream();
            SolvoRo.SerializationUtility.SerializeValue<Dictionary<ObjectId, Dictionary<Guid, SavableData>>>(dictionary3, stream3);
            byte[] buffer3 = stream3.ToArray();
            // Lengths are compared first, then the bytes one by one until the first difference.
            bool flag = buffer.Length == buffer3.Length;
            if (flag)
            {
                for (int i = 0; i < buffer.Length; i++)
                {
                    if (buffer[i] != buffer3[i])
                    {
                        flag = false;
                        break;
                    }
                }
            }
            if (!flag)
            {
                Debug.LogError("Some errors in SerializationUtility");
            }
        }

        /// <summary>
        /// Each START is followed by an END once the access finishes, raised from Update for ASYNC
        /// work.
        /// </summary>
        public enum AccessEventType
        {
            START,
            END
        }

        public delegate void OnFileAccessEvent(AccessEventType eventType);

        /// <summary>
        /// ASYNC hands disk work to the threaded module and reports results in a later Update;
        /// BLOCKING does the work during the call and notifies before returning.
        /// </summary>
        public enum OperationMode
        {
            ASYNC,
            BLOCKING
        }

        /// <summary>
        /// SSV_INVALID is the first member and so the enum's default value.
        /// </summary>
        public enum SaveSystemVersion
        {
            SSV_INVALID,
            SSV_1
        }
    }
}
