/*
 * Singleton that holds the current game state and announces changes. Callers only schedule a next
 * state; LateUpdate applies it and fires the change event to every subscriber. Reads through State
 * and the Is… queries see the applied state, so a change scheduled during a frame shows only after
 * that frame's LateUpdate. The first instance survives scene loads, and later instances destroy
 * their GameObject.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Storybook
{
    public class GameState : MonoBehaviour
    {
        /// <summary>
        /// Bit flags: each state is one bit, and ePause is the union of the six pause bits,
        /// 16|32|64|128|512|1024 = 1776. eGameExit uses bit 8, which lies outside that mask.
        /// </summary>
        public enum EState
        {
            eInit                    = 1 << 0,
            eMenu                    = 1 << 1,
            eLoading                 = 1 << 2,
            eGame                    = 1 << 3,
            ePauseMenu               = 1 << 4,
            ePauseMap                = 1 << 5,
            ePauseBackground         = 1 << 6,
            ePauseDeviceDisconnected = 1 << 7,
            ePauseInGameCredits      = 1 << 9,
            ePauseInGameCutscene     = 1 << 10,

            ePause = (ePauseMenu | ePauseMap | ePauseBackground | ePauseDeviceDisconnected | ePauseInGameCredits | ePauseInGameCutscene),

            eGameExit = 1 << 8,
        };

        private static GameState    s_instance = null;

        public delegate void GameChangeStateEvent(EState gameState);
        /// <summary>
        /// The event is private, so subscribing goes through the methods below, which skip
        /// duplicates.
        /// </summary>
        private event GameChangeStateEvent m_gameChangeStateEvent;

        private EState  m_state = EState.eInit;
        /// <summary>
        /// Serialized, so the pending state can be set in the inspector; LateUpdate copies it into
        /// m_state when the two differ.
        /// </summary>
        [SerializeField]
        private EState  m_nextState = EState.eInit;

        public static GameState Instance
        {
            get { return s_instance; }
        }

        public void SubscribeToGameChangeStateEvent(GameChangeStateEvent gameChangeStateEvent)
        {
            // GetInvocationList is read only when a handler exists, and a handler already in the
            // list is not added again.
            if (m_gameChangeStateEvent != null && m_gameChangeStateEvent.GetInvocationList().Contains(gameChangeStateEvent))
            {
                return;
            }

            m_gameChangeStateEvent += gameChangeStateEvent;
        }

        public void UnsubscribeFromGameChangeStateEvent(GameChangeStateEvent gameChangeStateEvent)
        {
            if (m_gameChangeStateEvent == null)
            {
                return;
            }

            m_gameChangeStateEvent -= gameChangeStateEvent;
        }

        public EState State
        {
            get { return m_state; }
            // Setting only schedules the change: right after State = eGame from eMenu, the getter
            // still returns eMenu until LateUpdate.
            set { m_nextState = value; }
        }

        public bool IsInitState()                   { return (m_state & EState.eInit) == EState.eInit; }
        public bool IsMenuState()                   { return (m_state & EState.eMenu) == EState.eMenu; }
        public bool IsLoadingState()                { return (m_state & EState.eLoading) == EState.eLoading; }
        public bool IsGameState()                   { return (m_state & EState.eGame) == EState.eGame; }
        public bool IsPauseMenuState()              { return (m_state & EState.ePauseMenu) == EState.ePauseMenu; }
        public bool IsPauseMapState()               { return (m_state & EState.ePauseMap) == EState.ePauseMap; }
        public bool IsPauseBackgroundState()        { return (m_state & EState.ePauseBackground) == EState.ePauseBackground; }
        public bool IsPauseInGameCreditsState()     { return (m_state & EState.ePauseInGameCredits) == EState.ePauseInGameCredits; }
        public bool IsPauseInGameCutsceneState()    { return (m_state & EState.ePauseInGameCutscene) == EState.ePauseInGameCutscene; }
        /// <summary>
        /// This is a mask test: ePauseMap is 32 and 32 &amp; 1776 is nonzero, so any of the six
        /// pause states counts as paused, while eGameExit (256) does not.
        /// </summary>
        public bool IsPauseState()                  { return (m_state & EState.ePause) != 0; }
        public bool IsGameExitState()               { return (m_state & EState.eGameExit) != 0; }
        /// <summary>
        /// Like the State setter, these only set the pending state; several calls in one frame
        /// leave the last one pending.
        /// </summary>
        public void SetInitState()                  { m_nextState = EState.eInit; }
        public void SetMenuState()                  { m_nextState = EState.eMenu; }
        public void SetLoadingState()               { m_nextState = EState.eLoading; }
        public void SetGameState()                  { m_nextState = EState.eGame; }
        public void SetPauseMenuState()             { m_nextState = EState.ePauseMenu; }
        public void SetPauseMapState()              { m_nextState = EState.ePauseMap; }
        public void SetPauseBackgroundState()       { m_nextState = EState.ePauseBackground; }
        public void SetPauseInGameCreditsState()    { m_nextState = EState.ePauseInGameCredits; }
        public void SetPauseInGameCutsceneState()   { m_nextState = EState.ePauseInGameCutscene; }
        public void SetPauseDeviceDisconnectedState() { m_nextState = EState.ePauseDeviceDisconnected; }
        public void SetGameExitState()              { m_nextState = EState.eGameExit; }

        private void Awake()
        {
            if (s_instance == null)
            {
                if (Application.isPlaying)
                {
                    // DontDestroyOnLoad is called only in play mode.
                    DontDestroyOnLoad(gameObject);
                }

                s_instance = this;
            }
            else if (s_instance != this)
            {
                Destroy(gameObject);
            }
        }

        private void LateUpdate()
        {
            if (m_state != m_nextState)
            {
                // m_state is updated before the event fires, so handlers that read
                // GameState.Instance see the new state. Setting the pending value back to the
                // current state before LateUpdate cancels the change, and no event fires.
                m_state = m_nextState;

                if (m_gameChangeStateEvent != null)
                {
                    m_gameChangeStateEvent(m_state);
                }
            }
        }
    }
}
