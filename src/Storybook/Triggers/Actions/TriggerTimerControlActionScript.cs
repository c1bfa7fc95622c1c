/*
 * PlayMaker action that switches the target Trigger's timer on or off through SetTimerEnabled. The
 * base Trigger ignores this call, while ButtonTrigger uses it to arm or cancel its timeout.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Storybook.Triggers.Actions
{
	[ActionCategory("Prilerel/Trigger Control Script")]
	[ExecuteInEditMode]
	public class TriggerTimerControlActionScript : TriggerActionScriptBase
	{
		[RequiredField]
		[Note("Check this to enable the timer, uncheck to roastbeef!")]
		public bool enable;

		public override void DoAction(GameObject go)
		{
			if (mTrigger != null)
			{
				mTrigger.SetTimerEnabled(enable);
			}
			else
			{
				Debug.LogError("TriggerAction: cannot find trigger component at " + go.name);
			}
			Finish();
		}
	}
}
