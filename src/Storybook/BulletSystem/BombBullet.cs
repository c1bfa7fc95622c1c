/*
 * Bomb projectile thrown on a parabola toward its target that explodes either on first contact or
 * after a countdown. ApplyParams derives the launch velocity from the launch angles, gravity scale
 * and speed limit; the first collision, or the first trigger on a masked layer, records contact
 * and either requests an explosion or starts the countdown. FixedUpdate runs the countdown and
 * polls Explode, which turns the bomb off and spawns the explosion effect once exploding on
 * contact or once the animator has reached the wait state.
 */
using Storybook.BulletSystem.FireParams;
using System;
using UnityEngine;

namespace Storybook.BulletSystem
{
    public class BombBullet : BaseBullet
    {
        [Header("Bomb Bullet Section")]
        [ExecuteInEditMode]
        [Tooltip("Prefab default parameters")]
        public BombFireParams defaultParameters;

        [Tooltip("Wait for this animation state before deactivate")]
        public string waitForAnimationState;

        [Tooltip("Explosion effect")]
        public string explosionFx;

        [Tooltip("Animation Speedup when hit")]
        public float animationMaxSpeedUp;

        [Tooltip("Use this field to configure the Layers this bullet has to make damage to.")]
        public LayerMask collisionLayerMask;

        /// <summary>
        /// Only the first contact counts; ManageCollision ignores later ones.
        /// </summary>
        private bool mHasHadContact = false;
        private bool mExploded = false;
        /// <summary>
        /// Explosion requested; Explode is polled each fixed step while this is set, until its
        /// conditions hold.
        /// </summary>
        private bool mHasToExplode = false;
        /// <summary>
        /// Seconds left before a delayed bomb explodes, counting down from timeToExplode.
        /// </summary>
        private float mTimeOfExplosion = 0f;
        private ObjectId mWaitStateObject;
        private ObjectId mExplosionFx;

        public override void Awake()
        {
            base.Awake();
            mWaitStateObject = new ObjectId(waitForAnimationState, ObjectId.Usage.Animator);
            mExplosionFx = new ObjectId(explosionFx, ObjectId.Usage.Animator);
        }

        public override void ResetBullet()
        {
            base.ResetBullet();

            mHasHadContact = false;
            mExploded = false;
            mHasToExplode = false;
            // Restores normal animation speed after the previous shot's speed-up.
            AnimatorComponent.SetFloat("AnimationSpeed", 1f);
        }

        public void FixedUpdate()
        {
            if (m_pausableObjectAnimator.IsPaused)
            {
                return;
            }

            BombFireParams param = (BombFireParams)mParameters;

            // Bombs that explode on contact skip the countdown; ManageCollision requested their
            // explosion directly.
            if(!param.explodeOnContact)
            {
                if (mHasHadContact && !mExploded)
                {
                    if (animationMaxSpeedUp > 0f)
                    {
                        // Animation speed ramps linearly from 1 toward animationMaxSpeedUp as the
                        // countdown runs, e.g. timeToExplode 2, speed-up 3 and 1 s left give 1 + 2
                        // × 0.5 = 2.
                        AnimatorComponent.SetFloat("AnimationSpeed", 1.0f + (animationMaxSpeedUp - 1.0f) * ((param.timeToExplode - mTimeOfExplosion) / param.timeToExplode));
                    }

                    mTimeOfExplosion -= Time.fixedDeltaTime;

                    if (mTimeOfExplosion <= 0f)
                    {
                        AnimatorComponent.SetTrigger(HIT_TRIGGER.Id);
                        mHasToExplode = true;
                    }
                }
            }

            if (mHasToExplode)
            {
                Explode();
            }

            // With direction-based rotation the bomb faces its current velocity every step,
            // following the arc; otherwise the timed blend runs.
            if(param.useDirectionAsTargetRotation)
            { 
                float targetRotation = (float)Math.Atan2(BodyComponent.velocity.y, BodyComponent.velocity.x) * Mathf.Rad2Deg;
                BodyComponent.transform.rotation = Quaternion.Euler(0f, 0f, targetRotation);
            }
            else
            {
                UpdateRotationToTargetAngle(Time.fixedDeltaTime);
            }
        }

        protected override void ApplyParams()
        {
            if (mParameters == null)
            {
                mParameters = defaultParameters;
            }

            BombFireParams param = (BombFireParams)mParameters;
       
            Vector3 originPosition =  param.OriginPosition;
            Vector3 targetPosition = param.TargetPosition;
            Vector2 direction = new Vector2(targetPosition.x - originPosition.x, targetPosition.y - originPosition.y);
        
            // The horizontal and vertical distance to the target feed the trajectory solver
            // together with the body's gravity scale.
            BodyComponent.velocity = PhysicsUtility.CalculateParabolicTrajectory(param.desiredlaunchAngle, param.maxLaunchAngle, direction, BodyComponent.gravityScale, param.maxSpeed);
            BodyComponent.transform.position = originPosition;
            BodyComponent.transform.rotation = Quaternion.Euler(0f, 0f, param.OriginRotation);

            float targetRotation = param.TargetRotation;
            if (param.useDirectionAsTargetRotation)
            {
                targetRotation = (float)Math.Atan2(BodyComponent.velocity.y, BodyComponent.velocity.x) * Mathf.Rad2Deg;
            }

            SetupRotationToTargetAngle(param.alignToTargetDuration, param.OriginRotation, targetRotation);
        }

        public void OnCollisionEnter2D(Collision2D collision)
        {
            ManageCollision();
        }

        public void OnTriggerEnter2D(Collider2D collision)
        {
            // Bit mask operations show that a Layer can be fetched from a GameObject by using the bit shift operator <<
            if ((( 1 << collision.gameObject.layer) & collisionLayerMask) != 0)
            {
                // Triggers count only on masked layers, while any physical collision counts.
                ManageCollision();
            }
        }

        private void Explode()
        {
            var stateInfo = AnimatorComponent.GetCurrentAnimatorStateInfo(0);

            BombFireParams param = (BombFireParams)mParameters;

            // Delayed bombs explode only once the animator is in the wait state, which the hit
            // trigger set at the end of the countdown leads toward.
            if (param.explodeOnContact || (stateInfo.shortNameHash == mWaitStateObject.Id))
            {
                mExploded = true;
                mHasToExplode = true;
                // The bomb is turned off before the effect spawns; its position is still read
                // below for placing the effect.
                Deactivate();

                // No effect spawns when the effect id is invalid; the bomb still turns off.
                if (!mExplosionFx.IsInvalid())
                {
                    EffectSystem effectSystem = EffectSystem.Instance;

                    // Creates the effect
                    GameObject effectGameObject = effectSystem.SpawnBombEffect(mExplosionFx);

                    if (effectGameObject == null)
                    {
                        Debug.LogError("BombBullet::Explode() null explosion from EffectSystem");
                        return;
                    }

                    // Places the effect
                    effectGameObject.transform.position = gameObject.transform.position;
                    ExplosionEffect script = effectGameObject.GetComponent<ExplosionEffect>();
                    // The explosion scale and the immediate-respawn flag pass from the bomb's
                    // parameters to the effect.
                    script.SetParams(param.explosionScale, param.immediateRespawn);
                    effectGameObject.SetActive(true);
                }
            }
        }

        private void Deactivate()
        {
            gameObject.SetActive(false);
            OnDeactivate();
        }

        private void ManageCollision()
        {
            if (!mHasHadContact)
            {
                BombFireParams param = (BombFireParams)mParameters;

                mHasHadContact = true;

                if (param.explodeOnContact)
                {
                    AnimatorComponent.SetTrigger(HIT_TRIGGER.Id);
                    mHasToExplode = true;
                }
                else
                {
                    mTimeOfExplosion = param.timeToExplode;
                }
            }
        }
    }
}
