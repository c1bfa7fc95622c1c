/*
 * Fires an animator trigger on enter, stay or exit of a trigger volume, on this object's Animator
 * or on every Animator beneath it. Start turns the configured names into ids and collects the
 * animators. Each trigger callback then sets the matching id on all of them.
 */
using UnityEngine;
using Storybook.Triggers.Base;

namespace Storybook
{
	public class AnimationTriggerOnTriggerEvent : TriggerListener
	{
		public string triggerOnEnterEvent;
		public string triggerOnStayEvent;
		public string triggerOnExitEvent;
		public bool workOnChildren;

		private ObjectId mTriggerOnEnter = new ObjectId (string.Empty, ObjectId.Usage.Animator);
		private ObjectId mTriggerOnStay = new ObjectId (string.Empty, ObjectId.Usage.Animator);
		private ObjectId mTriggerOnExit = new ObjectId (string.Empty, ObjectId.Usage.Animator);

		private Animator[] mAnimators;

		public void Start()
		{
			// A blank name leaves the field at its default id.
			if (!string.IsNullOrEmpty (triggerOnEnterEvent))
				mTriggerOnEnter = new ObjectId (triggerOnEnterEvent, ObjectId.Usage.Animator);

			if (!string.IsNullOrEmpty (triggerOnStayEvent))
				mTriggerOnStay = new ObjectId (triggerOnStayEvent, ObjectId.Usage.Animator);

			if (!string.IsNullOrEmpty (triggerOnExitEvent))
				mTriggerOnExit = new ObjectId (triggerOnExitEvent, ObjectId.Usage.Animator);

			// With workOnChildren set, Animators on inactive children are collected too.
			if(workOnChildren)
				mAnimators = GetComponentsInChildren<Animator>(true);
			else
			{
				mAnimators = new Animator[1];
				mAnimators[0] = GetComponent<Animator>();
			}

			if(mAnimators == null)
			{
				Debug.LogError("Cannot find SkeletonAnimator in children or self, disabling.");
				this.enabled = false;
			}

			// Any missing Animator logs an error and disables this component, and the loop goes on
			// checking the rest.
			for(int i = 0; i < mAnimators.Length; ++i)
				if(mAnimators[i] == null)
				{
					Debug.LogError("Cannot find SkeletonAnimator in children or self, disabling.");
					this.enabled = false;
				}
				
		}

		public override void OnEnter (Trigger origin, GameObject target)
		{
			this.DoTrigger (this.mTriggerOnEnter);
		}

		public override void OnExit (Trigger origin, GameObject target)
		{
			this.DoTrigger (this.mTriggerOnExit);
		}

		public override void OnStay (Trigger origin, GameObject target)
		{
			this.DoTrigger (this.mTriggerOnStay);
		}

		private void DoTrigger(ObjectId trigger)
		{
			// An id of 0 sends nothing, and null animator slots are skipped so that one missing
			// Animator does not block the others.
			if (0 != trigger.Id && null != this.mAnimators) 
			{
				for(int i = 0; i < mAnimators.Length; ++i)
					if(mAnimators[i] != null)
						this.mAnimators[i].SetTrigger(trigger);
				
			}
		}
	}
}
