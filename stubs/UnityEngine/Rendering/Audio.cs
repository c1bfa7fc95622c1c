// Stand-in for UnityEngine.AudioSource and AudioClip (Unity is absent): clips have a length, sources play them over time; nothing is heard.
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        private float m_length;
        private int m_samples;
        private int m_channels;
        private int m_frequency;

        private AudioClip()
        {
            EngineLoop.Register(this);
        }

        /// <summary>A silent clip of lengthSamples samples at frequency samples a second.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            // No argument is checked in this stub: a length, channel count or frequency of 0 or
            // less, which Unity's Create rejects with an ArgumentException, still gives a clip
            // here, and a frequency of 0 or less gives that clip a length of 0.
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_samples = lengthSamples;
            clip.m_channels = channels;
            clip.m_frequency = frequency;
            clip.m_length = frequency > 0 ? (float)lengthSamples / frequency : 0.0f;
            return clip;
        }

        /// <summary>Seconds.</summary>
        public float length
        {
            get { return m_length; }
        }

        public int samples
        {
            get { return m_samples; }
        }

        public int channels
        {
            get { return m_channels; }
        }

        public int frequency
        {
            get { return m_frequency; }
        }
    }

    /// <summary>PlayOneShot plays a clip over the source's own; each one-shot is kept in OneShotsPlayed for the host and plays for its clip's length.</summary>
    public class AudioSource : Behaviour, IEngineStep
    {
        [SerializeField]
        private AudioClip m_Clip;
        [SerializeField]
        private float m_Volume = 1.0f;
        [SerializeField]
        private bool m_Loop;
        [SerializeField]
        private bool m_PlayOnAwake = true;

        private bool m_playing;
        private float m_time;
        private readonly List<float> m_oneShotsLeft = new List<float>();

        /// <summary>Host side: every clip PlayOneShot was given, with its volume scale, in order.</summary>
        public readonly List<KeyValuePair<AudioClip, float>> OneShotsPlayed = new List<KeyValuePair<AudioClip, float>>();

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool playOnAwake
        {
            get { return m_PlayOnAwake; }
            set { m_PlayOnAwake = value; }
        }

        public bool isPlaying
        {
            get { return m_playing || m_oneShotsLeft.Count > 0; }
        }

        /// <summary>Seconds into the source's clip.</summary>
        public float time
        {
            get { return m_time; }
            set { m_time = value; }
        }

        public void Play()
        {
            m_time = 0.0f;
            m_playing = m_Clip != null;
        }

        public void Stop()
        {
            m_playing = false;
            m_time = 0.0f;
            m_oneShotsLeft.Clear();
        }

        public void PlayOneShot(AudioClip clip, float volumeScale = 1.0f)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            OneShotsPlayed.Add(new KeyValuePair<AudioClip, float>(clip, volumeScale));
            m_oneShotsLeft.Add(clip.length);
        }

        internal override void EngineEnable()
        {
            if (m_PlayOnAwake && m_Clip != null)
            {
                Play();
            }
        }

        internal override void EngineDisable()
        {
            Stop();
        }

        void IEngineStep.EngineStep(float deltaTime)
        {
            for (int i = m_oneShotsLeft.Count - 1; i >= 0; i--)
            {
                m_oneShotsLeft[i] -= deltaTime;
                if (m_oneShotsLeft[i] <= 0.0f)
                {
                    m_oneShotsLeft.RemoveAt(i);
                }
            }
            if (m_playing && m_Clip != null)
            {
                m_time += deltaTime;
                if (m_time >= m_Clip.length)
                {
                    if (m_Loop && m_Clip.length > 0.0f)
                    {
                        m_time %= m_Clip.length;
                    }
                    else
                    {
                        m_playing = false;
                        m_time = 0.0f;
                    }
                }
            }
        }
    }
}
