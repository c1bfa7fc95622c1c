/*
 * Holds two float parameters, FreezeDuration at index 0 and AwakeningDuration at index 1 by
 * constructor order. The setters write them by position, and SendFreezeEvent passes them to the
 * serialized event's listeners.
 */
using System;

namespace Storybook
{
    [Serializable]
    public class FreezeEvent
    {
        static public ObjectId FREEZE_DURATION_PARAM = new ObjectId("FreezeDuration", ObjectId.Usage.Animator);
        static public ObjectId AWAKENING_DURATION_PARAM = new ObjectId("AwakeningDuration", ObjectId.Usage.Animator);

        public EventWithParameters freezeEvent;

        private EventParameters m_parameters = new EventParameters();

        /// <summary>
        /// The add order fixes the indices the two setters use; reordering these blocks swaps which
        /// duration each setter writes.
        /// </summary>
        public FreezeEvent()
        {
            EventFloatParameter freezeDurationParams = new EventFloatParameter();
            freezeDurationParams.parameterId.SetId(FREEZE_DURATION_PARAM);
            m_parameters.floatParameterList.Add(freezeDurationParams);

            EventFloatParameter awakeningDurationParams = new EventFloatParameter();
            awakeningDurationParams.parameterId.SetId(AWAKENING_DURATION_PARAM);
            m_parameters.floatParameterList.Add(awakeningDurationParams);
        }

        public void SetFreezeDuration(float duration)
        {
            m_parameters.floatParameterList[0].value = duration;
        }

        public void SetAwakeningDuration(float duration)
        {
            m_parameters.floatParameterList[1].value = duration;
        }

        public void SendFreezeEvent()
        {
            if (freezeEvent != null)
            {
                freezeEvent.Invoke(m_parameters);
            }
        }

        /// <summary>
        /// Converts to the inner event, which is null when none was assigned.
        /// </summary>
        static public implicit operator EventWithParameters(FreezeEvent se)
        {
            return se.freezeEvent;
        }
    }
}
