/*
 * Achievement whose m_locked is cleared the first time a reported value is at least its threshold;
 * it keeps no progress of its own, so its save hooks do nothing.
 */
using System;
using UnityEngine;

namespace Storybook
{
	[Serializable]
    public class ValueCompareAchievement : Achievement
	{
        public float value;


        private AchievementSaveState m_saveState = new AchievementSaveState();


        public override AchievementSaveState GetSaveState()
        {
            return m_saveState;
        }

        public override void SetSaveState(AchievementSaveState achievementSaveState)
        {
            m_saveState = achievementSaveState;
        }

        public override void PrepareSaveState() { }

        public override void RestoreSaveState() { }

        public override void ClearProgress() { }

        public void NotifyProgression(float value)
        {
            if (m_locked)
            {
                // The parameter shadows the field, so this.value is the threshold. Example: with a
                // threshold of 600, a report of 599.5 leaves it locked, 600 clears m_locked, and
                // later reports are ignored.
                m_locked = value < this.value;
                base.Evaluate();
            }
        }
    }
}
