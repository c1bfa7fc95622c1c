/*
 * A PlayMaker action that copies CameraSystem's rails flag into an FSM bool, either once on
 * entering or every frame when everyFrame is set.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook 
{
	[ActionCategory("DTales/Camera"), HutongGames.PlayMaker.Tooltip("Get the rails system state from the camera")]
	public class IsRailsEanbled : FsmStateAction
	{
		[HutongGames.PlayMaker.Tooltip("Store the enabled state"), UIHint(UIHint.Variable)]
		public FsmBool storeValue;

		[HutongGames.PlayMaker.Tooltip("Set to true if check must be made every frame")]
		public bool everyFrame;

		public override void Reset()
		{
			base.Reset();
			storeValue = null;
		}

		public override void OnEnter()
		{
			DoGetRailsState();

			if (!everyFrame)
			{
				Finish();
			}
		}

		public override void OnUpdate()
		{
			DoGetRailsState();
		}

		private void DoGetRailsState()
		{
			// An unassigned variable makes each call do nothing rather than fail. With everyFrame
			// set, the action keeps running anyway.
			if (storeValue == null)
			{
				return;
			}

			storeValue.Value = CameraSystem.CameraSystem.Instance.IsRailsEnabled;
		}
	}
}
