/*
 * A base component for bullet-firing traps that run a randomized timing cycle while enabled.
 * Enabling the component draws a start delay, an overall duration and a firing time. Update then
 * counts these down, inserts random pauses between bursts, and calls the virtual Fire at a random
 * frequency. Update does this only once level loading has completed and the game is not paused.
 * Trigger enter and exit toggle the component. The enabled flag is stored in FiringTrapSaveState
 * through SavableObject and re-applied on checkpoint or quick respawn, and GameObserver is active
 * only while the live flag differs from the saved one.
 */
using Storybook;
using Storybook.BulletSystem;
using Storybook.BulletSystem.FireParams;
using Storybook.Triggers.Base;
using Storybook.Utils;
using System;
using UnityEngine;

namespace Storybook
{
    public class FiringTrap : TriggerListener, IRestorableObject
    {
        #region Shared Public properties
        /// <summary>
        /// The initial enabled state, applied in Start before any saved state overrides it.
        /// </summary>
        public bool Activate = false;

        public ObjectId BulletId = new ObjectId("BulletId", ObjectId.Usage.Animator);

        /// <summary>
        /// Each Min/Max pair is a range for UnityEngine.Random.Range; a drawn value of zero or
        /// below turns off that timer. For example, Duration -1/-1 means the trap never switches
        /// itself off, and Firing -1/-1 means it fires continuously without pauses.
        /// </summary>
        public float DurationMin = -1;
        public float DurationMax = -1;

        public float FrequencyMin = -1;
        public float FrequencyMax = -1;

        public float FiringMin = -1;
        public float FiringMax = -1;

        public float PauseMin = -1;
        public float PauseMax = -1;

        public float StartDelayMin = -1;
        public float StartDelayMax = -1;

        public GameEventObserver GameObserver;
        public SavableObject savableObject;
        #endregion

        #region property
        /// <summary>
        /// Assigned from the BulletSystem singleton in Start; subclasses use it in Fire.
        /// </summary>
        protected Storybook.BulletSystem.BulletSystem m_bulletSystem;
        #endregion

        #region SHARED private properties
        private float m_duration = -1;
        private float m_firingTime = -1;
        private float m_pauseTime = -1;
        private float m_startDelay = -1;
        private float m_fireInterval = -1;
        /// <summary>
        /// Set by LoadCallback; until then Update does nothing.
        /// </summary>
        private bool m_loadComplete = false;

        private FiringTrapSaveState m_firingTrapSaveState = new FiringTrapSaveState();
        private PausableObject m_pausableObject = new PausableObject();
        #endregion

        #region virtual methods
        /// <summary>
        /// Returns null here; subclasses return their own fire parameters.
        /// </summary>
        public virtual BaseFireParams GetParams()
        {
            return null;
        }
        #endregion

        #region MonoBehaviour methods
        /// <summary>
        /// Save and restore are hooked to both checkpoint and quick-respawn events, and firing
        /// waits for the level-load notification.
        /// </summary>
        void Awake()
        {
            GameObserver.SetOnCheckpointActivated(SaveState);
            GameObserver.SetOnCheckpointRespawn(RestoreState);
            GameObserver.SetOnQuickRespawnActivated(SaveState);
            GameObserver.SetOnQuickRespawnRespawn(RestoreState);

            LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
        }

        void Start()
        {
            m_bulletSystem = BulletSystem.BulletSystem.Instance;

            // Turning enabled from false to true makes Unity call OnEnable, which starts a fresh
            // timing cycle.
            SetEnabled(Activate);

            //Saving system
            if (savableObject != null)
            {
                StorybookSaveGameDataConfig saveSystemConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;

                // Both callbacks save the current enabled flag; the result is cast back with as.
                m_firingTrapSaveState = savableObject.InitAndRetrieveSavableData(
                    m_firingTrapSaveState, saveSystemConfig.GetCheckpointSectionId(),
                    () => SaveFiringTrapState(),
                    () => SaveFiringTrapState(),
                    SavableObject.SaveMode.SAVE_ON_CHANGES
                    ) as FiringTrapSaveState;

                // Applies the saved enabled flag, which takes precedence over Activate.
                RestoreState(null);
            }

            // Runs after the restore, so the observer is left inactive even if SetEnabled
            // activated it.
            GameObserver.Deactivate();
        }

        void Update()
        {
            if (!m_loadComplete || m_pausableObject.IsPaused)
            {
                return;
            }

            // Update of trap switch time 
            if (m_startDelay > 0)
            {
                m_startDelay -= Time.deltaTime;
                return;
            }

            // Duration runs alongside the firing and pauses; when it expires the component
            // disables itself. Only a later re-enable starts a new cycle, through OnEnable.
            if (m_duration > 0)
            {
                m_duration -= Time.deltaTime;
                if (m_duration <= 0)
                {
                    SetEnabled(false);
                    return;
                }
            }

            if (m_pauseTime > 0)
            {
                m_pauseTime -= Time.deltaTime;
                return;
            }

            // When a burst ends, a pause and the next burst length are drawn. For example, with
            // Firing 2 and Pause 1: fire for 2 s, idle for 1 s, then fire again.
            if (m_firingTime > 0)
            {
                m_firingTime -= Time.deltaTime;
                if (m_firingTime <= 0)
                {
                    SetRandPauseTime();
                    SetRandFiringTime();
                    return;
                }
            }

            //Firing...
            m_fireInterval -= Time.deltaTime;
            if (m_fireInterval <= 0)
            {
                SetRandFrequency();
                Fire();
            }
        }

        void OnEnable()
        {
            // Every enable restarts the cycle from a new random start delay. The pause
            // subscription is paired with the unsubscribe in OnDisable.
            PrepareNewCycle();
            m_pausableObject.SubscribeToGamePauseEvent(null);
        }

        void OnDisable()
        {
            m_pausableObject.UnsubscribeFromGamePauseEvent();
        }

        void OnDestroy()
        {
            // Also unsubscribes here in case the object is destroyed before loading completes.
            LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
        }
        #endregion

        #region Trap Activation
        public void Activation()
        {
            SetEnabled(true);
        }

        public void Deactivation()
        {
            SetEnabled(false);
        }

        /// <summary>
        /// Enter and exit both toggle the component. A trap that starts disabled is therefore
        /// enabled on entry and disabled again on exit.
        /// </summary>
        public override void OnEnter(Trigger origin, GameObject target)
        {
            if (enabled)
            {
                Deactivation();
            }
            else
            {
                Activation();
            }
        }

        public override void OnStay(Trigger origin, GameObject target)
        {
        }

        public override void OnExit(Trigger origin, GameObject target)
        {
            if (enabled)
            {
                Deactivation();
            }
            else
            {
                Activation();
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// UpdateSaveObjectsState runs even when the flag did not change, so the observer and the
        /// save mark are always resynchronised.
        /// </summary>
        private void SetEnabled(bool enabled)
        {
            if (this.enabled != enabled)
            {
                this.enabled = enabled;
            }

            UpdateSaveObjectsState();
        }

        private void UpdateSaveObjectsState()
        {
            // A live flag that differs from the saved one activates the observer and marks the
            // object modified so the next save records it. A matching flag deactivates the
            // observer and marks it saved.
            if (m_firingTrapSaveState.enabled != this.enabled)
            {
                GameObserver.Activate();
                if (savableObject != null)
                {
                    savableObject.SetObjectModified();
                }
            }
            else
            {
                GameObserver.Deactivate();
                if (savableObject != null)
                {
                    savableObject.SetObjectSaved();
                }
            }
        }

        private void PrepareNewCycle()
        {
            SetRandStartDelay();
            SetRandDuration();
            SetRandFiringTime();

            // Clearing the pause and the interval makes a re-enabled trap start with no pause and
            // an immediate shot.
            m_fireInterval = -1;
            m_pauseTime = -1;
        }

        private void SetRandDuration()
        {
            m_duration = UnityEngine.Random.Range(DurationMin, DurationMax);
        }

        private void SetRandFrequency()
        {
            float f = UnityEngine.Random.Range(FrequencyMin, FrequencyMax);
            m_fireInterval = -1;

            if (f > 0)
            {
                m_fireInterval = (1f / f);
            }
        }

        private void SetRandFiringTime()
        {
            m_firingTime = UnityEngine.Random.Range(FiringMin, FiringMax);
        }

        private void SetRandPauseTime()
        {
            m_pauseTime = UnityEngine.Random.Range(PauseMin, PauseMax);
        }

        private void SetRandStartDelay()
        {
            m_startDelay = UnityEngine.Random.Range(StartDelayMin, StartDelayMax);
        }
        #endregion

        #region Virtual firing methods
        protected virtual void Fire() { }
        #endregion

        #region Save Methods
        /// <summary>
        /// Once the saved flag equals the live one, nothing is pending, so the observer is
        /// deactivated.
        /// </summary>
        private void SaveFiringTrapState()
        {
            m_firingTrapSaveState.enabled = this.enabled;
            GameObserver.Deactivate();
        }

        [Serializable]
        public class FiringTrapSaveState : SavableData
        {
            public bool enabled;
        }

        public void SaveState(ObjectId respawnerId)
        {
            SaveFiringTrapState();
        }

        /// <summary>
        /// respawnerId is ignored; only the saved enabled flag is applied.
        /// </summary>
        public void RestoreState(ObjectId respawnerId)
        {
            if (m_firingTrapSaveState.enabled)
            {
                Activation();
            }
            else
            {
                Deactivation();
            }
        }

        public void LoadCallback()
        {
            m_loadComplete = true;
            // The callback removes itself after the first load notification.
            LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
        }
        #endregion Save Methods
    }
}
