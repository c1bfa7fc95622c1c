/*
 * Fires a stored animator trigger immediately when the animator is active, and again one frame
 * after each enable.
 */
using System.Collections;
using UnityEngine;


namespace Storybook
{	
	[RequireComponent(typeof(Animator))]
	public class AnimatedChUI : MonoBehaviour {

		private Animator m_animator = null;
		private string m_onEnableTrigger = string.Empty;

		private void Awake() {
			m_animator = GetComponent<Animator>();
		}

		private void OnEnable() {
			StartCoroutine(OnEnableCoroutine());
		}

		public void SetTrigger(string trigger) {
			// The name is kept even when the animator is inactive, so the coroutine started by the
			// next OnEnable can replay it.
			m_onEnableTrigger = trigger;
			
			if(m_animator != null && m_animator.isActiveAndEnabled) {
				m_animator.SetTrigger(m_onEnableTrigger);
			}
		}

		private IEnumerator OnEnableCoroutine() {
			yield return null;
			m_animator.SetTrigger(m_onEnableTrigger);
		}
	}
}
