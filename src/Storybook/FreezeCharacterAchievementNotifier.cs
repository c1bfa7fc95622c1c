/*
 * Counts freezes toward an achievement with id conditions. On each freeze event of the Character
 * on or above the given GameObject, the technique id of the attack the character last received
 * becomes the condition id, so only groups that list that id, or an invalid id, advance.
 */
namespace Storybook
{
    public class FreezeCharacterAchievementNotifier : IAchievementNotifier
    {
        public void Configure(Achievement achievement, UnityEngine.GameObject gameObject)
        {
            m_achievement = achievement as ItemCounterWithIdConditionsAchievement;
            m_character = gameObject.GetComponentInParent<Character>();

            m_character.freezeEvent.freezeEvent.AddListener(FreezeCharacterEvent);
        }

        public void Update() { }


        #region Events
        void FreezeCharacterEvent(EventParameters parameters)
        {
            AttackInfo attackInfo = m_character.ReceivedAttackInfo;
            m_achievement.NotifyProgression(attackInfo.AttackTecnhiqueUID);
        }
        #endregion


        private ItemCounterWithIdConditionsAchievement  m_achievement;
        private Character                               m_character;
    }
}
