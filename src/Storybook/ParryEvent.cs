/*
 * Sends an empty parameter set to a privately serialized event; only the implicit conversion gives
 * other code that event.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class ParryEvent
    {
        [SerializeField]
        private EventWithParameters parryEvent;

        private EventParameters m_parameters = new EventParameters();

        public void SendParryEvent()
        {
            if (parryEvent != null)
            {
                parryEvent.Invoke(m_parameters);
            }
        }

        static public implicit operator EventWithParameters(ParryEvent pe)
        {
            return pe.parryEvent;
        }
    }
}
