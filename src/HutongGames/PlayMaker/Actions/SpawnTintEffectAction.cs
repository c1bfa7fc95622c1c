/*
 * Spawns a tint effect chosen by id through the effect system and starts it on the
 * MaterialProperties of the character's animator object. If waitForTintToEnd is set, finishEvent
 * waits until the effect calls back, and the effect is stopped and cleared at that point.
 * Otherwise the effect is started with no callback and finishEvent is sent right away.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Character")]
	[Tooltip("Spawn selected Tint Effect")]
	public class SpawnTintEffectAction : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject with the Character Component")]
		public FsmOwnerDefault characterGameObject;

		[RequiredField]
		public FsmString tintId;

		public FsmEvent finishEvent;

		public FsmBool waitForTintToEnd;

		GameObject m_ChachedGO;
		private Storybook.Character m_characterComponent;
		private Storybook.TintEffect m_tintEffectComponent;
		private Storybook.ListenerMethod m_tintCallbackMethod;

		public override void Awake()
		{
			// Created once in Awake, so the same listener instance is handed to every effect this
			// action starts.
			m_tintCallbackMethod = new Storybook.ListenerMethod( TintCallback );
		}

		public override void OnEnter()
		{
			UpdateChache( Fsm.GetOwnerDefaultTarget( characterGameObject ), ref m_ChachedGO, ref m_characterComponent );

			// Spawn the tint effect
			var tintGO = Storybook.EffectSystem.Instance.SpawnTintEffect( new Storybook.ObjectId( tintId.Value, Storybook.ObjectId.Usage.Animator ), m_characterComponent.animator.gameObject.GetComponent<Storybook.MaterialProperties>() );
			m_tintEffectComponent = tintGO.GetComponent<Storybook.TintEffect>();

			if( waitForTintToEnd.Value == true )
			{
				m_tintEffectComponent.ConfigureAndStart( m_characterComponent.animator.gameObject.GetComponent<Storybook.MaterialProperties>(), m_tintCallbackMethod );
			}
			else
			{
				m_tintEffectComponent.ConfigureAndStart( m_characterComponent.animator.gameObject.GetComponent<Storybook.MaterialProperties>(), null );
				Fsm.Event( finishEvent );
			}
		}

		/// <summary>
		/// Invoked by the tint effect through m_tintCallbackMethod, which is only passed in when
		/// waitForTintToEnd is true. The effect is stopped and cleared before finishEvent moves the
		/// FSM on.
		/// </summary>
		public void TintCallback()
		{
			m_tintEffectComponent.StopAndClear();
			Fsm.Event( finishEvent );
		}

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
