/*
 * Plays or stops a sound event at the state callback chosen for each, through the SoundComponent
 * found via the animator's proxy. The first OnStateEnter caches that component and converts the
 * old bool flags into playEvent.
 */
using UnityEngine;

namespace Storybook {
	public class SoundEventPlay : StateMachineBehaviour {
		public ObjectId soundEventId = new ObjectId("Sound Event Id", ObjectId.Usage.Animator);

		public enum StateMachineEvent {
			None = 0,
			OnStateEnter = 1,
			OnStateUpdate = 2,
			OnStateExit = 3,
		};

		public StateMachineEvent playEvent;
		public StateMachineEvent stopEvent;

		[Header("OLD EVENT FLAG DON'T USE IT")]
		public bool playOnEnter;
		public bool playOnUpdate;
		public bool playOnExit;

		private bool m_cached;
		private SoundComponent m_soundComponent;

		void CacheSoundComponent(Animator animator) {
			if (!m_cached) {
				// The old flags take priority in the order enter, update, exit, and only overwrite
				// playEvent when one of them is set.
				if (playOnEnter) {
					playEvent = StateMachineEvent.OnStateEnter;
				} else if (playOnUpdate) {
					playEvent = StateMachineEvent.OnStateUpdate;
				} else  if (playOnExit) {
					playEvent = StateMachineEvent.OnStateExit;
				}

				var soundComponentAnimatorProxy = animator.GetComponent<SoundComponentAnimatorProxy>();
				if (soundComponentAnimatorProxy != null) {
					m_soundComponent = soundComponentAnimatorProxy.soundComponent;
				}
				// The flag is set even when no proxy is found, so the lookup is never retried and
				// Play and Stop then do nothing. Update or exit callbacks that arrive before the
				// first enter also do nothing.
				m_cached = true;
			}
		}

		override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			CacheSoundComponent(animator);
			HandleEvent(StateMachineEvent.OnStateEnter);
		}

		override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			HandleEvent(StateMachineEvent.OnStateUpdate);
		}

		override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
			HandleEvent(StateMachineEvent.OnStateExit);
		}

		/// <summary>
		/// When both match, Play runs before Stop.
		/// </summary>
		private void HandleEvent(StateMachineEvent stateMachineEvent) {
			if (playEvent == stateMachineEvent) {
				Play();
			} 
			if (stopEvent == stateMachineEvent) {
				Stop();
			}
		}

		private void Play() {
			if (m_soundComponent != null) {
				m_soundComponent.Play(soundEventId);
			}
		}

		private void Stop() {
			if (m_soundComponent != null) {
				m_soundComponent.Stop(soundEventId);
			}
		}
	}
}
