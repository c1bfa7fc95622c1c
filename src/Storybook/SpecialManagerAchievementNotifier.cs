/*
 * Feeds the id of each special that the SpecialManager on the given GameObject reports as unlocked
 * into an achievement with id conditions, so the groups that list that id advance.
 */
namespace Storybook
{
    public class SpecialManagerAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_achievement = achievement as ItemCounterWithIdConditionsAchievement;

            SpecialManager manager = gameObject.GetComponent<SpecialManager>();
            manager.SubscribeToSpecialUnlockedEvent(SpecialManagerEvent);
        }

        public void Update() { }


        #region Events
        void SpecialManagerEvent(ObjectId specialId)
        {
            m_achievement.NotifyProgression(specialId.Id);
        }
        #endregion


        private ItemCounterWithIdConditionsAchievement  m_achievement;
    }
}
