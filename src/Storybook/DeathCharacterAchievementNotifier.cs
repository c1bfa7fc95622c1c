/*
 * Counts character deaths toward an achievement with id conditions. On each death event of the
 * Character on or above the given GameObject, the technique id of the attack the character last
 * received is passed as the condition id, so only groups that list that id, or an invalid id,
 * advance.
 */
namespace Storybook
{
    public class DeathCharacterAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_achievement = achievement as ItemCounterWithIdConditionsAchievement;
            m_character = gameObject.GetComponentInParent<Character>();

            m_character.deathEvent.deathEvent.AddListener(DeathCharacterEvent);
        }

        public void Update() { }


        #region Events
        void DeathCharacterEvent(EventParameters parameters)
        {
            AttackInfo attackInfo = m_character.ReceivedAttackInfo;
            m_achievement.NotifyProgression(attackInfo.AttackTecnhiqueUID);
        }
        #endregion


        private ItemCounterWithIdConditionsAchievement  m_achievement;
        private Character                               m_character;
    }
}
