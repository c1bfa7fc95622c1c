/*
 * Adds one to a counter achievement each time the Character on or above the given GameObject dies
 * and its last received attack info has FromBerseker set. Deaths without that flag are ignored, so
 * itemCount sets how many flagged deaths are needed.
 */
namespace Storybook
{
    public class DeathCharacterFromBerserkerAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_achievement = achievement as ItemCounterAchievement;
            m_character = gameObject.GetComponentInParent<Character>();

            m_character.deathEvent.deathEvent.AddListener(DeathCharacterEvent);
        }

        public void Update() { }


        #region Events
        void DeathCharacterEvent(EventParameters parameters)
        {
            AttackInfo attackInfo = m_character.ReceivedAttackInfo;
            if (attackInfo.FromBerseker)
                m_achievement.NotifyProgression();
        }
        #endregion


        private ItemCounterAchievement  m_achievement;
        private Character               m_character;
    }
}
