/*
 * Looks up a clip by exact name among the animation clips of the target's Animator controller and
 * writes that clip's length in seconds to the length variable. It runs once on entering the state
 * and finishes on every path, including a missing target or a missing Animator.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("PrileRel/Animation")]

	public class GetAnimationLength : FsmStateAction
	{
		[RequiredField]
		[CheckForComponent(typeof(Animator))]
		[Tooltip("The Target. An Animator component is required.")]
		public FsmOwnerDefault gameObject;

		[RequiredField]
		[UIHint(UIHint.Animation)]
		[Tooltip("The name of the animation.")]
		public FsmString animName;

		[RequiredField]
		[ActionSection("Result")]
		[UIHint(UIHint.Variable)]
		[Tooltip("The length of the animation.")]
		public FsmFloat length;

        #region variables
        private Animator m_animator;
		#endregion
		public override void Reset()
		{
			base.Reset();
			gameObject = null;
			animName = null;
			length = 0f;
			m_animator = null;
		}

		public override void OnEnter()
		{
			base.OnEnter();
            
			GameObject go = Fsm.GetOwnerDefaultTarget(gameObject);
			if (go == null)
			{
				Finish();
				return;
			}
            
			// The Animator is fetched again on each entry, so the target can change between state
			// visits.
			m_animator = go.GetComponent<Animator>();
			if (m_animator == null)
			{
				Finish();
				return;
			}

            DoGetAnimationLength();
		}

		private void DoGetAnimationLength()
		{
			var controller = m_animator.runtimeAnimatorController;
			// The first clip whose name matches animName exactly is used. If none matches, length
			// keeps whatever value it already held.
			foreach(var clip in controller.animationClips)
			{
				if (clip.name == animName.Value)
				{
					length.Value = clip.length;
					break;
				}
			}

			// The action always finishes here, so it never runs per frame.
			Finish();
		}
	}
}
