/*
 * Persists the audio and locale settings held by one AudioOptions component in the settings save
 * section, and applies them again when the settings slot is loaded. InitSaveStructures must be
 * called before anything is saved or loaded: it subscribes to slot-load events and registers
 * SaveState with the savable object. SaveState copies the live values into mSaveState for writing.
 * OnSaveSlotLoadEvent deserializes them back and pushes the volumes and locale to the audio and
 * localization systems.
 */
using UnityEngine;

namespace Storybook
{
    public class OptionsSystem : TSingleton<OptionsSystem>
    {            
        [SerializeField] AudioOptions m_audioOptions = null;

        public SavableObject savableObject = null;

        /// <summary>
        /// Returns the Audio options of the options system.
        /// </summary>
        public AudioOptions MyAudioOptions { get { return m_audioOptions; } }

        private ListenerMethod<ObjectId, SaveGameMessage> m_onSaveSlotLoadMethod = null;

        [System.Serializable]
        public class OptionsSaveState : SavableData
        {
            public AudioOptions.AudioSaveData m_audioData = new AudioOptions.AudioSaveData();
        }

        OptionsSaveState mSaveState = new OptionsSaveState();

        /// <summary>
        /// The slot-load listener is subscribed even when savableObject is null, but its handler
        /// then ignores every slot.
        /// </summary>
        public void InitSaveStructures()
        {
            m_onSaveSlotLoadMethod = new ListenerMethod<ObjectId, SaveGameMessage>(OnSaveSlotLoadEvent);
            SaveSystem.Instance.SubscribeToSlotLoadEvent(m_onSaveSlotLoadMethod);

            if (savableObject != null)
            {
                StorybookSaveGameDataConfig config = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

                // SaveState is passed as both the prepare and the init callback, so the save data
                // starts from the component's current values.
                mSaveState = savableObject.InitAndRetrieveSavableData(
                        mSaveState,
                        config.GetSettingsSectionId(),
                        new SavableObject.PrepareSaveState(SaveState),
                        new SavableObject.InitSaveState(SaveState),
                        SavableObject.SaveMode.SAVE_ALWAYS
                        ) as OptionsSaveState;
            }
        }

        public void ReinitSaveSlots()
        {
            
        }

        public void OnSaveSlotLoadEvent(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            StorybookSaveGameDataConfig config = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

            // Loads of any slot other than the settings slot are ignored.
            if (savableObject != null && slotId == config.GetSettingsSlotId())
            {
                mSaveState = savableObject.RetrieveSavableData(null) as OptionsSaveState;
                // A stored locale of Unknown is replaced by the platform's system language inside
                // DeserializeSaveData.
                m_audioOptions.DeserializeSaveData(mSaveState.m_audioData);

                PostLoadSaveGame();
            }
        }

        public void PostLoadSaveGame()
        {
            m_audioOptions.PostLoadSaveGame();
        }

        /// <summary>
        /// Use this class to save the options data.
        /// </summary>
        public void Save()
        {
            // Writes the settings slot asynchronously; SaveState, registered as the prepare
            // callback, supplies the current audio values.
            SaveSystem.Instance.SaveSlot(
                (SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig).GetSettingsSlotId(),
                null, SaveSystem.OperationMode.ASYNC);
        }

        void Start()
        {
            DontDestroyOnLoad(this.gameObject);

            // Start sets the committed locale to the OS language; a later settings-slot load
            // overwrites it with the saved locale.
            MyAudioOptions.m_locale = PlatformSystem.Instance.GetSystemLanguage;
        }

        void OnDestroy()
        {
            Destroy(this.gameObject);
        }

        void SaveState()
        {
            m_audioOptions.SerializeSaveData(mSaveState.m_audioData);
        }
    }
}
