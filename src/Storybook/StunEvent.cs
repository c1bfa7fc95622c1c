/*
 * Uses the same layout as FreezeEvent: StunDuration sits at float index 0 and AwakeningDuration at
 * index 1, both set by position and passed to the serialized event's listeners by SendStunEvent.
 */
using System;

namespace Storybook
{
    [Serializable]
    public class StunEvent
    {
        static public ObjectId STUN_DURATION_PARAM = new ObjectId("StunDuration", ObjectId.Usage.Animator);
        /// <summary>
        /// Built from the same name string as FreezeEvent's AWAKENING_DURATION_PARAM, so both
        /// events carry an AwakeningDuration parameter.
        /// </summary>
        static public ObjectId AWAKENING_DURATION_PARAM = new ObjectId("AwakeningDuration", ObjectId.Usage.Animator);

        public EventWithParameters stunEvent;

        private EventParameters m_parameters = new EventParameters();

        public StunEvent()
        {
            EventFloatParameter stunDurationParams = new EventFloatParameter();
            stunDurationParams.parameterId.SetId(STUN_DURATION_PARAM);
            m_parameters.floatParameterList.Add(stunDurationParams);

            EventFloatParameter awakeningDurationParams = new EventFloatParameter();
            awakeningDurationParams.parameterId.SetId(AWAKENING_DURATION_PARAM);
            m_parameters.floatParameterList.Add(awakeningDurationParams);
        }

        public void SetStunDuration(float duration)
        {
            // Index 0 is StunDuration only because it was added first in the constructor.
            m_parameters.floatParameterList[0].value = duration;
        }

        public void SetAwakeningDuration(float duration)
        {
            m_parameters.floatParameterList[1].value = duration;
        }

        public void SendStunEvent()
        {
            if (stunEvent != null)
            {
                stunEvent.Invoke(m_parameters);
            }
        }

        /// <summary>
        /// Yields the inner event, null if unassigned.
        /// </summary>
        static public implicit operator EventWithParameters(StunEvent se)
        {
            return se.stunEvent;
        }
    }
}
