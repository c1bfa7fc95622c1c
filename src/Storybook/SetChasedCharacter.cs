/*
 * Assigns the Character found on chasedGameObject as the ChasedCharacter of the owner's Character,
 * once on entry or every frame with everyFrame. Two separate caches are kept, the owner's and the
 * chased one, each paired with its own cached GameObject.
 */
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// Set the chased game object in a character
	/// </summary>
	[HutongGames.PlayMaker.ActionCategory("DTales/Character")]
	[HutongGames.PlayMaker.Tooltip("Set the chased game object in a character")]
	public class SetChasedCharacter : HutongGames.PlayMaker.FsmStateAction
	{
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.CheckForComponent(typeof(Storybook.Character))]
		[HutongGames.PlayMaker.Tooltip("The GameObject with the Character attached")]
		public HutongGames.PlayMaker.FsmOwnerDefault charaGameObject;

		[HutongGames.PlayMaker.Tooltip("The chasing game object (with the Character) to set")]
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.Variable)]
		public HutongGames.PlayMaker.FsmGameObject chasedGameObject;

		[HutongGames.PlayMaker.Tooltip("Set to true if set must be made every frame")]
		public bool everyFrame;

		protected Storybook.Character m_character;

		protected GameObject m_cachedCharaGO;

		/// <summary>
		/// Cache for the chased side, refreshed from chasedGameObject.Value independently of
		/// m_character.
		/// </summary>
		protected Storybook.Character m_chasedCharacted;

		protected GameObject m_cachedChasedGO;

		public override void Reset()
		{
			base.Reset();
			this.charaGameObject = null;
			this.chasedGameObject = null;
		}

		public override void OnEnter()
		{
			this.DoSetChasedCharacter();
			if (!this.everyFrame)
			{
				base.Finish();
			}
		}

		public override void OnUpdate()
		{
			this.DoSetChasedCharacter();
		}

		private void DoSetChasedCharacter()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.charaGameObject);
			if (Storybook.Utils.FsmActionCacheExtensionMethod.RefreshCache<Storybook.Character>(this, ownerDefaultTarget, ref this.m_cachedCharaGO, ref this.m_character))
			{
				if (Storybook.Utils.FsmActionCacheExtensionMethod.RefreshCache<Storybook.Character>(this, this.chasedGameObject.Value, ref this.m_cachedChasedGO, ref this.m_chasedCharacted))
				{
					this.m_character.ChasedCharacter = this.m_chasedCharacted;
				}
				else
				{
					// When RefreshCache fails for the chased object, the chase is cleared rather
					// than left pointing at the previous target.
					this.m_character.ChasedCharacter = null;
				}
			}
		}
	}
}
