/*
 * A pooled bomb that launches from its params' origin with an initial velocity and can temporarily
 * override its own gravity scale. It becomes armed through SetCanExplode, or automatically once it
 * has travelled an activation distance from where it was reset. The first armed trigger contact
 * either explodes on the next physics step, freezing the body, or starts a countdown that speeds
 * up the animation as it runs down. Explode deactivates the bomb and spawns a scaled effect from
 * EffectSystem, passing on the respawn flag.
 */
using Storybook.BulletSystem.FireParams;
using UnityEngine;

namespace Storybook.BulletSystem
{
    public class EnemyBombBullet : BaseBullet
    {
        /// <summary>
        /// Used as the params whenever none were passed in before ApplyParams.
        /// </summary>
        [ExecuteInEditMode]
        [Header("Prefab default parameters")]
        [SerializeField]
        public EnemyBombFireParams defaultParameters;

        [Header("Wait for this animation state before deactivate")]
        [SerializeField]
        public string waitForAnimationState;

        [Header("Explosion effect")]
        [SerializeField]
        public string explosionFx;

        [Header("Animation Speedup when hit")]
        [SerializeField]
        public float animationMaxSpeedUp;

        /// <summary>
        /// Set on the first armed contact, so later contacts are ignored until ResetBullet clears
        /// it.
        /// </summary>
        private bool mHasHadContact;
        private bool mExploded;
        private bool mHasToExplode;
        /// <summary>
        /// Seconds left in the countdown after a contact when explodeOnContact is off.
        /// </summary>
        private float mTimeOfExplosion;
        private bool m_activationOnDistance;
        private float m_activationDistance;

        private ObjectId mWaitStateObject;
        private ObjectId mExplosionFx;
        private Vector3 mScale;

        private bool mCanExplode = false;

        private float m_TimeToReactivateGravity = 0.0f;
        private bool m_GravityFlag = false;
        private float m_PreviousGravityScale = 0.0f;

        private Vector3 m_spawnPosition;

        public override void Awake()
        {
            base.Awake();
            mWaitStateObject = new ObjectId(waitForAnimationState, ObjectId.Usage.Animator);
            mExplosionFx = new ObjectId(explosionFx, ObjectId.Usage.Animator);
            // Captured once, so explosion sizes always start from the prefab's original scale.
            mScale = transform.localScale;
        }

        public override void ResetBullet()
        {
            // Also clears the activation distance, so SetActivationDistance has to be called after
            // the reset, which in BulletSystem.Fire means after Fire returns.
            mHasHadContact = false;
            mExploded = false;
            mCanExplode = false;
            mHasToExplode = false;
            m_activationOnDistance = false;
            m_activationDistance = 0.0f;
            AnimatorComponent.SetFloat("AnimationSpeed", 1f);
            BodyComponent.constraints = RigidbodyConstraints2D.None;
            // The spawn point is the position the bomb has at reset time, and the activation
            // distance is measured from it.
            m_spawnPosition = transform.position;
        }
        public void FixedUpdate()
        {
            if (m_pausableObjectAnimator.IsPaused)
            {
                return;
            }

            if (m_activationOnDistance)
            {
                Vector3 distVector = (transform.position - m_spawnPosition);
                float dist = distVector.magnitude;
                // Re-evaluated each step, so the bomb disarms again if it comes back inside the
                // distance. With a distance of 3, it is unarmed at 2.5 and armed at 3.
                SetCanExplode((dist >= m_activationDistance));
            }

            EnemyBombFireParams cachedParams = (EnemyBombFireParams)mParameters;
            if (!cachedParams.explodeOnContact && mHasHadContact && !mExploded )
            {
                if (animationMaxSpeedUp > 0.0f )
                {
                    // The speed is computed before the decrement. With timeToExplode 2 and a max
                    // speed-up of 3, the speed is 1 at contact, 1+2*0.5 = 2 with 1 second left,
                    // and 3 at 0.
                    AnimatorComponent.SetFloat("AnimationSpeed", 1f + (animationMaxSpeedUp - 1f) * ((cachedParams.timeToExplode - mTimeOfExplosion) / cachedParams.timeToExplode));
                }
                mTimeOfExplosion -= Time.fixedDeltaTime;
                if (mTimeOfExplosion <= 0f)
                {
                    mHasToExplode = true;
                }
            }

            if(m_GravityFlag)
            {
                m_TimeToReactivateGravity -= Time.fixedDeltaTime;
                // The override ends once the timer drops below zero, and the saved scale is
                // written back.
                if(m_TimeToReactivateGravity < 0)
                {
                    BodyComponent.gravityScale = m_PreviousGravityScale;
                    m_GravityFlag = false;
                }
            }

            if (mHasToExplode)
            {
                // Runs at the end of the same step in which the countdown ran out, or on the next
                // step after an explode-on-contact trigger.
                Explode();
            }

        }

        protected override void ApplyParams()
        {
            if (mParameters == null)
            {
                mParameters = defaultParameters;
            }

            EnemyBombFireParams cachedParams = (EnemyBombFireParams)mParameters;

            BodyComponent.velocity = cachedParams.InitialVelocity;
            // The position is set through the transform, while the velocity is set on the body.
            BodyComponent.transform.position = cachedParams.OriginPosition;

            if (cachedParams.SetGravityScaleOnEnable)
            {
                m_PreviousGravityScale = BodyComponent.gravityScale;
                m_TimeToReactivateGravity = cachedParams.TimeToResetGravityScale;
                BodyComponent.gravityScale = cachedParams.NewGravityScale;
                m_GravityFlag = true;
            }
        }

        public void SetCanExplode(bool canExplode)
        {
            mCanExplode = canExplode;
        }

        public void SetActivationDistance(float distance)
        {
            m_activationOnDistance = true;
            m_activationDistance = distance;
        }

        public void OnTriggerEnter2D(Collider2D collider)
        {
            // Contacts made before the bomb is armed are ignored. An overlap that is already in
            // progress is not reported again once the bomb becomes armed.
            if (!mHasHadContact && mCanExplode)
            {
                EnemyBombFireParams cachedParams = (EnemyBombFireParams)mParameters;

                ElevatorCannonComponent localCannonComp = collider.GetComponentInChildren<ElevatorCannonComponent>();
                if (localCannonComp != null)
                {
                    // Colliders holding a cannon with offenders do not count as a contact.
                    if (localCannonComp.GetOffendersCount() > 0)
                    {
                        return;
                    }
                }

                mHasHadContact = true;
                if (cachedParams.explodeOnContact)
                {
                    mHasToExplode = true;
                    // The body is frozen so the bomb stays in place until Explode runs on the next
                    // FixedUpdate.
                    BodyComponent.constraints = RigidbodyConstraints2D.FreezeAll;
                }
                else
                {
                    mTimeOfExplosion = cachedParams.timeToExplode;
                }
            }
        }

        private void Explode()
        {
            if (m_GravityFlag)
            {
                // Restores the gravity scale if the override is still running, because the
                // countdown stops once the object is inactive.
                BodyComponent.gravityScale = m_PreviousGravityScale;
            }

            mExploded = true;
            mHasToExplode = true;
            // The bomb is hidden before the effect is spawned, so a null effect still leaves the
            // bomb deactivated.
            Deactivate();

            EnemyBombFireParams cachedParams = (EnemyBombFireParams)mParameters;

            EffectSystem effectSystem = EffectSystem.Instance;
            GameObject explosion = effectSystem.SpawnBombEffect(mExplosionFx);
            if (explosion == null)
            {
                Debug.LogError("BombBullet::Explode() null explosion from EffectSystem");
                return;
            }
            Vector2 pos = gameObject.transform.position;
            explosion.transform.position = new Vector3(pos.x, pos.y, explosion.transform.position.z);
            // The effect keeps its own z. With mScale (1,1,1) and explosionScale 2, its scale
            // becomes (2,2,2).
            explosion.transform.localScale = mScale * cachedParams.explosionScale;
            ExplosionEffect ee = explosion.GetComponent<ExplosionEffect>();
            ee.SetParams(cachedParams.explosionScale, cachedParams.immediateRespawn);
            explosion.SetActive(true);
        }

        private void Deactivate()
        {
            gameObject.SetActive(false);

            OnDeactivate();
        }
    }
}
