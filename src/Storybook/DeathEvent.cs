/*
 * Holds one object-id parameter, DeathType, which SetDeathType fills and SendDeathEvent passes to
 * the serialized event's listeners.
 */
using System;

namespace Storybook
{
    [Serializable]
    public class DeathEvent
    {
        static public ObjectId DEATH_TYPE_PARAM = new ObjectId("DeathType", ObjectId.Usage.Animator);

        public EventWithParameters deathEvent;

        private EventParameters m_parameters = new EventParameters();

        public DeathEvent()
        {
            EventObjectIdParameter param = new EventObjectIdParameter();
            param.parameterId.SetId(DEATH_TYPE_PARAM);
            m_parameters.objectIdParameterList.Add(param);
        }

        public void SetDeathType(DeathType deathType)
        {
            // The id comes from the enum member's name as text, not from a lookup like
            // DamageEvent's AttackTypeId.
            m_parameters.objectIdParameterList[0].value.SetId(deathType.ToString());
        }

        public void SendDeathEvent()
        {
            if (deathEvent != null)
            {
                deathEvent.Invoke(m_parameters);
            }
        }

        /// <summary>
        /// Lets a DeathEvent stand wherever an EventWithParameters is expected; the result is the
        /// inner event and may be null.
        /// </summary>
        static public implicit operator EventWithParameters(DeathEvent de)
        {
            return de.deathEvent;
        }
    }
}
