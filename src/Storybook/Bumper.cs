using System;
using UnityEngine;
using Rewired;

namespace Storybook
{
	/// <summary>
	/// Toggles a collider on and off and keeps that on/off state across checkpoints and quick
	/// respawns through a SavableObject, if one is assigned.
	/// </summary>
	public class Bumper : MonoBehaviour
	{
		public Collider ColliderObject;

		[Serializable]
		public class BumperSaveState : SavableData
		{
			public bool enabled;
		}

		// Reference to the SavableObject for this bumper.
		[Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
		public SavableObject savableObject;

		public GameEventObserver gameEventObserver = new GameEventObserver();
		/// <summary>
		/// Holds the last saved collider state. Start may replace it with the instance returned by
		/// the SavableObject.
		/// </summary>
		private BumperSaveState mSaveState = new BumperSaveState();

		public void ActivateBumper()
		{
			ColliderObject.enabled = true;
			// This runs after the collider change so the comparison with the saved state sees the
			// new value.
			UpdateSaveObjects();
		}

		public void DeactivateBumper()
		{
			ColliderObject.enabled = false;
			UpdateSaveObjects();
		}

		// Called when SavableObject handles CheckpointEvent/SaveState event. 
		public void SaveState(ObjectId respawnerId)
		{
			SaveBumperState();
		}

		// Called when SavableObject handles CheckpointEvent/RestoreState event. 
		public void RestoreState(ObjectId respawnerId)
		{
			// Reapplies the last saved state, which undoes any toggles made since the checkpoint
			// or quick respawn was saved.
			ColliderObject.enabled = mSaveState.enabled;
		}

		// Called on instance of object before first frame. 
		private void Start ()
		{
			// Add the callback functions to the observer.
			gameEventObserver.SetOnCheckpointActivated(SaveState);
			gameEventObserver.SetOnCheckpointRespawn(RestoreState);
			gameEventObserver.SetOnQuickRespawnActivated(SaveState);
			gameEventObserver.SetOnQuickRespawnRespawn(RestoreState);
			// The observer stays inactive until the live state differs from the saved one.
			// UpdateSaveObjects turns it on and SaveBumperState turns it off.
			gameEventObserver.Deactivate();

			if (savableObject != null)
			{
				StorybookSaveGameDataConfig lSaveGameDataConfig  = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
				// The SavableObject may hand back previously stored data, and SaveBumperState is
				// registered for both save callbacks. If the cast to BumperSaveState fails,
				// mSaveState becomes null.
				mSaveState = savableObject.InitAndRetrieveSavableData(mSaveState, lSaveGameDataConfig.GetCheckpointSectionId(), SaveBumperState, SaveBumperState, SavableObject.SaveMode.SAVE_ON_CHANGES) as BumperSaveState;

				// Restore to make sure that bumper is setup properly. 
				RestoreState(null);                              
			}
			else
			{
				SaveBumperState();
			}
		}

		private void SaveBumperState()
		{
			// After this the saved and live states match, so there is nothing left to watch for
			// until the next toggle.
			mSaveState.enabled = ColliderObject.enabled;

			gameEventObserver.Deactivate();
		}

		private void UpdateSaveObjects()
		{
			// If the collider is toggled and then toggled back before a save, this branch marks
			// the object saved again instead of leaving it dirty.
			if (mSaveState.enabled != ColliderObject.enabled)
			{
				// Activate the Game Event Observer to start observing the state change.
				gameEventObserver.Activate();

				// Set the SavableObject to indicate this is not the same as saved data.
				if(savableObject != null)
				{
					savableObject.SetObjectModified();
				}
			}
			else
			{
				// Deactivate the Game Event Observer because state change is back to saved state.
				gameEventObserver.Deactivate();

				// Set the SavableObject because state change observed is same as saved data.
				if(savableObject != null)
				{
					savableObject.SetObjectSaved();
				}
			}
		}
	}
}
