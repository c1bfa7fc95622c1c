/*
 * Platform module for Windows builds with no platform service behind it. Init only caps the frame
 * rate, and Update and Destroy do nothing. The user id is always 0. The other properties return
 * the same fixed values as the Steam module, and background execution follows window focus.
 */
using System;
using UnityEngine;

namespace Storybook
{
    public class WinPlatformSystemModule : IPlatformSystemModule
    {
        static private int TARGET_FRAME_RATE = 60;
        private EnterButtonBehaviour m_enterButtonBehaviour = EnterButtonBehaviour.IGNORE;
        public int UserId
        {
            get
            {
                return 0;
            }
        }
        public bool IsInBackgroundExecution
        {
            get
            {
                return Application.isFocused == false;
            }
        }
        public EnterButtonBehaviour EnterButtonBehaviour
        {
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
            ForcevSyncCount();
        }

        public void Update()
        {
        }

        public void Destroy()
        {
        }

        /// <summary>
        /// Same rule as the Steam module. Above 60 Hz, for example at 120 Hz, vSync is turned off
        /// and the target is set to 60 fps, because Unity ignores targetFrameRate while vSync is
        /// on. At 60 Hz or less the current settings are kept.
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
