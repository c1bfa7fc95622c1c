/*
 * Invokes its serialized event with a parameter set that never gets entries, skipping the call
 * when no event is assigned; the implicit conversion hands out the inner event, possibly null.
 */
using System;

namespace Storybook
{
    [Serializable]
    public class SpawnerWaveCompletedEvent
    {
        public EventWithParameters spawnerWaveCompletedEvent;

        private EventParameters m_parameters = new EventParameters();

        public void SendSpawnerWaveCompletedEvent()
        {
            if (spawnerWaveCompletedEvent != null)
            {
                spawnerWaveCompletedEvent.Invoke(m_parameters);
            }
        }

        static public implicit operator EventWithParameters(SpawnerWaveCompletedEvent swce)
        {
            return swce.spawnerWaveCompletedEvent;
        }
    }
}
