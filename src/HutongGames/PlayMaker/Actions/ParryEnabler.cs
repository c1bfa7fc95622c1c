/*
 * Switches the character's parry module on or off from enableParry when the state is entered, then
 * finishes immediately. Unlike the damage action, nothing is restored on exit.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Character")]
	[Tooltip("Active/deactive parry module on the character")]
	public class ParryEnabler : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject with the Character Component")]
		public FsmOwnerDefault CharacterGameObject;

		[RequiredField]
		[Tooltip("Check to activate, uncheck to deactivate the parry.")]
		public FsmBool enableParry;

		GameObject m_ChachedGO;
		Storybook.Character m_ChachedComponent;

		public override void Reset()
		{
			enableParry = false;
		}

		public override void OnEnter()
		{
			UpdateChache( Fsm.GetOwnerDefaultTarget( CharacterGameObject ), ref m_ChachedGO, ref m_ChachedComponent );
			if( m_ChachedComponent != null )
			{
				m_ChachedComponent.parryModule.Enable = this.enableParry.Value;
			}
			Finish();
		}

		/// <summary>
		/// The Character found on the target is kept in the ref field. It is looked up again only
		/// when the cache is empty or the target GameObject changed. Callers read the ref field,
		/// not the returned default.
		/// </summary>
		T UpdateChache<T>( GameObject go, ref GameObject chachedGO, ref T component )
		{
			if( go == null )
			{
				return default( T );
			}
			if( component == null || chachedGO != go )
			{
				component = go.GetComponent<T>();
				chachedGO = go;
				if( component == null )
				{
					LogWarning( "Missing component: " + typeof( T ).FullName + " on: " + go.name );
				}
			}

			return default( T );
		}
	}
}
