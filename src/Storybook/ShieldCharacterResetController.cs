/*
 * Saves whether this shield object is active at checkpoint and quick-respawn events, and restores
 * that state on respawn. Awake takes the generators' Character components and the damage and
 * refill PlayMakerFSMs from the ShieldCoordinator on the same object. Start subscribes whichever
 * handlers eventObserver enables. When a SavableObject is set, Start also loads the saved state
 * and applies it at once. A restore either revives both generators, restarts both FSMs and the
 * particles and activates the object, or deactivates it.
 */
using System;
using Storybook.Utils;
using UnityEngine;

namespace Storybook
{
	/// @ingroup Story
	/// <summary>
	/// Controls the ShieldCharacter entities and deals with their reset
	/// events.
	/// </summary>
	public class ShieldCharacterResetController : MonoBehaviour,
	                                              IRestorableObject,
	                                              IResettable

	{
		/// <summary>
		/// Data kept by SavableObject; alive holds the object's activeSelf at the last save.
		/// </summary>
		[Serializable]
		public class ShieldCharacterState : SavableData
		{
			public bool alive;
		}


		public ParticleController particleController;

		[Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
		public SavableObject savableObject;
		public GameEventObserver eventObserver = new GameEventObserver();
		public string currentHealthVariable = "CurrentHealth";

		private Character m_firstGenerator;
		private Character m_secondGenerator;

		private PlayMakerFSM m_damageFSM;
		private PlayMakerFSM m_refillFSM;

		/// <summary>
		/// Starts with alive false, so a restore that runs before any save deactivates the object.
		/// </summary>
		private ShieldCharacterState m_savedState = new ShieldCharacterState();


        /// <summary>
        /// This method is used to restore object state, and
        /// it's called by Respawner system, so do not call it.
        /// </summary>
		public void RestoreState(ObjectId respawnerId)
		{
			if (m_savedState.alive) {
				particleController.DoStart();

				m_firstGenerator.IsDead = false;
				m_secondGenerator.IsDead = false;
				// Sending each FSM to its StartState puts the damage and refill logic back at its
				// start.
				m_damageFSM.Fsm.SetState(m_damageFSM.Fsm.StartState);
				m_refillFSM.Fsm.SetState(m_refillFSM.Fsm.StartState);

				gameObject.SetActive(true);
			}
            else
            {
				// Once inactive, the object stays off until a later restore finds alive set to
				// true.
				gameObject.SetActive(false);
			}
		}


        /// <summary>
        /// This method is used to save object state, and
        /// it's called by Respawner system, so do not call it.
        /// </summary>
		public void SaveState(ObjectId respawnerId)
		{
			SaveShieldCharacterResetState();
		}


		/// <summary>
		/// Applies the same generator and FSM revival as RestoreState, but does not start the
		/// particles or change whether the object is active.
		/// </summary>
		public void ExecuteReset()
		{
			m_firstGenerator.IsDead = false;
			m_secondGenerator.IsDead = false;
			m_damageFSM.Fsm.SetState(m_damageFSM.Fsm.StartState);
			m_refillFSM.Fsm.SetState(m_refillFSM.Fsm.StartState);
		}


		void Awake()
		{
			ShieldCoordinator shield = GetComponent<ShieldCoordinator>();

			// Turning the component off here also stops Start from running, so no event handlers
			// are subscribed and no saved state is loaded.
			if (shield == null) {
				Debug.LogErrorFormat("Can't find ShieldCoordinator.");
				enabled = false;
				return;
			}

			m_firstGenerator = shield.firstGenerator.GetComponent<Character>();
			m_secondGenerator = shield.secondGenerator.GetComponent<Character>();

			m_damageFSM = shield.damage.GetComponent<PlayMakerFSM>();
			m_refillFSM = shield.refill.GetComponent<PlayMakerFSM>();
		}


		void Start()
		{
			//Register the object witth pertinent observer
			if (eventObserver.subscribeToCheckPointActivation) eventObserver.SetOnCheckpointActivated(OnCheckpointActivated);
			if (eventObserver.subscribeToCheckPointRespawn) eventObserver.SetOnCheckpointRespawn(OnCheckpointRespawn);	
			if (eventObserver.subscribeToQuickRespawnActivation) eventObserver.SetOnQuickRespawnActivated(OnQuickRespawnActivated);	
			if (eventObserver.subscribeToQuickRespawnRespawn) eventObserver.SetOnQuickRespawnRespawn(OnQuickRespawnRespawn);	

			if (savableObject != null) {
				StorybookSaveGameDataConfig config =
						SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;


				// The same capture method is passed for both save callbacks, so every save writes
				// only the current activeSelf.
				m_savedState =
						savableObject.InitAndRetrieveSavableData(m_savedState,
				                                                 config.GetCheckpointSectionId(),
				                                                   SaveShieldCharacterResetState,
				                                                   SaveShieldCharacterResetState,
				                                                   SavableObject.SaveMode.SAVE_ALWAYS) as ShieldCharacterState;

				// Applies the loaded state right away; RestoreState does not use the id, so null
				// is accepted.
				RestoreState(null);
			}
		}


		private void OnCheckpointActivated(ObjectId id)
		{
			SaveState(id);
		}


		private void OnCheckpointRespawn(ObjectId id)
		{
			RestoreState(id);
		}


		private void OnQuickRespawnActivated(ObjectId id)
		{
			SaveState(id);
		}


		private void OnQuickRespawnRespawn(ObjectId id)
		{
			RestoreState(id);
		}


		void SaveShieldCharacterResetState()
		{
			// activeSelf ignores the parent hierarchy, so only this object's own active flag is
			// saved.
			m_savedState.alive = gameObject.activeSelf;
		}
	}
}
