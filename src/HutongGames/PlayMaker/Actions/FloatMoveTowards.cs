/*
 * Steps a float variable toward a target by at most maxDelta with Mathf.MoveTowards and writes the
 * result back into the same variable. It runs once and finishes, or repeats on every update when
 * everyFrame is set.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Math")]
	[Tooltip("Mathf.MoveTowards() wrapper.")]
	public class FloatMoveTowards : FsmStateAction
	{
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Tooltip("Current value of the variable to move towards target value.")]
		public FsmFloat currentValue;

		[RequiredField]
		[Tooltip("The value to move towards.")]
		public FsmFloat targetValue;

		[RequiredField]
		[Tooltip("The maximum change that should be applied to the value.")]
		public FsmFloat maxDelta;

		[Tooltip("Repeat every frame while the state is active.")]
		public bool everyFrame;

		[Tooltip("Used with Every Frame. Changes the value over one second to make the operation frame rate independent.")]
		public bool perSecond;

		public override void Reset()
		{
			currentValue = null;
			targetValue = null;
			maxDelta = null;
			everyFrame = false;
			perSecond = false;

		}

		public override void OnEnter()
		{
			DoFloatMoveTowards();
			
			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoFloatMoveTowards();
		}

		private void DoFloatMoveTowards()
		{
			// Example: maxDelta 2 with perSecond at a deltaTime of 0.016 gives a step of 0.032 per
			// frame, or about 2 per second.
			float delta = perSecond ? maxDelta.Value * Time.deltaTime : maxDelta.Value;

			// MoveTowards does not overshoot: current 9.9, target 10 and delta 0.5 give exactly
			// 10.
			currentValue.Value = Mathf.MoveTowards(currentValue.Value, targetValue.Value, delta);

		}
	}
}
