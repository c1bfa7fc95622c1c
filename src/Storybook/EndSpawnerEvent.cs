/*
 * Forwards an empty parameter set to a serialized EventWithParameters, and converts implicitly to
 * that event, which may be null.
 */
using System;

namespace Storybook
{
    [Serializable]
    public class EndSpawnerEvent
    {
        public EventWithParameters endSpawnerEvent;

        private EventParameters m_parameters = new EventParameters();

        public void SendEndSpawnerEvent()
        {
            if (endSpawnerEvent != null)
            {
                endSpawnerEvent.Invoke(m_parameters);
            }
        }

        static public implicit operator EventWithParameters(EndSpawnerEvent ese)
        {
            return ese.endSpawnerEvent;
        }
    }
}
