/*
 * Saves and restores the swing of a PlayMakerFSM-driven swinging trap through checkpoint and
 * quick-respawn events. Only traps whose FSM has IsTriggered set are handled. A save records the
 * active flag, the sign of the swing angle, the delay, the elapsed time and the local Z rotation.
 * A restore pushes these into the FSM's force variables, computes a target rotation, restarts the
 * FSM at START and snaps the rotation. Start retrieves the saved data and restores it at once,
 * unless the init callback has set m_skipRestoreState.
 */
using Storybook.Utils;
using System;
using UnityEngine;

namespace Storybook
{
    public class SwingTrap : MonoBehaviour, IRestorableObject
    {
        /// <summary>
        /// These strings must match the FSM's state and variable names for the lookups to reach the
        /// right entries.
        /// </summary>
        private static string START_STATE_NAME = "START";
        private static string IS_TRIGGERED_VAR_NAME = "IsTriggered";
        private static string IMMEDIATE_STOP_VAR_NAME = "ImmediateStop";

        private static string ANGLE_VAR_NAME = "Angle";

        private static string M_ACTIVE_VAR_NAME = "m_active";
        private static string M_ANGLE_VAR_NAME = "m_angle";
        private static string M_DELAY_VAR_NAME = "m_delay";
        private static string M_ELAPSED_TIME_VAR_NAME = "m_elapsedTime";

        private static string M_FORCE_VAR_VALUE_VAR_NAME = "m_forceVarValue";
        private static string M_FORCE_ACTIVE_VAR_VAR_NAME = "m_forceActiveVar";
        private static string M_FORCE_ANGLE_SIGN_VAR_NAME = "m_forceAngleSign";
        private static string M_FORCE_DELAY_VAR_VAR_NAME = "m_forceDelayVar";
        private static string M_FORCE_ELAPSED_TIME_VAR_VAR_NAME = "m_forceElapsedTimeVar";
        private static string M_FORCE_TARGET_ROTATION_VAR_NAME = "m_forceTargetRotation";

        #region Properties
        public GameEventObserver GameObserver;
        public SavableObject savableObject;
        #endregion

        #region Private Vars
        private Rigidbody2D m_rigidbody;
        private PlayMakerFSM m_FSM;

        /// <summary>
        /// Set by InitSwingTrapState and cleared at the end of Start, so it can only suppress the
        /// restore made inside Start.
        /// </summary>
        private bool m_skipRestoreState;
        /// <summary>
        /// Both flags are read once in Awake; later changes to those FSM variables are not seen.
        /// </summary>
        private bool m_isTriggered;
        private bool m_immediateStop;

        private SwingTrapSaveState m_swingTrapSaveState = new SwingTrapSaveState();
        #endregion

        #region Save
        [Serializable]
        public class SwingTrapSaveState : SavableData
        {
            public bool active;
            public float angleSign;
            public float delay;
            public float elapesdTime;
            public float rotationZ;
        }

        public void SaveState(ObjectId respawnerId)
        {
            SaveSwingTrapState();
        }

        public void RestoreState(ObjectId respawnerId)
        {
            // Restores only triggered traps, and only when the restore is not being skipped during
            // Start.
            if (!m_skipRestoreState && m_isTriggered)
            {
                m_FSM.FsmVariables.GetFsmBool(M_FORCE_VAR_VALUE_VAR_NAME).Value = true;
                m_FSM.FsmVariables.GetFsmBool(M_FORCE_ACTIVE_VAR_VAR_NAME).Value = m_swingTrapSaveState.active;
                m_FSM.FsmVariables.GetFsmFloat(M_FORCE_ANGLE_SIGN_VAR_NAME).Value = m_swingTrapSaveState.angleSign;
                m_FSM.FsmVariables.GetFsmFloat(M_FORCE_DELAY_VAR_VAR_NAME).Value = m_swingTrapSaveState.delay;
                m_FSM.FsmVariables.GetFsmFloat(M_FORCE_ELAPSED_TIME_VAR_VAR_NAME).Value = m_swingTrapSaveState.elapesdTime;

                float angle = m_FSM.FsmVariables.GetFsmFloat(ANGLE_VAR_NAME).Value;
                // Mathf.Sign returns 1 for zero. For example, Angle 30 with saved sign -1 gives
                // -1, which takes the branch that keeps the current rotation; with saved sign 1
                // the target is rotated a further 30 degrees.
                float signDifference = Mathf.Sign(angle) * m_swingTrapSaveState.angleSign;

                if (signDifference > 0)
                {
                    // With a Rigidbody2D the world rotation is used as the base; without one, the
                    // local rotation is used.
                    if (m_rigidbody != null)
                    {
                        m_FSM.FsmVariables.GetFsmQuaternion(M_FORCE_TARGET_ROTATION_VAR_NAME).Value = transform.rotation * Quaternion.Euler(0, 0, angle);
                    }
                    else
                    {
                        m_FSM.FsmVariables.GetFsmQuaternion(M_FORCE_TARGET_ROTATION_VAR_NAME).Value = transform.localRotation * Quaternion.Euler(0, 0, angle);
                    }
                }
                else
                {
                    if (m_rigidbody != null)
                    {
                        m_FSM.FsmVariables.GetFsmQuaternion(M_FORCE_TARGET_ROTATION_VAR_NAME).Value = transform.rotation;
                    }
                    else
                    {
                        m_FSM.FsmVariables.GetFsmQuaternion(M_FORCE_TARGET_ROTATION_VAR_NAME).Value = transform.localRotation;
                    }
                }

                // The target rotation is taken from the transform before the snap below; snapping
                // first would base it on the saved rotation instead.
                m_FSM.SetState(START_STATE_NAME);

                transform.localRotation = Quaternion.Euler(0, 0, m_swingTrapSaveState.rotationZ);
            }
        }
        #endregion

        #region MonoBehaviour methods
        void Awake()
        {
            // Both checkpoint and quick-respawn events share the same save and restore methods.
            GameObserver.SetOnCheckpointActivated(SaveState);
            GameObserver.SetOnCheckpointRespawn(RestoreState);
            GameObserver.SetOnQuickRespawnActivated(SaveState);
            GameObserver.SetOnQuickRespawnRespawn(RestoreState);

            m_rigidbody = GetComponent<Rigidbody2D>();
            m_FSM = GetComponent<PlayMakerFSM>();

            m_isTriggered = m_FSM.FsmVariables.GetFsmBool(IS_TRIGGERED_VAR_NAME).Value;
            m_immediateStop = m_FSM.FsmVariables.GetFsmBool(IMMEDIATE_STOP_VAR_NAME).Value;
        }

        void Start()
        {
            if (savableObject != null)
            {
                StorybookSaveGameDataConfig saveSystemConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

                // The save callback records the FSM state, and the init callback only marks the
                // restore in Start to be skipped.
                m_swingTrapSaveState = savableObject.InitAndRetrieveSavableData(
                        m_swingTrapSaveState, saveSystemConfig.GetCheckpointSectionId(),
                        () => SaveSwingTrapState(),
                        () => InitSwingTrapState(),
                        SavableObject.SaveMode.SAVE_ALWAYS
                        ) as SwingTrapSaveState;

                RestoreState(null);
            }

            // Cleared so that later respawns restore normally.
            m_skipRestoreState = false;
        }
        #endregion

        #region Private

        private void InitSwingTrapState()
        {
            m_skipRestoreState = true;
        }

        private void SaveSwingTrapState()
        {
            if (m_isTriggered)
            {
                m_swingTrapSaveState.active = m_FSM.FsmVariables.GetFsmBool(M_ACTIVE_VAR_NAME).Value;
                m_swingTrapSaveState.angleSign = Mathf.Sign(m_FSM.FsmVariables.GetFsmFloat(M_ANGLE_VAR_NAME).Value);
                m_swingTrapSaveState.delay = m_FSM.FsmVariables.GetFsmFloat(M_DELAY_VAR_NAME).Value;
                // Elapsed time is kept only when ImmediateStop is set; otherwise 0 is stored.
                m_swingTrapSaveState.elapesdTime = !m_immediateStop ? 0 : m_FSM.FsmVariables.GetFsmFloat(M_ELAPSED_TIME_VAR_NAME).Value;
                // eulerAngles.z is in degrees from 0 to 360 and is turned back into a rotation
                // with Quaternion.Euler on restore.
                m_swingTrapSaveState.rotationZ = transform.localRotation.eulerAngles.z;
            }
        }
        #endregion
    }
}
