/*
 * Wraps the shared game state's init-state check in a component method that scene objects can
 * reference and call.
 */
using UnityEngine;

namespace Storybook
{
    public class GameStateCheckerUI : MonoBehaviour
    {
        //------------------------------------------------------------------
        public bool IsInitState()
        {
            return GameState.Instance.IsInitState();
        }
        //------------------------------------------------------------------
    }
}
