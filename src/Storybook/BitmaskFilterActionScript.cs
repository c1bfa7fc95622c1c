/*
 * A PlayMaker action that reads two float FSM variables as integer bitmasks on state entry and
 * asks BitMaskUtil.IsFullyFiltered whether the first is fully filtered by the second. It sends the
 * success or failure event accordingly and then finishes in the same frame, so the state never
 * waits.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using TooltipAttribute = HutongGames.PlayMaker.TooltipAttribute;

namespace Storybook {
    [ActionCategory("PrileRel/Utilities")]
    public class BitmaskFilterActionScript : FsmStateAction {
        [RequiredField]
        [Tooltip("BitMask to filter")]
        public FsmFloat bitmaskToFilter;
        [RequiredField]
        [Tooltip("Filter BitMask")]
        public FsmFloat filterBitmask;

        [Tooltip("Event if the mask is fully filtered")]
        public FsmEvent OnFilterSucceed;
        [Tooltip("Event if the mask is not fully filtered")]
        public FsmEvent OnFilterFail;

        public override void OnEnter() {
            base.OnEnter();
            int firstMaskInt = (int) bitmaskToFilter.Value;
            BitMask firstBitmask = (BitMask) firstMaskInt;
            int secondMaskInt = (int) filterBitmask.Value;
            BitMask secondBitmask = (BitMask) secondMaskInt;
            if (BitMaskUtil.IsFullyFiltered(firstBitmask, secondBitmask)) {
                // An unassigned event is skipped, so the state just finishes without a transition.
                if (OnFilterSucceed != null) {
                    Fsm.Event(OnFilterSucceed);
                }
            } else {
                if (OnFilterFail != null) {
                    Fsm.Event(OnFilterFail);
                }
            }

            // Finishing runs whether or not an event was sent.
            Finish();
        }
    }
}
