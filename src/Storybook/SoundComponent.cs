/*
 * Owns a named set of FMOD-backed sound events for one GameObject and plays, stops and tunes them
 * by ObjectId. Awake registers the component with the scene reference system when its id is
 * non-zero, then waits for the level load. LoadCallback initialises each event, places it at this
 * transform and fills the lookup map; until then every lookup returns null, so all calls are
 * silently ignored. While the component is enabled, Update keeps playing 3D events at the
 * transform, and disabling or destroying it stops the events.
 */
using System.Collections.Generic;
using System;
using UnityEngine;

namespace Storybook {
	[Serializable]
	public class SoundEventItem {
		public ObjectId id;
		public SoundEvent soundEvent;
	}

	public class SoundComponent : MonoBehaviour, ISceneReference {
		[SerializeField]
		private bool m_PlayingEventsMustFinish = true;
		public ObjectId id;
		public List<SoundEventItem> soundEventList;

		private bool m_LoadComplete;
		private Dictionary<ObjectId, SoundEvent> m_soundEventMap = new Dictionary<ObjectId, SoundEvent>();

		#region ISceneReference Implementation

		public ObjectId GetReferenceId() {
			return id;
		}

		public GameObject GetGameObject() {
			return this.gameObject;
		}

		#endregion

		public bool Exist(ObjectId soundEventId) {
			SoundEvent soundEvent = FindSoundEvent(soundEventId);
			return soundEvent != null ? true : false;
		}

		public void Play(ObjectId soundEventId) {
			SoundEvent soundEvent = FindSoundEvent(soundEventId);
			// With m_PlayingEventsMustFinish on, an event that is still starting, playing or
			// sustaining is not restarted. Once it is stopping or stopped, it can be played again.
			if (soundEvent != null && !(m_PlayingEventsMustFinish && soundEvent.IsPlaying())) {
				if (soundEvent.Is3D) {
					soundEvent.Set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(transform));
				}
				soundEvent.Play();
			}
		}

		public void Stop(ObjectId soundEventId) {
			SoundEvent soundEvent = FindSoundEvent(soundEventId);
			if (soundEvent != null) {
				soundEvent.Stop(false);
			}
		}

		/// <summary>
		/// Stops without releasing, so the instances can be played again.
		/// </summary>
		public void StopAll() {
			foreach (KeyValuePair<ObjectId, SoundEvent> entry in m_soundEventMap) {
				entry.Value.Stop(false);
			}
		}

		public bool IsPlaying(ObjectId soundEventId) {
			SoundEvent soundEvent = FindSoundEvent(soundEventId);

			bool isPlaying = false;
			if (soundEvent != null) {
				isPlaying = soundEvent.IsPlaying();
			}
			return isPlaying;
		}

		public void SetParameter(ObjectId soundEventId, ObjectId parameterId, float value) {
			SoundEvent soundEvent = FindSoundEvent(soundEventId);
			if (soundEvent != null) {
				soundEvent.SetParameterValue(parameterId, value);
			}
		}

		public void TriggerCue(ObjectId soundEventId) {
			SoundEvent soundEvent = FindSoundEvent(soundEventId);
			if (soundEvent != null) {
				soundEvent.TriggerCue();
			}
		}

		public void LoadCallback() {
			foreach (SoundEventItem soundEventItem in soundEventList) {
				soundEventItem.soundEvent.Init();
				soundEventItem.soundEvent.Set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(this.transform));
				m_soundEventMap[soundEventItem.id] = soundEventItem.soundEvent;
			}

			m_LoadComplete = true;

			// The subscription is dropped once loading is done. OnDestroy checks m_LoadComplete so
			// that it only unsubscribes when this callback has not run.
			LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
			NeedsUpdate();
		}

		void Awake() {
			if (id.Id != 0) {
				SceneReferenceSystem.Instance.RegisterObject(this);
			}
			LevelSystem.Instance.SubscribeToLoadComplete(LoadCallback);
		}

		private void Update() {
			if (m_LoadComplete) {
				foreach (SoundEventItem soundEventItem in soundEventList) {
					SoundEvent soundEvent = soundEventItem.soundEvent;
					if (soundEvent.IsPlaying() && soundEvent.Is3D) {
						soundEvent.Set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(this.transform));
					}
				}
			}
		}

		private void OnDisable() {
			foreach (KeyValuePair<ObjectId, SoundEvent> entry in m_soundEventMap) {
				if (entry.Value.stopOnDisable) {
					entry.Value.Stop(false);
				}
			}
		}

		/// <summary>
		/// Destroying stops and releases every instance. Disabling only stops the events flagged
		/// stopOnDisable and does not release them.
		/// </summary>
		private void OnDestroy() {
			if (!m_LoadComplete) {
				LevelSystem.Instance.UnsubscribeFromLoadComplete(LoadCallback);
			}
			foreach (KeyValuePair<ObjectId, SoundEvent> entry in m_soundEventMap) {
				entry.Value.Stop(true);
			}
		}

		private SoundEvent FindSoundEvent(ObjectId soundEventId) {
			SoundEvent soundEvent = null;
			if (m_LoadComplete) {
				m_soundEventMap.TryGetValue(soundEventId, out soundEvent);
			}
			return soundEvent;
		}

		/// <summary>
		/// The only work Update does is moving playing 3D events with the transform. This leaves
		/// the component enabled only when the object is not found to be static.
		/// </summary>
		private void NeedsUpdate() {
			bool is3D = true;
			foreach (KeyValuePair<ObjectId, SoundEvent> entry in m_soundEventMap) {
				var soundEvent = entry.Value;
				is3D |= soundEvent.Is3D;
			}

			bool gameObjectStatic = gameObject.isStatic;
			if (is3D && !gameObjectStatic) {
				var trans = gameObject.transform;
				while (trans.parent != null) {
					gameObjectStatic |= trans.gameObject.isStatic;
					trans = trans.parent;
				}
			}
			enabled = is3D && !gameObjectStatic;
		}
	}
}
