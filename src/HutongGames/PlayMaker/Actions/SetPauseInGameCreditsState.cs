/*
 * Asks the GameState singleton to switch to its in-game credits pause state once on entry, then
 * finishes the action immediately.
 */
using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/GameState")]
    [Tooltip("Set the GameState to the state ePauseInGameCredits.")]
    public class SetPauseInGameCreditsState : FsmStateAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            GameState.Instance.SetPauseInGameCreditsState();
            Finish();
        }
    }
}
