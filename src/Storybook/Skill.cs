/*
 * A lockable special paid for in stamina, where the cost is the number of doses times the
 * brigade's single-dose size. TryUseResources deducts it and raises the manager's usage event,
 * while VerifyUseResources only checks. Both record the last required amount and flag the brigade
 * when stamina falls short.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class Skill : SpecialWrapper, ILockableSpecial
    {
        public float staminaDoseRequired;

        public float ResourcesQuantityNeeded()
        {
            return staminaDoseRequired;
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
            return SpecialType.SKILL;
        }

        protected override bool TryUseResources()
        {
            var stats = m_brigade.brigadeStatistics;
            // Example: 2 doses at a single dose of 25 need 50; with 60 current, 10 remain after
            // use, and exactly 50 still counts as enough.
            float requiredStaminaQty = staminaDoseRequired * stats.staminaSingleDose;
            m_brigade.LastSkillStaminaRequired = requiredStaminaQty;
            if (stats.CurrentStamina >= requiredStaminaQty)
            {
                stats.CurrentStamina -= requiredStaminaQty;

                // The event is read through the manager's property and is null while nobody has
                // subscribed.
                if (m_specialManager.SpecialUsageEvent != null)
                {
                    m_specialManager.SpecialUsageEvent(specialId);
                }

                return true;
            }
            else
            {
                m_brigade.NotEnoughStamina = true;
            }
            return false;
        }

        protected override bool VerifyUseResources()
        {
            var stats = m_brigade.brigadeStatistics;
            float requiredStaminaQty = staminaDoseRequired * stats.staminaSingleDose;
            m_brigade.LastSkillStaminaRequired = requiredStaminaQty;
            if (stats.CurrentStamina >= requiredStaminaQty)
            {
                return true;
            }
            else
            {
                m_brigade.NotEnoughStamina = true;
            }
            return false;
        }
    }
}
