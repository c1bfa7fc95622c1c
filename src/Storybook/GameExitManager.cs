/*
 * Loads the main menu scene asynchronously when the game state changes to eGameExit, and listens
 * only while this component is enabled.
 */
using UnityEngine;

namespace Storybook
{
    public class GameExitManager : MonoBehaviour
    {
        private void OnEnable()
        {
            GameState.Instance.SubscribeToGameChangeStateEvent(OnGameStateChanged);
        }

        private void OnDisable()
        {
            GameState.Instance.UnsubscribeFromGameChangeStateEvent(OnGameStateChanged);
        }

        private void OnGameStateChanged(GameState.EState gameState)
        {
            // Any other state change is ignored.
            if (gameState == GameState.EState.eGameExit)
            {
                var levelSystem = LevelSystem.Instance;
                levelSystem.SceneToLoad = "MainMenu";
                levelSystem.DoLoadAsync();
            }
        }
    }
}
