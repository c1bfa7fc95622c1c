/*
 * Saves and restores the visible and active flags of a PlayMaker-driven platform on checkpoint and
 * quick respawns. It also keeps the box collider a trigger while occluded or when requested. Awake
 * registers the callbacks and caches the FSM's IsTriggered and Loop flags, Start loads persisted
 * data and restores it once, and RestoreState forces one saved flag into the FSM and restarts it.
 * Every re-enable after Start also restarts the FSM.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using Storybook.Utils;

namespace Storybook
{
	/// +Storybook.Utils.IRestorableObject
	public class MagicBehavior : PlatformBehavior, IRestorableObject
	{
		private static string INIT_VAR_STATE_NAME = "INIT_VAR";
		private static string START_STATE_NAME = "START";

		private static string IS_TRIGGERED_VAR_NAME = "IsTriggered";
		private static string LOOP_VAR_NAME = "Loop";

		private static string M_VISIBLE_VAR_NAME = "m_visible";
		private static string M_ACTIVE_VAR_NAME = "m_active";

		private static string M_FORCE_VAR_VALUE_VAR_NAME = "m_forceVarValue";
		private static string M_FORCE_VISIBLE_VAR_VAR_NAME = "m_forceVisibleVar";
		private static string M_FORCE_ACTIVE_VAR_VAR_NAME = "m_forceActiveVar";

		[System.Serializable]
		public class MagicPlatformSaveState : SavableData
		{
			public bool visible;
			public bool active;
		}

		public GameEventObserver GameObserver;
		public SavableObject savableObject;

		BoxCollider2D m_boxCollider;
		PlayMakerFSM m_FSM;

		bool m_started;
		bool m_skipRestoreState;
		bool m_isTriggered;
		bool m_loop;
		bool m_enableTrigger;
		bool m_occluded;

		MagicPlatformSaveState m_magicPlatformSaveState = new MagicPlatformSaveState();

		/// +Storybook.Utils.IRestorableObject
		public void SaveState( ObjectId respawnerId )
		{
			SaveMagicPlatformState();
		}

		/// +Storybook.Utils.IRestorableObject
		public void RestoreState( ObjectId respawnerId )
		{
			if ( !m_skipRestoreState && m_isTriggered )
			{
				m_FSM.FsmVariables.GetFsmBool( M_FORCE_VAR_VALUE_VAR_NAME ).Value = true;

				// Non-looping platforms get their visible flag back and restart at START; looping
				// ones get their active flag back and restart at INIT_VAR.
				if ( !m_loop )
				{
					m_FSM.FsmVariables.GetFsmBool( M_FORCE_VISIBLE_VAR_VAR_NAME ).Value = m_magicPlatformSaveState.visible;
				}
				else
				{
					m_FSM.FsmVariables.GetFsmBool( M_FORCE_ACTIVE_VAR_VAR_NAME ).Value = m_magicPlatformSaveState.active;
				}

				string stateToStart = !m_loop ? START_STATE_NAME : INIT_VAR_STATE_NAME;

				m_FSM.SetState( stateToStart );
			}
		}

		/// +Storybook.PlatformBehavior
		public override void ManageTrigger( bool enable )
		{
			m_enableTrigger = enable;
			// Occlusion forces a trigger; the requested value is kept for when occlusion ends.
			m_boxCollider.isTrigger = m_occluded ? true : m_enableTrigger;
		}

		/// +Storybook.PlatformBehavior
		public override void SetOccluded( bool occluded )
		{
			m_occluded = occluded;
			if ( !m_occluded )
			{
				m_boxCollider.isTrigger = m_enableTrigger;
			}
			else
			{
				m_boxCollider.isTrigger = true;
			}
		}

		private void Awake()
		{
			GameObserver.SetOnCheckpointActivated( SaveState );
			GameObserver.SetOnCheckpointRespawn( RestoreState );
			GameObserver.SetOnQuickRespawnActivated( SaveState );
			GameObserver.SetOnQuickRespawnRespawn( RestoreState );

			m_boxCollider = GetComponent<BoxCollider2D>();
			m_FSM = GetComponent<PlayMakerFSM>();

			m_isTriggered = m_FSM.FsmVariables.GetFsmBool( IS_TRIGGERED_VAR_NAME ).Value;
			// Both flags are read once here and decide the restart state for the object's
			// lifetime.
			m_loop = m_FSM.FsmVariables.GetFsmBool( LOOP_VAR_NAME ).Value;
		}

		private void OnEnable()
		{
			// Skips the first enable, which comes before Start; later enables restart the FSM at
			// the same state RestoreState would use.
			if ( m_started )
			{
				string stateToStart = !m_loop ? START_STATE_NAME : INIT_VAR_STATE_NAME;

				m_FSM.SetState( stateToStart );
			}
		}

		private void Start()
		{
			if ( savableObject != null )
			{
				StorybookSaveGameDataConfig storybookSaveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
				// Registers the save and init callbacks in the checkpoint section and takes the
				// returned save object; the as cast needs a StorybookSaveGameDataConfig.
				m_magicPlatformSaveState = savableObject.InitAndRetrieveSavableData( m_magicPlatformSaveState, storybookSaveGameDataConfig.GetCheckpointSectionId(), SaveMagicPlatformState, InitMagicPlatformState, SavableObject.SaveMode.SAVE_ALWAYS ) as MagicPlatformSaveState;
				RestoreState( null );
			}

			m_started = true;
			m_skipRestoreState = false;
		}

		void InitMagicPlatformState()
		{
			// Set when the init callback runs, so the RestoreState call in Start does nothing;
			// Start clears it afterwards.
			m_skipRestoreState = true;
		}

		void SaveMagicPlatformState()
		{
			// Both flags are saved whether or not IsTriggered is set; RestoreState only uses them
			// when it is.
			m_magicPlatformSaveState.visible = m_FSM.FsmVariables.GetFsmBool( M_VISIBLE_VAR_NAME ).Value;
			m_magicPlatformSaveState.active = m_FSM.FsmVariables.GetFsmBool( M_ACTIVE_VAR_NAME ).Value;
		}
	}
}
