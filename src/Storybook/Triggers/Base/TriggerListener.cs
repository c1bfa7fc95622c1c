/*
 * Abstract receiver that a Trigger calls each frame with Enter, Stay or Exit, passing itself and
 * the current target object.
 */
using UnityEngine;

namespace Storybook.Triggers.Base
{
	public abstract class TriggerListener : MonoBehaviour, ITriggerListener
	{
		public abstract void OnEnter(Trigger origin, GameObject target);

		public abstract void OnStay(Trigger origin, GameObject target);

		public abstract void OnExit(Trigger origin, GameObject target);
	}
}
