/*
 * A lockable passive bonus: unlocking adds modifierValue to one brigade statistic chosen by
 * modifierType, and locking subtracts it again. BonusEffect keeps a flag so the change is applied
 * at most once and removed only if applied, which makes repeated Lock or Unlock calls and
 * SpecialManager's initial Lock harmless. The brigade must be set before either call.
 */
using UnityEngine;

namespace Storybook
{
    [System.Serializable]
    public class StatModifier : SpecialWrapper, ILockableSpecial
    {
        [System.Serializable]
        public enum ModifierType
        {
            MAX_HEALTH,
            MAX_STAMINA,
            MAX_POWER,
            REFILL_SPEED,
            HEALTH_FROM_OBJECT,
            HEALTH_FROM_ENEMY,
            HEALTH_FROM_CHEST,
            POWER_FROM_OBJECT,
            POWER_FROM_ENEMY,
            POWER_FROM_CHEST,
            MEMORY_FROM_OBJECT,
            MEMORY_FROM_ENEMY,
            MEMORY_FROM_CHEST,
            MEMORY_FROM_QUEST,
            MEMORY_FROM_NPC,
            ATTACK_FOR_CRITICAL,
        }

        private enum SideEffectAction
        {
            APPLY,
            REMOVE,
        }

        public ModifierType modifierType;
        public float modifierValue;
        /// <summary>
        /// Reported by ResourcesQuantityNeeded; nothing here spends it.
        /// </summary>
        public float memoryRequiredToUnlock;

        /// <summary>
        /// True while this modifier's change is on the brigade; it lives on the instance, so it
        /// survives re-initialization.
        /// </summary>
        private bool m_sideEffectApplied;

        public float ResourcesQuantityNeeded()
        {
            return memoryRequiredToUnlock;
        }

        public void Lock()
        {
            // Removal runs before the flag changes; on a modifier never applied it does nothing.
            BonusEffect(SideEffectAction.REMOVE);
            m_locked = true;
        }

        public void Unlock()
        {
            BonusEffect(SideEffectAction.APPLY);
            m_locked = false;
        }

        /// <summary>
        /// Reports BONUS, the same type as BonusSkill.
        /// </summary>
        public SpecialType GetSpecialType()
        {
            return SpecialType.BONUS;
        }

        // Should not be used
        protected override bool TryUseResources()
        {
            return false;
        }

        // Should not be used
        protected override bool VerifyUseResources()
        {
            return false;
        }

        private void BonusEffect(SideEffectAction action)
        {
            // && binds tighter than ||, so this proceeds when applying something not yet applied
            // or removing something that was applied.
            bool enableEffect = action == SideEffectAction.APPLY && (m_sideEffectApplied == false) || action == SideEffectAction.REMOVE && m_sideEffectApplied == true;

            // Don't execute if "SIDE EFFECT" already active
            if (enableEffect)
            {
                // Verify direction of effect sign (apply or remove)
                float direction = (action == SideEffectAction.APPLY ? 1 : -1);

                var stats = m_brigade.brigadeStatistics;

                switch (modifierType)
                {
                    case ModifierType.MAX_HEALTH:
                        // Example: MaxHealth 100 and modifierValue 20 give 120 with health
                        // refilled to 120; removal brings both back to 100, since current health
                        // is reset to the new maximum either way.
                        stats.MaxHealth += direction * modifierValue;
                        stats.CurrentHealth = stats.MaxHealth;
                        break;
                    case ModifierType.MAX_STAMINA:
                        // The value counts doses: 2 doses of 25 add 50 to MaxStamina, and stamina
                        // is refilled to the new maximum.
                        stats.MaxStamina += direction * modifierValue * stats.staminaSingleDose;
                        stats.CurrentStamina = stats.MaxStamina;
                        break;
                    case ModifierType.MAX_POWER:
                        // Same dose scaling as stamina, using powerSingleDose.
                        stats.MaxPower += direction * modifierValue * stats.powerSingleDose;
                        stats.CurrentPower = stats.MaxPower;
                        break;
                    case ModifierType.REFILL_SPEED:
                        // Works on time per dose rather than speed, so removal exactly reverses
                        // apply. Example: a dose of 10 at speed 2 takes 5; a value of -1 gives 4
                        // and speed 2.5, and removal turns 4 back into 5 and speed 2. A speed of
                        // zero or less is left unchanged.
                        if (stats.StaminaRefillSpeed > 0)
                        {
                            float singleDoseRefillTime = stats.staminaSingleDose / stats.StaminaRefillSpeed;
                            float newSingleDoseRefillTime = singleDoseRefillTime + (direction * modifierValue);
                            stats.StaminaRefillSpeed = stats.staminaSingleDose / newSingleDoseRefillTime;
                        }
                        break;
                    case ModifierType.HEALTH_FROM_OBJECT:
                        // The pickup bonuses below are plain additive offsets, with no refill or
                        // scaling.
                        stats.BonusHealthFromObject += direction * modifierValue;
                        break;
                    case ModifierType.HEALTH_FROM_ENEMY:
                        stats.BonusHealthFromEnemy += direction * modifierValue;
                        break;
                    case ModifierType.HEALTH_FROM_CHEST:
                        stats.BonusHealthFromChest += direction * modifierValue;
                        break;
                    case ModifierType.POWER_FROM_OBJECT:
                        stats.BonusPowerFromObject += direction * modifierValue;
                        break;
                    case ModifierType.POWER_FROM_ENEMY:
                        stats.BonusPowerFromEnemy += direction * modifierValue;
                        break;
                    case ModifierType.POWER_FROM_CHEST:
                        stats.BonusPowerFromChest += direction * modifierValue;
                        break;
                    case ModifierType.MEMORY_FROM_OBJECT:
                        stats.BonusMemoryFromObject += direction * modifierValue;
                        break;
                    case ModifierType.MEMORY_FROM_ENEMY:
                        stats.BonusMemoryFromEnemy += direction * modifierValue;
                        break;
                    case ModifierType.MEMORY_FROM_CHEST:
                        stats.BonusMemoryFromChest += direction * modifierValue;
                        break;
                    case ModifierType.MEMORY_FROM_QUEST:
                        stats.BonusMemoryFromQuest += direction * modifierValue;
                        break;
                    case ModifierType.MEMORY_FROM_NPC:
                        stats.BonusMemoryFromNPC += direction * modifierValue;
                        break;
                    case ModifierType.ATTACK_FOR_CRITICAL:

                        // Acts on the associated character, looked up with its id converted to
                        // int; the change is truncated toward zero, so 1.7 adds 1.
                        Character chara = m_brigade.GetCharacterById((int)GetAssociatedCharaId());
                        chara.attackManager.comboAttackModule.consecutiveAttackForCritical += (int)(direction * modifierValue);
                        break;
                }

                // Update the side effect flag
                m_sideEffectApplied = action == SideEffectAction.APPLY;
            }
        }
    }
}
