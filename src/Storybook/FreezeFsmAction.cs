/*
 * Puts the Character on a given GameObject into the frozen state by calling SetFreezed on entry. A
 * missing GameObject or Character logs an error instead, and every path ends in Finish.
 */
using UnityEngine;

namespace Storybook {
	[HutongGames.PlayMaker.ActionCategory( "DTales/Freeze" )]
	public class FreezeFsmAction : HutongGames.PlayMaker.FsmStateAction {
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.Tooltip( "Chara to be Freezed" )]
		public HutongGames.PlayMaker.FsmGameObject CharaFSMGameObject;

		public override void OnEnter()
		{
			base.OnEnter();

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

			chara.SetFreezed();
			Finish();
		}
	}
}
