/*
 * Passes the configured lock flag to the brigade input manager on entry, then finishes at once.
 */
using Storybook;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Brigade")]
	[Tooltip("Set the state (enabled/disabled) of the LockBrigadeActions.")]
	public class LockBrigadeActions : FsmStateAction
	{
		#region fields
		[RequiredField]
		public FsmBool lockBrigadeActions;
		#endregion

		#region public inteface
		public override void Reset()
		{
			base.Reset();
			lockBrigadeActions = false;
		}

		public override void OnEnter()
		{
			base.OnEnter();
			BrigadeInputManager mgr = BrigadeInputManager.Instance;
			// With no manager instance the flag is dropped, but the action still finishes.
			if( mgr != null )
			{
				mgr.LockBrigadeActions(lockBrigadeActions.Value);
			}
			Finish();
		}
		#endregion
	}
}
