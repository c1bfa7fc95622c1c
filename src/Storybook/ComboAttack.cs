/*
 * Picks which attack a character performs next in a timed combo, and upgrades it to a critical or
 * berserker attack. InternalSetup initializes the five techniques and registers the three normal
 * ones by id. The default attack and every combo follow-up must therefore be one of those three.
 * GetNextAttackTecnique uses the time elapsed since the last technique started to block input,
 * continue the chain or fall back to the default. InternalStartTecnique reads the same elapsed
 * time to count chained attacks.
 */
using UnityEngine;

namespace Storybook
{

	[System.Serializable] public class ComboAttack : AttackModule
    {
        [Header("Normal attacks")]
        public ComboAttackTecnique normalAttack1;
        public ComboAttackTecnique normalAttack2;
        public ComboAttackTecnique normalAttack3;

        [Header("Critical attack")]
        public ComboAttackTecnique criticalAttack;
        /// <summary>
        /// Number of chained attacks allowed before the next one becomes criticalAttack; zero or
        /// less disables the critical upgrade.
        /// </summary>
        public int consecutiveAttackForCritical;

        [Header("Berserker attack")]
        [Tooltip("If true the berseker attack will be used in berseker mode, otherwise the character will use normal and critical attack")]
        public bool useBersekerAttack = true;
        public ComboAttackTecnique bersekerAttack;

        /// <summary>
        /// Running count of chained attacks, reset to 1 when the combo window lapses and to 0 after
        /// a critical fires.
        /// </summary>
        private int m_consecutiveAttack;

        public ObjectId defaultAttackTecniqueId = new ObjectId("Default Attack Tecnique Id", ObjectId.Usage.Animator);
        /// <summary>
        /// Holds only the three normal attacks, keyed by tecniqueId, so critical and berserker
        /// attacks are never reachable by id. Add throws if two normal attacks share an id.
        /// </summary>
        System.Collections.Generic.Dictionary<ObjectId, ComboAttackTecnique> m_attackDictionary = new System.Collections.Generic.Dictionary<ObjectId, ComboAttackTecnique>();

        /// <summary>
        /// Cached in InternalSetup; stays null when defaultAttackTecniqueId matches none of the
        /// normal attacks.
        /// </summary>
        private ComboAttackTecnique m_defaultAttackTecnique;

        public ComboAttackTecnique GetDefaultAttackTecnique()
        {
            ComboAttackTecnique out_tecnique = null;
            m_attackDictionary.TryGetValue(defaultAttackTecniqueId, out out_tecnique);
            return out_tecnique;
        }

        public ComboAttackTecnique GetNextAttackTecnique()
        {
            // If no tecnique was performed return the default attack
            if (null == LastAttackTecnique)
            {
                return m_defaultAttackTecnique;
            }
            // else check if it is possible to proceed with the next attack in combo

            ComboAttackTecnique lastAttack = LastAttackTecnique as ComboAttackTecnique;
            // Elapsed time gives three outcomes: null before minDuration, the chained follow-up up
            // to activateNextWithinTime, and the default after that.
            float elapsedTime = GameTimeManager.Time - lastAttack.ActivationTime;
            // Check if anticipation as expired
            float minDuration = lastAttack.minDuration;
            if (elapsedTime < minDuration)
            {
                return null;
            }
            // Check if the attack must proceed in combo sequence or the next attack is the default
            if (elapsedTime <= lastAttack.activateNextWithinTime)
            {
                // A follow-up id that is not registered yields null, the same value returned while
                // the anticipation is still running.
                ObjectId nextTechniqueId = lastAttack.nextTecniqueId;
                ComboAttackTecnique nextAttack = GetAttackTecnique(nextTechniqueId);
                return nextAttack;
            }
            return m_defaultAttackTecnique;
        }


        public override void HitOpponent()
        {
            if (null != LastAttackTecnique)
            {
                CharacterGroup opponentGroup = Character.CharacterGroupManager.GetEnemyGroup(AttackingCharacter);
                LastAttackTecnique.HitOpponent(opponentGroup, AttackingCharacter.GetCharacterSide,
                                    AttackingCharacter.transform, AttackingCharacter.IsBerseker);
            }
        }

        protected override void InternalSetup()
        {
            normalAttack1.InitAttackTechnique();
            normalAttack2.InitAttackTechnique();
            normalAttack3.InitAttackTechnique();
            criticalAttack.InitAttackTechnique();
            bersekerAttack.InitAttackTechnique();

            m_attackDictionary.Add(normalAttack1.tecniqueId, normalAttack1);
            m_attackDictionary.Add(normalAttack2.tecniqueId, normalAttack2);
            m_attackDictionary.Add(normalAttack3.tecniqueId, normalAttack3);

            m_attackDictionary.TryGetValue(defaultAttackTecniqueId, out m_defaultAttackTecnique);
        }

        protected override AttackTecnique InternalStartTecnique(AttackTecnique attackTecnique)
        {
            // Berserker mode skips counting, so m_consecutiveAttack keeps its value through
            // berserker attacks.
            if (true == useBersekerAttack && AttackingCharacter.IsBerseker)
            {
                return bersekerAttack;
            }

            // Increase consecutive attack
            if (null != LastAttackTecnique)
            {
                ComboAttackTecnique comboAttack = LastAttackTecnique as ComboAttackTecnique;
                float elapsedTime = GameTimeManager.Time - comboAttack.ActivationTime;
                // If the attack must proceed in combo sequence or the next attack is the default  
                if (elapsedTime <= comboAttack.activateNextWithinTime)
                {
                    m_consecutiveAttack += 1;
                }
                else
                {
                    m_consecutiveAttack = 1;
                }
            }
            else
            {
                m_consecutiveAttack = 1;
            }
            // With consecutiveAttackForCritical at 3, three chained attacks raise the count to 3.
            // The fourth makes it 4 and is replaced by criticalAttack, and the count drops to 0,
            // so the next chained attack counts as 1.
            if (consecutiveAttackForCritical > 0 && m_consecutiveAttack > consecutiveAttackForCritical)
            {
                m_consecutiveAttack = 0;
                attackTecnique = criticalAttack;
            }
            return attackTecnique;
        }

        private ComboAttackTecnique GetAttackTecnique(ObjectId id)
        {
            ComboAttackTecnique out_tecnique = null;
            m_attackDictionary.TryGetValue(id, out out_tecnique);
            return out_tecnique;
        }
    }

    /// <summary>
    /// Adds the combo timing window and the id of the attack that follows in the chain.
    /// </summary>
    [System.Serializable] public class ComboAttackTecnique : AttackTecnique
    {
        [Tooltip("Before this time is possible to proceed with the next attack in combo")]
        public float activateNextWithinTime;
        public ObjectId nextTecniqueId = new ObjectId("Next Tecnique Id", ObjectId.Usage.Animator);
    }
}
