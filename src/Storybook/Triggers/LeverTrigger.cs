/*
 * Drives a two-position lever as an Animator-backed trigger. The player presses interaction inside
 * an entering area, and the lever animates between its inactive and active sides. Update polls
 * input into a pending flag, and a state machine over LeverTriggerState consumes it and sets
 * Animator triggers. Moves settle on Active or Inactive only when an animator state-exit callback
 * reports that the activate or deactivate state has finished. An optional timer rumbles the lever
 * back to its start side, and a cooldown hides the interaction area after each use. Resting
 * snapshots are taken on checkpoint or quick-respawn events, can be persisted, and are reapplied
 * by RestoreState.
 */
using Storybook.Behaviours;
using Storybook.Triggers.Base;
using UnityEngine;
using Storybook.Utils;



namespace Storybook.Triggers
{
    /// <summary>
    /// Awake fetches the Animator unconditionally and every visual change is an Animator trigger,
    /// so the lever cannot work without one.
    /// </summary>
    [RequireComponent(typeof(Animator))]
    public class LeverTrigger : Trigger, IRestorableObject
    {
        /// <summary>
        /// Two resting states (Inactive, Active), two rumble states that wait on mTimer before
        /// moving, and two transitional states that last until the Animator reports that the
        /// activate or deactivate state has exited.
        /// </summary>
        [System.Serializable]
        public enum LeverTriggerState
        {
            Inactive,
            InactiveTimingOut,
            Deactivating,
            Active,
            ActiveTimingOut,
            Activating
        }

        /// <summary>
        /// Snapshot written by SaveLeverState and read by RestoreState; mCurrentState only ever
        /// receives Active or Inactive, because SaveLeverState refuses to save in any other state.
        /// </summary>
        [System.Serializable]
        public class LeverTriggerSaveState : SavableData
        {
            public Trigger.TriggerState mTriggerState;
            public bool                 mUsable;
            public bool                 mConditionChecked;
            public LeverTriggerState    mCurrentState;
            public bool                 mHasInteracted;
        }

        /// <summary>
        /// Handed to the entering area once in Start, so changing it afterwards has no effect.
        /// </summary>
        [Header("Icon Setup")]
        [Tooltip("Visual offset of the interaction icon")]
        public Vector2 iconOffset = Vector2.zero;
        /// <summary>
        /// Also decides which side satisfies the condition and which side the timer returns to:
        /// with startActive true, reaching Inactive checks the condition and the timer rumbles the
        /// lever back to Active.
        /// </summary>
        [Tooltip("Check this to set the state of this lever active (usually in the green side)")]
        public bool startActive = false;

        // Instance Settings
        [Header("Instance settings")]
        [Tooltip("If true this lever will start usable")]
        public bool startUsable = true;

        /// <summary>
        /// Seconds spent in a timing-out state before the lever moves; zero or less turns both
        /// rumbles off. When a rumble starts, it is also added to the interaction cooldown.
        /// </summary>
        [Tooltip("How long should the button play the rumble animation before getting back to inactive?")]
        public float timer = 0f;

        /// <summary>
        /// Replaced in Start by the object returned from the savable object when one is set, so the
        /// same instance is both saved and restored.
        /// </summary>
        [HideInInspector]
        private LeverTriggerSaveState mSaveState           = new LeverTriggerSaveState();

        [Tooltip("Interaction Area GameObject")]
        public EnteringAreaBehaviour enteringAreaBehaviour = null;

        /// <summary>
        /// Optional; when null the lever keeps its snapshot only in memory for respawns.
        /// </summary>
        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject         savableObject         = null;

        /// <summary>
        /// Required: Start dereferences it without a check to hook up save and restore.
        /// </summary>
        public GameEventObserver     gameObserver          = null;

        // Animator State Constants
        [Tooltip("Animator Off State name")]
        public ObjectId         STATE_OFF                  = new ObjectId("off", ObjectId.Usage.Animator);
        [Tooltip("Animator On State name")]
        public ObjectId         STATE_ON                   = new ObjectId("on", ObjectId.Usage.Animator);
        [Tooltip("Animator Activation State name")]
        public ObjectId         STATE_ACTIVATE             = new ObjectId("activate", ObjectId.Usage.Animator);
        [Tooltip("Animator DeActivation State name")]
        public ObjectId         STATE_DEACTIVATE           = new ObjectId("deactivate", ObjectId.Usage.Animator);
        // Animator Parameter Hashes
        [Tooltip("Animator ActivateOnStart trigger name")]
        public ObjectId         TRIGGER_DO_ACTIVATE_ON_START = new ObjectId("DoActivateOnStart", ObjectId.Usage.Animator);
        [Tooltip("Animator Trigger RumbleToOn")]
        public ObjectId         TRIGGER_RUMBLE_TO_ON       = new ObjectId("RumbleToOn", ObjectId.Usage.Animator);
        [Tooltip("Animator Trigger RumbleToOff")]
        public ObjectId         TRIGGER_RUMBLE_TO_OFF      = new ObjectId("RumbleToOff", ObjectId.Usage.Animator);
        [Tooltip("Animator Trigger Activate")]
        public ObjectId         TRIGGER_ACTIVATE           = new ObjectId("Activate", ObjectId.Usage.Animator);
        [Tooltip("Animator Trigger Deactivate")]
        public ObjectId         TRIGGER_DESACTIVATE        = new ObjectId("Deactivate", ObjectId.Usage.Animator);
        [Tooltip("Animator Trigger Reset")]
        public ObjectId         TRIGGER_RESET              = new ObjectId("Reset", ObjectId.Usage.Animator);

        Animator                mAnimator                  = null;
        /// <summary>
        /// Countdown for the current timing-out state, reloaded from timer before each rumble.
        /// </summary>
        float                   mTimer                     = 0.0f;
        /// <summary>
        /// Gates starting a rumble; ResetTrigger sets it from timer &gt; 0 and SetTimerEnabled sets
        /// it directly.
        /// </summary>
        bool                    mTimerEnabled              = false;

        LeverTriggerState       mLeverState                = LeverTriggerState.Inactive;
        /// <summary>
        /// State at the end of the last unpaused Update, so UpdateTriggerCondition acts only on
        /// frames where the state changed.
        /// </summary>
        LeverTriggerState       mPreviousState             = LeverTriggerState.Inactive;
        bool                    mIsColliding               = false;
        /// <summary>
        /// Set by CheckUserInteraction and cleared by UpdateFromInternalState in the same Update.
        /// </summary>
        bool                    mProcessInteraction        = false;
        /// <summary>
        /// On oneTime levers this blocks every move after the first press.
        /// </summary>
        bool                    mHasInteracted             = false;
        public float            disableTimeAfterInteraction= 1.333f; // Only when Start State Deactivated and the player interacts
          
        /// <summary>
        /// Cooldown after a press or rumble start during which the entering area stays hidden; the
        /// float holds the seconds left.
        /// </summary>
        bool                    m_disableTimerEnabled       = false;
        float                   m_disableTimerAfterInteraction = 0.0f;

        /// <summary>
        /// Lets Update skip all lever logic, timers included, while the game is paused.
        /// </summary>
        private PausableObjectAnimator m_pausableObjectAnimator = new PausableObjectAnimator();

        /// <summary>
        /// Runs before OnEnable and Start, which both use the cached Animator.
        /// </summary>
        public void Awake()
        {
            mAnimator = GetComponent<Animator>();
        }

        // Use this for initialization
        public override void Start()
        {
            // Start requires enteringAreaBehaviour and gameObserver to be assigned, since both are
            // dereferenced without checks.
            enteringAreaBehaviour.RegisterOnEnterChange(OnEnterChange);
            enteringAreaBehaviour.SetupIconOffset(iconOffset);

            base.Start();

            // Checkpoint and quick respawn use the same pair: snapshot when the respawn point
            // activates, reapply on respawn.
            gameObserver.SetOnCheckpointActivated(SaveState);
            gameObserver.SetOnCheckpointRespawn(RestoreState);

            gameObserver.SetOnQuickRespawnActivated(SaveState);
            gameObserver.SetOnQuickRespawnRespawn(RestoreState);

            if (savableObject != null)
            {
                // The cast result is dereferenced on the next line, so the save config must be a
                // StorybookSaveGameDataConfig.
                StorybookSaveGameDataConfig saveConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                // SaveLeverState is passed for both callbacks, so the save system refreshes the
                // snapshot through it; the returned object replaces mSaveState.
                mSaveState = savableObject.InitAndRetrieveSavableData(mSaveState, saveConfig.GetCheckpointSectionId(), SaveLeverState, SaveLeverState, SavableObject.SaveMode.SAVE_ALWAYS) as LeverTriggerSaveState;
                
                // Applies the loaded snapshot at once; null stands for no respawner.
                RestoreState(null);
            }
            else
            {
                // Without persistence, the initial resting state is snapshotted so a respawn
                // before any checkpoint restores it.
                SaveLeverState();
            }

            m_pausableObjectAnimator.SetTargetAnimator(mAnimator);
        }

        /// <summary>
        /// Re-drives the Animator from mLeverState on re-enable and folds Deactivating and
        /// Activating into the resting states they were heading to.
        /// </summary>
        public void OnEnable()
        {
            RegisterToAnimationEvents();
            m_pausableObjectAnimator.SubscribeToGamePauseEvent();

            switch (mLeverState)
            {
                case LeverTriggerState.Active:
                    {
                        // Same trigger that ResetTrigger and RestoreState use for a lever resting
                        // on the active side.
                        mAnimator.SetTrigger(TRIGGER_DO_ACTIVATE_ON_START);
                        return;
                    }

                case LeverTriggerState.ActiveTimingOut:
                    {
                        // The rumble resumes with mTimer left as it was, so the countdown
                        // continues rather than restarting.
                        mAnimator.SetTrigger(TRIGGER_RUMBLE_TO_OFF);
                        return;
                    }

                case LeverTriggerState.Deactivating:
                    {
                        mLeverState = LeverTriggerState.Inactive;
                        return;
                    }

                case LeverTriggerState.InactiveTimingOut:
                    {
                        mAnimator.SetTrigger(TRIGGER_RUMBLE_TO_ON);
                        return;
                    }

                case LeverTriggerState.Activating:
                    {
                        mLeverState = LeverTriggerState.Active;
                        return;
                    }
            }
        }

        /// <summary>
        /// Mirrors OnEnable so no animation or pause callbacks reach a disabled lever.
        /// </summary>
        public void OnDisable()
        {
            UnregisterToAnimationEvents();
            m_pausableObjectAnimator.UnsubscribeFromGamePauseEvent();
        }

        public override GameEventObserver GetGameEventObserver()
        {
            return gameObserver;
        }

        /// <summary>
        /// The area is shown again only once the cooldown has run out; that check also ticks the
        /// cooldown by one frame delta.
        /// </summary>
        public override void SetUsable(bool usable)
        {
            base.SetUsable(usable);

            if (usable)
            {
                if( !IsDisabledAfterInteraction() ) //does not mean it's disabled disabled, but after interacted it keeps turn off for a while
                    enteringAreaBehaviour.EnableGameObject();
            }
            else
            {
                enteringAreaBehaviour.DisableGameObject();
            }
        }

        /// <summary>
        /// Enabling reloads mTimer to the full timer; disabling zeroes it and may turn a rumble or
        /// move around.
        /// </summary>
        public override void SetTimerEnabled(bool willBeEnabled)
        {
            mTimerEnabled       = willBeEnabled;

            // Looks at the configured timer rather than the remaining mTimer, so the reversal
            // below also runs after a countdown has finished.
            bool hadTimer       = timer > 0.0f;
            mTimer              = ( !willBeEnabled ) ? 0.0f : timer;

            if (!willBeEnabled)
            {
                // User asked to disable the timer.
                if (hadTimer)
                {
                    // We had a timer so let's play the activate animation again.
                    if (mLeverState == LeverTriggerState.ActiveTimingOut ||
                        mLeverState == LeverTriggerState.Deactivating)
                    {
                        // Turns a rumble off the active side, or any move toward Inactive, back
                        // toward Active; a move started by the player is turned back too.
                        mLeverState     = LeverTriggerState.Activating;
                        mAnimator.SetTrigger(TRIGGER_ACTIVATE);
                    }
                    else if (mLeverState == LeverTriggerState.InactiveTimingOut ||
                        mLeverState == LeverTriggerState.Activating)
                    {
                        // The mirror case: a rumble off the inactive side or any move toward
                        // Active is sent back toward Inactive.
                        mLeverState     = LeverTriggerState.Deactivating;
                        mAnimator.SetTrigger(TRIGGER_DESACTIVATE);
                    }
                        // else the timer was probably 0.0f or we were still transitioning so a visual
                        // artifact might occur.
                }
            }
        }

        /// <summary>
        /// Returns the lever to its inspector start: full timer, startUsable, the startActive side
        /// and cleared input flags. The timer is enabled exactly when timer is positive.
        /// </summary>
        public override void ResetTrigger()
        {
            base.ResetTrigger();

            mTimer          = timer;
            mTimerEnabled   = (mTimer > 0.0f);

            SetUsable(startUsable);

            mIsColliding  = false;

            if (startActive)
            {
                mLeverState = LeverTriggerState.Active;
                mAnimator.SetTrigger(TRIGGER_DO_ACTIVATE_ON_START);
            }
            else
            {
                mLeverState = LeverTriggerState.Inactive;
                // Clears a pending DoActivateOnStart before Reset, so the Animator does not go
                // back to the active side.
                mAnimator.ResetTrigger(TRIGGER_DO_ACTIVATE_ON_START);
                mAnimator.SetTrigger(TRIGGER_RESET);
            }

            mHasInteracted = false;
            mProcessInteraction = false;
        }

        /// <summary>
        /// Respawn-point callback; the id is not used.
        /// </summary>
        public void SaveState(ObjectId respawnerId)
        {
            SaveLeverState();
        }

        /// <summary>
        /// Reapplies mSaveState: clears input flags, reloads the full timer and re-arms the
        /// Animator. Setting mPreviousState to the saved state as well means the next Update sees
        /// no change and keeps the restored mConditionChecked.
        /// </summary>
        public void RestoreState(ObjectId respawnerId)
        {
            UnregisterToAnimationEvents();

            // Do not rely on the animator here. Reset the variable used.
            // The animator will not be deactivated and reactivated when we RestoreState so
            // we need to restore all of its variables by hand.
            mAnimator.ResetTrigger(TRIGGER_DO_ACTIVATE_ON_START);
            mAnimator.SetTrigger(TRIGGER_RESET);

            RegisterToAnimationEvents();

            mIsColliding  = false;
            mHasInteracted = false;
            mProcessInteraction = false;

            mLeverState     = mSaveState.mCurrentState;
            mPreviousState  = mSaveState.mCurrentState;

            mConditionChecked = mSaveState.mConditionChecked;

            SetUsable(mSaveState.mUsable);

            // Only oneTime levers restore mHasInteracted; other levers always come back with it
            // cleared.
            if ( oneTime )
            {
                mHasInteracted = mSaveState.mHasInteracted;
                if ( mHasInteracted )
                {
                    enteringAreaBehaviour.DisableGameObject();
                }
                else
                {
                    enteringAreaBehaviour.EnableGameObject();
                    // Registers again because a finished one-time move unregisters this callback
                    // in OnAnimationStateExit.
                    enteringAreaBehaviour.RegisterOnEnterChange(OnEnterChange);
                   
                    mTimer = timer;
                }
            }
            else
            {
                mTimer = timer;
            }

            // Reset was set above, so an Active lever needs the active trigger again to show the
            // right side.
            if ( mLeverState == LeverTriggerState.Active )
			{
				mAnimator.SetTrigger( TRIGGER_DO_ACTIVATE_ON_START );
			}

            mTriggerState = mSaveState.mTriggerState;
        }

        public void OnDestroy()
        {
            enteringAreaBehaviour.UnregisterOnEnterChange(OnEnterChange);

            UnregisterToAnimationEvents();
        }

        // Update is called once per frame
        public override void Update()
        {
            if( m_pausableObjectAnimator.IsPaused)
            {
                return;
            }

            base.Update();

            CheckUserInteraction();

            UpdateFromInternalState();
            // Catches resting states reached outside the state machine, such as OnEnable folding
            // Activating into Active; moves finished by the Animator are handled in
            // OnAnimationStateExit.
            UpdateTriggerCondition(mPreviousState);

            mPreviousState = mLeverState;
        }

        /// <summary>
        /// Callback from the entering area; only the entered flag is kept and the collider is not
        /// used.
        /// </summary>
        public void OnEnterChange(bool entered, Collider2D collider)
        {
            mIsColliding = entered;
        }

        private void RegisterToAnimationEvents()
        {
            // Every StorybookAnimationStateBehaviour on the controller reports its exits here;
            // OnAnimationStateExit filters them by state name.
            foreach( StorybookAnimationStateBehaviour behaviour in mAnimator.GetBehaviours<StorybookAnimationStateBehaviour>() )
            {
                behaviour.RegisterOnExit(OnAnimationStateExit);
            }
        }

        private void UnregisterToAnimationEvents()
        {
            foreach( StorybookAnimationStateBehaviour behaviour in mAnimator.GetBehaviours<StorybookAnimationStateBehaviour>() )
            {
                behaviour.UnRegisterOnExit(OnAnimationStateExit);
            }
        }

        /// <summary>
        /// Only the activate-state exit while Activating or the deactivate-state exit while
        /// Deactivating settles the lever. Any other exit is ignored, including one left over after
        /// SetTimerEnabled turned the move around.
        /// </summary>
        private void OnAnimationStateExit( Animator animator, AnimatorStateInfo stateInfo, int layerIndex )
        {
            LeverTriggerState prevState = mLeverState;

            if ( stateInfo.shortNameHash == STATE_ACTIVATE )
            {
                if ( mLeverState == LeverTriggerState.Activating )
                {
                    mLeverState = LeverTriggerState.Active;

                    // Passes the state from before this callback, so arriving at Active always
                    // counts as a change.
                    UpdateTriggerCondition(prevState);

                    // If we've interacted and are a one time only lever then disable us and do not listen for player anymore.
                    if( oneTime && mHasInteracted )
                    {
                        enteringAreaBehaviour.DisableGameObject();
                        enteringAreaBehaviour.UnregisterOnEnterChange(OnEnterChange);
                    }
                }
            }
            else if ( stateInfo.shortNameHash == STATE_DEACTIVATE )
            {
                if ( mLeverState == LeverTriggerState.Deactivating )
                {
                    mLeverState = LeverTriggerState.Inactive;

                    UpdateTriggerCondition(prevState);

                    // If we've interacted and are a one time only lever then disable us and do not listen for player anymore.
                    if( oneTime && mHasInteracted )
                    {
                        enteringAreaBehaviour.DisableGameObject();
                        enteringAreaBehaviour.UnregisterOnEnterChange(OnEnterChange);
                    }
                }
            }
        }

        /// <summary>
        /// A press is accepted only in a resting state while usable, out of cooldown and inside the
        /// area. Because &amp;&amp; short-circuits, the cooldown only ticks here while mUsable is
        /// true.
        /// </summary>
        private void CheckUserInteraction()
        {
            if( mUsable && !IsDisabledAfterInteraction() && mIsColliding && mLeverState != LeverTriggerState.ActiveTimingOut && mLeverState != LeverTriggerState.InactiveTimingOut
                && mLeverState != LeverTriggerState.Activating && mLeverState != LeverTriggerState.Deactivating && Brigade.BrigadeInputManager.Interaction )
            {
                mProcessInteraction = true;
            }
        }

        /// <summary>
        /// Advances the lever one frame. Resting states start a move on a press, or a rumble when
        /// the timer is on; timing-out states count down; transitional states wait for
        /// OnAnimationStateExit.
        /// </summary>
        private void UpdateFromInternalState()
        {
            switch( mLeverState )
            {
                case LeverTriggerState.Inactive:
                    {
                        if ( mProcessInteraction )
                        {
                            // A used oneTime lever still consumes the press and restarts the
                            // cooldown, but does not move.
                            if ( !oneTime || !mHasInteracted )
                            {
                                mHasInteracted      = true;
                                mLeverState 			= LeverTriggerState.Activating;
                                mAnimator.SetTrigger( TRIGGER_ACTIVATE );
                            }

                            mProcessInteraction = false;
                            // Hides the interaction area for disableTimeAfterInteraction seconds,
                            // 1.333 by default.
                            DisableAfterInteraction(disableTimeAfterInteraction);
                        }
                        else if ( timer > 0.0f && mTimerEnabled )
                        {
                            // Is this ok? theres a timer and is active? we have to rumble
                            if ( !oneTime || !mHasInteracted )
                            {
                                // Inactive rumbles only when the start side is Active, so the
                                // timer returns the lever to where it started. Example:
                                // startActive true, timer 2; once pushed to Inactive, the next
                                // Update rumbles for 2 seconds and the area stays hidden for
                                // 3.333.
                                if ( startActive )
                                {
                                    mTimer = timer;

                                    mLeverState = LeverTriggerState.InactiveTimingOut;
                                    mAnimator.SetTrigger( TRIGGER_RUMBLE_TO_ON );
                                    DisableAfterInteraction(disableTimeAfterInteraction + timer);
                                }
                            }
                        }
                    }
                    break;

                case LeverTriggerState.Active:
                    {
                        if ( mProcessInteraction )
                        {
                            if ( !oneTime || !mHasInteracted )
                            {
                                mHasInteracted      = true;
                                mLeverState = LeverTriggerState.Deactivating;
                                mAnimator.SetTrigger( TRIGGER_DESACTIVATE );
                            }

                            mProcessInteraction = false;
                            DisableAfterInteraction(disableTimeAfterInteraction);
                        }
                        else if ( timer > 0.0f && mTimerEnabled )
                        {
                            // Is this ok? theres a timer and is active? we have to rumble
                            if ( !oneTime || !mHasInteracted )
                            {
                                // The mirror rule: Active rumbles only when the lever started
                                // inactive, sending it back to Inactive.
                                if ( !startActive )
                                {
                                    mTimer = timer;
                                    mLeverState = LeverTriggerState.ActiveTimingOut;
                                    mAnimator.SetTrigger( TRIGGER_RUMBLE_TO_OFF );
                                    DisableAfterInteraction(disableTimeAfterInteraction+timer);
                                }
                            }
                        }
                    }
                    break;

                case LeverTriggerState.Activating:
                    {
                        break;
                    }

                case LeverTriggerState.Deactivating:
                    {
                        break;
                    }

                case LeverTriggerState.InactiveTimingOut:
                case LeverTriggerState.ActiveTimingOut:
                    {
                        // Counts down by one frame; the move below happens on the first frame at
                        // or below zero.
                        mTimer -= Time.deltaTime;

                        if(mTimer <= 0.0f)
                        {
                            // A usable lever finishes the return to its start side; an unusable
                            // one animates back to the side it was resting on instead.
                            if(mUsable)
                            {
                                if(mLeverState == LeverTriggerState.InactiveTimingOut)
                                {
                                    mLeverState = LeverTriggerState.Activating;
                                    mAnimator.SetTrigger( TRIGGER_ACTIVATE );
                                }
                                else
                                {
                                    mLeverState = LeverTriggerState.Deactivating;
                                    mAnimator.SetTrigger( TRIGGER_DESACTIVATE );
                                }
                            }
                            else
                            {
                                // Force animator to reset animation.
                                if(mLeverState == LeverTriggerState.InactiveTimingOut)
                                {
                                    mLeverState = LeverTriggerState.Deactivating;
                                    mAnimator.SetTrigger( TRIGGER_DESACTIVATE );
                                }
                                else
                                {
                                    mLeverState = LeverTriggerState.Activating;
                                    mAnimator.SetTrigger( TRIGGER_ACTIVATE );
                                }
                            }
                        }

                        break;
                    }

                default:
                {
                    Debug.LogError("Should not be here!");
                    break;
                }
            }
        }

        /// <summary>
        /// Sets mConditionChecked only on arriving at a resting state: true on the side opposite
        /// startActive, false on the start side. Example: startActive false, reaching Active gives
        /// true and returning to Inactive gives false; the other states leave it unchanged.
        /// </summary>
        private void UpdateTriggerCondition(LeverTriggerState previousState)
        {
            // If we have changed state manually (meaning we did not modify it because of time) then set the condition.
            // Update the Trigger Condition.
            if( previousState != mLeverState )
            {
                if(mLeverState == LeverTriggerState.Active)
                {
                    mConditionChecked = !startActive;
                }
                else if(mLeverState == LeverTriggerState.Inactive)
                {
                    mConditionChecked = startActive;
                }
            }
        }

        /// <summary>
        /// Refuses to snapshot mid-move and logs an error, keeping the previous snapshot. After the
        /// guard only Active and Inactive remain, so the if/else below stores the current state.
        /// </summary>
        private void SaveLeverState()
        {
            if( mLeverState == LeverTriggerState.ActiveTimingOut ||
                mLeverState == LeverTriggerState.InactiveTimingOut ||
                mLeverState == LeverTriggerState.Deactivating ||
                mLeverState == LeverTriggerState.Activating)
            {
                Debug.LogError("State must be stable during SaveState Operations. Is the Checkpoint too near to a lever?");
                return;
            }

            mSaveState.mTriggerState = mTriggerState;
            mSaveState.mUsable        = mUsable;
            mSaveState.mConditionChecked = mConditionChecked;

            // Check we are in the correct state, either active or inactive, to prevent some bug with intermediate states.
			if ( mLeverState == LeverTriggerState.Active )
			{
				mSaveState.mCurrentState	= LeverTriggerState.Active;
			}
			else
			{
				mSaveState.mCurrentState	= LeverTriggerState.Inactive;
			}

            mSaveState.mHasInteracted = mHasInteracted;
        }


        /// <summary>
        /// Starts the cooldown, overwriting any time left, and hides the area at once;
        /// IsDisabledAfterInteraction shows it again when time runs out.
        /// </summary>
        private void DisableAfterInteraction(float disableTime)
        {
            m_disableTimerEnabled           = true;
            m_disableTimerAfterInteraction  = disableTime;
            enteringAreaBehaviour.DisableGameObject();
        }

        /// <summary>
        /// Ticks the cooldown by Time.deltaTime on every call rather than once per frame. At zero
        /// or below it re-enables the area and returns false.
        /// </summary>
        private bool IsDisabledAfterInteraction()
        {
            if( m_disableTimerEnabled )
            {
                m_disableTimerAfterInteraction -= Time.deltaTime;
                if ( m_disableTimerAfterInteraction <= 0.0f )
                {
                    m_disableTimerEnabled = false;
                    enteringAreaBehaviour.EnableGameObject();
                }
            }
            return m_disableTimerEnabled;
        }
    }
}
