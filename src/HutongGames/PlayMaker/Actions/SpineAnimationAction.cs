/*
 * A PlayMaker state action that, when its state is entered, looks up the SkeletonAnimation on the
 * owner object, applies the configured time scale, then issues one animation command on the chosen
 * track and finishes in the same frame. Nothing runs per frame, so the command is applied once per
 * state entry.
 */
using UnityEngine;
using Spine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("Spine")]
	[Tooltip("")]
	public class SpineAnimationAction : FsmStateAction
	{
		/// <summary>
		/// Add queues the animation after the track's current one using the delay; Set and Reset
		/// both start it at once, and Reset also updates the skeleton by zero seconds.
		/// </summary>
		public enum AnimationCommand
		{
			None,
			Add,
			Set,
			Reset
		};

        [RequiredField]
        [CheckForComponent(typeof(SkeletonAnimation))]
		[Tooltip("")]
		public FsmOwnerDefault gameObject;
		[Tooltip("")]
		public AnimationCommand animationCommand;
		[Tooltip("")]
		public string animationName;
        [RequiredField]
        [Tooltip("")]
		public FsmBool loop;
		[Tooltip("")]
		public FsmFloat delay;
		[Tooltip("")]
		public FsmFloat timeScale;
		[Tooltip("")]
		public FsmInt trackIndex;

		// Backup
		private GameObject go;
		private SkeletonAnimation skeleton;

		public override void Reset()
		{
			animationCommand = AnimationCommand.None;
			animationName = string.Empty;
			loop = null;
			delay = new FsmFloat { UseVariable = false, Value = 0.0f };
			timeScale = new FsmFloat { UseVariable = false, Value = 1.0f };
			trackIndex = new FsmInt { UseVariable = false, Value = 0 };
		}

		// Code that runs on entering the state.
		public override void OnEnter()
		{
			go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go != null)
			{
				skeleton = go.GetComponent<SkeletonAnimation>();
				if (skeleton && skeleton.valid)
				{
					// A None time scale leaves the skeleton's current value in place.
					skeleton.timeScale = !timeScale.IsNone ? timeScale.Value : skeleton.timeScale;

					switch (animationCommand)
					{
						case AnimationCommand.Add:
							skeleton.state.AddAnimation(trackIndex.Value, 
																					animationName, loop.Value,
																					!delay.IsNone ? delay.Value : 0);
							break;

						case AnimationCommand.Set:
							skeleton.state.SetAnimation(trackIndex.Value, animationName, loop.Value);
							break;

						case AnimationCommand.Reset:
							skeleton.state.SetAnimation(trackIndex.Value, animationName, loop.Value);
							skeleton.Update(0);
							break;

						default:
						case AnimationCommand.None:
							break;
					}
				}
				else
				{
					UnityEngine.Debug.LogWarning("Not valid animation skeleton data!");
					Finish();
				}
			}
			else
			{
				Finish();
			}
			// Every path reaches this call, so the state never waits on this action.
			Finish();
		}
	}
}
