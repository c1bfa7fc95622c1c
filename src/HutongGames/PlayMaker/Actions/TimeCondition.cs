/*
 * Compares game time with a stored start time on entry and on every fixed update, and fires
 * conditionReached once the difference drops below a threshold.
 */
using UnityEngine;

using HutongGames.PlayMaker;
using Storybook;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Logic")]
    [Tooltip("Add Tooltip")]
	public class TimeCondition : FsmStateAction
	{
        [RequiredField]
        [UIHint(UIHint.Variable)]
        public FsmFloat startTime;
        [RequiredField]
        public FsmFloat compareDeltaTime;
        public FsmFloat storeDeltaTime;

        [RequiredField]
        [UIHint(UIHint.FsmEvent)]
        public FsmEvent conditionReached;

        public override void Reset()
        {
            startTime = null;
            compareDeltaTime = null;
            conditionReached = null;
        }

        public override void OnPreprocess()
        {
            // Setting HandleFixedUpdate makes the FSM call OnFixedUpdate, where the repeated check
            // runs.
            Fsm.HandleFixedUpdate = true;
        }

        public override void OnEnter()
        {
            DoTimeCondition();
        }

        public override void OnFixedUpdate()
        {
            DoTimeCondition();
        }

        private void DoTimeCondition()
        {
            // Example: startTime 10 and game time 8 give 2; with compareDeltaTime 3 the event
            // fires, and with 1 it does not. The difference is also written to storeDeltaTime on
            // every check.
            storeDeltaTime.Value = startTime.Value - GameTimeManager.Time;
            if (storeDeltaTime.Value < compareDeltaTime.Value)
            {
                // The action never calls Finish, so it keeps checking until the event leads out of
                // the state.
                Fsm.Event(conditionReached);
            }
        }
	}
}
