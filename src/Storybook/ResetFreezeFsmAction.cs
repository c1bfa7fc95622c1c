/*
 * Clears the frozen state of the Character on a given GameObject by calling ResetFreezed on entry,
 * the counterpart of FreezeFsmAction. A missing GameObject or Character logs an error instead, and
 * each path ends in Finish.
 */
using UnityEngine;

namespace Storybook {
	[HutongGames.PlayMaker.ActionCategory( "DTales/Freeze" )]
	public class ResetFreezeFsmAction : HutongGames.PlayMaker.FsmStateAction {
		[HutongGames.PlayMaker.RequiredField]
		[HutongGames.PlayMaker.Tooltip( "Chara to freezed" )]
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

			chara.ResetFreezed();
			Finish();
		}
	}
}
