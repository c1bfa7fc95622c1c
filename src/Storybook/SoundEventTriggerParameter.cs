/*
 * Copies animator float values into the parameters of one sound event while a state runs. Each
 * entry reads the animator float named by parameterName and sets the sound event parameter
 * soundEventParameterId on the SoundComponent. It does this only when UpdateOnInstant accepts the
 * current enter, update or exit instant.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class FloatAnimatorToSoundComponentParameter : ParameterSetterWrapper, AnimatorToSoundComponentParameterSetter {
		public ObjectId soundEventParameterId;

		public void SetValue(Animator animator, SoundComponent soundComponent, ObjectId soundEventId, SetterInstant instant) {
			if (UpdateOnInstant(instant)) {
				var value = animator.GetFloat(parameterName);
				soundComponent.SetParameter(soundEventId, soundEventParameterId, value);
			}
		}
	}

	public class SoundEventTriggerParameter : StateMachineBehaviour {
		public ObjectId soundEventId = new ObjectId("Sound Event Id", ObjectId.Usage.Animator);
		public List<FloatAnimatorToSoundComponentParameter> floatAnimatorToSoundComponentParameterList;
		
		private bool m_cached;
		private SoundComponent m_soundComponent;

		/// <summary>
		/// Looks up the proxy once, on the first OnStateEnter, and never again, even if none was
		/// found.
		/// </summary>
		void CacheSoundComponent(Animator animator) {
			if (!m_cached) {
				var soundComponentAnimatorProxy = animator.GetComponent<SoundComponentAnimatorProxy>();
				if (soundComponentAnimatorProxy != null) {
					m_soundComponent = soundComponentAnimatorProxy.soundComponent;
				}
				m_cached = true;
			}
		}

		void SetParameter<T>(List<T> parameterList, Animator animator, SetterInstant instant) {
			// Without a SoundComponent nothing is forwarded. A missing event or parameter is
			// skipped further down, by SoundComponent and SoundEvent.
			if (m_soundComponent != null) {
				for (int i = 0; i < parameterList.Count; ++i) {
					var parameter = parameterList[i] as AnimatorToSoundComponentParameterSetter;
					parameter.SetValue(animator, m_soundComponent, soundEventId, instant);
				}
			}
		}

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			CacheSoundComponent(animator);
			SetParameter(floatAnimatorToSoundComponentParameterList, animator, SetterInstant.ON_ENTER);
		}

		/// <summary>
		/// When an entry accepts ON_UPDATE, a float that moves from 0 to 1 during the state, for
		/// example, is streamed to the sound every frame.
		/// </summary>
		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			SetParameter(floatAnimatorToSoundComponentParameterList, animator, SetterInstant.ON_UPDATE);
		}

		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			SetParameter(floatAnimatorToSoundComponentParameterList, animator, SetterInstant.ON_EXIT);
		}
	}
}
