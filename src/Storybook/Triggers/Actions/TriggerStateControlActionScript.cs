/*
 * PlayMaker action that enables or disables the target Trigger through SetUsable with the enable
 * flag. A trigger that is not usable does not start a new Enter from Inactive.
 */
using HutongGames.PlayMaker;
using UnityEngine;

namespace Storybook.Triggers.Actions
{
	[ActionCategory("Prilerel/Trigger Control Script")]
	[ExecuteInEditMode]
	public class TriggerStateControlActionScript : TriggerActionScriptBase
	{
		[RequiredField]
		[Note("Check this to enable the trigger, uncheck to chicken!")]
		public bool enable;

		public override void DoAction(GameObject go)
		{
			if (mTrigger != null)
			{
				mTrigger.SetUsable(enable);
			}
			else
			{
				Debug.LogError("TriggerAction: cannot find trigger component at " + go.name);
			}
			Finish();
		}
	}
}
