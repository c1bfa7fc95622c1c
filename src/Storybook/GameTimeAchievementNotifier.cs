/*
 * Pushes the current play session time into a value compare achievement on every Update call, and
 * does nothing while no GameTimeManager exists.
 */
namespace Storybook
{
    public class GameTimeAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_achievement = achievement as ValueCompareAchievement;
        }

        public void Update()
        {
            GameTimeManager gameTimeManager = GameTimeManager.Instance;
            if (null != gameTimeManager)
                m_achievement.NotifyProgression(gameTimeManager.GetPlaySessionTime());
        }


        private ValueCompareAchievement m_achievement;
    }
}
