// Sends Events based on whether Value is within the [Min, Max] interval or not.

using System;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("PrileRel/Logic")]
    [Tooltip("Sends Events based on whether Value is within the [Min, Max] interval or not.")]
    public class FloatWithinInterval : FsmStateAction
    {
        [RequiredField]
        [Tooltip("The float value to check if it is within the interval [Min, Max].")]
        public FsmFloat value;

        [RequiredField]
        [Tooltip("Lower bound of the interval.")]
        public FsmFloat min;

        [RequiredField]
        [Tooltip("Upper bound of the interval.")]
        public FsmFloat max;

        [Tooltip("Event sent if Min <= Value <= Max.")]
        public FsmEvent insideInterval;
        
        [Tooltip("Event sent if Value < Min.")]
        public FsmEvent outsideIntervalLower;

        [Tooltip("Event sent if Value > Max.")]
        public FsmEvent outsideIntervalGreater;

        [Tooltip("Repeat every frame. Useful if the variables are changing and you're waiting for a particular result.")]
        public bool everyFrame;

        public override void Reset()
        {
            // The implicit float conversions give value and min a fresh 0 in the editor. The three
            // events are cleared, so none is sent until one is assigned.
            value = 0f;
            min = 0f;
            insideInterval = null;
            outsideIntervalLower = null;
            outsideIntervalGreater = null;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoCompare();

            // Without everyFrame the comparison runs once and the action finishes. With it,
            // OnUpdate repeats the comparison while the state stays active.
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoCompare();
        }

        protected virtual void DoCompare()
        {
            // Both bounds are inclusive. For example, with min 0 and max 10, a value of 10 sends
            // insideInterval, 10.01 sends outsideIntervalGreater and -0.01 sends
            // outsideIntervalLower.
            if (value.Value >= min.Value && value.Value <= max.Value)
            {
                Fsm.Event(insideInterval);
            }
            else if (value.Value < min.Value)
            {
                Fsm.Event(outsideIntervalLower);
            }
            else
            {
                // This branch is reached when value is above max. It is also reached when value is
                // NaN, because every comparison with NaN is false.
                Fsm.Event(outsideIntervalGreater);
            }
        }

        /// <summary>
        /// Editor validation: a non-empty string is shown as the action's error and string.Empty
        /// means no problem. The min/max check uses whatever values the variables hold at check
        /// time.
        /// </summary>
        public override string ErrorCheck()
        {
            if (FsmEvent.IsNullOrEmpty(insideInterval) && FsmEvent.IsNullOrEmpty(outsideIntervalLower) && FsmEvent.IsNullOrEmpty(outsideIntervalGreater))
            {
                return "Action sends no events!";
            }
            if (min.Value > max.Value)
            {
                return "Min must be lower or equal than Max!";
            }

            return string.Empty;
        }
    }	
}
