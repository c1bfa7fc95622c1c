/*
 * Forwards an empty parameter set to its serialized event when one is assigned, and converts
 * implicitly to that event for callers expecting EventWithParameters.
 */
using System;

namespace Storybook
{
    [Serializable]
    public class SpawnEvent
    {
        public EventWithParameters spawnEvent;

        private EventParameters m_parameters = new EventParameters();

        public void SendSpawnEvent()
        {
            if (spawnEvent != null)
            {
                spawnEvent.Invoke(m_parameters);
            }
        }

        static public implicit operator EventWithParameters(SpawnEvent se)
        {
            return se.spawnEvent;
        }
    }
}
