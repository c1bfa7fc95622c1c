// Stand-in for the FMOD Studio API (FMOD is absent): event descriptions, event instances and buses as handles to kept state; nothing is heard.
using System.Collections.Generic;

namespace FMOD.Studio
{
    public enum PLAYBACK_STATE
    {
        PLAYING,
        STOPPED,
        STOPPING,
    }

    public enum STOP_MODE
    {
        ALLOWFADEOUT,
        IMMEDIATE,
    }

    public enum EVENT_PROPERTY
    {
        MINIMUM_DISTANCE,
        MAXIMUM_DISTANCE,
    }

    public struct PARAMETER_DESCRIPTION
    {
        public string name;
        public int index;
        public float minimum;
        public float maximum;
        public float defaultvalue;
    }

    /// <summary>What the banks say about one event: the host defines it, or a plain one is made on first use.</summary>
    internal class EventModel
    {
        public string path;
        public bool is3D;
        /// <summary>Timeline length in milliseconds; 0 means the event plays until it is stopped.</summary>
        public int lengthMilliseconds;
        public PARAMETER_DESCRIPTION[] parameters = new PARAMETER_DESCRIPTION[0];
    }

    internal class EventInstanceState
    {
        public EventModel model;
        public bool playing;
        public float startTime;
        public bool released;
        public bool destroyed;
        public int cues;
        public float[] parameterValues;
        public ATTRIBUTES_3D attributes;
        public readonly Dictionary<EVENT_PROPERTY, float> properties = new Dictionary<EVENT_PROPERTY, float>();

        /// <summary>Ends the playback once an event of fixed length has run its length (by the engine's unscaled clock).</summary>
        public void Settle()
        {
            if (playing && model.lengthMilliseconds > 0
                && (UnityEngine.Time.unscaledTime - startTime) * 1000.0f >= model.lengthMilliseconds)
            {
                SetStopped();
            }
        }

        public void SetStopped()
        {
            playing = false;
            if (released)
            {
                destroyed = true;
            }
        }
    }

    internal class BusState
    {
        public string path;
        public float volume = 1.0f;
        public bool paused;
        public bool mute;
    }

    public struct EventDescription
    {
        internal EventModel m_model;

        internal EventDescription(EventModel model)
        {
            m_model = model;
        }

        public bool isValid()
        {
            return m_model != null;
        }

        public RESULT createInstance(out EventInstance instance)
        {
            instance = new EventInstance();
            if (m_model == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            EventInstanceState state = new EventInstanceState();
            state.model = m_model;
            state.parameterValues = new float[m_model.parameters.Length];
            for (int i = 0; i < m_model.parameters.Length; i++)
            {
                state.parameterValues[i] = m_model.parameters[i].defaultvalue;
            }
            instance.m_state = state;
            return RESULT.OK;
        }

        public RESULT is3D(out bool is3D)
        {
            is3D = m_model != null && m_model.is3D;
            return m_model == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getParameterCount(out int count)
        {
            count = m_model == null ? 0 : m_model.parameters.Length;
            return m_model == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT getParameterByIndex(int index, out PARAMETER_DESCRIPTION parameter)
        {
            parameter = new PARAMETER_DESCRIPTION();
            if (m_model == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (index < 0 || index >= m_model.parameters.Length)
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            parameter = m_model.parameters[index];
            return RESULT.OK;
        }
    }

    /// <summary>A handle to one playing (or stoppable) copy of an event; the default handle is invalid.</summary>
    public struct EventInstance
    {
        internal EventInstanceState m_state;

        public bool isValid()
        {
            return m_state != null && !m_state.destroyed;
        }

        /// <summary>Plays from the start (again, when already playing).</summary>
        public RESULT start()
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.playing = true;
            m_state.startTime = UnityEngine.Time.unscaledTime;
            return RESULT.OK;
        }

        /// <summary>Stops at once; no fades are modelled, so ALLOWFADEOUT stops at once too.</summary>
        public RESULT stop(STOP_MODE mode)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.SetStopped();
            return RESULT.OK;
        }

        /// <summary>The instance is destroyed once it is stopped (at once when it is not playing).</summary>
        public RESULT release()
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.released = true;
            m_state.Settle();
            if (!m_state.playing)
            {
                m_state.destroyed = true;
            }
            return RESULT.OK;
        }

        /// <summary>Forgets the handle; this copy becomes invalid.</summary>
        public void clearHandle()
        {
            m_state = null;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            if (!isValid())
            {
                state = PLAYBACK_STATE.STOPPED;
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.Settle();
            state = m_state.playing ? PLAYBACK_STATE.PLAYING : PLAYBACK_STATE.STOPPED;
            return RESULT.OK;
        }

        /// <summary>Sets the parameter at index, kept within its range when it has one.</summary>
        public RESULT setParameterValueByIndex(int index, float value)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (index < 0 || index >= m_state.parameterValues.Length)
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            PARAMETER_DESCRIPTION description = m_state.model.parameters[index];
            if (description.maximum > description.minimum)
            {
                value = System.Math.Max(description.minimum, System.Math.Min(description.maximum, value));
            }
            m_state.parameterValues[index] = value;
            return RESULT.OK;
        }

        public RESULT getParameterValueByIndex(int index, out float value)
        {
            value = 0.0f;
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            if (index < 0 || index >= m_state.parameterValues.Length)
            {
                return RESULT.ERR_INVALID_PARAM;
            }
            value = m_state.parameterValues[index];
            return RESULT.OK;
        }

        public RESULT set3DAttributes(ATTRIBUTES_3D attributes)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.attributes = attributes;
            return RESULT.OK;
        }

        public RESULT get3DAttributes(out ATTRIBUTES_3D attributes)
        {
            attributes = isValid() ? m_state.attributes : new ATTRIBUTES_3D();
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT setProperty(EVENT_PROPERTY index, float value)
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.properties[index] = value;
            return RESULT.OK;
        }

        /// <summary>Lets the timeline pass a sustain point; the stand-in has no timeline content, so it only counts the cue.</summary>
        public RESULT triggerCue()
        {
            if (!isValid())
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.cues++;
            return RESULT.OK;
        }

        /// <summary>Host side: how many cues this instance was given.</summary>
        public int CuesTriggered
        {
            get { return isValid() ? m_state.cues : 0; }
        }
    }

    /// <summary>A handle to a mixer bus; it keeps volume, pause and mute. The default handle is invalid.</summary>
    public struct Bus
    {
        internal BusState m_state;

        internal Bus(BusState state)
        {
            m_state = state;
        }

        public bool isValid()
        {
            return m_state != null;
        }

        public RESULT setVolume(float volume)
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = m_state == null ? 0.0f : m_state.volume;
            return m_state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setPaused(bool paused)
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.paused = paused;
            return RESULT.OK;
        }

        public RESULT getPaused(out bool paused)
        {
            paused = m_state != null && m_state.paused;
            return m_state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }

        public RESULT setMute(bool mute)
        {
            if (m_state == null)
            {
                return RESULT.ERR_INVALID_HANDLE;
            }
            m_state.mute = mute;
            return RESULT.OK;
        }

        public RESULT getMute(out bool mute)
        {
            mute = m_state != null && m_state.mute;
            return m_state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }
}
