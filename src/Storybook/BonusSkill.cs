/*
 * Defines a lockable special whose only data is a memory cost reported by ResourcesQuantityNeeded;
 * it spends nothing itself, so TryUse and VerifyUse on it always return false.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class BonusSkill : SpecialWrapper, ILockableSpecial
    {
        public float memoryRequiredToUnlock;

        public float ResourcesQuantityNeeded()
        {
            return memoryRequiredToUnlock;
        }

        public void Lock()
        {
            m_locked = true;
        }

        public void Unlock()
        {
            m_locked = false;
        }

        public SpecialType GetSpecialType()
        {
            return SpecialType.BONUS;
        }

        // Should not be used
        protected override bool TryUseResources()
        {
            // Returning false makes SpecialWrapper.TryUse fail even when this special is unlocked.
            return false;
        }

        // Should not be used
        protected override bool VerifyUseResources()
        {
            return false;
        }
    }
}
