/*
 * Sends one FSM event when a Spine animation callback matches every configured filter, and stays
 * subscribed while its state is active. OnEnter attaches handlers to the SkeletonAnimation's
 * animation state and OnExit removes them. Each handler starts from a match and clears it on any
 * failed filter. An empty animationName or eventName, or a None float, int, string or loop count,
 * acts as a wildcard. Start, End and Complete are matched through eventName against the fixed
 * labels "Animation Start", "Animation End" and "Animation Complete", the same labels
 * SpineEventAction stores.
 */
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory ("Spine")]
	[Tooltip("")]
	public class SpineEventConditionAction : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent (typeof(SkeletonAnimation))]
		[Tooltip("")]
		public FsmOwnerDefault gameObject;

		[Tooltip("Stores to what animation name called event belogs.")]
		public string animationName;

		[Tooltip("Stores what event name was called.")]
		public string eventName;
		public FsmFloat eventFloat;
		public FsmInt eventInt;
		public FsmString eventString;

		[Tooltip("Stores loops count.")]
		public FsmInt loopCount;

		[Tooltip("Stores loops count.")]
		public FsmEvent conditionEvent;

		public List<string> animations;
		public List<string> events;

		SkeletonAnimation skeleton;

		/// <summary>
		/// The payload filters and loopCount are built with UseVariable set, so they start as None
		/// and filter nothing until a variable is assigned. The empty name strings likewise match
		/// anything.
		/// </summary>
		public override void Reset()
		{
			animationName = string.Empty;
			eventName = string.Empty;

			loopCount = new FsmInt { UseVariable = true, Value = 1 };

			animations = null;
			events = null;
			conditionEvent = null;

			eventFloat = new FsmFloat { UseVariable = true };
			eventInt = new FsmInt { UseVariable = true };
			eventString = new FsmString { UseVariable = true };
		}

		public override void OnEnter()
		{
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);

			if (go != null)
			{
				skeleton = go.GetComponent<SkeletonAnimation>();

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

		/// <summary>
		/// Compares the Spine event's name and its Float, Int and String payloads. For example,
		/// with eventName "footstep" and eventString "left", a footstep event whose String is
		/// "right" fails and no event is sent.
		/// </summary>
		void HandleEvent (Spine.AnimationState state, int trackIndex, Spine.Event e)
		{
			bool isValid = true;

			// Logs the incoming name, the configured name and both string payloads on every Spine
			// event.
			Debug.Log (e.Data.Name);
			Debug.LogWarning (eventName);
			Debug.Log (eventString.Value);
			Debug.Log (e.Data.String);

			if (animationName != string.Empty && animationName != state.GetCurrent (trackIndex).Animation.Name)
				isValid = false;

			if(eventName != string.Empty && eventName != e.Data.Name)
				isValid = false;

			if(!eventFloat.IsNone && eventFloat.Value != e.Data.Float)
				isValid = false;

			if (!eventInt.IsNone && eventInt.Value != e.Data.Int)
				isValid = false;

			if (!eventString.IsNone && eventString.Value != e.Data.String)
				isValid = false;

			if (isValid && conditionEvent != null)
			{
				Fsm.Event (conditionEvent);
			}
		}

		void HandleStart (Spine.AnimationState state, int trackIndex)
		{
			bool isValid = true;

			if (animationName != string.Empty && animationName != state.GetCurrent (trackIndex).Animation.Name)
				isValid = false;

			if(eventName != string.Empty && eventName != "Animation Start")
				isValid = false;


			if (isValid && conditionEvent != null)
			{
				Fsm.Event (conditionEvent);
			}
		}

		void HandleEnd (Spine.AnimationState state, int trackIndex)
		{
			bool isValid = true;

			if (animationName != string.Empty && animationName != state.GetCurrent (trackIndex).Animation.Name)
				isValid = false;

			if(eventName != string.Empty && eventName != "Animation End")
				isValid = false;

			if (isValid && conditionEvent != null)
			{
				Fsm.Event (conditionEvent);
			}
		}

		/// <summary>
		/// The parameter shadows the field, so the configured count is this.loopCount. With it set
		/// to 3, only a completion reporting 3 passes this check.
		/// </summary>
		void HandleComplete (Spine.AnimationState state, int trackIndex, int loopCount = 0)
		{
			bool isValid = true;

			if (!this.loopCount.IsNone && loopCount != this.loopCount.Value)
				isValid = false;


			if (animationName != string.Empty && animationName != state.GetCurrent (trackIndex).Animation.Name)
				isValid = false;

			if(eventName != string.Empty && eventName != "Animation Complete")
				isValid = false;

			if (isValid && conditionEvent != null)
			{
				Fsm.Event (conditionEvent);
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
