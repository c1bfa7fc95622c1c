/*
 * A trap whose behaviour lives in a PlayMakerFSM on the same object; this component saves and
 * restores that FSM and keeps its attack collider sized. A save records whether the FSM had left
 * IDLE and the value of Internal_Activate. A restore writes these into force variables and jumps
 * the FSM to RESTORE. When the object is re-enabled after Start outside a restore, the active
 * state is stashed and the FSM is sent to DISABLE_MANAGEMENT, then on the next Update the state
 * goes into m_forceState and the FSM moves to ENABLE_MANAGEMENT. Each Update fits the attack
 * BoxCollider2D to the damage bounding box and applies damage while ActivateAttack(true) is in
 * effect.
 */
using HutongGames.PlayMaker;
using Storybook;
using Storybook.Utils;
using System;
using UnityEngine;
using TooltipAttribute = UnityEngine.TooltipAttribute;

namespace Storybook
{
    public class FountainTrap : Trap
    {
        #region static vars
        /// <summary>
        /// The bounding box in BoundingBoxUpdater whose extent drives the attack collider and whose
        /// updating SetOccluded toggles.
        /// </summary>
        private static readonly ObjectId BBOX_DAMAGE = new ObjectId("bbox_damage", ObjectId.Usage.Animator);

        /// <summary>
        /// These strings must match the state and variable names in the FSM for the lookups below
        /// to reach the intended entries.
        /// </summary>
        private static string IDLE_STATE_NAME = "IDLE";
        private static string RESTORE_STATE_NAME = "RESTORE";
        private static string DISABLE_MANAGEMENT_STATE_NAME = "DISABLE_MANAGEMENT";
        private static string ENABLE_MANAGEMENT_STATE_NAME = "ENABLE_MANAGEMENT";

        private static string INTERNAL_ACTIVE_VAR_NAME = "Internal_Activate";
        private static string M_STARTED_VAR_NAME = "m_started";
        private static string M_FORCE_STATE_VAR_NAME = "m_forceState";

        private static string M_FORCE_VAR_VALUE = "Z0_m_forceVarValue";
        private static string M_FORCE_INTERNAL_ACTIVATE_VAR = "Z0_m_forceInternalActivateVar";
        #endregion

        [Header("Fountain Trap")]
        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject;

        #region private vars
        private FountainTrapSaveState m_fountainTrapSaveState = new FountainTrapSaveState();
        private PausableObject m_pausableObject = new PausableObject();

        /// <summary>
        /// Set by ActivateAttack and checked in every unpaused Update.
        /// </summary>
        private bool m_applyDamageEnabled = false;
        private PlayMakerFSM m_FSM;
        private BoxCollider2D m_boxTecniqueCollider;
        private BoundingBoxUpdater m_boundingBoxUpdater;

        private BoundingBox m_damageBoundingBox;

        //SaveState
        private bool m_started;
        /// <summary>
        /// The FSM's m_started value and active state name captured in OnEnable, for use in the
        /// next Update.
        /// </summary>
        private bool m_FSMstartedVar;
        /// <summary>
        /// Set by OnEnable and cleared in the next unpaused Update, so the management handoff runs
        /// once per enable.
        /// </summary>
        private bool m_manageFSMRestore;
        /// <summary>
        /// Set by a restore; while it stays set, OnEnable skips the management handoff. It clears
        /// once the FSM reports Internal_Activate as true.
        /// </summary>
        private bool m_saveStateRestore;

        private string m_FSMactiveState = string.Empty;
        #endregion

        [Serializable]
        public class FountainTrapSaveState : SavableData
        {
            /// <summary>
            /// True when the FSM was in any state other than IDLE at save time.
            /// </summary>
            public bool trapInitialized;
            public bool Internal_Activate;
        }

        public override void SaveState(ObjectId respawnerId)
        {
            SaveFountainState();
        }

        public override void RestoreState(ObjectId respawnerId)
        {
            if (m_fountainTrapSaveState.trapInitialized)
            {
                // The saved activation is written both to the live variable and to the force
                // variable the RESTORE state reads.
                m_FSM.FsmVariables.GetFsmBool(INTERNAL_ACTIVE_VAR_NAME).Value = m_fountainTrapSaveState.Internal_Activate;

                m_FSM.FsmVariables.GetFsmBool(M_FORCE_VAR_VALUE).Value = true;
                m_FSM.FsmVariables.GetFsmBool(M_FORCE_INTERNAL_ACTIVATE_VAR).Value = m_fountainTrapSaveState.Internal_Activate;
            }
            else
            {
                // With no initialized save, only the force flag is cleared, so the saved
                // Internal_Activate is not pushed.
                m_FSM.FsmVariables.GetFsmBool(M_FORCE_VAR_VALUE).Value = false;
            }

            m_FSM.enabled = false;
            m_FSM.SetState(RESTORE_STATE_NAME);
            m_FSM.enabled = true;

            m_saveStateRestore = true;
        }

        public void SetOccluded(bool occluded)
        {
            // Called by FountainTrapTrigger with true on trigger enter and false on exit.
            m_boundingBoxUpdater.SetBoundingBoxUpdatable(BBOX_DAMAGE, occluded);
        }

        public void ActivateAttack(bool activateAttack)
        {
            m_applyDamageEnabled = activateAttack;
        }

        #region MonoBehaviour methods
        void Awake()
        {
            m_FSM = GetComponent<PlayMakerFSM>();
            // The technique collider must be a BoxCollider2D; otherwise the cast gives null and
            // the resizing in Update fails.
            m_boxTecniqueCollider = trapAttackTecnique.tecniqueCollider as BoxCollider2D;

            base.Awake();
        }

        void Start()
        {
            // Fetched in Start, and Update reads the box every frame from then on.
            m_boundingBoxUpdater = GetComponent<BoundingBoxUpdater>();
            m_damageBoundingBox = m_boundingBoxUpdater.GetBoundingBox(BBOX_DAMAGE);

            if (savableObject != null)
            {
                StorybookSaveGameDataConfig saveSystemConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

                m_fountainTrapSaveState = savableObject.InitAndRetrieveSavableData(
                    m_fountainTrapSaveState, saveSystemConfig.GetCheckpointSectionId(),
                    () => SaveFountainState(),
                    () => SaveFountainState(),
                    SavableObject.SaveMode.SAVE_ALWAYS
                    ) as FountainTrapSaveState;

                // Restores immediately so the FSM starts from the saved state when one exists.
                RestoreState(null);
            }

            // Set only after Start, so the first OnEnable, which precedes Start, skips the
            // management handoff.
            m_started = true;
        }

        void OnEnable()
        {
            m_pausableObject.SubscribeToGamePauseEvent(null);

            if (m_started && !m_saveStateRestore)
            {
                // Captured before any state change so Update can return the FSM to the state it
                // was in.
                m_FSMstartedVar = m_FSM.FsmVariables.GetFsmBool(M_STARTED_VAR_NAME).Value;
                m_FSMactiveState = m_FSM.ActiveStateName;

                if (m_FSMstartedVar)
                {
                    m_FSM.SetState(DISABLE_MANAGEMENT_STATE_NAME);
                }

                m_manageFSMRestore = true;
            }

            if (m_saveStateRestore)
            {
                bool FSMactiveVar = m_FSM.FsmVariables.GetFsmBool(INTERNAL_ACTIVE_VAR_NAME).Value;

                if (FSMactiveVar)
                {
                    m_saveStateRestore = false;
                }
            }
        }

        void OnDisable()
        {
            m_pausableObject.UnsubscribeFromGamePauseEvent();
        }

        void Update()
        {
            if (m_pausableObject.IsPaused)
            {
                return;
            }

            //Restore the fsm active state and management when the event observer is enable
            if (m_manageFSMRestore)
            {
                if (m_FSMstartedVar)
                {
                    m_FSM.FsmVariables.GetFsmString(M_FORCE_STATE_VAR_NAME).Value = m_FSMactiveState;
                    m_FSM.SetState(ENABLE_MANAGEMENT_STATE_NAME);
                }

                m_manageFSMRestore = false;
            }

            if (m_saveStateRestore)
            {
                bool FSMactiveVar = m_FSM.FsmVariables.GetFsmBool(INTERNAL_ACTIVE_VAR_NAME).Value;

                if (FSMactiveVar)
                {
                    m_saveStateRestore = false;
                }
            }

            //Update the attack box collider with the bonding box damage
            Vector2 size = m_damageBoundingBox.max - m_damageBoundingBox.min;

            m_boxTecniqueCollider.size = size;
            m_boxTecniqueCollider.offset = new Vector2(0, size.y / 2.0f);

            if (m_applyDamageEnabled)
            {
                ApplyDamage();
            }
        }
        #endregion

        private void SaveFountainState()
        {
            // IDLE counts as not yet initialized, so a restore from such a save does not force
            // Internal_Activate.
            m_fountainTrapSaveState.trapInitialized = m_FSM.ActiveStateName != IDLE_STATE_NAME;
            m_fountainTrapSaveState.Internal_Activate = m_FSM.FsmVariables.GetFsmBool(INTERNAL_ACTIVE_VAR_NAME).Value;
        }
    }
}
