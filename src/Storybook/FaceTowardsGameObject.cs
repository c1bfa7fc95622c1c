/*
 * Flips a character horizontally toward a target GameObject by choosing the sign of its local X
 * scale from the target's world X relative to the character's. It runs once on entry or, with
 * everyFrame, on every update, so a moving target is followed. The Character lookup is cached per
 * GameObject through RefreshCache.
 */
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// Set the facing of an enemy either RIGHT or LEFT depending
	/// on the X position of a target game object with respect to the enemy.
	/// </summary>
	[HutongGames.PlayMaker.ActionCategory("DTales/Enemies")]
	[HutongGames.PlayMaker.Tooltip("Set the facing of an enemy either RIGHT or LEFT depending on the X position of a target game object with respect to the enemy.")]
	public class FaceTowardsGameObject : HutongGames.PlayMaker.FsmStateAction
	{
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.CheckForComponent(typeof(Storybook.Character))]
		[HutongGames.PlayMaker.Tooltip("The GameObject with the Character attached.")]
		public HutongGames.PlayMaker.FsmOwnerDefault charaGameObject;

		[HutongGames.PlayMaker.Tooltip("The game object to which the Character must face towards.")]
		public HutongGames.PlayMaker.FsmGameObject target;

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
			// Work is done only when RefreshCache reports a usable Character for the owner target.
			if (Storybook.Utils.FsmActionCacheExtensionMethod.RefreshCache<Storybook.Character>(this, ownerDefaultTarget, ref this.m_chachedCharaGO, ref this.m_character))
			{
				Vector3 localScale = this.m_character.transform.localScale;
				Vector3 position = this.target.Value.transform.position;
				// A target at or right of the character gives a positive scale: with the character
				// at x=3, a target at x=5 gives +|sx| and one at x=1 gives -|sx|. Abs keeps the
				// magnitude, so repeated calls never grow or shrink the character.
				localScale.x = ((position.x >= this.m_character.transform.position.x) ? Mathf.Abs(localScale.x) : (-Mathf.Abs(localScale.x)));
				this.m_character.transform.localScale = localScale;
			}
		}
	}
}
