using Storybook.Characters;
using Storybook.Triggers.Base;
using Storybook.Interactions;
using UnityEngine;
using UnityEngine.Events;
using System;

namespace Storybook.Triggers {
	/// <summary>
	/// Invisible zone that records whether a collider on collisionMask entered it, and carries that
	/// across checkpoints and quick respawns through HiddenTriggerSaveState.
	/// </summary>
	public class HiddenTrigger : Trigger {
		[Header("Collision Shape for this Trigger")]
		public Collider2D collider2d;

		[Header("Collision Mask for this Trigger")]
		public LayerMask collisionMask;

		// Save state control ---------

		// Savable Object
		public SavableObject savableObject;

		// Game Event Observer, defines the callbacks for the game events
		public GameEventObserver mGameEventObserver = new GameEventObserver ();

		// Save State
		[Serializable]
		public class HiddenTriggerSaveState : SavableData {

			public bool mConditionChecked;
			public bool mFired;

			public HiddenTriggerSaveState () { }
		}
		private HiddenTriggerSaveState mSaveState = new HiddenTriggerSaveState ();

		// Save state control ---------
		private bool mFired;

		// Start is called before the first frame update
		public override void Start () {
			base.Start ();

			// Checkpoint and quick respawn both copy live state into mSaveState when activated and
			// copy it back on respawn.
			mGameEventObserver.SetOnCheckpointActivated (ExtractSaveState);
			mGameEventObserver.SetOnCheckpointRespawn (RestoreSaveState);
			mGameEventObserver.SetOnQuickRespawnActivated (ExtractSaveState);
			mGameEventObserver.SetOnQuickRespawnRespawn (RestoreSaveState);

			// Initialize save state if there is a savable object
			if (savableObject != null) {
				StorybookSaveGameDataConfig config = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

				// Retrieve save data
				mSaveState = savableObject.InitAndRetrieveSavableData (
					mSaveState,
					config.GetCheckpointSectionId (),
					FillSaveState,
					FillSaveState,
					SavableObject.SaveMode.SAVE_ALWAYS) as HiddenTriggerSaveState;

				// Applies the retrieved state at once, so a trigger that fired before a reload
				// starts out in that state instead of fresh.
				RestoreSaveState (null);
			}
		}

		public void OnDisable () {
			// On Disable, we need to make sure that the exit event
			// is triggered (if it should), otherwise if the trigger
			// is destroyed, disabled, whatever, the exit event will never
			// be triggered!!!
			if (mUsable && mTriggerState == TriggerState.Stay) {
				DispatchOnExit (this, mTarget);
			}
		}

		public void OnDestroy () {
			mGameEventObserver.Deactivate ();
		}

		public override GameEventObserver GetGameEventObserver () {
			return mGameEventObserver;
		}

		public void ExtractSaveState (ObjectId Id) {
			FillSaveState ();
		}

		public void RestoreSaveState (ObjectId Id) {
			mFired = mSaveState.mFired;
			mConditionChecked = mSaveState.mConditionChecked;
			// A one-time trigger that already fired comes back unusable; any other trigger comes
			// back usable whatever it did before.
			SetUsable (!mSaveState.mFired || !oneTime);

			// There is no reason to restore the mTriggerState, since it is ALWAYS EXPECTED TO BE INITED WITH Outside

			ResetState ();	
		}

		public override void ResetTrigger () {
			base.ResetTrigger ();
			// Nothing to do, there is no timer we could use here
		}

		public void OnTriggerEnter2D (Collider2D collider) {
			if ((mUsable) && (IsInLayerMask(collider.gameObject, collisionMask))) {
				// When Enter, only count at the first time if it is one time only
				// this will allow to keep state as true when the level comes back!
				// More - One time is defined as start from scratch!
				if (!oneTime || !mConditionChecked) {
					// For a one-time trigger only the first entry counts, so mFired stays true
					// when the level comes back.
					mConditionChecked = true;
					// Save the brigade game object
					mTarget = collider.gameObject;

					// Set it as fired
					mFired = true;
				}
			}
		}

		public void OnTriggerStay2D (Collider2D collider) {
			if ((mUsable) && (IsInLayerMask(collider.gameObject, collisionMask))) {
				mConditionChecked = true;

				// Save the brigade game object
				mTarget = collider.gameObject;
			}
		}

		public void OnTriggerExit2D (Collider2D collider) {
			if ((mUsable) && (IsInLayerMask(collider.gameObject, collisionMask))) {
				// Leaving the zone clears the condition but never clears mFired.
				mConditionChecked = false;

				// Save the brigade game object
				mTarget = collider.gameObject;
			}
		}

		/// <summary>
		/// Copies the live flags into mSaveState; the saved values only change here.
		/// </summary>
		void FillSaveState () {
			mSaveState.mConditionChecked = mConditionChecked;
			mSaveState.mFired = mFired;
		}
	}

}
