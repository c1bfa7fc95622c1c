// Stand-in for Facepunch.Steamworks' Client (Steam is absent): a plain local client; nothing reaches a server.
using System;

namespace Facepunch.Steamworks
{
    public class Client : IDisposable
    {
        private readonly uint m_appId;
        private readonly Achievements m_achievements = new Achievements();

        public Client(uint appId)
        {
            m_appId = appId;
            Instance = this;
        }

        /// <summary>The client made last, until it is disposed.</summary>
        public static Client Instance { get; private set; }

        /// <summary>The app's achievements, kept locally.</summary>
        public Achievements Achievements
        {
            get { return m_achievements; }
        }

        public bool IsValid
        {
            get { return m_appId != 0; }
        }

        public ulong SteamId
        {
            get { return 0; }
        }

        public void Update()
        {
        }

        public void Dispose()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }

    public static class Config
    {
        public static string Platform;

        public static void ForUnity(string platform)
        {
            Platform = platform;
        }
    }
}
