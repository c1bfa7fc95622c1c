/*
 * Adds one to a counter achievement each time the SendEventWithParametersProxy on the given
 * GameObject sends its event, whatever parameters that event carries.
 */
namespace Storybook
{
    public class SendEventAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_achievement = achievement as ItemCounterAchievement;

            SendEventWithParametersProxy eventListener = gameObject.GetComponent<SendEventWithParametersProxy>();
            eventListener.eventToSend.AddListener(SendEventEvent);
        }

        public void Update() { }


        #region Events
        void SendEventEvent(EventParameters parameters)
        {
            m_achievement.NotifyProgression();
        }
        #endregion


        private ItemCounterAchievement  m_achievement;
    }
}
