/*
 * Drives a conveyor-belt attacker whose uppercut and enemy-bullet techniques launch only opponents
 * carrying an ElevatorCannonComponent. ConveyorBeltAttack detects targets with a fallback front
 * box and initializes its four techniques. After each hit it tells every struck cannon component
 * which technique landed. ConveyorBeltTechnique launches targets along a horizontal direction set
 * from outside. EnemyBulletTechnique clears the target's offenders, lifts it when too near the
 * ground, pushes it according to the attacker's facing and disables damage on survivors. Both
 * techniques zero ActivationTime after a hit.
 */
using UnityEngine;

namespace Storybook
{

    [System.Serializable] public class ConveyorBeltAttack : AttackModule 
    {
        /// <summary>
        /// Second detection box, queried only when the inherited enemyDetector box finds nothing.
        /// </summary>
        public BoxCollider2D FrontEnemyDetector;

        public ConveyorBeltTechnique firstUppercutAttackTechnique;

        public ConveyorBeltTechnique uppercutAttackTechnique;

        public AttackTecnique alternativeAttackTechnique;

        public EnemyBulletTechnique enemyBulletTechnique;

        /// <summary>
        /// No selection logic: the requested technique is started unchanged.
        /// </summary>
        protected override AttackTecnique InternalStartTecnique(AttackTecnique attack)
        {
            return attack;
        }

        public ConveyorBeltTechnique GetFirstUppercutTechnique()
        {
            return firstUppercutAttackTechnique;
        }

        public ConveyorBeltTechnique GetUppercutTechnique()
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

                // Filled by the technique's hit query; only the first CollisionArrayLenght entries
                // are read, and null slots are skipped.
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
                        // Both uppercut variants record the attacker with SAVE_DUPLICATE, while
                        // the alternative technique causes no cannon reaction.
                        if (LastAttackTecnique == uppercutAttackTechnique || LastAttackTecnique == firstUppercutAttackTechnique)
                        {
                            ECannon.HitBy(AttackingCharacter, ElevatorCannonComponent.OffendersSaveType.SAVE_DUPLICATE);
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

        public override int DetectEnemies()
        {
            // Both boxes write into m_detectedEnemiesArray, and the returned count describes the
            // last query that ran; the front box runs only when the main box found zero.
            CharacterGroup opponentGroup = Character.CharacterGroupManager.GetEnemyGroup(m_attackingCharacter);

            LayerMask opponentMask = GameDB.Instance.layerGroup.GetLayerByGroup(opponentGroup);

            Vector2 pos = MathUtility.GetBoxCollider2DWorldPosition(enemyDetector);

            Vector2 size = MathUtility.GetBoxCollider2DWorldSize(enemyDetector);

            // The box is rotated by the detector transform's z angle, and the non-alloc query
            // stores at most as many colliders as the array holds.
            int out_results = Physics2D.OverlapBoxNonAlloc(pos, size, enemyDetector.transform.eulerAngles.z,
                m_detectedEnemiesArray, opponentMask);
            if (0 == out_results)
            {
                pos = MathUtility.GetBoxCollider2DWorldPosition(FrontEnemyDetector);

                size = MathUtility.GetBoxCollider2DWorldSize(FrontEnemyDetector);

                out_results = Physics2D.OverlapBoxNonAlloc(pos, size, FrontEnemyDetector.transform.eulerAngles.z,
                    m_detectedEnemiesArray, opponentMask);
            }
            
            return out_results;
        }

        protected override void InternalSetup()
        {
            firstUppercutAttackTechnique.InitAttackTechnique();
            uppercutAttackTechnique.InitAttackTechnique();           
            alternativeAttackTechnique.InitAttackTechnique();           
            enemyBulletTechnique.InitAttackTechnique();
        }
    }

    [System.Serializable] public class ConveyorBeltTechnique : AttackTecnique
    {
        /// <summary>
        /// Horizontal sign multiplier for launches; until SetImpulseDirection is called it is 0,
        /// which makes the launch purely vertical.
        /// </summary>
        int m_ImpulseDirection;

        /// <summary>
        /// True once at least minDuration has passed since ActivationTime.
        /// </summary>
        public bool IsInProgress()
        {
            return GameTimeManager.Time - ActivationTime >= minDuration;
        }

        public void SetImpulseDirection(int direction)
        {
            m_ImpulseDirection = direction;
        }

        public override int HitOpponent(CharacterGroup opponentGroup, CharacterSide attackingFacing, Transform attackingTransform, bool isAttackerBerseker)
        {
            float damage = attackData.RandomDamage;
            bool isImmediateRespawn = attackData.ImmediateRespawn;
            DamageMode mode = attackData.Mode;
            // Damage is rolled once and shared by every enemy in this call, while angle and
            // impulse are rolled per enemy.
            int enemiesToHit = GetEnemiesToHitArray(opponentGroup, m_enemiesToHitArray);
           
            for (int i = 0; i < enemiesToHit; i++)
            {
                Collider2D enemyCollider = m_enemiesToHitArray[i];

                Character enemyChara = enemyCollider.gameObject.GetComponent<Character>();

                ElevatorCannonComponent ECannon = enemyChara.GetComponentInChildren<ElevatorCannonComponent>();

                // Characters without an ElevatorCannonComponent in their hierarchy are skipped but
                // still counted in the returned total.
                if (null == ECannon)
                {
                    continue;
                }
                float angle = attackData.RandomAngle;
                float randomImpulse = attackData.RandomImpulse;

                float CosOfAngle = Mathf.Cos(angle);
                // The sine is rebuilt as a non-negative root, so the launch never points downward
                // whatever the angle's sign. Angle 0.5 rad gives cos 0.878 and sin 0.479; with
                // direction -1 the unit vector is (-0.878, 0.479) before scaling by the rolled
                // impulse.
                float SinOfAngle = Mathf.Sqrt(1 - CosOfAngle * CosOfAngle);

                Vector2 impulseFinal = new Vector2(CosOfAngle * m_ImpulseDirection, SinOfAngle);
                ApplyHit(enemyChara, enemyCollider, randomImpulse * impulseFinal, damage, isImmediateRespawn, isAttackerBerseker, mode);
            }
            // Later elapsed-time checks then measure from time zero.
            ActivationTime = 0;

            return enemiesToHit;
        }
    }

    [System.Serializable] public class EnemyBulletTechnique : AttackTecnique
    {
        [Header("Enemy Bullet is too close to the ground")]
        public float MaxDistanceToCheck = 5;
        public float DistanceThreshold = 1;
        public float DistanceToShift = 0.5f;

        public bool IsInProgress()
        {
            return GameTimeManager.Time - ActivationTime >= minDuration;
        }

        public override int HitOpponent(CharacterGroup opponentGroup, CharacterSide attackingFacing, Transform attackingTransform, bool isAttackerBerseker)
        {

            // Random values are rolled once per call, so every enemy hit by the same bullet gets
            // the same damage, angle and impulse.
            float damage = attackData.RandomDamage;
            float randomImpulse = attackData.RandomImpulse;
            float angle = attackData.RandomAngle;
            bool isImmediateRespawn = attackData.ImmediateRespawn;
            DamageMode mode = attackData.Mode;
            int enemiesToHit = GetEnemiesToHitArray(opponentGroup, m_enemiesToHitArray);

            for (int i = 0; i < enemiesToHit; i++)
            {
                Collider2D enemyCollider = m_enemiesToHitArray[i];

                Character enemyChara = enemyCollider.gameObject.GetComponent<Character>();

                if (enemyChara != null)
                {
                    ElevatorCannonComponent ECannon = enemyChara.GetComponentInChildren<ElevatorCannonComponent>();

                    if (null == ECannon)
                    {
                        continue;
                    }
                    // The cannon's offender history is cleared before the bullet hit is applied.
                    ECannon.ResetOffenders();
                    Vector3 Pos = enemyChara.transform.position;
                    if (enemyChara.GetDistanceFromGround(MaxDistanceToCheck) < DistanceThreshold)
                    {
                        enemyChara.transform.position = enemyChara.transform.position + Vector3.up * DistanceToShift;
                    }
                    Vector2 impulseFinal = Vector2.zero;

                    float CosOfAngle = Mathf.Cos(angle);
                    float SinOfAngle = Mathf.Sqrt(1 - CosOfAngle * CosOfAngle);

                    // A LEFT-facing attacker pushes toward +x, any other facing toward -x. Angle
                    // 1.0 rad gives cos 0.540 and sin 0.841, so a RIGHT-facing attacker yields
                    // (-0.540, 0.841) times the impulse.
                    impulseFinal.Set(attackingFacing == CharacterSide.LEFT ? CosOfAngle : -CosOfAngle, SinOfAngle);
                    ApplyHit(enemyChara, enemyCollider, randomImpulse * impulseFinal, damage, isImmediateRespawn, isAttackerBerseker, mode);

                    if (enemyChara.IsDead)
                    {
                        Debug.Log("EnemyChara Is Dead!!!!");
                    }

                    // Survivors keep damage disabled until something re-enables it.
                    if (!enemyChara.IsDead)
                    {
                        enemyChara.DamageEnabled = false;
                    }
                }
            }           
            ActivationTime = 0;
            return enemiesToHit;
        }

        /// <summary>
        /// Clears spin before the base hit applies the impulse; without a Rigidbody2D it logs an
        /// error and skips the base hit entirely.
        /// </summary>
        protected override void ApplyHit(Character enemyChara, Collider2D enemyCollider, Vector2 impulse, float damage, bool immediateRespawn, bool isAttackerBerseker, DamageMode damageMode)
        {
            Rigidbody2D rigidbody2D = enemyChara.GetComponent<Rigidbody2D>();
            if (!rigidbody2D)
            {
                Debug.LogError("Cannot find rigidBody!");
                return;
            }
            rigidbody2D.angularVelocity = 0;

            base.ApplyHit(enemyChara, enemyCollider, impulse, damage, immediateRespawn, isAttackerBerseker, damageMode);

        }
    }
}
