/*
 * Receives enter, stay and exit events, each with the origin Trigger and the target GameObject.
 */
using UnityEngine;

namespace Storybook.Triggers.Base
{
	public interface ITriggerListener
	{
		void OnEnter(Trigger origin, GameObject target);
		void OnStay(Trigger origin, GameObject target);
		void OnExit(Trigger origin, GameObject target);
	}
}
