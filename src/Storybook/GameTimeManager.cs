/*
 * Singleton clock with two counters advanced in FixedUpdate. Game time stops while the game is
 * paused. Play-session time runs except in the background and device-disconnected pauses, and it
 * is saved and restored through a savable object. During a pause, Time.timeScale is forced to 1
 * and the earlier value is restored afterwards.
 */
using UnityEngine;

namespace Storybook
{
    public class GameTimeManager : MonoBehaviour
    {
        [System.Serializable]
        public class GameTimeManagerSaveState : SavableData
        {
            /// <summary>
            /// Persisted form of m_playsessionTime; PrepareSaveState fills it and RestoreState
            /// reads it.
            /// </summary>
            public float playsessionTime;
        }

        public SavableObject savableObject;

        private static GameTimeManager s_instance;
        private GameState m_gameState;
        private float m_time;
        private float m_playsessionTime;
        private PausableObject m_pausableObject = new PausableObject();
        private ListenerMethod m_onEventPauseMethod;
        
        private GameTimeManagerSaveState m_gameTimeManagerSaveState = new GameTimeManagerSaveState();

        /// <summary>
        /// Time scale saved on pause; it starts at 1, so an UNPAUSE with no prior PAUSE restores
        /// normal speed.
        /// </summary>
        private float m_timeScaleBeforePause = 1.0f;

        /// <summary>
        /// Game time manager equivalent of Unity's UnityEngine.Time.time.
        /// </summary>
        public static float Time
        {
            get
            {
                if (Instance != null)
                    return Instance.GetTime();
                return UnityEngine.Time.time;
            }
        }

        public static GameTimeManager Instance
        {
            get { return s_instance; }
        }

        public float GetTime()
        {
            return m_time;
        }

        public float GetPlaySessionTime()
        {
            return m_playsessionTime;
        }

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Destroy(this);

                // Destroy removes only this duplicate component, and the throw ends Awake before
                // its listener is created.
                throw new System.Exception("An instance of this singleton already exists.");
            }
            else
            {
                s_instance = this;
            }

            // Created here so that OnEnable, which runs before Start, registers it.
            m_onEventPauseMethod = new ListenerMethod(OnEventPause);
        }

        private void Start()
        {

            if (savableObject != null)
            {
                var saveGameDataConfig = SaveSystem.Instance.SaveGameDataConfig as StorybookSaveGameDataConfig;
                // The save data is retrieved for the current checkpoint section id, with
                // PrepareSaveState passed to copy the live play-session time into it.
                var checkpointIndex = saveGameDataConfig.GetCheckpointSectionId();

                m_gameTimeManagerSaveState = savableObject.InitAndRetrieveSavableData(m_gameTimeManagerSaveState, checkpointIndex, PrepareSaveState, null, SavableObject.SaveMode.SAVE_ALWAYS) as GameTimeManagerSaveState;
            }

            // Without a savableObject, this restores from a fresh save state, so play-session time
            // starts at zero.
            RestoreState();

            m_gameState = GameState.Instance;
        }

        private void OnEnable()
        {
            m_pausableObject.SubscribeToGamePauseEvent(m_onEventPauseMethod);
        }

        private void OnDestroy()
        {
            m_pausableObject.UnsubscribeFromGamePauseEvent();
        }

        private void FixedUpdate()
        {
            // Both counters add fixedDeltaTime per step; for example, 50 steps of 0.02 s add 1 s.
            if (m_gameState.State != GameState.EState.ePauseBackground && m_gameState.State != GameState.EState.ePauseDeviceDisconnected)
                m_playsessionTime += UnityEngine.Time.fixedDeltaTime;
            // Game time stops while paused even though play-session time keeps counting.
            if (m_pausableObject.IsPaused)
                return;
            m_time += UnityEngine.Time.fixedDeltaTime;
        }
        
        private void OnEventPause()
        {
            if (m_pausableObject.IsPaused)
            {
                // Forcing timeScale to 1 keeps FixedUpdate running at normal speed during a pause,
                // so play-session time still advances; a scale of 0.5 is saved and put back on
                // unpause.
                m_timeScaleBeforePause = UnityEngine.Time.timeScale;
                UnityEngine.Time.timeScale = 1.0f;
            }
            else
            {
                UnityEngine.Time.timeScale = m_timeScaleBeforePause;
            }
        }

        private void PrepareSaveState()
        {
            m_gameTimeManagerSaveState.playsessionTime = m_playsessionTime;
        }
        
        private void RestoreState()
        {
            m_playsessionTime = m_gameTimeManagerSaveState.playsessionTime;
        }
    }
}
