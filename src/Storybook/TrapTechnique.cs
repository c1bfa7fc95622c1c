/*
 * Trap technique that damages overlapping characters and pushes them out along the penetration
 * direction, or along the attack-data angle mirrored to the side they entered from.
 */
using UnityEngine;

namespace Storybook
{

    [System.Serializable] public class TrapTechnique : AttackTecnique
    {
        [Tooltip("If true use the angle specified in the attackData otherwise use the computed penetration direction")]
        public bool useAttackDataDirection = false;

        public override int HitOpponent(CharacterGroup characterGroup, CharacterSide attackingFacing, 
            Transform attackingTransform, bool isAttackerBerseker)
        {
            float randomImpulse = attackData.RandomImpulse;
            float damage = attackData.RandomDamage;
            float angle = attackData.RandomAngle;          
           
            bool immediateRespawn = attackData.ImmediateRespawn;
            DamageMode damageMode = attackData.Mode;

            int enemiesToHit = GetEnemiesToHitArray(characterGroup, m_enemiesToHitArray);

            for (int i = 0; i < enemiesToHit; i++)
            {
                Collider2D enemyCollider = m_enemiesToHitArray[i];

                // When the collider's own object lacks a Character, the Character on its attached
                // rigidbody is used.
                Character enemyChara = m_enemiesToHitArray[i].gameObject.GetComponent<Character>();

                // instead the spike may directly handle the rigidbody collider
                if (null == enemyChara)
                {
                    enemyChara = enemyCollider.attachedRigidbody.GetComponent<Character>();
                }

                if (null != enemyChara)
                {
                    // Only colliders that actually overlap the trap's collider are hit; separated
                    // ones are counted but skip ApplyHit.
                    ColliderDistance2D distance = Physics2D.Distance(m_enemiesToHitArray[i], tecniqueCollider);

                    if (distance.isOverlapped)
                    {
                        Vector2 penetrationDirection = -distance.normal;
                        float penetrationXSign = Mathf.Sign(penetrationDirection.x);
                        // The data angle is used only when penetration has a horizontal component;
                        // a near-zero x falls back to the penetration vector because its sign
                        // would be meaningless.
                        bool computeDirection = useAttackDataDirection &&
                                                Mathf.Abs(penetrationDirection.x) > Mathf.Epsilon;

                        Vector2 finalDirection = Vector2.zero;

                        if (computeDirection)
                        {
                            // Angle is in radians, converted for Quaternion.Euler. 0.785 rad (45
                            // degrees) gives (0.707, 0.707), and a negative penetration x turns it
                            // into (-0.707, 0.707).
                            finalDirection = Quaternion.Euler(0, 0, angle * Mathf.Rad2Deg) * Vector2.right;
                            finalDirection.Set(finalDirection.x * penetrationXSign, finalDirection.y);
                        }
                        else
                        {
                            finalDirection = penetrationDirection;
                        }
                        ApplyHit(enemyChara, enemyCollider, randomImpulse * finalDirection, damage,
                                 immediateRespawn, isAttackerBerseker, damageMode);
                    }
                }
            }
            // The returned count includes candidates that were not overlapping or had no
            // Character.
            return enemiesToHit;
        }
    }
}
