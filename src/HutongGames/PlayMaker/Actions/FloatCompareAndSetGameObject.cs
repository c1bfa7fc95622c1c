/*
 * Compares two floats, then stores one of three GameObject values in a variable and sends the
 * matching event. Equality within the tolerance is tested first, so it takes priority over
 * less-than and greater-than. The comparison runs once on enter and then finishes, or again on
 * every update while everyFrame is set. ErrorCheck flags a setup that would neither send an event
 * nor store anything.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/GameObject")]
	[Tooltip("Compare two float values and, based on the result, set a Game Object variable to a different value.")]
	public class FloatCompareAndSetGameObject : FsmStateAction
	{

		[RequiredField]
		[Tooltip("The first float variable.")]
		public FsmFloat float1;

		[RequiredField]
		[Tooltip("The second float variable.")]
		public FsmFloat float2;

		[RequiredField]
		[Tooltip("Tolerance for the Equal test (almost equal).\nNOTE: Floats that look the same are often not exactly the same, so you often need to use a small tolerance.")]
		public FsmFloat tolerance;
	
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("The Game Object variable in which a value will be stored based on the floats comparison.")]
		public FsmGameObject storeGameObject;

		[Tooltip("Value stored into storeGameObject if Float 1 equals Float 2 (within Tolerance)")]
		public FsmGameObject equalValue;

		[Tooltip("Value stored into storeGameObject if Float 1 is less than Float 2")]
		public FsmGameObject lessThanValue;

		[Tooltip("Value stored into storeGameObject if Float 1 is greater than Float 2")]
		public FsmGameObject greaterThanValue;

		[Tooltip("Event sent if Float 1 equals Float 2 (within Tolerance)")]
		public FsmEvent equalEvent;

		[Tooltip("Event sent if Float 1 is less than Float 2")]
		public FsmEvent lessThanEvent;

		[Tooltip("Event sent if Float 1 is greater than Float 2")]
		public FsmEvent greaterThanEvent;

		[Tooltip("Repeat every frame. Useful if the variables are changing and you're waiting for a particular result.")]
		public bool everyFrame;

        
        public override void Reset()
		{
			float1 = 0f;
			float2 = 0f;
			tolerance = 0f;
			storeGameObject = null;
			// The three result values start in variable mode, so until a variable is chosen they
			// count as None for ErrorCheck.
			equalValue = new FsmGameObject{UseVariable = true};
			lessThanValue = new FsmGameObject{UseVariable = true};
			greaterThanValue = new FsmGameObject{UseVariable = true};
			equalEvent = null;
			lessThanEvent = null;
			greaterThanEvent = null;
			everyFrame = false;
		}

		public override void OnEnter()
		{
			DoCompare();

			// With everyFrame set the action stays active, and OnUpdate repeats the store and
			// event on every frame.
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoCompare();
		}

		private void DoCompare()
		{
			// Example: float1 1.0, float2 1.05 and tolerance 0.1 give a difference of 0.05, which
			// is within 0.1, so this is the equal branch. With tolerance 0, only exactly equal
			// values match.
			if (Mathf.Abs(float1.Value - float2.Value) <= tolerance.Value)
			{
				storeGameObject.Value = equalValue.Value;
				Fsm.Event(equalEvent);
				return;
			}

			// Each branch returns after sending its event, so only one value is stored per
			// comparison.
			if (float1.Value < float2.Value)
			{
				storeGameObject.Value = lessThanValue.Value;
				Fsm.Event(lessThanEvent);
				return;
			}

			// Reached only when the values are neither within tolerance nor less, so float1 is
			// greater.
			storeGameObject.Value = greaterThanValue.Value;
			Fsm.Event(greaterThanEvent);
		}


		public override string ErrorCheck()
		{
			// Warns only when all three events are empty and all three values are None; any single
			// one of them is enough to pass.
			if (FsmEvent.IsNullOrEmpty(equalEvent) && 
				FsmEvent.IsNullOrEmpty(lessThanEvent) && 
				FsmEvent.IsNullOrEmpty(greaterThanEvent) &&
				equalValue.IsNone &&
				lessThanValue.IsNone &&
				greaterThanValue.IsNone)
			{
				return "Action both stores only None values and sends no events!";
			}

			// An empty string reports no error.
			return string.Empty;
		}
	}
}
