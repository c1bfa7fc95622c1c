using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Shows the "controller disconnected" notice after the input device is lost, until a device is
    /// connected again and the player presses the device-connected confirm button. While locked
    /// (until Unlock, e.g. when a movie ends) a disconnect is remembered but not shown.
    /// </summary>
    public class PadDisconnectedNotifierUI : TSingleton<PadDisconnectedNotifierUI>
    {
        [SerializeField]
        private GameObject m_notice = null;
        [SerializeField]
        private bool m_locked = true;
        /// <summary>
        /// Optional: triggered when the player confirms, to leave the device-disconnected pause.
        /// </summary>
        [SerializeField]
        private TriggerTransitionRule m_confirmedRule = null;

        private bool m_disconnected = false;
        private InputReader m_inputReader;

        public void Unlock()
        {
            m_locked = false;
            ShowNotice();
        }

        private void Start()
        {
            m_inputReader = InputReader.Instance;
            if (m_inputReader != null)
            {
                m_disconnected = !m_inputReader.AnyDeviceConnected();
                m_inputReader.SubscribeToInputDeviceStateChangeEvent(OnDeviceStateChanged);
            }
            ShowNotice();
        }

        private void OnDestroy()
        {
            if (m_inputReader != null)
            {
                m_inputReader.UnsubscribeInputDeviceStateChangeEvent(OnDeviceStateChanged);
            }
        }

        /// <summary>
        /// A reconnect alone does not hide the notice; the player confirms it.
        /// </summary>
        private void OnDeviceStateChanged(bool connected)
        {
            if (!connected)
            {
                m_disconnected = true;
                ShowNotice();
            }
        }

        private void Update()
        {
            if (m_disconnected && !m_locked && m_inputReader != null && m_inputReader.AnyDeviceConnected()
                && m_inputReader.GetButtonDown(InputConsts.Action.DeviceConnectedConfirm))
            {
                m_disconnected = false;
                ShowNotice();
                if (m_confirmedRule != null)
                {
                    m_confirmedRule.Trigger();
                }
            }
        }

        private void ShowNotice()
        {
            if (m_notice != null)
            {
                m_notice.SetActive(m_disconnected && !m_locked);
            }
        }
    }
}
