/*
 * Saves and restores a PlayMaker-driven moving object across checkpoint and quick respawns. Awake
 * registers SaveState and RestoreState with the game observer and caches the FSM's IsTriggered
 * flag; Start loads persisted data and applies it once. RestoreState copies the saved values into
 * the FSM variables, jumps the FSM to RESTORE and puts the object back at its saved local
 * position. The m_saveStateRestore flag lasts until the FSM reports m_active. A re-enable outside
 * a restore pauses FSM management for one frame through OnEnable and Update.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

namespace Storybook
{
	public class LinearPatternBehavior : MonoBehaviour
	{
		private static string RESTORE_STATE_NAME = "RESTORE";
		private static string DISABLE_MANAGEMENT_STATE_NAME = "DISABLE_MANAGEMENT";
		private static string ENABLE_MANAGEMENT_STATE_NAME = "ENABLE_MANAGEMENT";

		private static string IS_TRIGGERED_VAR_NAME = "IsTriggered";

		/// <summary>
		/// Variable names are looked up in the FSM by string, so each must match a variable defined
		/// there.
		/// </summary>
		private static string M_STARTED_VAR_NAME = "m_started";
		private static string M_RESTORABLE_VAR_NAME = "m_restorable";
		private static string M_ACTIVE_VAR_NAME = "m_active";
		private static string M_CHECKPOINT_INT_INDEX_VAR_NAME = "m_checkpointIntIndex";
		private static string M_CURRENT_CHECKPOINT_INDEX_VAR_NAME = "Z0_m_currentCheckpointIndex";
		private static string M_STEP_VAR_NAME = "m_step";
		private static string M_INTERNAL_STATE_VAR_NAME = "m_storeInternalState";
		private static string M_STATE_DELTA_TIME_VAR_NAME = "m_storeStateDeltaTime";
		private static string M_STORE_DISTANCE_VAR_NAME = "Z0_m_storeDistance";
		private static string M_STORE_DIRECTION_VAR_NAME = "Z0_m_storeDirection";

		/// <summary>
		/// A second set of FSM variables that RestoreState fills with the same saved values,
		/// alongside the m_forceVarValue flag.
		/// </summary>
		private static string M_FORCE_VAR_VALUE_VAR_NAME = "m_forceVarValue";
		private static string M_FORCE_CHECKPOINT_INT_INDEX_VAR_VAR_NAME = "m_forceCheckpointIntIndexVar";
		private static string M_FORCE_STEP_VAR_VAR_NAME = "m_forceStepVar";
		private static string M_FORCE_INTERNAL_STATE_VAR_VAR_NAME = "m_forceInternalStateVar";
		private static string M_FORCE_STATE_DELTA_TIME_VAR_VAR_NAME = "m_forceStateDeltaTimeVar";
		private static string M_FORCE_DISTANCE_VAR_NAME = "Z0_m_forceDistance";
		private static string M_FORCE_DIRECTION_VAR_NAME = "Z0_m_forceDirection";

		/// <summary>
		/// Serialized save data with vectors split into floats; the FSM fields are only filled when
		/// restorable was true at save time.
		/// </summary>
		[System.Serializable]
		public class LinearPatternBehaviorSaveState : SavableData
		{
			public bool restorable;

			public bool active;
			public bool started;
			public int checkpointIntIndex;
			public int step;
			public int internalState;
			public float stateDeltaTime;
			public float distance;
			public float directionX;
			public float directionY;

			public float positionX;
			public float positionY;
			public float positionZ;
		}

		public GameEventObserver GameObserver;
		public SavableObject savableObject;

		/// <summary>
		/// Set by InitLinearPatternBehaviorState, which makes the RestoreState call in Start do
		/// nothing; cleared at the end of Start so later respawns restore.
		/// </summary>
		bool m_skipRestoreState;
		bool m_isTriggered;
		bool m_started;
		/// <summary>
		/// True from a restore until the FSM reports m_active; meanwhile OnEnable skips its
		/// management pause.
		/// </summary>
		bool m_saveStateRestore;
		bool m_FSMstartedVar;
		/// <summary>
		/// Asks the next Update to send the FSM to ENABLE_MANAGEMENT after OnEnable sent it to
		/// DISABLE_MANAGEMENT.
		/// </summary>
		bool m_manageFSMRestore;

		LinearPatternBehaviorSaveState m_linearPatternBehaviorSaveState = new LinearPatternBehaviorSaveState();
		PlayMakerFSM m_FSM;
		PlayMakerArrayListProxy m_FSMArrayList;

		public void SaveState( ObjectId respawnerId )
		{
			SaveLinearPatternBehaviorState();
		}

		public void RestoreState( ObjectId respawnerId )
		{
			// Untriggered objects, and the startup call after a fresh init, leave the FSM and
			// position untouched.
			if ( !m_skipRestoreState && m_isTriggered )
			{
				if ( m_linearPatternBehaviorSaveState.restorable )
				{
					// Each value goes both to its stored variable and to its force variable; the
					// checkpoint index also fills Z0_m_currentCheckpointIndex.
					m_FSM.FsmVariables.GetFsmBool( M_FORCE_VAR_VALUE_VAR_NAME ).Value = true;
					m_FSM.FsmVariables.GetFsmBool( M_RESTORABLE_VAR_NAME ).Value = true;

					m_FSM.FsmVariables.GetFsmBool( M_ACTIVE_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.active;
					m_FSM.FsmVariables.GetFsmBool( M_STARTED_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.started;
					m_FSM.FsmVariables.GetFsmInt( M_CHECKPOINT_INT_INDEX_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.checkpointIntIndex;
					m_FSM.FsmVariables.GetFsmInt( M_CURRENT_CHECKPOINT_INDEX_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.checkpointIntIndex;
					m_FSM.FsmVariables.GetFsmInt( M_STEP_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.step;
					m_FSM.FsmVariables.GetFsmInt( M_INTERNAL_STATE_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.internalState;
					m_FSM.FsmVariables.GetFsmFloat( M_STATE_DELTA_TIME_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.stateDeltaTime;
					m_FSM.FsmVariables.GetFsmFloat( M_STORE_DISTANCE_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.distance;
					Vector2 direction = new Vector2( m_linearPatternBehaviorSaveState.directionX, m_linearPatternBehaviorSaveState.directionY );
					m_FSM.FsmVariables.GetFsmVector2( M_STORE_DIRECTION_VAR_NAME ).Value = direction;

					m_FSM.FsmVariables.GetFsmInt( M_FORCE_CHECKPOINT_INT_INDEX_VAR_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.checkpointIntIndex;
					m_FSM.FsmVariables.GetFsmInt( M_FORCE_STEP_VAR_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.step;
					m_FSM.FsmVariables.GetFsmInt( M_FORCE_INTERNAL_STATE_VAR_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.internalState;
					m_FSM.FsmVariables.GetFsmFloat( M_FORCE_STATE_DELTA_TIME_VAR_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.stateDeltaTime;
					m_FSM.FsmVariables.GetFsmFloat( M_FORCE_DISTANCE_VAR_NAME ).Value = m_linearPatternBehaviorSaveState.distance;
					m_FSM.FsmVariables.GetFsmVector2( M_FORCE_DIRECTION_VAR_NAME ).Value = direction;
				}
				else
				{
					// Only these four flags are cleared; the other FSM variables keep their
					// current values.
					m_FSM.FsmVariables.GetFsmBool( M_FORCE_VAR_VALUE_VAR_NAME ).Value = false;
					m_FSM.FsmVariables.GetFsmBool( M_RESTORABLE_VAR_NAME ).Value = false;
					m_FSM.FsmVariables.GetFsmBool( M_ACTIVE_VAR_NAME ).Value = false;
					m_FSM.FsmVariables.GetFsmBool( M_STARTED_VAR_NAME ).Value = false;
				}

				// RESTORE is entered in both cases, and the flags set above decide what it finds.
				// The jump is made with the FSM component disabled, then the component is
				// re-enabled.
				m_FSM.enabled = false;
				m_FSM.SetState( RESTORE_STATE_NAME );
				m_FSM.enabled = true;

				m_saveStateRestore = true;

				// Position comes back even when the FSM data was not restorable, since saving
				// records it for every triggered object.
				transform.localPosition = new Vector3( m_linearPatternBehaviorSaveState.positionX,
				                                       m_linearPatternBehaviorSaveState.positionY,
				                                       m_linearPatternBehaviorSaveState.positionZ );
			}
		}

		private void Awake()
		{
			// Checkpoints and quick respawns share the same save and restore pair.
			GameObserver.SetOnCheckpointActivated( SaveState );
			GameObserver.SetOnCheckpointRespawn( RestoreState );
			GameObserver.SetOnQuickRespawnActivated( SaveState );
			GameObserver.SetOnQuickRespawnRespawn( RestoreState );

			m_FSM = GetComponent<PlayMakerFSM>();
			m_FSMArrayList = GetComponent<PlayMakerArrayListProxy>();

			// Read once; later changes to IsTriggered in the FSM are not seen here.
			m_isTriggered = m_FSM.FsmVariables.GetFsmBool( IS_TRIGGERED_VAR_NAME ).Value;
		}

		private void OnEnable()
		{
			// Re-enable after Start outside a restore: if the FSM had started, park it in
			// DISABLE_MANAGEMENT now and let the next Update resume it.
			if ( m_started && !m_saveStateRestore )
			{
				m_FSMstartedVar = m_FSM.FsmVariables.GetFsmBool( M_STARTED_VAR_NAME ).Value;
				if ( m_FSMstartedVar )
				{
					m_FSM.SetState( DISABLE_MANAGEMENT_STATE_NAME );
				}
				m_manageFSMRestore = true;
			}

			// Clears the restore flag as soon as the FSM reports active, here and again in each
			// Update until it does.
			if ( m_saveStateRestore )
			{
				bool active = m_FSM.FsmVariables.GetFsmBool( M_ACTIVE_VAR_NAME ).Value;
				if ( active )
				{
					m_saveStateRestore = false;
				}
			}
		}

		private void Update()
		{
			if ( m_manageFSMRestore )
			{
				// Uses the started value captured in OnEnable, not the current one.
				if ( m_FSMstartedVar )
				{
					m_FSM.SetState( ENABLE_MANAGEMENT_STATE_NAME );
				}
				m_manageFSMRestore = false;
			}

			if ( m_saveStateRestore )
			{
				bool active = m_FSM.FsmVariables.GetFsmBool( M_ACTIVE_VAR_NAME ).Value;
				if ( active )
				{
					m_saveStateRestore = false;
				}
			}
		}

		private void Start()
		{
			if ( savableObject != null )
			{
				// Assumes the save config is a StorybookSaveGameDataConfig; the as cast gives null
				// otherwise.
				StorybookSaveGameDataConfig storybookSaveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
				// Passes this object's save and init callbacks with the checkpoint section id, and
				// replaces the local save object with the returned one.
				m_linearPatternBehaviorSaveState = savableObject.InitAndRetrieveSavableData( m_linearPatternBehaviorSaveState, storybookSaveGameDataConfig.GetCheckpointSectionId(), SaveLinearPatternBehaviorState, InitLinearPatternBehaviorState, SavableObject.SaveMode.SAVE_ALWAYS ) as LinearPatternBehaviorSaveState;
				// Applies the loaded state once at startup, unless the init callback has set
				// m_skipRestoreState.
				RestoreState( null );
			}
			else
			{
				// Without a savable object, only the starting position is recorded.
				InitLinearPatternBehaviorState();
			}

			m_skipRestoreState = false;
			m_started = true;
		}

		void InitLinearPatternBehaviorState()
		{
			// Marks the startup restore to be skipped and takes the current local position as the
			// baseline save.
			m_skipRestoreState = true;

			m_linearPatternBehaviorSaveState.positionX = transform.localPosition.x;
			m_linearPatternBehaviorSaveState.positionY = transform.localPosition.y;
			m_linearPatternBehaviorSaveState.positionZ = transform.localPosition.z;
		}

		void SaveLinearPatternBehaviorState()
		{
			// Untriggered objects save nothing, not even position.
			if ( m_isTriggered )
			{
				m_linearPatternBehaviorSaveState.restorable = m_FSM.FsmVariables.GetFsmBool( M_RESTORABLE_VAR_NAME ).Value;

				// FSM values are captured only while m_restorable is true; otherwise the earlier
				// ones stay in the save object.
				if ( m_linearPatternBehaviorSaveState.restorable )
				{
					m_linearPatternBehaviorSaveState.active = m_FSM.FsmVariables.GetFsmBool( M_ACTIVE_VAR_NAME ).Value;
					m_linearPatternBehaviorSaveState.started = m_FSM.FsmVariables.GetFsmBool( M_STARTED_VAR_NAME ).Value;
					m_linearPatternBehaviorSaveState.checkpointIntIndex = m_FSM.FsmVariables.GetFsmInt( M_CHECKPOINT_INT_INDEX_VAR_NAME ).Value;
					m_linearPatternBehaviorSaveState.step = m_FSM.FsmVariables.GetFsmInt( M_STEP_VAR_NAME ).Value;
					m_linearPatternBehaviorSaveState.internalState = m_FSM.FsmVariables.GetFsmInt( M_INTERNAL_STATE_VAR_NAME ).Value;
					m_linearPatternBehaviorSaveState.stateDeltaTime = m_FSM.FsmVariables.GetFsmFloat( M_STATE_DELTA_TIME_VAR_NAME ).Value;
					m_linearPatternBehaviorSaveState.distance = m_FSM.FsmVariables.GetFsmFloat( M_STORE_DISTANCE_VAR_NAME ).Value;
					Vector2 direction = m_FSM.FsmVariables.GetFsmVector2( M_STORE_DIRECTION_VAR_NAME ).Value;
					m_linearPatternBehaviorSaveState.directionX = direction.x;
					m_linearPatternBehaviorSaveState.directionY = direction.y;
				}

				m_linearPatternBehaviorSaveState.positionX = transform.localPosition.x;
				m_linearPatternBehaviorSaveState.positionY = transform.localPosition.y;
				m_linearPatternBehaviorSaveState.positionZ = transform.localPosition.z;
			}
		}
	}
}
