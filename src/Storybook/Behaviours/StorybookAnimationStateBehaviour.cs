/*
 * Relays Animator state enter and exit callbacks to handlers that other code registers at runtime,
 * so scripts can react to a state without subclassing this behaviour. The register and unregister
 * pairs add handlers to, and remove them from, two private events. The overrides invoke those
 * events only when at least one handler is attached.
 */
using UnityEngine;

namespace Storybook.Behaviours
{
	public class StorybookAnimationStateBehaviour : StateMachineBehaviour
	{
		public delegate void OnStateEnterDelegate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);

		public delegate void OnStateExitDelegate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex);

		private event OnStateEnterDelegate mOnStateEnterEvent;

		private event OnStateExitDelegate mOnStateExitEvent;

		public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			// The null check is needed because invoking an event with no subscribers would throw a
			// NullReferenceException.
			if (this.mOnStateEnterEvent != null)
			{
				this.mOnStateEnterEvent(animator, stateInfo, layerIndex);
			}
		}

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			if (this.mOnStateExitEvent != null)
			{
				this.mOnStateExitEvent(animator, stateInfo, layerIndex);
			}
		}

		public void RegisterOnEnter(OnStateEnterDelegate cb)
		{
			this.mOnStateEnterEvent += cb;
		}

		public void UnRegisterOnEnter(OnStateEnterDelegate cb)
		{
			this.mOnStateEnterEvent -= cb;
		}

		public void RegisterOnExit(OnStateExitDelegate cb)
		{
			this.mOnStateExitEvent += cb;
		}

		public void UnRegisterOnExit(OnStateExitDelegate cb)
		{
			this.mOnStateExitEvent -= cb;
		}
	}
}
