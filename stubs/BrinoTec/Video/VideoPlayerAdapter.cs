// Stand-in for BrinoTec's VideoPlayerAdapter (the video plug-in is absent): a player that keeps url, time and length, plays over frames and raises its events; nothing is decoded or shown.
using UnityEngine;

namespace BrinoTec.Video
{
    /// <summary>
    /// No file is decoded, so the clip's length is scene data (or set by the host). With
    /// playOnAwake the player starts on the first frame step after it is enabled or its url
    /// changes; while playing, time grows with game time, and when it reaches length the player
    /// raises loopPointReached, then starts over when looping or stops at the end otherwise.
    /// Disabling the player stops it.
    /// </summary>
    public class VideoPlayerAdapter : MonoBehaviour, IEngineStep
    {
        public delegate void EventHandler(VideoPlayerAdapter source);

        public event EventHandler started;
        public event EventHandler loopPointReached;

        [SerializeField]
        private string m_url = "";
        [SerializeField]
        private bool m_playOnAwake = true;
        [SerializeField]
        private bool m_isLooping = false;
        [SerializeField]
        private double m_length = 0.0;

        private double m_time;
        private bool m_isPlaying;
        private bool m_isPaused;
        private bool m_autoPlayPending;

        public string url
        {
            get { return m_url; }
            set
            {
                if (m_url == value)
                {
                    return;
                }
                m_url = value;
                // A new source starts from its beginning.
                Stop();
                m_autoPlayPending = m_playOnAwake && isActiveAndEnabled;
            }
        }

        public bool playOnAwake
        {
            get { return m_playOnAwake; }
            set { m_playOnAwake = value; }
        }

        public bool isLooping
        {
            get { return m_isLooping; }
            set { m_isLooping = value; }
        }

        /// <summary>Length of the clip in seconds (the decoder's answer in Unity; kept here).</summary>
        public double length
        {
            get { return m_length; }
            set { m_length = value < 0.0 ? 0.0 : value; }
        }

        /// <summary>Playback position in seconds; setting it seeks, clamped to 0..length.</summary>
        public double time
        {
            get { return m_time; }
            set { m_time = value < 0.0 ? 0.0 : (value > m_length ? m_length : value); }
        }

        public bool isPlaying
        {
            get { return m_isPlaying; }
        }

        public bool isPaused
        {
            get { return m_isPaused; }
        }

        /// <summary>Starts or resumes playback and raises started.</summary>
        public void Play()
        {
            m_autoPlayPending = false;
            m_isPlaying = true;
            m_isPaused = false;
            if (started != null)
            {
                started(this);
            }
        }

        public void Pause()
        {
            if (m_isPlaying)
            {
                m_isPlaying = false;
                m_isPaused = true;
            }
        }

        /// <summary>Stops playback and rewinds to the start.</summary>
        public void Stop()
        {
            m_autoPlayPending = false;
            m_isPlaying = false;
            m_isPaused = false;
            m_time = 0.0;
        }

        internal override void EngineEnable()
        {
            m_autoPlayPending = m_playOnAwake;
        }

        internal override void EngineDisable()
        {
            Stop();
        }

        void IEngineStep.EngineStep(float deltaTime)
        {
            if (m_autoPlayPending)
            {
                Play();
                return;
            }
            if (!m_isPlaying)
            {
                return;
            }
            m_time += deltaTime;
            if (m_time < m_length)
            {
                return;
            }
            if (m_isLooping)
            {
                m_time = m_length > 0.0 ? m_time % m_length : 0.0;
            }
            else
            {
                m_time = m_length;
                m_isPlaying = false;
            }
            if (loopPointReached != null)
            {
                loopPointReached(this);
            }
        }
    }
}
