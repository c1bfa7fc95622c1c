/*
 * Adds one to a counter achievement each time the Brigade on the given GameObject raises its
 * last-chance event. The listener delegate is kept in a field after subscribing.
 */
using UnityEngine;

namespace Storybook
{
    public class LastChanceAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, GameObject gameObject)
        {
            m_lastChanceEventMethod = LastChanceEvent;
            m_achievement = achievement as ItemCounterAchievement;

            Brigade brigade = gameObject.GetComponent<Brigade>();
            brigade.SubscribeToLastChanceEvent(m_lastChanceEventMethod);
        }

        public void Update() { }


        #region Events
        void LastChanceEvent()
        {
            m_achievement.NotifyProgression();
        }
        #endregion


        private ListenerMethod      m_lastChanceEventMethod;
        private ItemCounterAchievement  m_achievement;
    }
}
