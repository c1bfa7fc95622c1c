/*
 * Inspects the last attack the character received and reports whether it came from a berseker. It
 * stores that flag and can send one of two events. It runs once on entry or every frame with
 * everyFrame, and in per-frame mode an event is sent on each frame the attack info is valid.
 */
using UnityEngine;

namespace Storybook
{
	/// <summary>
	/// Allow to know if a character has been hit by another chara in berseker mode
	/// </summary>
	[HutongGames.PlayMaker.ActionCategory("DTales/Character")]
	[HutongGames.PlayMaker.Tooltip("Allow to know if a character has been hit by another chara in berseker mode")]
	public class HitByBerseker : HutongGames.PlayMaker.FsmStateAction
	{
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.CheckForComponent(typeof(Storybook.Character))]
		[HutongGames.PlayMaker.Tooltip("The GameObject with the Character attached")]
		public HutongGames.PlayMaker.FsmOwnerDefault charaGameObject;

		[HutongGames.PlayMaker.Tooltip("True if the LAST attack received by the charaGameObject is from a berseker")]
		[HutongGames.PlayMaker.UIHint(HutongGames.PlayMaker.UIHint.Variable)]
		public HutongGames.PlayMaker.FsmBool storeValue;

		[HutongGames.PlayMaker.Tooltip("Event to send if the character has been hit by a berseker in this frame")]
		public HutongGames.PlayMaker.FsmEvent hitByBersekerEvent;

		[HutongGames.PlayMaker.Tooltip("Event to send if the character has not been hit by a berseker in this frame")]
		public HutongGames.PlayMaker.FsmEvent hitByNormalEvent;

		[HutongGames.PlayMaker.Tooltip("Set to true if the check must be made every frame")]
		public bool everyFrame;

		protected Storybook.Character m_character;

		protected GameObject m_chachedCharaGO;

		public override void Reset()
		{
			base.Reset();
			this.storeValue = null;
			this.hitByBersekerEvent = null;
			this.hitByNormalEvent = null;
			this.charaGameObject = null;
		}

		public override void OnEnter()
		{
			this.DoGetHitByBerseker();
			if (!this.everyFrame)
			{
				base.Finish();
			}
		}

		public override void OnUpdate()
		{
			this.DoGetHitByBerseker();
		}

		private void DoGetHitByBerseker()
		{
			GameObject ownerDefaultTarget = base.Fsm.GetOwnerDefaultTarget(this.charaGameObject);
			// Nothing is stored or sent when the owner has no usable Character.
			if (Storybook.Utils.FsmActionCacheExtensionMethod.RefreshCache<Storybook.Character>(this, ownerDefaultTarget, ref this.m_chachedCharaGO, ref this.m_character))
			{
				// storeValue is written whether or not the attack info is valid; only the events
				// check IsValid.
				bool fromBerseker = this.m_character.ReceivedAttackInfo.FromBerseker;
				if (this.storeValue != null)
				{
					this.storeValue.Value = fromBerseker;
				}
				if (this.m_character.ReceivedAttackInfo.IsValid)
				{
					// At most one event goes out per call, because the two branches test opposite
					// values of fromBerseker, and a null event just skips its branch. Example:
					// valid info with FromBerseker true sends only hitByBersekerEvent.
					if (fromBerseker && this.hitByBersekerEvent != null)
					{
						base.Fsm.Event(this.hitByBersekerEvent);
					}
					if (!fromBerseker && this.hitByNormalEvent != null)
					{
						base.Fsm.Event(this.hitByNormalEvent);
					}
				}
			}
		}
	}
}
