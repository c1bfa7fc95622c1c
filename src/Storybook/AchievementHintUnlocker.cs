/*
 * Unlocks one of two hints from the lock state of configured achievements, and defers the check to
 * a last-frame update. Evaluate registers the component with LastUpdateObserver. LastFrameUpdate
 * then runs the check and unregisters it. If every achievement in the first list is unlocked, the
 * second list chooses between the verified and not-verified condition ids. Otherwise no hint is
 * unlocked.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class AchievementHintUnlocker : MonoBehaviour, ILastUpdateListener
    {
        [SerializeField]
        List<ObjectId> firstLevelConditionList;
        [SerializeField]
        List<ObjectId> secondLevelConditionList;
        [SerializeField]
        ObjectId verifiedConditionId;
        [SerializeField]
        ObjectId notVerifiedConditionId;

        AchievementSystem m_achievementSystem;
        HintSystem m_hintSystem;

        public void Evaluate()
        {
            LastUpdateObserver.Instance.Register(gameObject, this);
        }

        public void LastFrameUpdate()
        {
            DoEvaluation();
            // Unregistering right after the check means each Evaluate call leads to one
            // evaluation.
            LastUpdateObserver.Instance.Unregister(gameObject);
        }

        void Start()
        {
            m_achievementSystem = AchievementSystem.Instance;
            m_hintSystem = HintSystem.Instance;
        }

        private void DoEvaluation()
        {
            // Starting at true means an empty list passes, so an empty first list always goes on
            // to the second check.
            bool firstLevelVerified = true;
            foreach (ObjectId achievementId in firstLevelConditionList)
            {
                Achievement achievement = m_achievementSystem.GetAchievement(achievementId);
                firstLevelVerified &= !achievement.Locked;
            }

            if (firstLevelVerified)
            {
                bool secondLevelVerified = true;
                foreach (ObjectId achievementId in secondLevelConditionList)
                {
                    Achievement achievement = m_achievementSystem.GetAchievement(achievementId);
                    secondLevelVerified &= !achievement.Locked;
                }

                if (secondLevelVerified)
                {
                    m_hintSystem.UnlockHint(verifiedConditionId);
                }
                else
                {
                    m_hintSystem.UnlockHint(notVerifiedConditionId);
                }
            }
        }
    }
}
