/*
 * Adds one to a counter achievement each time the MapInfoCollector on the given GameObject reports
 * a visit to a new room, so itemCount sets how many rooms are needed.
 */
namespace Storybook
{
    public class MapInfoAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_achievement = achievement as ItemCounterAchievement;

            MapInfoCollector mapInfoCollector = gameObject.GetComponent<MapInfoCollector>();
            mapInfoCollector.SubscribeToVisitingNewRoomEvent(VisitingNewRoomEvent);
        }

        public void Update() { }


        #region Events
        void VisitingNewRoomEvent()
        {
            m_achievement.NotifyProgression();
        }
        #endregion


        private ItemCounterAchievement  m_achievement;
    }
}
