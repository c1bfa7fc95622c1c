/*
 * Pressure-button trigger that drives an Animator and reports being pressed as the Trigger
 * condition. Physics callbacks record a single collider in collisionMask as the target. Each
 * frame, Update turns that presence, or a forced presence, into animator parameters and reads the
 * animator's current state back to settle the button state. mConditionChecked is set when the
 * button reaches Active or TimingOut and cleared on Inactive. The state is snapshotted into
 * mSaveState at checkpoints and quick respawns and restored from it, optionally through a
 * SavableObject.
 */
using System;
using Storybook.Triggers.Base;
using Storybook.Utils;
using UnityEngine;

namespace Storybook.Triggers
{
	public class ButtonTrigger : Triggers.Base.Trigger, IRestorableObject
	{
		/// <summary>
		/// Activating and Deactivating last until the animator reaches its on or off state;
		/// TimingOut covers the rumble state, during which the timer counts down.
		/// </summary>
		[Serializable]
		public enum ButtonTriggerState
		{
			Activating,
			Active,
			Deactivating,
			Inactive,
			TimingOut
		}

		/// <summary>
		/// Snapshot written by SaveButtonState and read back by RestoreState; mDisabled marks a
		/// one-time button that has already fired.
		/// </summary>
		[Serializable]
		public class ButtonTriggerSaveState : SavableData
		{
			public Triggers.Base.Trigger.TriggerState mTriggerState;

			public bool mConditionChecked;

			public ButtonTriggerState mCurrentState;

			public bool mDisabled;

			public bool mForceTargetPresence;
		}

		/// <summary>
		/// Animator state names, compared against the current state's shortNameHash in
		/// UpdateWithColliderInfo, so they must match the controller's state names.
		/// </summary>
		private static readonly ObjectId STATE_OFF = new ObjectId("off", ObjectId.Usage.Animator);

		private static readonly ObjectId STATE_ON = new ObjectId("on", ObjectId.Usage.Animator);

		private static readonly ObjectId STATE_RUMBLE = new ObjectId("rumble", ObjectId.Usage.Animator);

		/// <summary>
		/// Animator parameters: timer carries the remaining rumble time, and active tells the
		/// controller whether the button is held.
		/// </summary>
		private static readonly ObjectId PARAM_TIMER = new ObjectId("timer", ObjectId.Usage.Animator);

		private static readonly ObjectId PARAM_ACTIVE = new ObjectId("active", ObjectId.Usage.Animator);

		[Tooltip("Collision Mask for this Trigger")]
		public LayerMask collisionMask;

		[Tooltip("Check this to make this button trigger pushed by default")]
		public bool startActive;

		[Tooltip("How long should the button play the rumble animation before getting back to inactive?")]
		public float timer;

		[Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
		public SavableObject savableObject;

		/// <summary>
		/// Set by LoadCallback; Update does nothing until then.
		/// </summary>
		private bool m_LoadComplete;

		public GameEventObserver mGameEventObserver = new GameEventObserver();

		private ObjectId mBoundingBoxTop = new ObjectId("bbox_button", ObjectId.Usage.Animator);

		private ButtonTriggerState mButtonState;

		/// <summary>
		/// Last frame's button state, kept so that UpdateTriggerCondition reacts only to changes.
		/// </summary>
		private ButtonTriggerState mPreviousButtonState;

		private Animator mAnimator;

		private BoundingBoxUpdater mBoundingBoxUpdater;

		private BoundingBox mBoundingBox;

		private Collider2D mCollider;

		/// <summary>
		/// Remaining rumble time. It is reloaded from timer when the button starts releasing and
		/// reduced by frame time while the animator is in rumble.
		/// </summary>
		private float mTimer;

		private bool mTimerEnabled;

		/// <summary>
		/// Only one collider is tracked at a time; other colliders are ignored until it leaves.
		/// </summary>
		private Collider2D mColliderTarget;

		/// <summary>
		/// When true, the button behaves as held even with no collider on it.
		/// </summary>
		private bool mForceTargetPresence;

		/// <summary>
		/// Forces the animator state to be read back even when the button is not in a transition.
		/// </summary>
		private bool mBDirty;

		/// <summary>
		/// Set by ResetTrigger and cleared on the next trigger exit. While it is set,
		/// OnTriggerStay2D picks up no collider, so an object already overlapping a freshly reset
		/// button only counts after a new enter.
		/// </summary>
		private bool mReset;

		private PausableObjectAnimator m_pausableObjectAnimator = new PausableObjectAnimator();

		private ObjectId TRIGGER_ACTIVATE_ON_START = new ObjectId("DoActivateOnStart", ObjectId.Usage.Animator);

		private ObjectId TRIGGER_RESET_ANIMATIONS = new ObjectId("Reset", ObjectId.Usage.Animator);

		private ButtonTriggerSaveState mSaveState = new ButtonTriggerSaveState();

		public void Awake()
		{
			LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
		}

		public void LoadCallback()
		{
			m_LoadComplete = true;
			// Unsubscribes inside the callback, so it runs once per component.
			LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
		}

		public override void Start()
		{
			mAnimator = GetComponent<Animator>();
			if (mAnimator == null)
			{
				Debug.LogError("No Animator Found!");
				return;
			}
			mBoundingBoxUpdater = GetComponent<BoundingBoxUpdater>();
			if (mBoundingBoxUpdater == null)
			{
				Debug.LogError("No Collider2D Found!");
				return;
			}
			mCollider = GetComponent<Collider2D>();
			if (mCollider == null)
			{
				Debug.LogError("No Collider2D Found!");
				return;
			}
			mAnimator.SetFloat(PARAM_TIMER, timer);
			// base.Start calls ResetTrigger, which uses mAnimator, mBoundingBoxUpdater and
			// mCollider, so it must come after they are fetched; a missing component returns
			// earlier and skips all setup below.
			base.Start();
			// Checkpoint and quick-respawn events share the same save and restore handlers.
			mGameEventObserver.SetOnCheckpointActivated(SaveState);
			mGameEventObserver.SetOnCheckpointRespawn(RestoreState);
			mGameEventObserver.SetOnQuickRespawnActivated(SaveState);
			mGameEventObserver.SetOnQuickRespawnRespawn(RestoreState);
			// With a SavableObject, the stored data replaces mSaveState and is applied at once
			// through RestoreState; without one, the current state becomes the first snapshot.
			if (savableObject != null)
			{
				StorybookSaveGameDataConfig storybookSaveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
				mSaveState = savableObject.InitAndRetrieveSavableData(mSaveState, storybookSaveGameDataConfig.GetCheckpointSectionId(), SaveButtonState, SaveButtonState, SavableObject.SaveMode.SAVE_ALWAYS) as ButtonTriggerSaveState;
				RestoreState(null);
			}
			else
			{
				SaveButtonState();
			}
			m_pausableObjectAnimator.SetTargetAnimator(mAnimator);
		}

		public override GameEventObserver GetGameEventObserver()
		{
			return mGameEventObserver;
		}

		public void SaveState(ObjectId Id)
		{
			SaveButtonState();
		}

		/// <summary>
		/// Pulses the animator's Reset trigger, then rebuilds the button from the snapshot. The Id
		/// argument is ignored, which lets Start call this with null.
		/// </summary>
		public void RestoreState(ObjectId Id)
		{
			mConditionChecked = mSaveState.mConditionChecked;
			mAnimator.SetTrigger(TRIGGER_RESET_ANIMATIONS);
			mButtonState = mSaveState.mCurrentState;
			mPreviousButtonState = mSaveState.mCurrentState;
			mForceTargetPresence = mSaveState.mForceTargetPresence;
			mBDirty = false;
			// A one-time button that already fired is restored pressed and unusable, so it cannot
			// fire again.
			if (mSaveState.mDisabled)
			{
				mButtonState = ButtonTriggerState.Active;
				SetUsable(false);
				mAnimator.SetBool(PARAM_ACTIVE, true);
				mAnimator.SetTrigger(TRIGGER_ACTIVATE_ON_START);
			}
			else
			{
				SetUsable(true);
				// The timer is re-armed from the inspector value; a timer of 0 leaves it disabled.
				mTimer = timer;
				mTimerEnabled = mTimer > 0f;
				mButtonState = mSaveState.mCurrentState;
				if (mButtonState == ButtonTriggerState.Active)
				{
					mAnimator.SetTrigger(TRIGGER_ACTIVATE_ON_START);
					mAnimator.SetBool(PARAM_ACTIVE, true);
				}
				else
				{
					mAnimator.ResetTrigger(TRIGGER_ACTIVATE_ON_START);
					mAnimator.SetBool(PARAM_ACTIVE, false);
				}
			}
			// Restored last so that the base Update resumes in the saved Enter, Stay or Exit
			// phase.
			mTriggerState = mSaveState.mTriggerState;
		}

		/// <summary>
		/// Disabling zeroes mTimer. If a timer is configured and the button is already falling back
		/// (TimingOut or Deactivating), it is pushed back to Activating with active set, so it
		/// heads back to the on state.
		/// </summary>
		public override void SetTimerEnabled(bool willBeEnabled)
		{
			mTimerEnabled = willBeEnabled;
			bool flag = timer > 0f;
			mTimer = (willBeEnabled ? timer : 0f);
			if (!willBeEnabled && flag && (mButtonState == ButtonTriggerState.TimingOut || mButtonState == ButtonTriggerState.Deactivating))
			{
				mButtonState = ButtonTriggerState.Activating;
				mAnimator.SetBool(PARAM_ACTIVE, true);
			}
		}

		/// <summary>
		/// Puts the button into its starting pose: Active and forced present when startActive is
		/// set, so it stays pressed with no collider, and Inactive otherwise.
		/// </summary>
		public override void ResetTrigger()
		{
			base.ResetTrigger();
			if (startActive)
			{
				mButtonState = ButtonTriggerState.Active;
				mTimer = timer;
			}
			else
			{
				mButtonState = ButtonTriggerState.Inactive;
			}
			if (mButtonState == ButtonTriggerState.Active)
			{
				mAnimator.SetTrigger(TRIGGER_ACTIVATE_ON_START);
				mAnimator.SetBool(PARAM_ACTIVE, true);
			}
			else
			{
				mAnimator.ResetTrigger(TRIGGER_ACTIVATE_ON_START);
				mAnimator.SetBool(PARAM_ACTIVE, false);
			}
			mTimerEnabled = timer > 0f;
			SetUsable(true);
			// Fetches the button's bounding box from the updater and maps its corners into world
			// space.
			mBoundingBox = mBoundingBoxUpdater.GetBoundingBox(mBoundingBoxTop);
			if (mBoundingBox == null)
			{
				Debug.LogError("Bounding Box Empty!");
				return;
			}
			Vector2 vector = base.transform.TransformPoint(mBoundingBox.min);
			Vector2 vector2 = base.transform.TransformPoint(mBoundingBox.max);
			if (mCollider == null)
			{
				Debug.LogError("Collider Is Null!");
			}
			mCollider.bounds.SetMinMax(vector, vector2);
			mColliderTarget = null;
			mForceTargetPresence = startActive;
			mReset = true;
		}

		/// <summary>
		/// Re-sends the active pose when re-enabled, so a pressed button shows as pressed again.
		/// </summary>
		private void OnEnable()
		{
			m_pausableObjectAnimator.SubscribeToGamePauseEvent(null);
			if (mButtonState == ButtonTriggerState.Active)
			{
				mAnimator.SetBool(PARAM_ACTIVE, true);
				mAnimator.SetTrigger(TRIGGER_ACTIVATE_ON_START);
			}
		}

		private void OnDisable()
		{
			m_pausableObjectAnimator.UnsubscribeFromGamePauseEvent();
		}

		public override void Update()
		{
			if (m_pausableObjectAnimator.IsPaused || !m_LoadComplete)
			{
				return;
			}
			// base.Update runs before this frame's condition is computed, so a press detected now
			// becomes Enter on the next frame.
			base.Update();
			// The order matters: the new state is computed first, then compared with last frame's
			// state to update the condition, then stored as the previous state.
			mButtonState = UpdateWithColliderInfo();
			UpdateTriggerCondition(mPreviousButtonState);
			mPreviousButtonState = mButtonState;
		}

		public void ForceTargetPresence(bool force)
		{
			// mBDirty makes the next update read the animator state back.
			mForceTargetPresence = force;
			mBDirty = true;
		}

		public void OnTriggerEnter2D(Collider2D collider)
		{
			// A collider is accepted only if the button is usable, no collider is tracked yet, the
			// object is active, its layer is in collisionMask, and a one-time button has not yet
			// fired.
			if (mUsable && collider.gameObject.activeInHierarchy && mColliderTarget == null && IsInLayerMask(collider.gameObject, collisionMask) && (!oneTime || !mConditionChecked))
			{
				mTarget = collider.gameObject;
				mColliderTarget = collider;
				mBDirty = true;
			}
		}

		public void OnTriggerStay2D(Collider2D collider)
		{
			if (!mReset && mUsable && collider.gameObject.activeInHierarchy && mColliderTarget == null && IsInLayerMask(collider.gameObject, collisionMask) && (!oneTime || !mConditionChecked))
			{
				mTarget = collider.gameObject;
				mColliderTarget = collider;
				mBDirty = true;
			}
		}

		public void OnTriggerExit2D(Collider2D collider)
		{
			// Only the tracked object's exit releases the button; any exit clears mReset.
			if (mTarget == collider.gameObject)
			{
				mColliderTarget = null;
				mBDirty = true;
			}
			mReset = false;
		}

		/// <summary>
		/// Works in two steps. First, presence raises or lowers the animator's active flag and
		/// starts a transition. Then, during a transition or when dirty, the animator's current
		/// state on layer 0 decides the settled state; an unmatched state leaves the result
		/// unchanged.
		/// </summary>
		private ButtonTriggerState UpdateWithColliderInfo()
		{
			ButtonTriggerState buttonTriggerState = mButtonState;
			if (mUsable)
			{
				if (mColliderTarget != null || mForceTargetPresence)
				{
					if (mButtonState == ButtonTriggerState.Inactive || mButtonState == ButtonTriggerState.Deactivating || mButtonState == ButtonTriggerState.TimingOut)
					{
						mAnimator.SetBool(PARAM_ACTIVE, true);
						buttonTriggerState = ButtonTriggerState.Activating;
					}
				}
				else if ((mButtonState == ButtonTriggerState.Active || mButtonState == ButtonTriggerState.Activating) && !oneTime)
				{
					mAnimator.ResetTrigger(TRIGGER_ACTIVATE_ON_START);
					mAnimator.SetBool(PARAM_ACTIVE, false);
					buttonTriggerState = ButtonTriggerState.Deactivating;
					if (mTimerEnabled)
					{
						mTimer = timer;
						mAnimator.SetFloat(PARAM_TIMER, mTimer);
					}
				}
			}
			// && binds tighter than ||, so the dirty flag matters only when no transition started
			// this frame; an Activating, Deactivating or TimingOut state always reads the
			// animator.
			if (buttonTriggerState == mButtonState && mBDirty || mButtonState == ButtonTriggerState.Activating || mButtonState == ButtonTriggerState.Deactivating || mButtonState == ButtonTriggerState.TimingOut)
			{
				AnimatorStateInfo currentAnimatorStateInfo = mAnimator.GetCurrentAnimatorStateInfo(0);
				if (currentAnimatorStateInfo.shortNameHash == STATE_ON)
				{
					buttonTriggerState = ButtonTriggerState.Active;
					mBDirty = false;
				}
				else if (currentAnimatorStateInfo.shortNameHash == STATE_OFF)
				{
					buttonTriggerState = ButtonTriggerState.Inactive;
					mBDirty = false;
				}
				else if (currentAnimatorStateInfo.shortNameHash == STATE_RUMBLE)
				{
					// Counts the rumble down by frame time and passes it to the animator; for
					// example, with timer 1.5 at 60 frames per second, it drops by about 0.0167
					// each frame.
					mTimer -= Time.deltaTime;
					mAnimator.SetFloat(PARAM_TIMER, mTimer);
					buttonTriggerState = ButtonTriggerState.TimingOut;
					mBDirty = false;
				}
			}
			return buttonTriggerState;
		}

		/// <summary>
		/// Only state changes affect the condition: reaching Active or TimingOut sets it, reaching
		/// Inactive clears it, and Activating or Deactivating leave it unchanged. So the condition
		/// stays true through the rumble countdown until the button is off.
		/// </summary>
		private void UpdateTriggerCondition(ButtonTriggerState previousState)
		{
			if (previousState != mButtonState)
			{
				if (mButtonState == ButtonTriggerState.Active || mButtonState == ButtonTriggerState.TimingOut)
				{
					mConditionChecked = true;
				}
				else if (mButtonState == ButtonTriggerState.Inactive)
				{
					mConditionChecked = false;
				}
			}
		}

		/// <summary>
		/// With a running timer, a save during a transition is refused and the older snapshot is
		/// kept; for example, a checkpoint reached during the rumble countdown does not overwrite
		/// the saved data.
		/// </summary>
		private void SaveButtonState()
		{
			if (mTimer > 0f)
			{
				if (mButtonState == ButtonTriggerState.Activating || mButtonState == ButtonTriggerState.Deactivating || mButtonState == ButtonTriggerState.TimingOut)
				{
					Debug.LogError("Timer must not be active during SaveState Operations!!!!!");
					return;
				}
			}
			mSaveState.mTriggerState = mTriggerState;
			mSaveState.mConditionChecked = mConditionChecked;
			mSaveState.mCurrentState = mButtonState;
			// True only for a one-time button whose condition has already been met.
			mSaveState.mDisabled = oneTime && mConditionChecked;
			mSaveState.mForceTargetPresence = mForceTargetPresence;
		}
	}
}
