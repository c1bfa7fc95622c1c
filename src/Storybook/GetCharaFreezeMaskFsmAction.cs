/*
 * Reads the Character's FreezeMask on entry and stores it in an FSM float variable. A missing
 * destination, GameObject or Character each logs an error and finishes without writing anything.
 */
using UnityEngine;

namespace Storybook {
	[HutongGames.PlayMaker.ActionCategory( "DTales/Freeze" )]
	public class GetCharaFreezeMaskFsmAction : HutongGames.PlayMaker.FsmStateAction {
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.Tooltip( "Chara to be Freezed" )]
		public HutongGames.PlayMaker.FsmGameObject CharaFSMGameObject;

		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.Tooltip( "Where to store the freeze mask" )]
		public HutongGames.PlayMaker.FsmFloat FreezeVariableFSM;

		public override void OnEnter()
		{
			base.OnEnter();

			if( FreezeVariableFSM == null ) {
				Debug.LogError( "Freeze destination variable is Null!" );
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
			FreezeVariableFSM.Value = (float)chara.FreezeMask;
			Finish();
		}
	}
}
