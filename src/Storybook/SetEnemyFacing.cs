/*
 * Forces a character to face a chosen CharacterSide by setting the sign of its local X scale, once
 * on entry or every frame with everyFrame. Unlike the face-towards actions, it ignores positions,
 * and only the enum value decides the side.
 */
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// Set the facing of an enemy
	/// </summary>
	[HutongGames.PlayMaker.ActionCategory("DTales/Enemies")]
	[HutongGames.PlayMaker.Tooltip("Set the facing of an enemy")]
	public class SetEnemyFacing : HutongGames.PlayMaker.FsmStateAction
	{
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.CheckForComponent(typeof(Storybook.Character))]
		[HutongGames.PlayMaker.Tooltip("The GameObject with the Character attached.")]
		public HutongGames.PlayMaker.FsmOwnerDefault charaGameObject;

		[HutongGames.PlayMaker.Tooltip("The side to force")]
		[HutongGames.PlayMaker.ObjectType(typeof(Storybook.CharacterSide))]
		public HutongGames.PlayMaker.FsmEnum enemySide;

		[HutongGames.PlayMaker.Tooltip("Repeat every frame.")]
		public bool everyFrame;

		protected Storybook.Character m_character;

		protected GameObject m_chachedCharaGO;

		public override void Reset()
		{
			base.Reset();
			this.charaGameObject = null;
			this.enemySide = null;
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
			if (Storybook.Utils.FsmActionCacheExtensionMethod.RefreshCache<Storybook.Character>(this, ownerDefaultTarget, ref this.m_chachedCharaGO, ref this.m_character))
			{
				Vector3 localScale = this.m_character.transform.localScale;
				// The FsmEnum value is cast directly, relying on the ObjectType attribute to keep
				// it a CharacterSide.
				Storybook.CharacterSide characterSide = (Storybook.CharacterSide)this.enemySide.Value;
				// LEFT maps to a negative scale and any other value to a positive one, keeping the
				// magnitude. Example: a scale x of -2 becomes 2 with RIGHT and stays -2 with LEFT.
				localScale.x = Mathf.Abs(localScale.x) * ((characterSide != Storybook.CharacterSide.LEFT) ? 1f : (-1f));
				this.m_character.transform.localScale = localScale;
			}
		}
	}
}
