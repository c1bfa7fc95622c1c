/*
 * Asks the GameState singleton to switch to its in-game cutscene pause state once on entry, then
 * finishes the action immediately.
 */
using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/GameState")]
    [Tooltip("Set the GameState to the state ePauseInGameCutscene.")]
    public class SetPauseInGameCutsceneState : FsmStateAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            GameState.Instance.SetPauseInGameCutsceneState();
            Finish();
        }
    }
}
