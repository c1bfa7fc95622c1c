/*
 * Achievement made of condition groups. Each group counts the notifications whose id appears in
 * its list, and a group is complete when its count reaches conditionIdCount. The achievement stays
 * locked until conditionGroupCount groups are complete. Before saving, the per-group counts and
 * the completed-group count are copied into a save-state object, and after loading they are copied
 * back, with the group counts stored by list position.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    [Serializable]
    public class ItemCounterWithIdConditionsAchievementSaveState : AchievementSaveState
    {
        public int conditionGroupCounter;
        public List<int> conditionIdCounterList = new List<int>();
    }


	[Serializable]
    public class ItemCounterWithIdConditionsAchievement : Achievement
	{
        [Serializable]
        public class ConditionGroup
        {
            public ObjectId         groupId;
            public List<ObjectId>   conditionIdList;
            public int              conditionIdCount;

            /// <summary>
            /// Kept out of Unity serialization; its value persists through conditionIdCounterList
            /// instead.
            /// </summary>
            [NonSerialized]
            public int m_conditionIdCounter = 0; // Save/Load
        }


        public List<ConditionGroup> conditionGroupList;
        /// <summary>
        /// Number of completed groups required; Evaluate compares it with m_conditionGroupCounter.
        /// </summary>
        public int conditionGroupCount;

        private int m_conditionGroupCounter = 0;

        private ItemCounterWithIdConditionsAchievementSaveState m_saveState = new ItemCounterWithIdConditionsAchievementSaveState();


        public override AchievementSaveState GetSaveState()
        {
            return m_saveState;
        }

        public override void SetSaveState(AchievementSaveState achievementSaveState)
        {
            m_saveState = achievementSaveState as ItemCounterWithIdConditionsAchievementSaveState;
        }

        public override void PrepareSaveState()
        {
            m_saveState.conditionIdCounterList.Clear();
            // Counts are stored in the order of conditionGroupList, one per group.
            foreach (ConditionGroup group in conditionGroupList)
                m_saveState.conditionIdCounterList.Add(group.m_conditionIdCounter);

            m_saveState.conditionGroupCounter = m_conditionGroupCounter;
        }

        public override void RestoreSaveState()
        {
            // Restores by index, so the saved list must be no longer than conditionGroupList and
            // in the same group order. Groups beyond the saved list keep their current count.
            for (int i = 0; i < m_saveState.conditionIdCounterList.Count; i++)
                conditionGroupList[i].m_conditionIdCounter = m_saveState.conditionIdCounterList[i];

            m_conditionGroupCounter = m_saveState.conditionGroupCounter;
        }

        public override void ClearProgress()
        {
            foreach (ConditionGroup group in conditionGroupList)
                group.m_conditionIdCounter = 0;

            m_conditionGroupCounter = 0;
        }

        public void NotifyProgression(int conditionUID)
        {
            if (m_locked)
            {
                // One notification can advance several groups, but each group at most once.
                // Example: groups A and B each have conditionIdCount 1, and conditionGroupCount is
                // 2. An id listed only in A brings the group counter to 1 and m_locked stays true;
                // a later id from B brings it to 2 and clears m_locked.
                foreach (ConditionGroup group in conditionGroupList)
                {
                    foreach (ObjectId conditionId in group.conditionIdList)
                    {
                        // An invalid id in a group's list matches any notified id.
                        if (conditionId.IsInvalid() || conditionId.Id == conditionUID)
                        {
                            ++group.m_conditionIdCounter;

                            // This is ==, so a group adds to the group counter only once, on the
                            // match that completes it. Example: with conditionIdCount 2, the third
                            // match leaves the group counter at 1.
                            if (group.m_conditionIdCounter == group.conditionIdCount)
                                ++m_conditionGroupCounter;

                            // Stops at the first match, so an id listed twice in one group still
                            // counts once.
                            break;
                        }
                    }
                }

                Evaluate();
            }
        }


        #region Helpers
        protected override void Evaluate()
        {
            m_locked = m_conditionGroupCounter < conditionGroupCount;
            base.Evaluate();
        }
        #endregion
    }
}
