/*
 * Copies the GameObject of the character's ChasedCharacter into an FSM variable, once on entry or
 * every frame with everyFrame. When no character is being chased, the variable is set to null
 * rather than left at its old value.
 */
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// Get the chased character, null if not set
	/// </summary>
	[HutongGames.PlayMaker.ActionCategory("DTales/Character")]
	[HutongGames.PlayMaker.Tooltip("Get the chased character, null if not set")]
	public class GetChasedCharacter : HutongGames.PlayMaker.FsmStateAction {
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.CheckForComponent(typeof(Storybook.Character))]
		[HutongGames.PlayMaker.Tooltip("The GameObject with the Character attached")]
		public HutongGames.PlayMaker.FsmOwnerDefault charaGameObject;

		[HutongGames.PlayMaker.Tooltip("Store the chared character")]
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.Variable)]
		public HutongGames.PlayMaker.FsmGameObject chasedGameObject;

		[HutongGames.PlayMaker.Tooltip("Set to true if set must be made every frame")]
		public bool everyFrame;

		protected Storybook.Character m_character;

		protected GameObject m_chachedCharaGO;

		public override void Reset()
		{
			base.Reset();
			this.chasedGameObject = null;
			this.charaGameObject = null;
		}

		public override void OnEnter()
		{
			this.DoGetChasedCharacter();
			if (!this.everyFrame)
			{
				base.Finish();
			}
		}

		public override void OnUpdate()
		{
			this.DoGetChasedCharacter();
		}

		private void DoGetChasedCharacter()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.charaGameObject);
			// The whole step is skipped when the owner has no usable Character or no destination
			// variable is assigned, and in that case the variable keeps whatever it held.
			if (Storybook.Utils.FsmActionCacheExtensionMethod.RefreshCache<Storybook.Character>(this, ownerDefaultTarget, ref this.m_chachedCharaGO, ref this.m_character) && this.chasedGameObject != null)
			{
				Storybook.Character chasedCharacter = this.m_character.ChasedCharacter;
				// Character exposes gameObject, so Unity's overloaded != applies, and a destroyed
				// chased Character also yields null here.
				this.chasedGameObject.Value = ((!(chasedCharacter != null)) ? null : chasedCharacter.gameObject);
			}
		}
	}
}
