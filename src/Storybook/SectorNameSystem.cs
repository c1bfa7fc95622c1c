/*
 * Scene-wide singleton that tracks the most recently entered sector name and keeps it in step with
 * checkpoints. UnlockSectorName updates the id and notifies unlock subscribers, while
 * ForceSectorName updates it without notifying anyone. A checkpoint activation snapshots the
 * current id into the save state. A checkpoint respawn copies the snapshot back and notifies
 * restore subscribers, as does the initial load in Start. Instance is null until Awake has run.
 */
using System.Linq;
using UnityEngine;

namespace Storybook
{
    public class SectorNameSystem : MonoBehaviour
    {
        [SerializeField] private GameEventObserver gameEventObserver = null;

        [SerializeField] private SavableObject savableObject = null;

        public delegate void SectorNameUnlockEvent(ObjectId sectorNameId);
        public delegate void SectorNameRestoreEvent(ObjectId sectorNameId);

        /// <summary>
        /// The last sector name id.
        /// </summary>
        private ObjectId m_lastSectorNameId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

        /// <summary>
        /// Persisted snapshot written only by PrepareSaveState, so sectors unlocked after the last
        /// snapshot are rolled back on respawn.
        /// </summary>
        [System.Serializable]
        public class SectorNameSystemSaveState : SavableData
        {
            public ObjectId lastSectorNameId = new ObjectId(string.Empty, ObjectId.Usage.Animator);
        }

        private SectorNameSystemSaveState m_saveState = new SectorNameSystemSaveState();

        private static SectorNameSystem s_sectorNameSystem; // Singleton

        /// <summary>
        /// Static Property (getter only) to be used to get the singleton instance
        /// </summary>
        public static SectorNameSystem Instance
        {
            get
            {
                return s_sectorNameSystem;
            }
        }

        private event SectorNameUnlockEvent e_sectorNameUnlockEvent = null;
        private event SectorNameRestoreEvent e_sectorNameRestoreEvent = null;

        /// <summary>
        /// Ignores a handler already in the invocation list, so repeated subscribes with the same
        /// target and method still fire it once.
        /// </summary>
        public void SubscribeToSectorNameUnlockEvent(SectorNameUnlockEvent sectorNameUnlockEvent)
        {
            if (e_sectorNameUnlockEvent != null
                && System.Linq.Enumerable.Contains(e_sectorNameUnlockEvent.GetInvocationList(), sectorNameUnlockEvent))
            {
                return;
            }

            e_sectorNameUnlockEvent += sectorNameUnlockEvent;
        }

        public void UnsubscribeFromSectorNameUnlockEvent(SectorNameUnlockEvent sectorNameUnlockEvent)
        {
            if (e_sectorNameUnlockEvent == null)
            {
                return;
            }

            e_sectorNameUnlockEvent -= sectorNameUnlockEvent;
        }

        /// <summary>
        /// Same duplicate guard as the unlock event.
        /// </summary>
        public void SubscribeToSectorNameRestoreEvent(SectorNameRestoreEvent sectorNameRestoreEvent)
        {
            if (e_sectorNameRestoreEvent != null
                && System.Linq.Enumerable.Contains(e_sectorNameRestoreEvent.GetInvocationList(), sectorNameRestoreEvent))
            {
                return;
            }

            e_sectorNameRestoreEvent += sectorNameRestoreEvent;
        }

        public void UnsubscribeFromSectorNameRestoreEvent(SectorNameRestoreEvent sectorNameRestoreEvent)
        {
            if (e_sectorNameRestoreEvent == null)
            {
                return;
            }

            e_sectorNameRestoreEvent -= sectorNameRestoreEvent;
        }

        public ObjectId LastSectorNameId { get { return m_lastSectorNameId; } }

        /// <summary>
        /// SetId updates the existing id object in place; unlock subscribers then receive the new
        /// id.
        /// </summary>
        public void UnlockSectorName(ObjectId sectorNameId)
        {
            m_lastSectorNameId.SetId(sectorNameId);
            if (e_sectorNameUnlockEvent != null)
            {
                e_sectorNameUnlockEvent(sectorNameId);
            }
        }

        /// <summary>
        /// Changes the id without notifying anyone; the next checkpoint activation still snapshots
        /// it.
        /// </summary>
        public void ForceSectorName(ObjectId sectorNameId)
        {
            m_lastSectorNameId.SetId(sectorNameId);
        }

        // Awake is called when the script instance is being loaded
        private void Awake()
        {
            // If another instance already exists, destroy this one and report the error
            if (s_sectorNameSystem != null
                        && s_sectorNameSystem != this)
            {
                // Destroy(this) removes only this component, and the throw ends Awake before the
                // duplicate registers checkpoint callbacks.
                Destroy(this);
                throw new System.Exception("An instance of this singleton already exists.");
            }
            else
            {
                s_sectorNameSystem = this;
            }

            // A checkpoint respawn restores the snapshot, and an activation takes a new one.
            gameEventObserver.SetOnCheckpointRespawn(OnCheckpointRespawn);
            gameEventObserver.SetOnCheckpointActivated(OnCheckpointActivation);

        }

        // Start is called before the first frame update
        private void Start()
        {
            // Initialize and retrieve save game data
            if (savableObject != null)
            {
                StorybookSaveGameDataConfig config = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                // Save data is keyed by the current checkpoint section, and PrepareSaveState is
                // passed for both callback slots.
                m_saveState = savableObject.InitAndRetrieveSavableData(m_saveState,
                    config.GetCheckpointSectionId(),
                    PrepareSaveState,
                    PrepareSaveState,
                    SavableObject.SaveMode.SAVE_ALWAYS) as SectorNameSystemSaveState;
                // Applies the loaded snapshot and fires the restore event; only handlers
                // subscribed by this point receive it, and later ones must read LastSectorNameId.
                RestoreSaveState();
            }
        }
        private void OnDestroy()
        {
            // Drops unlock subscribers when the system is destroyed.
            e_sectorNameUnlockEvent = null;
        }
        private void PrepareSaveState()
        {
            // A copy, so sectors named after the checkpoint don't change what it saved.
            m_saveState.lastSectorNameId = new ObjectId(m_lastSectorNameId);
        }

        private void RestoreSaveState()
        {
            // Builds a new ObjectId from the snapshot instead of holding the saved instance, which
            // UnlockSectorName and ForceSectorName later modify through SetId.
            m_lastSectorNameId = new ObjectId(m_saveState.lastSectorNameId);

            // Event with restored sector name id
            if (e_sectorNameRestoreEvent != null)
            {
                e_sectorNameRestoreEvent(m_lastSectorNameId);
            }
        }

        private void OnCheckpointRespawn(ObjectId id)
        {
            // The id argument is unused; any checkpoint respawn restores the snapshot.
            RestoreSaveState();
        }

        private void OnCheckpointActivation(ObjectId id)
        {
            // The id argument is unused; any checkpoint activation takes a snapshot.
            PrepareSaveState();
        }

    }

} // Storybook
