/*
 * A PlayMaker action that makes the given object the camera's only target over the transition
 * time. An empty target skips the camera change without logging, but the action still finishes.
 */
using Rewired;
using UnityEngine;
using HutongGames.PlayMaker;

namespace Storybook
{
	[ActionCategory("DTales/Camera")]
	public class SetGameObjectAsCameraTargetAction : FsmStateAction
	{
		[ActionSection("GameObject settings")]
		[RequiredField]
		[Note("Target GameObject")]
		public FsmGameObject target;
		[RequiredField]
		[Note("Transition Time")]
		public FsmFloat transitionTime;

		public override void OnEnter()
		{
			base.OnEnter();

			if(target.Value != null)
			{
				CameraSystem.CameraSystem.Instance.SetTargetAndRemoveAllAsync(target.Value.transform, transitionTime.Value);
			}

			Finish();
		}
	}
}
