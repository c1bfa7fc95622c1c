/*
 * Drives an Animator float from a PlayMaker FSM's health: each frame it writes current health
 * divided by initial health, so 30 of 120 gives 0.25.
 */
using UnityEngine;

namespace Storybook
{
	public class EffortAnimationInput : MonoBehaviour
	{
		[Header("Animator")]
		public Animator charaAnimator ;

		[Tooltip("In this parameter will be written the current remaining healt percentage")]
		public ObjectId effortParameterId;
		
		[Header("Damage FSM")]
		public PlayMakerFSM damageFSM ;
		public string initialHealthVariable ;
		public string currentHealthVariable ;
		private HutongGames.PlayMaker.FsmFloat m_currentHealth ;
		private float m_initialHealth ;
	
		
		private void Start() 
		{
			// The initial health is read once as a value, while current health keeps the FsmFloat
			// so each Update sees its latest value.
			m_initialHealth = damageFSM.FsmVariables.GetFsmFloat(initialHealthVariable).Value; ;
			m_currentHealth = damageFSM.FsmVariables.GetFsmFloat(currentHealthVariable) ;
		}
		
		private void Update() 
		{
			if(charaAnimator.isActiveAndEnabled)
			{
				float remainingHealth = m_currentHealth.Value / m_initialHealth ;
				charaAnimator.SetFloat( effortParameterId.Id, remainingHealth ) ;
			}
		}
	}
}
