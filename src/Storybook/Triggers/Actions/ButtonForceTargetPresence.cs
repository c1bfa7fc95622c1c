/*
 * PlayMaker action that makes the ButtonTrigger on the target object act as if something were
 * pressing it, or stop doing so, according to force.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Storybook.Triggers.Actions
{
	[ActionCategory("Prilerel/Trigger Control Script")]
	[ExecuteInEditMode]
	public class ButtonForceTargetPresence : TriggerActionScriptBase
	{
		[RequiredField]
		[Note("Check this to force a target presence on the button.")]
		public FsmBool force;

		public override void DoAction(GameObject go)
		{
			if (mTrigger != null)
			{
				// The cached trigger must be a ButtonTrigger, since the as-cast yields null for
				// any other Trigger type.
				ButtonTrigger buttonTrigger = mTrigger as ButtonTrigger;
				buttonTrigger.ForceTargetPresence(force.Value);
			}
			else
			{
				Debug.LogError("TriggerAction: cannot find trigger component at " + go.name);
			}
			// Finish is called on both paths, so the state never waits on this action.
			Finish();
		}
	}
}
