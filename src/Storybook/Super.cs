/*
 * A lockable special paid for in power, where the cost is powerDoseRequired times the brigade's
 * single power dose. TryUseResources deducts it when enough power remains, and VerifyUseResources
 * only checks. Both set NotEnoughPower on a shortfall, and unlike Skill neither raises a usage
 * event nor records the cost.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class Super : SpecialWrapper, ILockableSpecial
    {
        public float powerDoseRequired;

        public float ResourcesQuantityNeeded()
        {
            return powerDoseRequired;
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
            return SpecialType.SUPER;
        }

        protected override bool TryUseResources()
        {
            var stats = m_brigade.brigadeStatistics;
            // Example: 3 doses at 10 each need 30; with 30 current power the super is used and
            // power drops to 0.
            float requiredPowerQty = powerDoseRequired * stats.powerSingleDose;
            if (stats.CurrentPower >= requiredPowerQty)
            {
                stats.CurrentPower -= requiredPowerQty;
                return true;
            }
            else
            {
                m_brigade.NotEnoughPower = true;
            }
            return false;
        }

        protected override bool VerifyUseResources()
        {
            var stats = m_brigade.brigadeStatistics;
            float requiredPowerQty = powerDoseRequired * stats.powerSingleDose;
            if (stats.CurrentPower >= requiredPowerQty)
            {
                return true;
            }
            else
            {
                m_brigade.NotEnoughPower = true;
            }
            return false;
        }
    }
}
