/*
 * Reads IsDead from the character's Character component into an optional bool variable, and sends
 * sendEventOnDead if the character is dead. It runs once on entry or every frame with everyFrame,
 * so a state can poll it until death.
 */
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Get the dead state from a character
    /// </summary>
    [HutongGames.PlayMaker.ActionCategory("DTales/Character")]
    [HutongGames.PlayMaker.Tooltip("Get the dead state from a character")]
    public class IsCharacterDead : HutongGames.PlayMaker.FsmStateAction
    {
        [HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.CheckForComponent(typeof(Storybook.Character))]
		[HutongGames.PlayMaker.Tooltip("The GameObject with the Character attached")]
		public HutongGames.PlayMaker.FsmOwnerDefault charaGameObject;

		[HutongGames.PlayMaker.Tooltip("Store the character dead state")]
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.Variable)]
		public HutongGames.PlayMaker.FsmBool storeValue;

		[HutongGames.PlayMaker.Tooltip("Event to send if the character is dead")]
		public HutongGames.PlayMaker.FsmEvent sendEventOnDead;

		[HutongGames.PlayMaker.Tooltip("Set to true if set must be made every frame")]
		public bool everyFrame;

		protected Storybook.Character m_character;

		protected GameObject m_chachedCharaGO;

		public override void Reset()
		{
			base.Reset();
			this.storeValue = null;
			this.sendEventOnDead = null;
			this.charaGameObject = null;
		}

		public override void OnEnter()
		{
			this.DoGetDeadState();
			if (!this.everyFrame)
			{
				base.Finish();
			}
		}

		public override void OnUpdate()
		{
			this.DoGetDeadState();
		}

		private void DoGetDeadState()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.charaGameObject);
			if (Storybook.Utils.FsmActionCacheExtensionMethod.RefreshCache<Storybook.Character>(this, ownerDefaultTarget, ref this.m_chachedCharaGO, ref this.m_character))
			{
				// storeValue is optional; a null variable only skips the store, and the dead event
				// is still checked.
				if (this.storeValue != null)
				{
					this.storeValue.Value = this.m_character.IsDead;
				}
				// No event is sent for a living character, so with everyFrame the action keeps
				// checking until IsDead turns true or the state is left.
				if (this.m_character.IsDead && this.sendEventOnDead != null)
				{
					base.Fsm.Event(this.sendEventOnDead);
				}
			}
		}
	}
}
