/*
 * Wraps one FMOD Studio event. Init looks up the description by path, creates a single instance,
 * records whether the event is 3D and maps each FMOD parameter name to its index. Play pushes the
 * configured parameter values and the optional attenuation override, then starts that same
 * instance. Stop, Release and the query methods act on this instance until it is released.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class SoundEventParameter {
		public ObjectId id;
		public float value = 0;
	}

	[System.Serializable]
	public class SoundEvent {
		private FMOD.Studio.EventDescription m_eventDescription;
		private FMOD.Studio.EventInstance m_instance;

		private bool m_is3D = false;
		public bool Is3D {
			get { return m_is3D; }
		}

		[FMODUnity.EventRef]
		public string eventName = string.Empty;
		public bool allowFadeout = true;
		public bool stopOnDisable = true;

		public bool overrideAttenuation = false;
		public float overrideMinDistance = -1;
		public float overrideMaxDistance = -1;

		public List<SoundEventParameter> parameterList;

		/// <summary>
		/// Keys are ObjectIds built from FMOD parameter names; values are the indices that
		/// setParameterValueByIndex takes.
		/// </summary>
		private Dictionary<ObjectId, int> m_parameterMap = new Dictionary<ObjectId, int>();

		private void Lookup() {
			m_eventDescription = FMODUnity.RuntimeManager.GetEventDescription(eventName);
		}

		public void Init() {
			FMODUnity.RuntimeUtils.EnforceLibraryOrder();
			m_eventDescription = FMODUnity.RuntimeManager.GetEventDescription(eventName);
			m_eventDescription.createInstance(out m_instance);
			m_eventDescription.is3D(out m_is3D);

			FillParameterMap();
		}

		public void Play() {
			if (string.IsNullOrEmpty(eventName)) {
				return;
			}
			foreach (var parameter in parameterList) {
				SetParameterValue(parameter.id, parameter.value);
			}

			// Minimum and maximum distance are only overridden for 3D events, and the -1 defaults
			// are never sent unless overrideAttenuation is on.
			if (m_is3D && overrideAttenuation) {
				m_instance.setProperty(FMOD.Studio.EVENT_PROPERTY.MINIMUM_DISTANCE, overrideMinDistance);
				m_instance.setProperty(FMOD.Studio.EVENT_PROPERTY.MAXIMUM_DISTANCE, overrideMaxDistance);
			}

			// Only one instance exists, so playing again restarts it rather than adding a second
			// voice.
			m_instance.start();
		}

		public void Stop(bool release) {
			if (m_instance.isValid()) {
				m_instance.stop(allowFadeout ? FMOD.Studio.STOP_MODE.ALLOWFADEOUT : FMOD.Studio.STOP_MODE.IMMEDIATE);
				// After release the handle is cleared, so isValid fails; later Stop calls then do
				// nothing and IsPlaying returns false.
				if (release) {
					Release();
				}
			}
		}

		public void Release() {
			if (m_instance.isValid()) {
				m_instance.release();
				m_instance.clearHandle();
			}
		}

		public void SetParameterValue(ObjectId id, float value) {
			int index = FindParameterIndex(id);
			// An id that is not among the event's parameters gives -1 and is skipped.
			if (index != -1) {
				m_instance.setParameterValueByIndex(index, value);
			}
		}

		public float GetParameterValue(ObjectId id) {
			float parameterValue = 0f;
			return parameterValue;
		}

		public void Set3DAttributes(FMOD.ATTRIBUTES_3D attributes) {
			m_instance.set3DAttributes(attributes);
		}

		public void TriggerCue() {
			m_instance.triggerCue();
		}

		public bool IsPlaying() {
			if (m_instance.isValid()) {
				FMOD.Studio.PLAYBACK_STATE state;
				m_instance.getPlaybackState(out state);

				// STARTING, PLAYING and SUSTAINING count as playing.
				return state != FMOD.Studio.PLAYBACK_STATE.STOPPING &&
					state != FMOD.Studio.PLAYBACK_STATE.STOPPED;
			}
			return false;
		}

		private void FillParameterMap() {
			int numParameters = 0;
			m_eventDescription.getParameterCount(out numParameters);
			for (int i = 0; i < numParameters; i++) {
				FMOD.Studio.PARAMETER_DESCRIPTION description;
				m_eventDescription.getParameterByIndex(i, out description);
				m_parameterMap[new ObjectId(description.name, ObjectId.Usage.Animator)] = i;
			}
		}

		private int FindParameterIndex(ObjectId parameterId) {
			int index = -1;
			if (!m_parameterMap.TryGetValue(parameterId, out index)) {
				index = -1;
			}
			return index;
		}
	}
}
