/*
 * Platform module for Steam builds, using Facepunch.Steamworks. Init checks the app id, writes it
 * to steam_appid.txt, opens a Steam client and, if that client is valid, caps the frame rate. The
 * owner then calls Update each frame to pump the client, and Destroy on shutdown. Both do nothing
 * when the client failed to start. The other properties return fixed values: a safe-area ratio of
 * 1, Console operation mode and the IGNORE enter-button behaviour.
 */
using Facepunch.Steamworks;
using System;
using System.IO;
using UnityEngine;

namespace Storybook
{
    public class SteamPlatformSystemModule : IPlatformSystemModule
    {
        private Client m_client;
        private EnterButtonBehaviour m_enterButtonBehaviour = EnterButtonBehaviour.IGNORE;

        /// <summary>
        /// Must hold the game's app id, because Init throws while it is zero.
        /// </summary>
        static private uint STEAM_APPID = 0;
        static private string STEAM_APPID_FILE = "steam_appid.txt";
        static private int TARGET_FRAME_RATE = 60;
        /// <summary>
        /// Reads m_client directly, so it needs a successful Init.
        /// </summary>
        public int UserId { get { return (int)m_client.SteamId; } }
        public bool IsInBackgroundExecution 
        {
            get
            {
                // Loss of window focus counts as background execution.
                return Application.isFocused == false;
            }
        }
        public EnterButtonBehaviour EnterButtonBehaviour {
            get
            {
                return m_enterButtonBehaviour;
            }
        }
        public float DisplaySafeAreaRatio
        {
            get
            {
                return 1.0f;
            }
        }

        public SystemLanguage GetSystemLanguage
        {
            get
            {
                return Application.systemLanguage;
            }
        }

        public PlatformSystem.OperationMode GetOperationMode
        {
            get
            {
                return PlatformSystem.OperationMode.Console;
            }
        }

        public void SetOperationModeChangeEvent(EventPublisher<PlatformSystem.OperationMode> eventPublisher)
        {
            //We do nothing here
        }

        public void Init()
        {
            if(STEAM_APPID == 0)
            {
                throw new Exception("You need to set the STEAM_APPID to your game.");
            }
            // Configures the library for the current Unity platform before the client is created.
            Config.ForUnity(Application.platform.ToString());

            // A failure to write the file is swallowed, and client creation still runs.
            try
            {
                // write the steam_appid.txt file with our steam application id
                File.WriteAllText(STEAM_APPID_FILE, STEAM_APPID.ToString());
            }
            catch (Exception)
            {
            }

            m_client = new Client(STEAM_APPID);
            // An invalid client is dropped and the frame-rate cap is skipped. Update and Destroy
            // then do nothing.
            if (!m_client.IsValid)
            {
                m_client = null;
                return;
            }

            ForcevSyncCount();
        }

        public void Update()
        {
            if(m_client != null)
            {
                m_client.Update();
            }
        }

        public void Destroy()
        {
            if(m_client != null)
            {
                m_client.Dispose();
                m_client = null;
            }
        }

        /// <summary>
        /// Unity ignores targetFrameRate while vSyncCount is nonzero, so vSync is turned off first.
        /// Example: a 144 Hz display gets vSync off and a 60 fps target; at 60 Hz or less the
        /// settings stay as they are.
        /// </summary>
        private void ForcevSyncCount()
        {
            int displayFrequency = Screen.currentResolution.refreshRate;
            if (displayFrequency > TARGET_FRAME_RATE)
            {
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = TARGET_FRAME_RATE;
            }
        }
    }
}
