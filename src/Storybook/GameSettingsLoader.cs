/*
 * Loads the saved settings slot once the save system has been set up, and reports whether that
 * load is still running. Update polls SaveSystemInitUtil until its init succeeds and then calls
 * LoadGameSettings. LoadGameSettings registers completion and error listeners and starts an
 * asynchronous load only if the settings slot holds saved data. Both callbacks clear the
 * in-progress flag, so IsLoadCompleted becomes true after success or failure, and it is already
 * true when no load was started.
 */
using UnityEngine;

namespace Storybook
{
    public class GameSettingsLoader : MonoBehaviour
    {
        //------------------------------------------------------------------
        private bool m_IsLoadInProgress;
        /// <summary>
        /// Set once the load has been requested, so Update does not request it again.
        /// </summary>
        private bool m_settingsRequested;
        //------------------------------------------------------------------
        private SaveSystem m_saveSystem;
        //------------------------------------------------------------------
        private SaveGameMessage m_message = new SaveGameMessage();
        //------------------------------------------------------------------
        private ListenerMethod<ObjectId, SaveGameMessage> m_onLoadCompleteMethod;
        private ListenerMethod<ObjectId, SaveGameMessage> m_onLoadErrorMethod;
        //------------------------------------------------------------------
        private void Start()
        {
            m_saveSystem = SaveSystem.Instance;
        }
        //------------------------------------------------------------------
        private void Update()
        {
            // The settings are read once the save system is set up (its slot summary tells
            // whether they were saved), which waits for the system dialog.
            if (!m_settingsRequested && SaveSystemInitUtil.Instance != null && SaveSystemInitUtil.Instance.InitSaveSystem())
            {
                m_settingsRequested = true;
                LoadGameSettings();
            }
        }
        //------------------------------------------------------------------
        public void LoadGameSettings()
        {
            // Unsubscribing first keeps one registration per listener if LoadGameSettings is
            // called more than once. On the first call these fields are still null.
            SaveSystem.Instance.UnsubscribeFromLoadSlotErrorEvent(m_onLoadErrorMethod);
            SaveSystem.Instance.UnsubscribeFromSlotLoadEvent(m_onLoadCompleteMethod);

            // Each listener object is created once and reused, so the same instance can be
            // unsubscribed on later calls.
            if (m_onLoadErrorMethod == null)
            {
                m_onLoadErrorMethod = new ListenerMethod<ObjectId, SaveGameMessage>(OnLoadError);
            }
            SaveSystem.Instance.SubscribeToLoadSlotErrorEvent(m_onLoadErrorMethod);

            if (m_onLoadCompleteMethod == null)
            {
                m_onLoadCompleteMethod = new ListenerMethod<ObjectId, SaveGameMessage>(OnLoadCompleted);
            }
            SaveSystem.Instance.SubscribeToSlotLoadEvent(m_onLoadCompleteMethod);

            ObjectId settingsSlot = (SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig).GetSettingsSlotId();

            // If the slot was never saved, no load starts and the flag stays false, so
            // IsLoadCompleted reports true at once.
            if (SaveSystem.Instance.IsSlotSaved(settingsSlot))
            {
                // The flag is set before LoadSlot, so a callback that fires during the call can
                // still clear it.
                m_IsLoadInProgress = true;
                m_saveSystem.LoadSlot(settingsSlot, m_message, SaveSystem.OperationMode.ASYNC);
            }
        }
        //------------------------------------------------------------------
        public bool IsLoadInProgress()
        {
            return m_IsLoadInProgress;
        }
        //------------------------------------------------------------------
        public bool IsLoadCompleted()
        {
            return !m_IsLoadInProgress;
        }
        //------------------------------------------------------------------
        private void OnLoadCompleted(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            m_IsLoadInProgress = false;
        }
        //-----------------------------------------------------
        private void OnLoadError(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            m_IsLoadInProgress = false;
        }
        // -----------------------------------------------------        
    }
}
