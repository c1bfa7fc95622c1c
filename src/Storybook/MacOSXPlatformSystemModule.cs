/*
 * Supplies platform answers for macOS. Most values are fixed: user id 0, a full safe-area ratio of
 * 1.0, console operation mode and an Enter behaviour of IGNORE. Background state and language come
 * from Unity's Application. Init is the only method with an effect: it caps the frame rate. The
 * operation-mode publisher is accepted but never stored, so this module raises no mode changes.
 */
using UnityEngine;

namespace Storybook
{
    public class MacOSXPlatformSystemModule : IPlatformSystemModule
    {
        private static int TARGET_FRAME_RATE = 60;
        private EnterButtonBehaviour m_enterButtonBehaviour = EnterButtonBehaviour.IGNORE;

        public int UserId
        {
            get { return 0; }
        }

        public bool IsInBackgroundExecution
        {
            // Any loss of window focus counts as background execution.
            get { return !Application.isFocused; }
        }

        public EnterButtonBehaviour EnterButtonBehaviour
        {
            get { return m_enterButtonBehaviour;  }
        }

        public float DisplaySafeAreaRatio
        {
            get { return 1.0f; }
        }

        public SystemLanguage GetSystemLanguage
        {
            get { return Application.systemLanguage; }
        }

        public PlatformSystem.OperationMode GetOperationMode
        {
            get { return PlatformSystem.OperationMode.Console; }
        }

        public void SetOperationModeChangeEvent(EventPublisher<PlatformSystem.OperationMode> eventPublisher)
        {
            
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
        /// With a 144 Hz display, vSync is switched off and the target is set to 60, because Unity
        /// only honours targetFrameRate while vSyncCount is 0. At 60 Hz or below, both settings are
        /// left as they are.
        /// </summary>
        void ForcevSyncCount()
        {
            int refreshRate = Screen.currentResolution.refreshRate;
            if (refreshRate > TARGET_FRAME_RATE)
            {
                QualitySettings.vSyncCount = 0;
                Application.targetFrameRate = TARGET_FRAME_RATE;
            }
        }
    }
}
