// Stand-in for Facepunch.Steamworks' Client (Steam is absent): a plain local client; nothing reaches a server.
using System;

namespace Facepunch.Steamworks
{
    public class Client : IDisposable
    {
        private readonly uint m_appId;

        public Client(uint appId)
        {
            m_appId = appId;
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
