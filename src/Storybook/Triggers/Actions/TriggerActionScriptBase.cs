/*
 * Shared base for PlayMaker actions that operate on a Trigger. On state entry it checks the target
 * variable and refreshes the cached object and Trigger through RefreshCache. It then hands the
 * object to the subclass's DoAction.
 */
using HutongGames.PlayMaker;
using Storybook.Triggers.Base;
using Storybook.Utils;
using UnityEngine;

namespace Storybook.Triggers.Actions
{
	public abstract class TriggerActionScriptBase : FsmStateAction
	{
		[ActionSection("Target settings")]
		[RequiredField]
		[UIHint(UIHint.Variable)]
		[Note("GameObject containing the target Trigger.")]
		public FsmGameObject target;

		protected Trigger mTrigger;

		protected GameObject mCachedGameObject;

		public override void OnEnter()
		{
			base.OnEnter();
			if (target.IsNone || target.Value == null)
			{
				Debug.LogError("Missing FsmStateAction target!");
				return;
			}
			GameObject val = target.Value;
			// Both cache fields are passed by ref so the helper can update them; the shown
			// subclasses read mTrigger in DoAction.
			this.RefreshCache(val, ref mCachedGameObject, ref mTrigger);
			DoAction(val);
		}

		public abstract void DoAction(GameObject go);
	}
}
