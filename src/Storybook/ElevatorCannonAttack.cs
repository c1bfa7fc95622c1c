/*
 * Attack module for an elevator-cannon attacker with three techniques that callers select directly
 * through the getters, all initialized in InternalSetup. After each hit it walks the struck
 * colliders. An uppercut registers the attacker on the target's ElevatorCannonComponent without
 * keeping duplicates, and the enemy-bullet technique marks the special as started.
 */
using UnityEngine;

namespace Storybook
{

    [System.Serializable] public class ElevatorCannonAttack : AttackModule 
    {
        public AttackTecnique uppercutAttackTechnique;
        public AttackTecnique alternativeAttackTechnique;
        public EnemyBulletTechnique enemyBulletTechnique;

        /// <summary>
        /// Returns the requested technique unchanged, with no combo or critical substitution.
        /// </summary>
        protected override AttackTecnique InternalStartTecnique(AttackTecnique attack)
        {
            return attack;
        }

        public AttackTecnique GetUppercutTechnique()
        {
            return uppercutAttackTechnique;
        }

        public AttackTecnique GetAlternativeTechnique()
        {
            return alternativeAttackTechnique;
        }

        public EnemyBulletTechnique GetEnemyBulletTechnique()
        {
            return enemyBulletTechnique;
        }

        public override void HitOpponent()
        {
            if (null != LastAttackTecnique)
            {
                CharacterGroup opponentGroup = Character.CharacterGroupManager.GetEnemyGroup(AttackingCharacter);

                // Only the first CollisionArrayLenght entries of the filled array are valid; null
                // slots are skipped.
                Collider2D[] CollisionArray = null;
                int CollisionArrayLenght = LastAttackTecnique.HitOpponent(opponentGroup, AttackingCharacter.GetCharacterSide,
                                    AttackingCharacter.transform, AttackingCharacter.IsBerseker, out CollisionArray);

                for (int i = 0; i < CollisionArrayLenght; i++)
                {
                    Collider2D collider = CollisionArray[i];
                    if (null == collider)
                    {
                        continue;
                    }
                    ElevatorCannonComponent ECannon = collider.GetComponentInChildren<ElevatorCannonComponent>();
                    if (ECannon != null)
                    {
                        // Unlike the conveyor-belt module, the uppercut uses DONT_SAVE_DUPLICATE,
                        // and the alternative technique triggers no cannon reaction.
                        if (LastAttackTecnique == uppercutAttackTechnique)
                        {
                            ECannon.HitBy(AttackingCharacter, ElevatorCannonComponent.OffendersSaveType.DONT_SAVE_DUPLICATE);
                        }
                        else
                        {
                            if (LastAttackTecnique == enemyBulletTechnique)
                            {
                                ECannon.SetSpecialStarted();
                            }
                        }
                    }
                }
            }
        }

        protected override void InternalSetup()
        {
            uppercutAttackTechnique.InitAttackTechnique();           
            alternativeAttackTechnique.InitAttackTechnique();           
            enemyBulletTechnique.InitAttackTechnique();
        }
    }
}
