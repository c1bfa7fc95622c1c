/*
 * Base for triggers that follow a boolean condition and turn its changes into Enter, Stay and Exit
 * callbacks for a listener list. Subclasses set mConditionChecked and mTarget. Update advances
 * mTriggerState one step per frame and sends the matching callback to each listener in list order.
 * mUsable gates only the step from Inactive to Enter, and a oneTime trigger clears mUsable on its
 * first Enter.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook.Triggers.Base
{
	public abstract class Trigger : MonoBehaviour
	{
		public enum TriggerState
		{
			Inactive,
			Enter,
			Stay,
			Exit
		}

		[Header("Basic Settings")]
		[Tooltip("Drag into this list those Objects you want to be listener of this Trigger")]
		public List<TriggerListener> listeners;

		[Tooltip("The Trigger should activate only once?")]
		public bool oneTime;

		protected TriggerState mTriggerState;

		protected bool mUsable;

		protected bool mConditionChecked;

		protected GameObject mTarget;

		/// <summary>
		/// Virtual so subclasses can add their own reset. It clears the condition and the target so
		/// that Update starts again from Inactive.
		/// </summary>
		public virtual void ResetTrigger()
		{
			SetUsable(true);
			mConditionChecked = false;
			mTarget = null;
			mTriggerState = TriggerState.Inactive;
		}

		public void ResetState()
		{
			mTriggerState = TriggerState.Inactive;
		}

		public virtual void SetUsable(bool usable)
		{
			mUsable = usable;
		}

		public virtual void SetTimerEnabled(bool willBeEnabled)
		{
		}

		public virtual GameEventObserver GetGameEventObserver()
		{
			return null;
		}

		public virtual void Start()
		{
			SetUsable(true);
			ResetTrigger();
		}

		public virtual void Update()
		{
			if (mConditionChecked)
			{
				// An Exit can turn straight back into Enter without checking mUsable. For example,
				// a condition that holds for three frames and then drops gives Enter, Stay, Stay,
				// then Exit, then Inactive.
				if ((mUsable && mTriggerState == TriggerState.Inactive) || mTriggerState == TriggerState.Exit)
				{
					mTriggerState = TriggerState.Enter;
					SetUsable(!oneTime);
				}
				else if (mTriggerState == TriggerState.Enter)
				{
					mTriggerState = TriggerState.Stay;
				}
			}
			else if (mTriggerState == TriggerState.Enter || mTriggerState == TriggerState.Stay)
			{
				// Losing the condition always passes through Exit for one frame before Inactive,
				// so listeners get exactly one OnExit.
				mTriggerState = TriggerState.Exit;
			}
			else if (mTriggerState == TriggerState.Exit)
			{
				mTriggerState = TriggerState.Inactive;
			}
			switch (mTriggerState)
			{
			case TriggerState.Enter:
				DispatchOnEnter(this, mTarget);
				break;
			case TriggerState.Stay:
				DispatchOnStay(this, mTarget);
				break;
			case TriggerState.Exit:
				DispatchOnExit(this, mTarget);
				break;
			}
		}

		protected void DispatchOnEnter(Trigger origin, GameObject target)
		{
			for (int i = 0; i < listeners.Count; i++)
			{
				listeners[i].OnEnter(origin, target);
			}
		}

		protected void DispatchOnStay(Trigger origin, GameObject target)
		{
			for (int i = 0; i < listeners.Count; i++)
			{
				listeners[i].OnStay(origin, target);
			}
		}

		protected void DispatchOnExit(Trigger origin, GameObject target)
		{
			for (int i = 0; i < listeners.Count; i++)
			{
				listeners[i].OnExit(origin, target);
			}
		}

		/// <summary>
		/// Tests the bit for obj's layer against the mask; for example, layer 3 gives bit value 8.
		/// </summary>
		protected static bool IsInLayerMask(GameObject obj, LayerMask mask)
		{
			return (mask.value & (1 << obj.layer)) > 0;
		}
	}
}
