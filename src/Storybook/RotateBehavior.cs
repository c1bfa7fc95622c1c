/*
 * Saves and restores the state of a PlayMaker FSM that rotates this object, so checkpoints and
 * quick respawns bring back both the rotation and the FSM's progress. Awake registers SaveState
 * and RestoreState with the GameEventObserver and reads IsTriggered and Angle from the FSM once;
 * objects whose IsTriggered is false are never saved or restored. Saving copies FSM variables and
 * the local Z rotation into m_rotateBehaviorSaveState, and restoring writes them back, duplicates
 * them into the force variables and jumps the FSM to RESTORE. m_saveStateRestore then stays set
 * until the FSM reports active, and while it is set OnEnable does not pass the FSM through its
 * management states.
 */
using System;

using UnityEngine;

using Storybook;
using Storybook.Utils;

namespace Storybook
{
    public class RotateBehavior : MonoBehaviour, IRestorableObject
    {
        /// <summary>
        /// State and variable names looked up on the FSM by string; they must match the names used
        /// in the PlayMaker FSM on this object.
        /// </summary>
        static string RESTORE_STATE_NAME = "RESTORE";
        static string DISABLE_MANAGEMENT_STATE_NAME = "DISABLE_MANAGEMENT";
        static string ENABLE_MANAGEMENT_STATE_NAME = "ENABLE_MANAGEMENT";

        static string IS_TRIGGERED_VAR_NAME = "IsTriggered";
        static string ANGLE_VAR_NAME = "Angle";
        static string M_STARTED_VAR_NAME = "Internal_Started";
        static string M_RESTORABLE_VAR_NAME = "Z2_m_restorable";
        static string M_ACTIVE_VAR_NAME = "m_active";
        static string M_ANGLE_VAR_NAME = "m_angle";
        static string M_INTERNAL_STATE_VAR_NAME = "Z2_m_storeInternalState";
        static string M_STATE_DELTA_TIME_VAR_NAME = "Z2_m_storeStateDeltaTime";
        static string M_SWEEPED_ANGLE_VAR_NAME = "Z2_m_storeSweepedAngle";
        static string M_FORCE_VAR_VALUE_VAR_NAME = "m_forceVarValue";
        static string M_FORCE_ANGLE_SIGN_VAR_NAME = "m_forceAngleSign";
        static string M_FORCE_INTERNAL_STATE_VAR_VAR_NAME = "Z2_m_forceInternalStateVar";
        static string M_FORCE_STATE_DELTA_TIME_VAR_VAR_NAME = "Z2_m_forceStateDeltaTimeVar";
        static string M_FORCE_SWEEPED_ANGLE_VAR_VAR_NAME = "Z2_m_forceSweepedAngle";

        private Rigidbody2D m_rigidbody;
        private PlayMakerFSM m_FSM;

        /// <summary>
        /// If InitRotateBehaviorState has run by the time Start calls RestoreState, that call is
        /// skipped; Start clears the flag afterwards so later respawns restore normally.
        /// </summary>
        private bool m_skipRestoreState = false;
        private bool m_isTriggered = false;
        /// <summary>
        /// Angle value the FSM had in Awake; restoring keeps its magnitude and applies the saved
        /// sign.
        /// </summary>
        private float m_angle;

        private bool m_started = false;
        /// <summary>
        /// Set by RestoreState and cleared once the FSM's m_active variable reads true, in OnEnable
        /// or Update.
        /// </summary>
        private bool m_saveStateRestore = false;
        /// <summary>
        /// m_FSMstartedVar and m_manageFSMRestore carry a pending re-enable from OnEnable to the
        /// next Update.
        /// </summary>
        private bool m_FSMstartedVar = false;
        private bool m_manageFSMRestore = false;

        public GameEventObserver GameObserver;
        public SavableObject savableObject;

        [Serializable]
        public class RotateBehaviorSaveState : SavableData
        {
            public bool restorable;
            public bool active;
            public bool started;
            public float angleSign;
            public int internalState;
            public float stateDeltaTime;
            public float sweepedAngle;
            public float rotationZ;
        }

        /// <summary>
        /// Replaced in Start by the object returned from InitAndRetrieveSavableData when
        /// savableObject is set.
        /// </summary>
        private RotateBehaviorSaveState m_rotateBehaviorSaveState = new RotateBehaviorSaveState();

        public void SaveState(ObjectId respawnerId)
        {
            SaveRotateBehaviorState();
        }

        public void RestoreState(ObjectId respawnerId)
        {
            // respawnerId is not used; the same restore runs for checkpoints and quick respawns.
            if (!m_skipRestoreState &&
                m_isTriggered)
            {
                // With a restorable save every stored variable is written back and also into the
                // force variables; otherwise the FSM is reset to not restorable, not active and
                // not started.
                if (m_rotateBehaviorSaveState.restorable)
                {
                    m_FSM.FsmVariables.GetFsmBool(M_FORCE_VAR_VALUE_VAR_NAME).Value = true;

                    m_FSM.FsmVariables.GetFsmBool(M_RESTORABLE_VAR_NAME).Value = true;
                    m_FSM.FsmVariables.GetFsmBool(M_ACTIVE_VAR_NAME).Value = m_rotateBehaviorSaveState.active;
                    m_FSM.FsmVariables.GetFsmBool(M_STARTED_VAR_NAME).Value = m_rotateBehaviorSaveState.started;
                    // Only the sign of the angle is stored, for example -35 becomes -1, so the FSM
                    // gets the original magnitude with the saved direction.
                    m_FSM.FsmVariables.GetFsmFloat(M_ANGLE_VAR_NAME).Value = Mathf.Abs(m_angle) * m_rotateBehaviorSaveState.angleSign;
                    m_FSM.FsmVariables.GetFsmInt(M_INTERNAL_STATE_VAR_NAME).Value = m_rotateBehaviorSaveState.internalState;
                    m_FSM.FsmVariables.GetFsmFloat(M_STATE_DELTA_TIME_VAR_NAME).Value = m_rotateBehaviorSaveState.stateDeltaTime;
                    m_FSM.FsmVariables.GetFsmFloat(M_SWEEPED_ANGLE_VAR_NAME).Value = m_rotateBehaviorSaveState.sweepedAngle;

                    m_FSM.FsmVariables.GetFsmFloat(M_FORCE_ANGLE_SIGN_VAR_NAME).Value = m_rotateBehaviorSaveState.angleSign;
                    m_FSM.FsmVariables.GetFsmInt(M_FORCE_INTERNAL_STATE_VAR_VAR_NAME).Value = m_rotateBehaviorSaveState.internalState;
                    m_FSM.FsmVariables.GetFsmFloat(M_FORCE_STATE_DELTA_TIME_VAR_VAR_NAME).Value = m_rotateBehaviorSaveState.stateDeltaTime;
                    m_FSM.FsmVariables.GetFsmFloat(M_FORCE_SWEEPED_ANGLE_VAR_VAR_NAME).Value = m_rotateBehaviorSaveState.sweepedAngle;
                }
                else
                {
                    m_FSM.FsmVariables.GetFsmBool(M_FORCE_VAR_VALUE_VAR_NAME).Value = false;

                    m_FSM.FsmVariables.GetFsmBool(M_RESTORABLE_VAR_NAME).Value = false;
                    m_FSM.FsmVariables.GetFsmBool(M_ACTIVE_VAR_NAME).Value = false;
                    m_FSM.FsmVariables.GetFsmBool(M_STARTED_VAR_NAME).Value = false;
                }

                // Only Z is restored, X and Y become zero; this runs even when the save was not
                // restorable.
                transform.localRotation = Quaternion.Euler(0.0f, 0.0f, m_rotateBehaviorSaveState.rotationZ);

                {
                    // This local enabled hides the component's own property; it holds the FSM's
                    // flag so SetState is done with the FSM disabled and the flag is then put
                    // back.
                    bool enabled = m_FSM.enabled;
                    m_FSM.enabled = false;

                    m_FSM.SetState(RESTORE_STATE_NAME);

                    m_FSM.enabled = enabled;

                    // Keeps OnEnable from driving the FSM through its management states until the
                    // FSM reports active again.
                    m_saveStateRestore = true;
                }
            }
        }

        void Awake()
        {
            GameObserver.SetOnCheckpointActivated(SaveState);
            GameObserver.SetOnCheckpointRespawn(RestoreState);
            GameObserver.SetOnQuickRespawnActivated(SaveState);
            GameObserver.SetOnQuickRespawnRespawn(RestoreState);

            m_rigidbody = GetComponent<Rigidbody2D>();

            m_FSM = GetComponent<PlayMakerFSM>();

            // Read once; a later change of IsTriggered in the FSM does not affect save or restore.
            m_isTriggered = m_FSM.FsmVariables.GetFsmBool(IS_TRIGGERED_VAR_NAME).Value;

            m_angle = m_FSM.FsmVariables.GetFsmFloat(ANGLE_VAR_NAME).Value;
        }

        void OnEnable()
        {
            // Only for a re-enable after Start and outside a pending restore: an FSM that had
            // started is moved to DISABLE_MANAGEMENT now and to ENABLE_MANAGEMENT on the next
            // Update.
            if (m_started &&
               !m_saveStateRestore)
            {
                m_FSMstartedVar = m_FSM.FsmVariables.GetFsmBool(M_STARTED_VAR_NAME).Value;
                if (m_FSMstartedVar)
                {
                    m_FSM.SetState(DISABLE_MANAGEMENT_STATE_NAME);
                }

                m_manageFSMRestore = true;
            }

            // Same check as in Update, so the restore flag can clear on enable without waiting for
            // a frame.
            if (m_saveStateRestore)
            {
                bool fsmActive = m_FSM.FsmVariables.GetFsmBool(M_ACTIVE_VAR_NAME).Value;
                if (fsmActive)
                {
                    m_saveStateRestore = false;
                }
            }
        }

        void Start()
        {
            if (savableObject != null)
            {
                // SaveRotateBehaviorState and InitRotateBehaviorState are handed over as
                // callbacks; the result is cast back to the save state type.
                m_rotateBehaviorSaveState = savableObject.InitAndRetrieveSavableData(
                    m_rotateBehaviorSaveState,
                    (SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig).GetCheckpointSectionId(),
                    SaveRotateBehaviorState,
                    InitRotateBehaviorState,
                    SavableObject.SaveMode.SAVE_ALWAYS) as RotateBehaviorSaveState;

                // Applies the retrieved data right away, with no respawner.
                RestoreState(null);
            }
            else
            {
                InitRotateBehaviorState();
            }

            m_skipRestoreState = false;
            m_started = true;
        }

        void Update()
        {
            if (m_manageFSMRestore)
            {
                if (m_FSMstartedVar)
                {
                    // Runs one frame after OnEnable moved the FSM to DISABLE_MANAGEMENT, and only
                    // when the FSM had started.
                    m_FSM.SetState(ENABLE_MANAGEMENT_STATE_NAME);
                }

                m_manageFSMRestore = false;
            }

            // Wait FSM to update as active before unset m_sateRestore
            if (m_saveStateRestore)
            {
                bool fsmActive = m_FSM.FsmVariables.GetFsmBool(M_ACTIVE_VAR_NAME).Value;
                if (fsmActive)
                {
                    m_saveStateRestore = false;
                }
            }
        }

        private void InitRotateBehaviorState()
        {
            m_skipRestoreState = true;
            // Records the current rotation as the value a later restore will apply.
            m_rotateBehaviorSaveState.rotationZ = transform.localRotation.eulerAngles.z;
        }

        private void SaveRotateBehaviorState()
        {
            // Nothing is saved for an FSM that is not triggered, matching the check in
            // RestoreState.
            if (m_isTriggered)
            {
                m_rotateBehaviorSaveState.restorable = m_FSM.FsmVariables.GetFsmBool(M_RESTORABLE_VAR_NAME).Value;
                if (m_rotateBehaviorSaveState.restorable)
                {
                    m_rotateBehaviorSaveState.active = m_FSM.FsmVariables.GetFsmBool(M_ACTIVE_VAR_NAME).Value;
                    m_rotateBehaviorSaveState.started = m_FSM.FsmVariables.GetFsmBool(M_STARTED_VAR_NAME).Value;
                    // Only the sign is saved; Mathf.Sign returns 1 for zero, so an Angle of 0 is
                    // saved as 1 and restores as the positive Awake magnitude.
                    m_rotateBehaviorSaveState.angleSign = Mathf.Sign(m_FSM.FsmVariables.GetFsmFloat(M_ANGLE_VAR_NAME).Value);
                    m_rotateBehaviorSaveState.internalState = m_FSM.FsmVariables.GetFsmInt(M_INTERNAL_STATE_VAR_NAME).Value;
                    m_rotateBehaviorSaveState.stateDeltaTime = m_FSM.FsmVariables.GetFsmFloat(M_STATE_DELTA_TIME_VAR_NAME).Value;
                    m_rotateBehaviorSaveState.sweepedAngle = m_FSM.FsmVariables.GetFsmFloat(M_SWEEPED_ANGLE_VAR_NAME).Value;
                }

                // Rotation is saved even when the FSM is not restorable, so RestoreState can still
                // reset the transform.
                m_rotateBehaviorSaveState.rotationZ = transform.localRotation.eulerAngles.z;
            }
        }
    }
}
