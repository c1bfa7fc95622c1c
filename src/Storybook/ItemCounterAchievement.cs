/*
 * Achievement that stays locked until a counter of notifications reaches itemCount; the counter is
 * saved through a small save-state object.
 */
using System;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class ItemCounterAchievementSaveState : AchievementSaveState
    {
        public int itemCounter;
    }


	[Serializable]
    public class ItemCounterAchievement : Achievement
	{
        public int itemCount;

        private int m_itemCounter           = 0;
        private ItemCounterAchievementSaveState m_saveState = new ItemCounterAchievementSaveState();


        public override AchievementSaveState GetSaveState()
        {
            return m_saveState;
        }

        public override void SetSaveState(AchievementSaveState achievementSaveState)
        {
            // A save object of any other type casts to null.
            m_saveState = achievementSaveState as ItemCounterAchievementSaveState;
        }

        public override void PrepareSaveState()
        {
            m_saveState.itemCounter = m_itemCounter;
        }

        public override void RestoreSaveState()
        {
            m_itemCounter = m_saveState.itemCounter;
        }

        public override void ClearProgress()
        {
            // Only the counter is reset; the locked flag keeps its value.
            m_itemCounter = 0;
        }

        public void NotifyProgression()
        {
            // Calls made after m_locked is cleared are ignored, so the counter stops at itemCount.
            // Example: with itemCount 3, the third call brings the counter to 3, Evaluate sets
            // m_locked false, and a fourth call changes nothing.
            if (m_locked)
            {
                ++m_itemCounter;
                Evaluate();
            }
        }


        #region Helpers
        protected override void Evaluate()
        {
            m_locked = m_itemCounter < itemCount;
            base.Evaluate();
        }
        #endregion
    }
}
