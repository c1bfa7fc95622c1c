/*
 * PlayMaker action that returns the target's Trigger to its initial state through ResetTrigger,
 * logs an error if no trigger was cached, and then finishes.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Storybook.Triggers.Actions
{
	[ActionCategory("Prilerel/Trigger Control Script")]
	[ExecuteInEditMode]
	public class TriggerResetActionScript : TriggerActionScriptBase
	{
		public override void DoAction(GameObject go)
		{
			if (mTrigger != null)
			{
				mTrigger.ResetTrigger();
			}
			else
			{
				Debug.LogError("TriggerAction: cannot find trigger component at " + go.name);
			}
			Finish();
		}
	}
}
