/*
 * Enables or disables one protection module of the character's parry module on state entry, then
 * finishes. The module is chosen by a string id, which is copied into a single reused ObjectId
 * each time, so a changed FSM variable is picked up on the next entry.
 */
using UnityEngine;

namespace HutongGames.PlayMaker.Actions
{
	[ActionCategory("DTales/Character")]
	[Tooltip("Active/deactive a protection module on the character")]
	public class ProtectionEnabler : FsmStateAction
	{
		[RequiredField]
		[Tooltip("The GameObject with the Character Component")]
		public FsmOwnerDefault CharacterGameObject;

		[RequiredField]
		[Tooltip("The Id of the Protection module that must be enabled/disabled.")]
		public FsmString protectionModuleId;

		[RequiredField]
		[Tooltip("Check to activate, uncheck to deactivate the protection module.")]
		public FsmBool enableProtection = false;

		/// <summary>
		/// Reused across entries instead of building an ObjectId per call. SetId is called on it in
		/// OnEnter before each use, so its initial empty id is never passed on.
		/// </summary>
		private Storybook.ObjectId m_protectionModuleId = new Storybook.ObjectId( string.Empty, Storybook.ObjectId.Usage.Animator );

		GameObject m_ChachedGO;
		Storybook.Character m_ChachedComponent;

		public override void Reset()
		{
			enableProtection = false;
			protectionModuleId = string.Empty;
		}

		public override void OnEnter()
		{
			UpdateChache( Fsm.GetOwnerDefaultTarget( CharacterGameObject ), ref m_ChachedGO, ref m_ChachedComponent );
			if( m_ChachedComponent != null)
			{
				m_protectionModuleId.SetId( protectionModuleId.Value );
				m_ChachedComponent.parryModule.EnableProtectionModule( m_protectionModuleId, enableProtection.Value );
			}
			Finish();
		}

		/// <summary>
		/// The lookup repeats only when the cache is empty or the target changed, and the result
		/// lives in the ref fields.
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
