/*
 * Singleton that turns game-state changes into a global pause. On each change reported by
 * GameState, it checks whether the new state is a pause state, then pauses or unpauses once.
 * Pausing stops 2D physics auto-simulation, disables the PlayMaker FSMs running at that moment and
 * notifies pause listeners; unpausing reverses each step. The FSMs disabled on pause are
 * remembered so that the same set is re-enabled later.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class GamePauseManager : MonoBehaviour
    {
        public enum GamePauseManagerState {
            PAUSE,
            UNPAUSE,
        };

        /// <summary>
        /// Set by the first Awake; a later instance destroys only its own component and then
        /// throws.
        /// </summary>
        private static GamePauseManager s_instance;

        private bool m_paused = false;

        private EventPublisher<GamePauseManagerState> m_onGamePauseEventPublisher = new EventPublisher<GamePauseManagerState>(4000);

        /// <summary>
        /// Holds the FSMs disabled by the last Pause; it is empty whenever the game is not paused.
        /// </summary>
        private List<PlayMakerFSM> m_activeFSMList = new List<PlayMakerFSM>();

        public static GamePauseManager Instance
        {
            get { return s_instance; }
        }

        public bool IsPaused
        {
            get { return m_paused; }
        }

        public void SubscribeToGamePauseEvent(ListenerMethod<GamePauseManagerState> onGamePauseEvent)
        {
            // Adding a listener that is already registered is ignored, so it is not called twice
            // per event.
            if (m_onGamePauseEventPublisher.ContainsListenerMethod(onGamePauseEvent))
            {
                return;
            }

            m_onGamePauseEventPublisher.AddListenerMethod(onGamePauseEvent);
        }

        public void UnsubscribeFromGamePauseEvent(ListenerMethod<GamePauseManagerState> onGamePauseEvent)
        {
            m_onGamePauseEventPublisher.RemoveListenerMethod(onGamePauseEvent);
        }

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Destroy(this);

                throw new Exception("An instance of this singleton already exists.");
            }
            else
            {
                s_instance = this;
            }
        }

        private void Start()
        {
            GameState.Instance.SubscribeToGameChangeStateEvent(GameChangeStateEvent);
        }

        private void OnDisable()
        {
            GameState.Instance.UnsubscribeFromGameChangeStateEvent(GameChangeStateEvent);
        }

        /// <summary>
        /// The state argument is not used; IsPauseState reads GameState, which stores the new state
        /// before firing. Moving from ePauseMenu to ePauseMap stays paused and fires nothing,
        /// because Pause returns when already paused.
        /// </summary>
        private void GameChangeStateEvent(GameState.EState gameState)
        {
            if (GameState.Instance.IsPauseState())
            {
                Pause();
            }
            else
            {
                Unpause();
            }
        }

        private void Pause()
        {
            if (!m_paused)
            {
                m_paused = true;

                // Physics and FSMs are frozen before listeners hear PAUSE, and Unpause likewise
                // resumes them before listeners hear UNPAUSE.
                UpdatePhysics(GamePauseManagerState.PAUSE);

                UpdatePlaymaker(GamePauseManagerState.PAUSE);

                m_onGamePauseEventPublisher.FireEvent(GamePauseManagerState.PAUSE);
            }
        }

        private void Unpause()
        {
            if (m_paused)
            {
                m_paused = false;

                UpdatePhysics(GamePauseManagerState.UNPAUSE);

                UpdatePlaymaker(GamePauseManagerState.UNPAUSE);

                m_onGamePauseEventPublisher.FireEvent(GamePauseManagerState.UNPAUSE);
            }
        }

        private void UpdatePhysics(GamePauseManagerState state)
        {
            switch (state)
            {
                case GamePauseManagerState.PAUSE:
                    Physics2D.autoSimulation = false;
                    break;

                case GamePauseManagerState.UNPAUSE:
                    Physics2D.autoSimulation = true;
                    break;
            }
        }

        private void UpdatePlaymaker(GamePauseManagerState state)
        {
            switch (state)
            {
                case GamePauseManagerState.PAUSE:
                    // The running FSMs are copied first, so Unpause re-enables this same set even
                    // if PlayMakerFSM.FsmList changes meanwhile.
                    List<PlayMakerFSM> fsmList = PlayMakerFSM.FsmList;

                    // The list is empty here, because Unpause clears it and Pause runs only when
                    // not already paused, so this only reserves room.
                    m_activeFSMList.Capacity = fsmList.Count;

                    for (int i = 0; i < fsmList.Count; i++)
                    {
                        m_activeFSMList.Add(fsmList[i]);
                    }

                    for (int i = 0; i < m_activeFSMList.Count; i++)
                    {
                        PlayMakerFSM fsm = m_activeFSMList[i];

                        // Turning off RestartOnEnable makes re-enabling on unpause resume each FSM
                        // instead of restarting it.
                        fsm.Fsm.RestartOnEnable = false;
                        fsm.enabled = false;
                    }
                    break;

                case GamePauseManagerState.UNPAUSE:
                    for (int i = 0; i < m_activeFSMList.Count; i++)
                    {
                        m_activeFSMList[i].enabled = true;
                    }

                    // Clearing leaves the list empty for the next Pause.
                    m_activeFSMList.Clear();
                    break;
            }
        }
    }
}
