/*
 * Forwards each collect-memory value from the Brigade on the given GameObject to a value compare
 * achievement, which compares it with its threshold. The listener delegate is kept in a field
 * after subscribing.
 */
namespace Storybook
{
    public class CollectMemoryAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_collectMemoryEventMethod = CollectMemoryEvent;
            m_achievement = achievement as ValueCompareAchievement;

            Brigade brigade = gameObject.GetComponent<Brigade>();
            brigade.SubscribeToCollectMemoryEvent(m_collectMemoryEventMethod);
        }

        public void Update() { }


        #region Events
        void CollectMemoryEvent(float value)
        {
            m_achievement.NotifyProgression(value);
        }
        #endregion


        private ListenerMethod<float>   m_collectMemoryEventMethod;
        private ValueCompareAchievement m_achievement;
    }
}
