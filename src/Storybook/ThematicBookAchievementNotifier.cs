/*
 * Adds one to a counter achievement each time the PortalSystem on the given GameObject reports a
 * portal used; the portal type and location are not looked at.
 */
namespace Storybook
{
    public class ThematicBookAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_achievement = achievement as ItemCounterAchievement;

            PortalSystem portalSystem = gameObject.GetComponent<PortalSystem>();
            portalSystem.SubscribeToPortalUsedEvent(PortalSystemEvent);
        }

        public void Update() { }


        #region Events
        void PortalSystemEvent(ObjectId portalType, ObjectId locationId)
        {
            m_achievement.NotifyProgression();
        }
        #endregion


        private ItemCounterAchievement  m_achievement;
    }
}
