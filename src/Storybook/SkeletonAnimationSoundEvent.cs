/*
 * Plays and stops a sound when a Spine animation starts or completes on any track. Awake
 * subscribes to the Start and Complete events of the SkeletonAnimation on the same GameObject.
 * Each event maps to an enum value that is compared with the play and stop events chosen in the
 * inspector.
 */
using Spine;
using UnityEngine;

namespace Storybook {
	public class SkeletonAnimationSoundEvent : MonoBehaviour {
		public enum SkeletonAnimationEvent {
			None = 0,
			OnStart = 1,
			OnComplete = 2,
		}

		[SerializeField]
		private SoundComponent soundComponent;

		[SerializeField]
		private ObjectId soundComponentId = new ObjectId("SoundComponent Id", ObjectId.Usage.Animator);
		[SerializeField]
		private ObjectId soundEventId = new ObjectId("Sound Event Id", ObjectId.Usage.Animator);
		[SerializeField]
		private SkeletonAnimationEvent playEvent;
		[SerializeField]
		private SkeletonAnimationEvent stopEvent;

		private void Awake() {
			var skeletonState = GetComponent<SkeletonAnimation>();
			skeletonState.state.Start += State_Start;
			skeletonState.state.Complete += State_Complete;
		}

		void State_Start(Spine.AnimationState state, int trackIndex) {
			HandleEvent(SkeletonAnimationEvent.OnStart);
		}

		void State_Complete(Spine.AnimationState state, int trackIndex, int loopCount) {
			HandleEvent(SkeletonAnimationEvent.OnComplete);
		}

		/// <summary>
		/// If play and stop name the same event, Play runs first and Stop follows at once. None
		/// never matches, because the handlers only raise OnStart and OnComplete.
		/// </summary>
		private void HandleEvent(SkeletonAnimationEvent skeletonAnimationEvent) {
			if (playEvent == skeletonAnimationEvent) {
				Play();
			}
			if (stopEvent == skeletonAnimationEvent) {
				Stop();
			}
		}

		private void Play() {
			if (soundComponent != null) {
				soundComponent.Play(soundEventId);
			}
		}

		private void Stop() {
			if (soundComponent != null) {
				soundComponent.Stop(soundEventId);
			}
		}
	}
}
