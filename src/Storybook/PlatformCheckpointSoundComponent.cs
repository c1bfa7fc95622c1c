/*
 * Plays a sound chosen by checkpoint number. Start copies the inspector list into a lookup by
 * index, and Play reads a float from the incoming event parameters and plays the mapped sound
 * through the linked SoundComponent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {
	public class PlatformCheckpointSoundComponent : MonoBehaviour {
		[Serializable]
		public class PlatformCheckpointSoundEvent {
			public int checkpointIndex;
			public ObjectId soundEventId;
		}

		private Dictionary<int, ObjectId> m_soundEventMap = new Dictionary<int, ObjectId>();

		[Header("Components")]
		public SoundComponent soundComponent;

		[Header("Audio events")]
		public List<PlatformCheckpointSoundEvent> soundEventsList;

		[Header("General")]
		public ObjectId eventId = new ObjectId("Event Id", ObjectId.Usage.Animator);

		public void Play(EventParameters eventParameters) {
			var eventFloatParameter = eventParameters.floatParameterList.Find(x => x.parameterId == eventId);
			if (eventFloatParameter != null) {
				ObjectId soundEventId = null;
				// The float is cast to int, which truncates toward zero, so 2.9 picks checkpoint
				// 2. An index with no entry plays nothing.
				if (m_soundEventMap.TryGetValue((int)eventFloatParameter.value, out soundEventId)) {
					soundComponent.Play(soundEventId);
				}
			}
		}

		private void Start() {
			foreach (PlatformCheckpointSoundComponent.PlatformCheckpointSoundEvent soundEvent in soundEventsList) {
				// A repeated checkpointIndex keeps the last entry in the list.
				m_soundEventMap[soundEvent.checkpointIndex] = soundEvent.soundEventId;
			}
		}
	}
}
