/*
 * Holds one object's reward parameters, asks RewardSystem to spawn them, and tracks whether
 * first-time and one-time rewards were already given so that a respawn can roll this back. After a
 * spawn sets a done flag, the event observer is activated. The next checkpoint or quick-respawn
 * activation copies the flags into the save state and deactivates the observer. A respawn that
 * comes before that activation copies the older snapshot back, so a reward earned since the last
 * activation can be earned again.
 */
using System;
using UnityEngine;

namespace Storybook
{
    public class RewardConfig : MonoBehaviour
    {
        /// <summary>
        /// Persisted copy of the two done flags, written by SaveState and read back by
        /// RestoreState.
        /// </summary>
        [Serializable]
        public class RewardConfigSaveState : SavableData
        {
            public bool firstTimeDone = false;
            public bool oneTimeDone = false;
        }

        public RewardSystem.RewardInfo RewardParameters;

        public GameEventObserver eventObserver = new GameEventObserver();

        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject;

        RewardConfigSaveState m_rewardConfigSaveState = new RewardConfigSaveState();

        void Awake()
        {
            // The flags always start cleared; Start then overwrites them from saved data when a
            // savable object is set.
            RewardParameters.FirstTimeDone = false;
            RewardParameters.OneTimeDone = false;
        }

        public void Start()
        {
            // Each setter registers only the events whose subscribe flag is on. The Deactivate
            // right after leaves the observer idle until SetupSaveParam activates it.
            eventObserver.SetOnCheckpointActivated(OnCheckpointActivated);
            eventObserver.SetOnCheckpointRespawn(OnCheckpointRespawn);
            eventObserver.SetOnQuickRespawnActivated(OnQuickRespawnActivated);
            eventObserver.SetOnQuickRespawnRespawn(OnQuickRespawnRespawn);

            eventObserver.Deactivate();

            if(savableObject != null)
            {
                var saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                // SaveState is handed over as a callback, and RestoreState copies the retrieved
                // flags into RewardParameters right away.
                m_rewardConfigSaveState =
                    savableObject.InitAndRetrieveSavableData(m_rewardConfigSaveState, saveGameDataConfig.GetCheckpointSectionId(), SaveState, null, SavableObject.SaveMode.SAVE_ALWAYS) as
                        RewardConfigSaveState;
                RestoreState();
            }
        }

        private void OnQuickRespawnRespawn(ObjectId Id)
        {
            RestoreState();
        }

        private void OnQuickRespawnActivated(ObjectId Id)
        {
            SaveState();
        }

        private void OnCheckpointRespawn(ObjectId Id)
        {
            RestoreState();
        }

        private void OnCheckpointActivated(ObjectId Id)
        {
            SaveState();
        }

        /// <summary>
        /// Spawns a reward. This method must be directly linked to an FSM State!
        /// </summary>
        public void SpawnRewards(GameObject go, bool isCriticalDeath = false)
        {
            RewardSystem rewardSystem = RewardSystem.Instance;
            rewardSystem.SpawnReward(RewardParameters, go, isCriticalDeath);

            // Marks the done flags for first-time or one-time rewards and arms the observer for
            // the next activation or respawn.
            SetupSaveParam();
        }

        /// <summary>
        /// Spawns rewards for Animation Events
        /// </summary>
        public void SpawnRewards()
        {
            RewardSystem rewardSystem = RewardSystem.Instance;
            rewardSystem.SpawnReward(RewardParameters, gameObject, false);

            SetupSaveParam();
        }

        /// <summary>
        /// Either flag being set activates the observer; Activate does nothing more if it is
        /// already active.
        /// </summary>
        private void SetupSaveParam()
        {
            if (RewardParameters.FirstTimeOnly)
            {
                RewardParameters.FirstTimeDone = true;
                eventObserver.Activate();
            }

            if (RewardParameters.OneTimeOnly)
            {
                RewardParameters.OneTimeDone = true;
                eventObserver.Activate();
            }
        }

        private void SaveState()
        {
            m_rewardConfigSaveState.firstTimeDone = RewardParameters.FirstTimeDone;
            m_rewardConfigSaveState.oneTimeDone = RewardParameters.OneTimeDone;

            eventObserver.Deactivate();
        }

        private void RestoreState()
        {
            RewardParameters.FirstTimeDone = m_rewardConfigSaveState.firstTimeDone;
            RewardParameters.OneTimeDone = m_rewardConfigSaveState.oneTimeDone;
        }
    }
}
