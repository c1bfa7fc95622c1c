/*
 * Forwards Trigger callbacks to a PlayMaker FSM as named events, so state machines can react to
 * Enter, Stay and Exit without code. The origin and target arguments are not passed on.
 */
using Storybook.Triggers.Base;
using UnityEngine;

namespace Storybook.Triggers
{
	public class FSMTriggerListener : TriggerListener
	{
		[Header("Target FSM")]
		public PlayMakerFSM targetFSM;

		public string onEnterEventName = "TriggerEntered";

		public string onStayEventName = "TriggerStay";

		public string onExitEventName = "TriggerExit";

		public void Awake()
		{
			// Awake only logs a missing FSM, naming the object and its parent; each callback
			// checks targetFSM again and does nothing when it is unset.
			if (targetFSM == null)
			{
				Debug.LogError("Target FSM null on game object: " + base.gameObject.name + " with parent " + ((!(base.transform.parent != null)) ? " null" : base.transform.parent.name));
			}
		}

		public override void OnEnter(Trigger origin, GameObject target)
		{
			// The bool conversion uses Unity's object test, so a destroyed FSM also counts as
			// missing.
			if ((bool)targetFSM)
			{
				targetFSM.SendEvent(onEnterEventName);
			}
		}

		public override void OnStay(Trigger origin, GameObject target)
		{
			if ((bool)targetFSM)
			{
				targetFSM.SendEvent(onStayEventName);
			}
		}

		public override void OnExit(Trigger origin, GameObject target)
		{
			if ((bool)targetFSM)
			{
				targetFSM.SendEvent(onExitEventName);
			}
		}
	}
}
