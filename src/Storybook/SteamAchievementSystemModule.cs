/*
 * Links the Steamworks client's achievements to the local ones. Init copies each platform
 * achievement's unlocked state onto the local achievement with the matching gameId and records its
 * platformId. Unlock then turns a platformId back into the Steamworks name and triggers it.
 */
using System.Collections.Generic;

namespace Storybook
{
    public class SteamAchievementSystemModule : IAchievementSystemModule
    {
        public void Init()
        {
            m_achievements = Facepunch.Steamworks.Client.Instance.Achievements;

            Facepunch.Steamworks.Achievement[] achievements  = m_achievements.All;
            AchievementSystem achievementSystem = AchievementSystem.Instance;

            foreach (Facepunch.Steamworks.Achievement ach in achievements)
            {
                ObjectId saveId = new ObjectId(ach.Id, ObjectId.Usage.Animator);
                Achievement localAchievement = achievementSystem.GetAchievement(saveId);
                localAchievement.Locked = !ach.State;

                // Add throws if two local achievements share a platformId.
                m_IdNameAchievmentBindings.Add(localAchievement.platformId, ach.Id);
            }
        }

        public void Unlock(int id)
        {
            string name = "nope";
            // Unknown platform ids are ignored.
            if (!m_IdNameAchievmentBindings.TryGetValue(id, out name))
                return;

            m_achievements.Trigger(name, true);
        }


        private Facepunch.Steamworks.Achievements   m_achievements;
        private Dictionary<int, string>             m_IdNameAchievmentBindings = new Dictionary<int, string>();
    }
}
