/*
 * Sets the BrigadeInputManager singleton's InteractionDisabled flag from interactionDisabled once
 * on entry, then finishes. When no instance exists nothing changes, but the action still finishes.
 */
using UnityEngine;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Brigade")]
    [Tooltip("Set the state (enabled/disabled) of the BrigadeInputManager.")]
    public class SetBrigadeInputManagerInteractionState : FsmStateAction
    {
        [RequiredField]
        public FsmBool interactionDisabled;

        public override void Reset()
        {
            base.Reset();

            interactionDisabled = false;
        }

        public override void OnEnter()
        {
            base.OnEnter();

            // The singleton is fetched again on each entry rather than cached.
            BrigadeInputManager brigadeInputManager = BrigadeInputManager.Instance;
            if(null != brigadeInputManager)
            {
                brigadeInputManager.InteractionDisabled = interactionDisabled.Value;
            }

            Finish();
        }
    }
}
