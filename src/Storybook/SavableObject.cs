/*
 * Links a scene component's serializable data to the SaveSystem under one section id.
 * Initialization stores the data, then replaces it with any copy the save system already holds for
 * this object's guid and section. Marking the object modified subscribes a write listener. When
 * the save system later raises its prepare event for the matching section, the object runs its
 * prepare callback, writes its data and, in change-tracked mode, unsubscribes until the next
 * change. SAVE_ALWAYS objects stay subscribed for every save, and UnInit or destruction removes
 * the listener.
 */
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Base type for savable payloads; the owning SavableObject stamps its own SavableUID into it
    /// before use.
    /// </summary>
    [System.Serializable]
    public class SavableData
    {
        public SavableUID savableUID;
    }

    public class SavableObject : MonoBehaviour
    {
        // Public members:
        public enum SaveMode
        {
            SAVE_ALWAYS = 0,
            SAVE_ON_CHANGES = 1,
        }
        public delegate void InitSaveState();
        public delegate void PrepareSaveState();

        public SavableUID savableUID;
        public bool allowDuplicate;
        public bool subscribeToSaveGameEvent;

        // Private members:
        ListenerMethod<ObjectId, ObjectId, SaveGameMessage> m_writeDataMethod;
        private event PrepareSaveState m_prepareSaveStateEvent;
        SavableData m_data;
        ObjectId m_saveSectionId;
        SaveMode m_saveMode;
        bool m_objectModified = false;

        // inits the savable object
        public SavableData InitAndRetrieveSavableData(SavableData data, ObjectId saveSection, PrepareSaveState prepareSaveState = null, InitSaveState initSaveState = null, SaveMode saveMode = SaveMode.SAVE_ALWAYS)
        {
            // Order matters: the listener must exist before SetSavableData, which may subscribe
            // it, and m_saveMode must be set before SetSavableData branches on it.
            m_writeDataMethod = new ListenerMethod<ObjectId, ObjectId, SaveGameMessage>(WriteData);
            m_saveSectionId = saveSection;
            m_saveMode = saveMode;
            m_prepareSaveStateEvent = prepareSaveState;
            SetSavableData(data);
            // initSaveState runs only when the save system has nothing stored for this guid and
            // section, so the returned data is either the stored copy or the caller's freshly
            // initialized object.
            if (!ReadData(m_saveSectionId) && initSaveState != null)
            {
                initSaveState();
            }
            return m_data;
        }

        public void UnInit()
        {
            SaveSystemUnsubscribe();
        }

        // retrieves this savable data
        // if sectionId is null the original saveSection specified in InitAndRetrieveSaveData will be used.
        public SavableData RetrieveSavableData(ObjectId sectionId = null)
        {
            // If nothing is stored for the section, ReadData leaves m_data alone and the data last
            // held is returned.
            ObjectId sectionToRead = (sectionId != null) ? sectionId : m_saveSectionId;
            ReadData(sectionToRead);
            return m_data;
        }
        public void SetObjectModified()
        {
            // The flag stops repeated calls from subscribing the same listener more than once.
            if (!m_objectModified)
            {
                m_objectModified = true;
                if (subscribeToSaveGameEvent)
                {
                    SaveSystem.Instance.SubscribeToPrepareSavableDataEvent(m_writeDataMethod);
                }
            }
        }
        public void SetObjectSaved()
        {
            // In SAVE_ALWAYS mode the flag is never cleared, so the object stays subscribed and
            // writes on every save.
            if (m_objectModified && m_saveMode != SaveMode.SAVE_ALWAYS)
            {
                m_objectModified = false;
                if (subscribeToSaveGameEvent)
                {
                    SaveSystem.Instance.UnsubscribeFromPrepareSavableDataEvent(m_writeDataMethod);
                }
            }
        }

        void OnDestroy()
        {
            SaveSystemUnsubscribe();
        }

        void WriteData(ObjectId slotId, ObjectId sectionId, SaveGameMessage saveGameMessage)
        {
            // The listener is called for every prepared section, so only requests for this
            // object's own section are handled.
            if (sectionId == m_saveSectionId)
            {
                if (m_prepareSaveStateEvent != null)
                    m_prepareSaveStateEvent();
                SaveSystem.Instance.WriteSavableSection(m_data, m_saveSectionId);
                // Writing counts as saved, so a SAVE_ON_CHANGES object unsubscribes until
                // SetObjectModified is called again.
                SetObjectSaved();
            }
        }

        bool ReadData(ObjectId sectionId)
        {
            // Data is looked up by this object's guid within the section; a null result keeps the
            // current m_data and reports false.
            SavableData savableData = SaveSystem.Instance.ReadSavableSection(savableUID.GetGuid(), sectionId);
            if (savableData != null)
            {
                m_data = savableData;
                return true;
            }
            return false;
        }

        void SetSavableData(SavableData data)
        {
            m_data = data;
            m_data.savableUID = savableUID;
            if (m_saveMode == SaveMode.SAVE_ALWAYS)
                SetObjectModified();
            else
                SetObjectSaved();
        }

        void SaveSystemUnsubscribe()
        {
            SaveSystem saveSystem = SaveSystem.Instance;
            // Skips unsubscribing when no SaveSystem instance exists.
            if (saveSystem != null)
            {
                saveSystem.UnsubscribeFromPrepareSavableDataEvent(m_writeDataMethod);
            }
        }
    }
}
