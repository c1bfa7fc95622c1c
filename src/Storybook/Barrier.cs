using UnityEngine;
using Storybook.Utils;
using UnityEngine.Assertions;

namespace Storybook
{
    /// <summary>
    /// Saves and restores a PlayMaker barrier's state and local position at checkpoints and quick
    /// respawns.
    /// </summary>
    public class Barrier : MonoBehaviour, IRestorableObject, IWarmUp
    {
        /// BarrierSaveState represents a barrier's state when the game is saved
        [System.Serializable]
        public class BarrierSaveState : SavableData
        {
            /// Determines if the barrier is restorable
            public bool restorable = false;
            /// Saves the internal FSM var
            public bool Internal_Closed = false;
            /// Saves the internal FSM var
            public int Internal_PathIndex = 0;
            /// The barrier's GameObject X local position
            public float positionX;
            /// The barrier's GameObject Y local position
            public float positionY;
            /// The barrier's GameObject Z local position
            public float positionZ;
        }

        #region Constants
        /// <summary>
        /// These names must match the variables and states defined in the barrier's FSM; GetFsmBool
        /// and GetFsmInt find variables by name.
        /// </summary>
        private static string INIT_STATE_NAME = "INIT";
        private static string M_RESTORABLE_VAR_NAME = "Z0_m_restorable";
        private static string M_INTERNAL_CLOSED_VAR_NAME = "Internal_Closed";
        private static string M_INTERNAL_PATH_INDEX_VAR_NAME = "Internal_PathIndex";
        private static string M_FORCE_VAR_VALUE_VAR_NAME = "Z1_m_forceVarValue";
        private static string M_FORCE_INTERNAL_CLOSED_VAR_NAME = "Z2_mForceInternal_ClosedVar";
        private static string M_FORCE_INTERNAL_PATH_INDEX_VAR_NAME = "Z3_m_forceInternal_PathIndexVar";
        #endregion

        /// Reference to the game event observer
        public GameEventObserver GameObserver = null;

        /// The barrier's savedata object
        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject = null;

        /// A reference to the barrier's FSM
        private PlayMakerFSM m_FSM = null;

        /// The barrier's state
        private BarrierSaveState m_barrierSaveState = new BarrierSaveState();

        /// Implements the IRestorableObject method. It saves all necessary data to restore the object's current state, binding the sav data using the respawnerId
        public void SaveState(ObjectId respawnerId)
        {
            SaveBarrierState();
        }

        /// Implements the IRestorableObject method. Restores the object's state to a given state
        public void RestoreState(ObjectId respawnerId)
        {
            // The force flag and values are set before the FSM goes to INIT, so the INIT state can
            // read them.
            if (m_barrierSaveState.restorable)
            {
                m_FSM.FsmVariables.GetFsmBool(M_FORCE_VAR_VALUE_VAR_NAME).Value = true;
                m_FSM.FsmVariables.GetFsmBool(M_FORCE_INTERNAL_CLOSED_VAR_NAME).Value = m_barrierSaveState.Internal_Closed;
                m_FSM.FsmVariables.GetFsmInt(M_FORCE_INTERNAL_PATH_INDEX_VAR_NAME).Value = m_barrierSaveState.Internal_PathIndex;
            }
            
            // Re-entering INIT happens even when the barrier isn't restorable, which resets the
            // barrier to its start state.
            m_FSM.SetState(INIT_STATE_NAME);

            // Only the position is restored; rotation and scale stay as they are.
            Vector3 position = transform.localPosition;
            position.x = m_barrierSaveState.positionX;
            position.y = m_barrierSaveState.positionY;
            position.z = m_barrierSaveState.positionZ;
            transform.localPosition = position;
        }

        #region IWarmUp
        public void WarmUpAwake()
        {
            
        }

        // Caches the barrier's position in order to restore it
        public void WarmUpStart()
        {
            // Takes the warm-up position as the fallback, so a restore before any save puts the
            // barrier back where it started.
            m_barrierSaveState.positionX = transform.localPosition.x;
            m_barrierSaveState.positionY = transform.localPosition.y;
            m_barrierSaveState.positionZ = transform.localPosition.z;
        }

        public void WarmUpUpdate()
        {
            
        }

        public void WarmUpOnDestroy()
        {
            
        }
        #endregion
        
        #region Private methods

        private void Start()
        {
            // The FSM is fetched in Start, so SaveState or RestoreState called before Start would
            // find m_FSM null.
            m_FSM = GetComponent<PlayMakerFSM>();

            // Set game observer
            GameObserver.SetOnCheckpointActivated(SaveState);
            GameObserver.SetOnCheckpointRespawn(RestoreState);
            GameObserver.SetOnQuickRespawnActivated(SaveState);
            GameObserver.SetOnQuickRespawnRespawn(RestoreState);

            // Without a savableObject, nothing is loaded here and the barrier keeps its scene
            // state until a checkpoint.
            if (savableObject != null)
            {
                StorybookSaveGameDataConfig S_DataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

                m_barrierSaveState = savableObject.InitAndRetrieveSavableData(m_barrierSaveState, S_DataConfig.GetCheckpointSectionId(),
                    SaveBarrierState, SaveBarrierState, SavableObject.SaveMode.SAVE_ALWAYS) as BarrierSaveState;

                // Applies the loaded data right away; respawnerId is not used by RestoreState, so
                // null is fine.
                RestoreState(null);
            }
        }

        // Saves the barrier's state
        private void SaveBarrierState()
        {
            // Internal values are read only while the FSM marks the barrier restorable; otherwise
            // the last values stored are kept.
            m_barrierSaveState.restorable = m_FSM.FsmVariables.GetFsmBool(M_RESTORABLE_VAR_NAME).Value;

            if (m_barrierSaveState.restorable)
            {
                m_barrierSaveState.Internal_Closed = m_FSM.FsmVariables.GetFsmBool(M_INTERNAL_CLOSED_VAR_NAME).Value;
                m_barrierSaveState.Internal_PathIndex = m_FSM.FsmVariables.GetFsmInt(M_INTERNAL_PATH_INDEX_VAR_NAME).Value;
            }

            m_barrierSaveState.positionX = transform.localPosition.x;
            m_barrierSaveState.positionY = transform.localPosition.y;
            m_barrierSaveState.positionZ = transform.localPosition.z;
        }
        #endregion
    }
}
