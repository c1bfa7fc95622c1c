/*
 * Transition rule that latches a device disconnect and reports it once. Init seeds the latch from
 * the current connection state and subscribes to device changes, Evaluate returns and clears the
 * latch, and Shutdown unsubscribes.
 */
using UnityEngine;

namespace Storybook
{
    [CreateAssetMenu(fileName = "DeviceDisconnectedTransitionRule", menuName = "GameDB/TransitionRule/DeviceDisconnectedTransitionRule", order = 1)]
    public class DeviceDisconnectedTransitionRule : TransitionRule
    {
        private bool m_trigger;

        public override void Init()
        {
            if(!InputReader.Instance.AnyDeviceConnected())
            {
                m_trigger = true;
            }

            InputReader.Instance.SubscribeToInputDeviceStateChangeEvent(OnDeviceStateChanged);
        }

        public override void Shutdown()
        {
            InputReader.Instance.UnsubscribeInputDeviceStateChangeEvent(OnDeviceStateChanged);
        }

        public override bool Evaluate()
        {
            bool evaluatedTrigger = m_trigger;
            // Clearing here makes each disconnect pass only one evaluation.
            m_trigger = false;

            return evaluatedTrigger;
        }

        private void OnDeviceStateChanged(bool connected)
        {
            // The OR keeps a pending disconnect latched even if a reconnect arrives before the
            // next evaluation.
            m_trigger |= !connected;
        }
    }
}
