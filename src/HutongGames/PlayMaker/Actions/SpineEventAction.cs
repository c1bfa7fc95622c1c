/*
 * Listens to a SkeletonAnimation's Spine animation state while its PlayMaker state is active and
 * turns Spine callbacks into FSM events. OnEnter resolves the owner object and attaches four
 * handlers to the animation state. The action calls Finish only when it cannot subscribe;
 * otherwise it stays active until the state exits, and OnExit detaches the same handlers. Each
 * handler first writes the optional store variables (animation name, a fixed label or the Spine
 * event name, loop count) and then sends its FSM event, so transitions can read the stored values.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory ("Spine")]
	[Tooltip("")]
	public class SpineEventAction : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent (typeof(SkeletonAnimation))]
		[Tooltip("")]
		public FsmOwnerDefault gameObject;

		[UIHint(UIHint.Variable)]
		[Tooltip("Stores to what animation name called event belogs.")]
		public FsmString animationName;

		[UIHint(UIHint.Variable)]
		[Tooltip("Stores what event name was called.")]
		public FsmString eventName;

		[UIHint(UIHint.Variable)]
		[Tooltip("Stores loops count.")]
		public FsmInt loopCount;

		[Tooltip("")]
		public FsmEvent animationStart;

		[Tooltip("")]
		public FsmEvent animationEnd;

		[Tooltip("")]
		public FsmEvent animationComplete;

		[CompoundArray("Float Switches", "Less Than", "Send Event")]
		[HideInInspector]
		public FsmString[] spineEventName;
		public FsmEvent[] sendEventName;

		/// <summary>
		/// Maps Spine event names to FSM events. HandleEvent sends the Value of every entry whose
		/// Key equals the incoming event name, so two entries with the same key both fire.
		/// </summary>
		public List<AnimEvent> events;
		[System.Serializable]
		public class AnimEvent {
			public FsmString Key = new FsmString ();
			public FsmEvent Value;
		}

		SkeletonAnimation skeleton;

		/// <summary>
		/// Nulls every optional output so that an unset variable or event is skipped by the null
		/// checks in the handlers.
		/// </summary>
		public override void Reset()
		{
			animationName = null;
			eventName = null;
			loopCount = null;

			animationStart = null;
			animationEnd = null;
			animationComplete = null;

			events = null;

			spineEventName = null;
			sendEventName = null;
		}

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

			if (go != null)
			{
				skeleton = go.GetComponent<SkeletonAnimation>();

				// Subscribes only to a valid skeleton. Otherwise the action finishes at once, and
				// the same check in OnExit skips the detach.
				if (skeleton && skeleton.valid) 
				{
					skeleton.state.Start += HandleStart;
					skeleton.state.End += HandleEnd;
					skeleton.state.Complete += HandleComplete;
					skeleton.state.Event += HandleEvent;
				} 
				else 
				{
					Debug.LogWarning ("Not valid animation skeleton data!");
					Finish ();
				}

			}
            else
            {
				Finish();
			}
		}

		void HandleEvent (Spine.AnimationState state, int trackIndex, Spine.Event e)
		{
			if(animationName != null)
				animationName.Value = state.GetCurrent (trackIndex).Animation.Name;
			if(eventName != null)
				eventName.Value = e.Data.Name;

			if (events != null)
			foreach (AnimEvent animationEvent in events)
			{
				if (animationEvent.Value != null && animationEvent.Key.Value == e.Data.Name)
				{
					Fsm.Event (animationEvent.Value);
				}
			}
		}

		void HandleStart (Spine.AnimationState state, int trackIndex)
		{
			if (animationName != null)
				animationName.Value = state.GetCurrent (trackIndex).Animation.Name;
			if (eventName != null)
				eventName.Value = "Animation Start";

			if (animationStart != null)
			{
				Fsm.Event (animationStart);
			}
		}

		void HandleEnd (Spine.AnimationState state, int trackIndex)
		{
			if (animationName != null)
				animationName.Value = state.GetCurrent (trackIndex).Animation.Name;
			if (eventName != null)
				eventName.Value = "Animation End";

			if (animationEnd != null)
			{
				Fsm.Event (animationEnd);
			}
		}

		/// <summary>
		/// The loopCount parameter shadows the field, so the store variable is reached as
		/// this.loopCount and receives the count Spine passes in unchanged.
		/// </summary>
		void HandleComplete (Spine.AnimationState state, int trackIndex, int loopCount = 0)
		{
			if (animationName != null)
				animationName.Value = state.GetCurrent(trackIndex).Animation.Name;
			if (eventName != null)
				eventName.Value = "Animation Complete";
			if (this.loopCount != null)
				this.loopCount.Value = loopCount;

			if (animationComplete != null)
			{
				Fsm.Event (animationComplete);
			}
		}

		public override void OnExit()
		{
			if (skeleton && skeleton.valid)
			{
                skeleton.state.Start -= HandleStart;
                skeleton.state.End -= HandleEnd;
                skeleton.state.Complete -= HandleComplete;
                skeleton.state.Event -= HandleEvent;
			}
		}

	}
}
