/*
 * Builds the in-memory layout of the save game: one settings slot and several gameplay slots, each
 * holding the sections stored in it, keyed by ObjectId. StorybookSaveGameDataConfig is the
 * serializable inspector setup; CreateSaveGameData turns it into a SaveGameData. That object holds
 * a root directory and slots keyed by id, each with its own directory and section entries keyed by
 * section id. SaveGameMessage carries an operation's result code, text and an extra integer, and
 * derives from the code whether the operation succeeded.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Describes a single stored section: which slot and section it belongs to and the file name it
    /// is written to.
    /// </summary>
    public class SaveDataEntry
    {
        /// <summary>
        /// Set by SaveSlot.AddSaveDataEntry from the owning slot, replacing any value the caller
        /// gave.
        /// </summary>
        public ObjectId m_saveSlotId;
        public ObjectId m_sectionId;
        public string   m_fileName;

        public ObjectId SaveSlotId
        {
            get
            {
                return m_saveSlotId;
            }

            set
            {
                m_saveSlotId = value;
            }
        }

        public ObjectId SectionId
        {
            get
            {
                return m_sectionId;
            }

            set
            {
                m_sectionId = value;
            }
        }

        public string FileName
        {
            get
            {
                return m_fileName;
            }

            set
            {
                m_fileName = value;
            }
        }
    }

    public class SaveGameData
    {
        // Private members:
        private string m_saveGameDir;
        /// <summary>
        /// Keyed by slot id; adding a slot with an id already present replaces the earlier slot.
        /// </summary>
        Dictionary<ObjectId, SaveSlot> m_saveSlotDictionary = new Dictionary<ObjectId, SaveSlot>();

        public string SaveGameDir
        {
            get
            {
                return m_saveGameDir;
            }

            set
            {
                m_saveGameDir = value;
            }
        }

        public void AddSaveSlot(SaveSlot saveSlot)
        {
            m_saveSlotDictionary[saveSlot.SaveSlotId] = saveSlot;
        }

        public SaveSlot GetSaveSlot(ObjectId slotId)
        {
            SaveSlot aSaveSlot = null;
            // Returns null when no slot has this id.
            m_saveSlotDictionary.TryGetValue(slotId, out aSaveSlot);
            return aSaveSlot;
        }
    }

    public class SaveSlot
    {
        // Private members:
        private ObjectId m_saveSlotId;
        /// <summary>
        /// True for slots created from the gameplay list; the settings slot is false.
        /// </summary>
        private bool m_gameplaySlot;
        private string m_directory;
        private Dictionary<ObjectId, SaveDataEntry> m_saveDataEntryDictionary = new Dictionary<ObjectId, SaveDataEntry>();

        public ObjectId SaveSlotId
        {
            get
            {
                return m_saveSlotId;
            }

            set
            {
                m_saveSlotId = value;
            }
        }

        public bool IsGameplaySlot
        {
            get
            {
                return m_gameplaySlot;
            }

            set
            {
                m_gameplaySlot = value;
            }
        }

        public string SlotDir
        {
            get
            {
                return m_directory;
            }

            set
            {
                m_directory = value;
            }
        }

        public void AddSaveDataEntry(SaveDataEntry saveDataEntry)
        {
            // Because the entry takes the slot's id here, SaveSlotId must be set before entries
            // are added, as the object initializers in CreateSaveGameData do.
            saveDataEntry.SaveSlotId = SaveSlotId;
            // A second entry with the same section id replaces the first.
            m_saveDataEntryDictionary[saveDataEntry.SectionId] = saveDataEntry;
        }

        public SaveDataEntry GetSaveDataEntry(ObjectId sectionId)
        {
            SaveDataEntry aSaveDataEntry = null;
            m_saveDataEntryDictionary.TryGetValue(sectionId, out aSaveDataEntry);
            return aSaveDataEntry;
        }

        public Dictionary<ObjectId, SaveDataEntry>.Enumerator GetSaveDataEntryEnumerator()
        {
            // Returns the dictionary's struct enumerator, so callers can walk the entries without
            // copying them.
            return m_saveDataEntryDictionary.GetEnumerator();
        }
    }

    public class SaveGameMessage
    {
        // Private members:
        private SaveGameOperationState m_operationState;
        private SaveResultCode m_resultCode;
        private string m_message;
        private int m_optionalValue;

        /// <summary>
        /// A fresh message starts as GENERIC_ERROR and so reads as failed until a success code is
        /// set.
        /// </summary>
        public SaveGameMessage()
        {
            SetResultCode(SaveResultCode.GENERIC_ERROR);
        }

        public SaveGameOperationState GetOperationState()
        {
            return m_operationState;
        }

        public SaveResultCode GetResultCode()
        {
            return m_resultCode;
        }

        public void SetResultCode(SaveResultCode result)
        {
            m_resultCode = result;
            // The operation state is derived, never set on its own: NO_ERROR, SLOT_SAVED and
            // SINGLE_SECTION_SAVED mean success, and any other code, such as NO_SPACE, means
            // failure.
            switch (m_resultCode)
            {
                case SaveResultCode.NO_ERROR:
                case SaveResultCode.SLOT_SAVED:
                case SaveResultCode.SINGLE_SECTION_SAVED:
                    m_operationState = SaveGameOperationState.SaveOperationSucceed;
                    break;

                default:
                    m_operationState = SaveGameOperationState.SaveOperationFailed;
                    break;
            }
        }

        public string Message
        {
            get
            {
                return m_message;
            }

            set
            {
                m_message = value;
            }
        }

        /// <summary>
        /// Extra integer for the result; SaveErrorDialog passes it along with NO_SPACE errors.
        /// </summary>
        public int OptionalValue
        {
            get
            {
                return m_optionalValue;
            }

            set
            {
                m_optionalValue = value;
            }
        }
    }

    [System.Serializable]
    public class StorybookSaveGameDataConfig : ISaveGameDataConfig
    {
        /// <summary>
        /// Pairs a slot id with the directory, under the save root, that holds that slot.
        /// </summary>
        [Serializable]
        public class IdDirectory
        {
            public ObjectId id;
            public string directory;
        }
        /// <summary>
        /// Pairs a section id with the file name used for that section inside a slot directory.
        /// </summary>
        [Serializable]
        public class IdFile
        {
            public ObjectId id;
            public string filename;
        }

        [Header("Save Game")]
        [Tooltip("Root of the save game")]
        public string saveGameDir;

        [Header("Settings")]
        public IdDirectory settingsSlotConfig;
        public IdFile settingsSectionConfig;

        [Header("Gameplay")]
        public List<IdDirectory> gameplaySlotConfigList;
        [Tooltip("This section (inside every gameplay slot) is saved when the player activate a checkpoint")]
        public IdFile checkpointSectionConfig;


        /// <summary>
        /// Builds the slot tree from the inspector fields. For example, three gameplay entries give
        /// four slots: the settings slot with its settings entry, plus three gameplay slots each
        /// holding a checkpoint entry. A gameplay id equal to the settings id, or to another
        /// gameplay id, replaces the earlier slot in the dictionary.
        /// </summary>
        public SaveGameData CreateSaveGameData()
        {
            SaveGameData saveGameData = new SaveGameData()
            {
                SaveGameDir = saveGameDir
            };

            // settings
            SaveSlot settingsSlot = new SaveSlot()
            {
                IsGameplaySlot = false,
                SaveSlotId = settingsSlotConfig.id,
                SlotDir = settingsSlotConfig.directory
            };
            // SaveSlotId is not set here; AddSaveDataEntry fills it in from the slot.
            SaveDataEntry saveDataEntrySettings = new SaveDataEntry()
            {
                SectionId = settingsSectionConfig.id,
                FileName = settingsSectionConfig.filename
            };
            settingsSlot.AddSaveDataEntry(saveDataEntrySettings);
            saveGameData.AddSaveSlot(settingsSlot);

            // gameplay
            for (int i = 0; i < gameplaySlotConfigList.Count; i++)
            {
                IdDirectory gameplaySlotConfig = gameplaySlotConfigList[i];
                SaveSlot gameplaySlot = new SaveSlot()
                {
                    IsGameplaySlot = true,
                    SaveSlotId = gameplaySlotConfig.id,
                    SlotDir = gameplaySlotConfig.directory
                };
                // checkpoint
                SaveDataEntry saveDataEntryCheckpoint = new SaveDataEntry()
                {
                    SectionId = checkpointSectionConfig.id,
                    FileName = checkpointSectionConfig.filename
                };
                gameplaySlot.AddSaveDataEntry(saveDataEntryCheckpoint);
                saveGameData.AddSaveSlot(gameplaySlot);
            }

            return saveGameData;
        }

        public ObjectId GetSettingsSlotId()
        {
            return settingsSlotConfig.id;
        }
        public ObjectId GetSettingsSectionId()
        {
            return settingsSectionConfig.id;
        }

        /// <summary>
        /// There is exactly one settings slot, so the ByIndex getters below return it whatever
        /// index is given.
        /// </summary>
        public int GetSettingsSlotCount()
        {
            return 1;
        }

        public ObjectId GetSettingsSlotIdByIndex(int index)
        {
            return settingsSlotConfig.id;
        }

        public string GetSettingsSlotDirByIndex(int index)
        {
            return settingsSlotConfig.directory;
        }

        /// <summary>
        /// Indexes the inspector list directly; an out-of-range index throws
        /// ArgumentOutOfRangeException from the List indexer.
        /// </summary>
        public ObjectId GetGameplaySlotIdByIndex(int index)
        {
            return gameplaySlotConfigList[index].id;
        }

        public int GetGameplaySlotCount()
        {
            return gameplaySlotConfigList.Count;
        }

        public ObjectId GetCheckpointSectionId()
        {
            return checkpointSectionConfig.id;
        }

        public string GetGameplaySlotDirByIndex(int index)
        {
            return gameplaySlotConfigList[index].directory;
        }
    }
}
