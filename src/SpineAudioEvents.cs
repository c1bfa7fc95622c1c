using System.Collections.Generic;
using UnityEngine;
using System;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Plays an AudioClip whenever the SkeletonAnimation fires a Spine.AnimationState Event.
/// Also includes basic mapping functionality so Event names can be mapped to AudioSource settings and AudioClips.
/// </summary>
[RequireComponent(typeof(SkeletonAnimation))]
public class SpineAudioEvents : MonoBehaviour {

	[HideInInspector]
	public SkeletonAnimation skeletonAnimation;
	public AudioSource audioSource;
	public List<EventPair> eventPairs = new List<EventPair>();

	[Serializable]
	public class EventPair {

		public String eventName;
		public AudioClip clip;
		[Range(0, 1)]
		public float volume = 1;

		public Button.ButtonClickedEvent onEvent;

		public int eventIndex = -1;
		public bool collapsed = true;
	}

	void Start () {
		// Reuses an existing AudioSource or adds one so PlayOneShot always has a source.
		if (!audioSource) audioSource = GetComponent<AudioSource>();
		if (!audioSource) audioSource = gameObject.AddComponent<AudioSource>();

		// This local hides the field, which stays unset.
		SkeletonAnimation skeletonAnimation = GetComponent<SkeletonAnimation>();
		skeletonAnimation.state.Event += OnEvent;
	}

	void OnEvent (Spine.AnimationState state, int trackIndex, Spine.Event e) {
		foreach (EventPair pair in eventPairs) {
			// Matching is by the event's string form and exact case; every matching pair fires, so
			// duplicates play more than once.
			if (e.ToString() == pair.eventName)
            {
				if (pair.clip)
					audioSource.PlayOneShot(pair.clip, pair.volume);

				// fire any attach call back
				if(pair.onEvent!=null)
					pair.onEvent.Invoke();
					
			}
		}
	}

}
