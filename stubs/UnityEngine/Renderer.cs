// Stand-in for UnityEngine.Renderer and ParticleSystem (Unity is absent): state kept, nothing drawn.
namespace UnityEngine
{
    public class Renderer : Component
    {
        public bool enabled = true;
    }

    public class ParticleSystem : Component
    {
        private bool m_playing;
        private bool m_paused;

        public bool isPlaying
        {
            get { return m_playing; }
        }

        public bool isPaused
        {
            get { return m_paused; }
        }

        public void Play()
        {
            m_playing = true;
            m_paused = false;
        }

        public void Pause()
        {
            m_playing = false;
            m_paused = true;
        }

        public void Stop()
        {
            m_playing = false;
            m_paused = false;
        }
    }
}
