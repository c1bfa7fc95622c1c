/*
 * Base type for achievements that carry a lock flag, an in-game ObjectId and a platform-side
 * integer id, and leave saving, restoring and progress clearing to subclasses. Evaluate forwards
 * the platform id to AchievementSystem once the lock flag is cleared.
 */
using UnityEngine;
using Storybook;
using System;

namespace Storybook
{
    [Serializable]
    public class AchievementSaveState
    {
    }

    [Serializable]
    public abstract class Achievement
    {
        protected bool m_locked = true;
        public bool Locked { get { return m_locked; } set { m_locked = value; } }
        public ObjectId gameId;
        public int platformId;

        public abstract AchievementSaveState GetSaveState();
        public abstract void SetSaveState(AchievementSaveState achievementSaveState);
        public abstract void PrepareSaveState();
        public abstract void RestoreSaveState();
        public abstract void ClearProgress();

        protected virtual void Evaluate()
        {
            // Only an achievement whose flag has been set to false reports its platformId to the
            // system.
            if (!m_locked)
            {
                AchievementSystem.Instance.Unlock(platformId);
            }
        }
    }
}
