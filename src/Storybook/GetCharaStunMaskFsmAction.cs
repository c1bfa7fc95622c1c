/*
 * Reads the Character's StunMask on entry and stores it in an FSM float variable. A missing
 * destination, GameObject or Character each logs an error and finishes without writing anything.
 */
using UnityEngine;

namespace Storybook
{
	[HutongGames.PlayMaker.ActionCategory( "DTales/Stun" )]
	public class GetCharaStunMaskFsmAction : HutongGames.PlayMaker.FsmStateAction {
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.Tooltip( "Chara to be Stunned" )]
		public HutongGames.PlayMaker.FsmGameObject CharaFSMGameObject;

		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.Tooltip( "Where to store the stun mask" )]
		public HutongGames.PlayMaker.FsmFloat StunVariableFSM;

		public override void OnEnter()
		{
			base.OnEnter();

			if( StunVariableFSM == null ) {
				Debug.LogError( "Stun destination variable is Null!" );
				Finish();
				return;
			}

			var go = CharaFSMGameObject.Value;

			if( go == null ) {
				Debug.LogError( "Chara GameObject is Null!" );
				Finish();
				return;
			}

			var chara = go.GetComponent<Storybook.Character>();

			if( chara == null ) {
				Debug.LogError( "Chara component is Null!" );
				Finish();
				return;
			}

			// The mask is cast to float because the destination is an FsmFloat, so FSM logic
			// reading it sees a float value.
			StunVariableFSM.Value = (float)chara.StunMask;
			
			Finish();
		}
	}
}
