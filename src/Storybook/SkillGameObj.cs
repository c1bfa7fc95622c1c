/*
 * Runs a press-to-fill skill game: StartGame sets the level to startLevel and enables the
 * component, each SkillGameInteraction adds to the level, and FixedUpdate drains it along the
 * depletionUnitPerSec curve and counts down the optional timer. Reaching fullLevel wins, which
 * activates the game event observer, marks the savable object modified and fires the linked
 * trigger; dropping to zero or running out of time fails. The enabled flag doubles as the running
 * switch, and OnEnable and OnDisable forward it to subscribers and the pause handler. Only the won
 * flag is saved, and restoring always ends in either won or failed with the HUD hidden.
 */
using System.Linq;
using UnityEngine;
using Storybook.Triggers;
using System;

namespace Storybook
{
    public class SkillGameObj : MonoBehaviour
    {
        /*
         * Interface
         */
        public delegate void OnSkillGameEnabled();
        public delegate void OnSkillGameDisabled();

        public void SubscribeToSkillGameEvent(OnSkillGameEnabled onSkillGameEnabled, OnSkillGameDisabled onSkillGameDisabled)
        {
            // Contains compares delegates by target and method, so subscribing the same handler
            // twice adds it only once.
            if (m_onSkillGameEnabled == null || !m_onSkillGameEnabled.GetInvocationList().Contains(onSkillGameEnabled))
            {
                m_onSkillGameEnabled += onSkillGameEnabled;
            }

            if (m_onSkillGameDisabled == null || !m_onSkillGameDisabled.GetInvocationList().Contains(onSkillGameDisabled))
            {
                m_onSkillGameDisabled += onSkillGameDisabled;
            }
        }

        public void UnsubscribeFromSkillGameEvent(OnSkillGameEnabled onSkillGameEnabled, OnSkillGameDisabled onSkillGameDisabled)
        {
            if (m_onSkillGameEnabled != null)
            {
                m_onSkillGameEnabled -= onSkillGameEnabled;
            }

            if (m_onSkillGameDisabled != null)
            {
                m_onSkillGameDisabled -= onSkillGameDisabled;
            }
        }

        public void StartGame(Collider2D playingCollider)
        {
            m_playingCollider = playingCollider;

            m_gameFailed = false;
            m_gameWon = false;

            m_level = startLevel;
            // The timer always starts from gameDuration; with the default -1 it is negative but
            // causes no failure, since FixedUpdate only checks it when gameDuration is above zero.
            m_timer = gameDuration;

            skillGameHUD.Show();

            // Enable the levels handling
            enabled = true;
        }

        public float GetFillPercentage()
        {
            // For example level 35 with fullLevel 100 gives 0.35; results outside 0 to 1 are
            // clamped.
            return Mathf.Clamp01(m_level / fullLevel);
        }

        public float GetRemainingTimePercentage()
        {
            // Without a duration the timer gauge reads 0.
            return gameDuration <= 0 ? 0.0f : Mathf.Clamp01(m_timer / gameDuration);
        }

        public void SkillGameInteraction()
        {
            // m_filteredFrameRate is a smoothed frame time, so the gain is about
            // unitFillPerInteraction scaled by this frame's length against the average: with 5
            // units, a 0.02 s average and a 0.03 s frame the level rises by 7.5.
            m_level += unitFillPerInteraction / m_filteredFrameRate * Time.deltaTime;

            // The win check runs here, right after the increase, not in FixedUpdate.
            if (m_level >= fullLevel)
            {
                SetGameWon();

                gameEventObserver.Activate();

                if (savableObject != null)
                {
                    savableObject.SetObjectModified();
                }

                if (linkedTrigger != null)
                {
                    // The trigger is reset, given the collider stored by StartGame as an entering
                    // collider and updated at once, all within this call.
                    linkedTrigger.ResetTrigger();
                    linkedTrigger.OnTriggerEnter2D(m_playingCollider);
                    linkedTrigger.Update();
                }
            }
        }

        public bool IsGameWon()
        {
            return m_gameWon;
        }

        public bool IsGameFailed()
        {
            return m_gameFailed;
        }

        public bool IsPlaying()
        {
            return m_isPlaying;
        }

        public void EndSkillGame()
        {
            // Stops without touching the won and failed flags, unlike SetGameWon and
            // SetGameFailed.
            m_isPlaying = false;

            enabled = false;

            skillGameHUD.Hide();
        }

        private void SetOff()
        {
            SetGameFailed();
        }

        private void Start()
        {
            m_isPlaying = false;

            gameEventObserver.SetOnCheckpointActivated(SaveState);
            gameEventObserver.SetOnCheckpointRespawn(RestoreState);
            gameEventObserver.SetOnQuickRespawnActivated(SaveState);
            gameEventObserver.SetOnQuickRespawnRespawn(RestoreState);

            gameEventObserver.Deactivate();

            // Disabling here also runs OnDisable, so subscribers get one disabled notification at
            // startup.
            enabled = false;

            if (savableObject != null)
            {
                // SaveSkillGameState serves as both callbacks, and SAVE_ON_CHANGES pairs with the
                // SetObjectModified call on a win.
                m_saveState = savableObject.InitAndRetrieveSavableData(
                    m_saveState,
                    (SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig).GetCheckpointSectionId(),
                    SaveSkillGameState, SaveSkillGameState,
                    SavableObject.SaveMode.SAVE_ON_CHANGES) as SkillObjSaveState;

                // Restores with no respawner, which ends in SetGameWon or SetGameFailed and so
                // hides the HUD.
                RestoreState(null);
            }
        }

        private void OnEnable()
        {
            m_pausableObject.SubscribeToGamePauseEvent(null);

            if (m_onSkillGameEnabled != null)
            {
                m_onSkillGameEnabled.Invoke();
            }
        }

        private void OnDisable()
        {
            m_pausableObject.UnsubscribeFromGamePauseEvent();

            if (m_onSkillGameDisabled != null)
            {
                m_onSkillGameDisabled.Invoke();
            }
        }

        private void Update()
        {
            // The -1 start value marks no sample yet, so the first frame time seeds the filter;
            // afterwards each frame weighs 10 percent, e.g. 0.9 × 0.02 + 0.1 × 0.03 = 0.021.
            if (m_filteredFrameRate < 0)
            {
                m_filteredFrameRate = Time.deltaTime;
            }
            else
            {
                // Lowpass filter
                m_filteredFrameRate = 0.9f * m_filteredFrameRate + 0.1f * Time.deltaTime;
            }
        }

        private void FixedUpdate()
        {
            // A paused game neither drains the level nor runs the timer.
            if (m_pausableObject.IsPaused)
            {
                return;
            }

            // Draining happens only strictly between empty and full, so IsPlaying stays false
            // until the first fixed step after StartGame; with a curve value of 10 at fill 0.5 and
            // a 0.02 s step, the level falls by 0.2.
            if (m_level > 0.0f && m_level < fullLevel)
            {
                m_isPlaying = true;
                float fillPercentage = GetFillPercentage();
                float speedUnitPerSec = depletionUnitPerSec.Evaluate(fillPercentage);
                m_level -= speedUnitPerSec * Time.fixedDeltaTime;
            }

            // The timer counts down on every step, even when no duration is set.
            m_timer -= Time.fixedDeltaTime;

            if (m_level <= 0.0f || (gameDuration > 0.0f && m_timer <= 0.0f))
            {
                SetGameFailed();
            }
        }

        private void SetGameFailed()
        {
            m_isPlaying = false;
            m_gameFailed = true;
            m_gameWon = false;

            enabled = false;

            skillGameHUD.Hide();

            // Failing shows specialAreaIcon and winning hides it.
            specialAreaIcon.gameObject.SetActive(true);
        }

        private void SetGameWon()
        {
            m_isPlaying = false;
            m_gameWon = true;
            m_gameFailed = false;

            enabled = false;

            skillGameHUD.Hide();

            specialAreaIcon.gameObject.SetActive(false);
        }

        private void SaveState(ObjectId respawnerId)
        {
            SaveSkillGameState();
        }

        private void RestoreState(ObjectId respawnerId)
        {
            m_isPlaying = false;

            if (m_saveState.gameWon)
            {
                SetGameWon();
            }
            else
            {
                SetGameFailed();
            }
        }

        private void SaveSkillGameState()
        {
            // Only gameWon is persisted; level and timer are not.
            m_saveState.gameWon = m_gameWon;

            gameEventObserver.Deactivate();
        }

        private OnSkillGameEnabled m_onSkillGameEnabled;
        private OnSkillGameDisabled m_onSkillGameDisabled;

        // Game logic parameters
        [Header("Game logic parameters")]
        [Tooltip("Max level of unit")]
        public float fullLevel = 100.0f;
        [Tooltip("Number of unit when the game starts")]
        public float startLevel = 50.0f;
        [Tooltip("Number of unit that an interaction will add")]
        public float unitFillPerInteraction = 5.0f;
        [Tooltip("If greater than zero it is the maximum time allowed to complete the game")]
        public float gameDuration = -1.0f;
        [Tooltip("Curve of the depletion unit per second in fuction of the fill percentage")]
        public AnimationCurve depletionUnitPerSec;

        // HUD
        [Header("HUD")]
        public SkillGameHUD skillGameHUD;
        public SpecialAreaIcon specialAreaIcon;

        //Filtered frame rate
        private float m_filteredFrameRate = -1.0f;

        // Generic
        [Header("Generic")]
        [Tooltip("The linked trigger: if the game will succeed then the \"on enter event\" will be called on this trigger")]
        public HiddenTrigger linkedTrigger;
        public GameEventObserver gameEventObserver;

        [Tooltip("Use the save the state of this object: delete or remove the flag to disable the save")]
        public SavableObject savableObject;

        [Serializable]
        public class SkillObjSaveState : SavableData
        {
            public bool gameWon;
        }
        private SkillObjSaveState m_saveState = new SkillObjSaveState();

        private Collider2D m_playingCollider;
        private bool m_gameFailed = false;
        private bool m_isPlaying = false;
        private bool m_gameWon = false;
        private float m_level = 0.0f;
        private float m_timer = 0.0f;

        /// <summary>
        /// Subscribed to pause events in OnEnable and unsubscribed in OnDisable; FixedUpdate reads
        /// its IsPaused.
        /// </summary>
        private PausableObject m_pausableObject = new PausableObject();
    }
}
