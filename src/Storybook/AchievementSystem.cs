/*
 * Keeps one persistent AchievementSystem that gathers the achievements from three inspector lists
 * into a map keyed by gameId. It reports unlocks to a platform module and to subscribed listeners,
 * and saves and restores each achievement's progress. Awake keeps a single instance, and Start
 * must fill the map before the platform module's Init runs, because Init looks achievements up
 * through Instance. Saving goes through savableObject, which calls PrepareSaveState to copy every
 * achievement into one save map. A slot load for the current gameplay slot reads that map back
 * through RestoreSaveState, and leaving the game clears all progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class AchievementSystem : MonoBehaviour
    {
        [Header("Counter achievement editor")]
        public List<ItemCounterAchievement> counterAchievementList;

        [Space(10)]
        [Header("Counter with Id conditions achievement editor")]
        public List<ItemCounterWithIdConditionsAchievement> counterWithIdConditionsAchievementList;

        [Space(10)]
        [Header("Value compare achievement editor")]
        public List<ValueCompareAchievement> valueCompareAchievementList;

        [Space(10)]
        public SavableObject savableObject;

        [Serializable]
        public class AchievementSystemSaveState : SavableData
        {
            /// <summary>
            /// Maps each achievement's gameId to the object its GetSaveState returned;
            /// PrepareSaveState rebuilds it from scratch.
            /// </summary>
            public Dictionary<ObjectId, AchievementSaveState> achievementSaveStateMap = new Dictionary<ObjectId, AchievementSaveState>();
        }


        public static AchievementSystem Instance
        {
            get { return s_instance; }
        }


        public void SubscribeToAchievementUnlockEvent(ListenerMethod<int> achievementUnlockEvent)
        {
            // A listener that is already subscribed is not added again, so repeated subscribe
            // calls still fire it once per unlock.
            if (m_achievementUnlockEvent.ContainsListenerMethod(achievementUnlockEvent))
                return;

            m_achievementUnlockEvent.AddListenerMethod(achievementUnlockEvent);
        }

        public void UnsubscribeFromAchievementUnlockEvent(ListenerMethod<int> achievementUnlockEvent)
        {
            m_achievementUnlockEvent.RemoveListenerMethod(achievementUnlockEvent);
        }

        public Achievement GetAchievement(ObjectId id)
        {
            Achievement achievement = null;

            // Returns null when FillMap inserted no achievement with this gameId.
            if (m_achievementMap.TryGetValue(id, out achievement))
            { }

            return achievement;
        }

        public Achievement GetAchievement(int platformId)
        {
            Achievement achievement = null;

            // A linear scan over the map: the first achievement whose platformId matches is
            // returned, or null when none matches.
            foreach (KeyValuePair<ObjectId, Achievement> ach in m_achievementMap)
            {
                if (ach.Value.platformId == platformId)
                {
                    achievement = ach.Value;
                    break;
                }
            }

            return achievement;
        }


        public void Unlock(int platformId)
        {
            // The platform module is told first and listeners get the platform id afterwards;
            // listeners fire even when no module exists.
            if (null != m_achievementSystemModule)
                m_achievementSystemModule.Unlock(platformId);

            m_achievementUnlockEvent.FireEvent(platformId);
        }


        void Awake()
        {
            // The first instance outlives scene loads (only in play mode) and becomes Instance;
            // any later copy destroys its own GameObject.
            if (s_instance == null)
            {
                if (Application.isPlaying)
                    DontDestroyOnLoad(this.gameObject);

                s_instance = this;
            }
            else if (s_instance != this)
            {
                Destroy(this.gameObject);
            }
        }

        void Start()
        {
            // Must come before the module's Init, which resolves every platform achievement
            // through GetAchievement and would otherwise find an empty map.
            FillMap();

            m_achievementSystemModule = new SteamAchievementSystemModule();
            if (null != m_achievementSystemModule)
                m_achievementSystemModule.Init();

            if (null != savableObject)
            {
                StorybookSaveGameDataConfig saveConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                // Registers PrepareSaveState as the callback run before saving, and takes back the
                // stored state for the checkpoint section in place of the default empty one.
                m_saveState = savableObject.InitAndRetrieveSavableData(m_saveState, saveConfig.GetCheckpointSectionId(), PrepareSaveState, null, SavableObject.SaveMode.SAVE_ALWAYS) as AchievementSystemSaveState;
            }

            // The delegate is kept in a field so OnDestroy can unsubscribe the same instance.
            m_onSlotLoadMethod = OnSlotLoadEvent;
            SaveSystem.Instance.SubscribeToSlotLoadEvent(m_onSlotLoadMethod);

            GameState.Instance.SubscribeToGameChangeStateEvent(GameChangeStateEvent);
        }

        void OnDestroy()
        {
            // Only the live instance unsubscribes and clears Instance; a destroyed duplicate
            // leaves both alone.
            if (s_instance == this)
            {
                if (Application.isPlaying)
                {
                    SaveSystem saveSystem = SaveSystem.Instance;
                    if (null != saveSystem)
                        saveSystem.UnsubscribeFromSlotLoadEvent(m_onSlotLoadMethod);

                    GameState gameState = GameState.Instance;
                    if (null != gameState)
                        gameState.UnsubscribeFromGameChangeStateEvent(GameChangeStateEvent);
                }

                s_instance = null;
            }
        }


        #region Events
        void OnSlotLoadEvent(ObjectId slotId, SaveGameMessage saveGameMessage)
        {
            // Loads for any other slot are ignored.
            if (SaveSystem.Instance.GetCurrentGameplaySlotId() == slotId)
            {
                m_saveState = savableObject.RetrieveSavableData() as AchievementSystemSaveState;
                RestoreSaveState();
            }
        }

        void GameChangeStateEvent(GameState.EState gameState)
        {
            if (gameState == GameState.EState.eGameExit)
            {
                // Resets the counters of every achievement on exit; nothing is saved here.
                ClearProgress();
            }
        }
        #endregion


        #region SaveState
        private void PrepareSaveState()
        {
            // Cleared first so that no stale entries remain from an earlier save.
            m_saveState.achievementSaveStateMap.Clear();

            foreach (var kvp in m_achievementMap)
            {
                Achievement achievement = kvp.Value;
                // Each achievement copies its live counters into its save object before that
                // object is stored under its gameId.
                achievement.PrepareSaveState();
                m_saveState.achievementSaveStateMap[kvp.Key] = achievement.GetSaveState();
            }
        }

        private void RestoreSaveState()
        {
            foreach (var kvp in m_achievementMap)
            {
                AchievementSaveState saveState = null;
                // Achievements with no saved entry keep their current progress. SetSaveState must
                // come before RestoreSaveState, which reads from the object just set.
                if (m_saveState.achievementSaveStateMap.TryGetValue(kvp.Key, out saveState))
                {
                    Achievement achievement = kvp.Value;
                    achievement.SetSaveState(saveState);
                    achievement.RestoreSaveState();
                }
            }
        }
        #endregion


        #region Helpers
        void FillMap()
        {
            // The lists are inserted in this order, so on a gameId clash a counter achievement
            // beats a condition one, which beats a value compare one.
            foreach (ItemCounterAchievement achievement in counterAchievementList)
                InsertAchievement(achievement);

            foreach (ItemCounterWithIdConditionsAchievement achievement in counterWithIdConditionsAchievementList)
                InsertAchievement(achievement);

            foreach (ValueCompareAchievement achievement in valueCompareAchievementList)
                InsertAchievement(achievement);
        }

        void InsertAchievement(Achievement achievement)
        {
            // The first achievement with a given gameId is kept, and later ones with the same
            // gameId are skipped without notice.
            if (!m_achievementMap.ContainsKey(achievement.gameId))
                m_achievementMap[achievement.gameId] = achievement;
        }

        void ClearProgress()
        {
            foreach (var kvp in m_achievementMap)
                kvp.Value.ClearProgress();
        }
        #endregion


        private static AchievementSystem s_instance;

        private IAchievementSystemModule                    m_achievementSystemModule;
        /// <summary>
        /// Keyed by gameId; it is the only source for lookups, saving, restoring and clearing.
        /// </summary>
        private Dictionary<ObjectId, Achievement>           m_achievementMap            = new Dictionary<ObjectId, Achievement>();
        private ListenerMethod<ObjectId, SaveGameMessage>   m_onSlotLoadMethod;
        private AchievementSystemSaveState                  m_saveState                 = new AchievementSystemSaveState();
        private EventPublisher<int>                         m_achievementUnlockEvent    = new EventPublisher<int>(1);
    }
}
