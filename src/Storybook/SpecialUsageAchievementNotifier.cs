/*
 * Feeds the id of each special that the SpecialManager reports as used into an achievement with id
 * conditions; every use counts, including repeated uses of the same special.
 */
namespace Storybook
{
    public class SpecialUsageAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_achievement = achievement as ItemCounterWithIdConditionsAchievement;

            SpecialManager manager = gameObject.GetComponent<SpecialManager>();
            manager.SubscribeToSpecialUsageEvent(SpecialUsageEvent);
        }

        public void Update() { }


        #region Events
        void SpecialUsageEvent(ObjectId specialId)
        {
            m_achievement.NotifyProgression(specialId.Id);
        }
        #endregion


        private ItemCounterWithIdConditionsAchievement  m_achievement;
    }
}
