/*
 * Applies the same flip as the GameObject variant, but against a world-space Vector3, so the
 * target needs no Transform. The sign of the character's local X scale is chosen from that point's
 * X, once on entry or every frame with everyFrame.
 */
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// Set the facing of an enemy either RIGHT or LEFT depending
	/// on the X position of a Vector3 in world-space.
	/// </summary>
	[HutongGames.PlayMaker.ActionCategory("DTales/Enemies")]
	[HutongGames.PlayMaker.Tooltip("Set the facing of an enemy either RIGHT or LEFT depending on the X position of a Vector3 in world-space.")]
	public class FaceTowardsPosition : HutongGames.PlayMaker.FsmStateAction{
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.CheckForComponent(typeof(Storybook.Character))]
		[HutongGames.PlayMaker.Tooltip("The GameObject with the Character attached.")]
		public HutongGames.PlayMaker.FsmOwnerDefault charaGameObject;

		[HutongGames.PlayMaker.Tooltip("The world-space position to which the Character must face towards.")]
		public HutongGames.PlayMaker.FsmVector3 target;

		[HutongGames.PlayMaker.Tooltip("Repeat every frame.")]
		public bool everyFrame;

		protected Storybook.Character m_character;

		protected GameObject m_chachedCharaGO;

		public override void Reset()
		{
			base.Reset();
			this.charaGameObject = null;
			this.target = null;
			this.everyFrame = false;
		}

		public override void OnEnter()
		{
			this.SetFacing();
			if (!this.everyFrame)
			{
				base.Finish();
			}
		}

		public override void OnUpdate()
		{
			this.SetFacing();
		}

		private void SetFacing()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.charaGameObject);
			// Nothing changes when RefreshCache fails for the owner target.
			if (Storybook.Utils.FsmActionCacheExtensionMethod.RefreshCache<Storybook.Character>(this, ownerDefaultTarget, ref this.m_chachedCharaGO, ref this.m_character))
			{
				Vector3 localScale = this.m_character.transform.localScale;
				Vector3 value = this.target.Value;
				// Only X is compared, and the point's Y and Z are ignored. Example: with the
				// character at x=2, a point at x=-4 gives -|sx|, while a point at x=2 gives +|sx|
				// because ties take the positive side.
				localScale.x = ((value.x >= this.m_character.transform.position.x) ? Mathf.Abs(localScale.x) : (-Mathf.Abs(localScale.x)));
				this.m_character.transform.localScale = localScale;
			}
		}
	}
}
