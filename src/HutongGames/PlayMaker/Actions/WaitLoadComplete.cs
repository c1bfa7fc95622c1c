/*
 * Holds the state until LevelSystem reports load complete. OnEnter subscribes a callback that
 * unsubscribes itself and then finishes, so each entry reacts to one notification.
 */
using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{    
    [ActionCategory("DTales/LevelSystem")]
    [Tooltip("Wait for the LoadComplete callback to proceed.")]
    public class WaitLoadComplete : FsmStateAction
    {
        public override void OnEnter()
        {
            base.OnEnter();
            LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
        }

        private void LoadCallback()
        {
            LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
            Finish();
        }
    }
}
