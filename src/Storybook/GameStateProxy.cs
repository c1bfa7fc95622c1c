/*
 * Component that forwards State and a subset of the state queries and setters to
 * GameState.Instance. It looks up the singleton on every call, so that singleton must exist
 * whenever a member is used.
 */
using UnityEngine;

namespace Storybook
{
    public class GameStateProxy : MonoBehaviour
    {
        public GameState.EState State
        {
            // The setter schedules the change, as GameState does, so the getter returns the old
            // state until GameState's LateUpdate.
            get { return GameState.Instance.State; }
            set { GameState.Instance.State = value; }
        }

        public bool IsInitState()                   { return GameState.Instance.IsInitState(); }
        public bool IsMenuState()                   { return GameState.Instance.IsMenuState(); }
        public bool IsLoadingState()                { return GameState.Instance.IsLoadingState(); }
        public bool IsGameState()                   { return GameState.Instance.IsGameState(); }
        public bool IsPauseMenuState()              { return GameState.Instance.IsPauseMenuState(); }
        public bool IsPauseMapState()               { return GameState.Instance.IsPauseMapState(); }
        /// <summary>
        /// True for any of the six pause states, not just the pause menu.
        /// </summary>
        public bool IsPauseState()                  { return GameState.Instance.IsPauseState(); }
        public bool IsGameExitState()               { return GameState.Instance.IsGameExitState(); }
        public void SetInitState()                  { GameState.Instance.SetInitState(); }
        public void SetMenuState()                  { GameState.Instance.SetMenuState(); }
        public void SetLoadingState()               { GameState.Instance.SetLoadingState(); }
        public void SetGameState()                  { GameState.Instance.SetGameState(); }
        public void SetPauseMenuState()             { GameState.Instance.SetPauseMenuState(); }
        public void SetPauseMapState()              { GameState.Instance.SetPauseMapState(); }
        public void SetGameExitState()              { GameState.Instance.SetGameExitState(); }
    }
}
