/*
 * Sets the damage-enabled flag of the Character component on the owner-default target when the
 * state is entered, then finishes at once. With revertOnExit set, leaving the state writes the
 * opposite value, so the flag holds only for the state's duration.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Character")]
	[Tooltip("Active/deactive damage recived on enemy")]
	public class DamageEnabler : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject with the Character Component")]
		public FsmOwnerDefault CharacterGameObject;

		public bool EnableDamage;

		[Tooltip("If checked set the damage enable flag on exit using the opposite value used on enter.")]
		public FsmBool revertOnExit;

		GameObject m_ChachedGO;
		Storybook.Character m_ChachedComponent;

		public override void Reset()
		{
			base.Reset();

			EnableDamage = false;
			revertOnExit = false;
		}

		public override void OnEnter()
		{
			UpdateChache( Fsm.GetOwnerDefaultTarget( CharacterGameObject ), ref m_ChachedGO, ref m_ChachedComponent );
			if( m_ChachedComponent != null )
			{
				m_ChachedComponent.DamageEnabled = EnableDamage;
			}
			Finish();
		}

		/// <summary>
		/// Fills the ref arguments instead of returning a result, and callers ignore the returned
		/// default. GetComponent runs again only when nothing is cached or the target GameObject
		/// changed. A null target leaves the cache as it was.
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

		public override void OnExit()
		{
			base.OnExit();
			if( revertOnExit.Value )
			{
				UpdateChache( Fsm.GetOwnerDefaultTarget( CharacterGameObject ), ref m_ChachedGO, ref m_ChachedComponent );
				if( m_ChachedComponent != null )
				{
					// With EnableDamage false, this turns damage back on when the state exits, and
					// with true it turns it off.
					m_ChachedComponent.DamageEnabled = EnableDamage != true;
				}
			}
		}
	}
}
