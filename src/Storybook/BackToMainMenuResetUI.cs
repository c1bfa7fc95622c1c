/*
 * Clears per-run progress whenever the game returns to the main menu. While the component is
 * enabled it listens for game state changes. On the menu state it resets the map and item-status
 * trackers along with their saved state, and puts the in-game credits back to the REAL type.
 */
using UnityEngine;
namespace Storybook
{
    public class BackToMainMenuResetUI : MonoBehaviour
    {
        //-----------------------------------------------------
        private void OnEnable()
        {
            // Subscribing here and unsubscribing in OnDisable keep the two paired, so a disabled
            // object is not left registered with the shared game state.
            GameState.Instance.SubscribeToGameChangeStateEvent(OnGameStateChanged);
        }
        //-----------------------------------------------------
        private void OnDisable()
        {
            GameState.Instance.UnsubscribeFromGameChangeStateEvent(OnGameStateChanged);
        }
        //-----------------------------------------------------
        private void OnGameStateChanged(GameState.EState gameState)
        {
            // Only the menu state triggers the reset; every other state change is ignored.
            if(gameState == GameState.EState.eMenu)
            {
                MapInfoCollector.Instance.Reset();
                MapInfoCollector.Instance.ResetSavedState();
                ItemsStatusChangeListenerSystem.Instance.Reset();
                ItemsStatusChangeListenerSystem.Instance.ResetSavedState();
                GameDB.Instance.inGameCredits.InGameCreditsType = InGameCreditsType.REAL;
            }
        }
        //-----------------------------------------------------      
    }
}
