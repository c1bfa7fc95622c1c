/*
 * A straight-flying bullet that explodes when it reaches maxDistance or on any trigger contact.
 * Exploding stops it, fires the hit trigger and spawns an effect that inherits the bullet's
 * attack, stun and freeze data along with its layer mask. The bullet deactivates once layer 0 of
 * the animator reaches the end animation state. Its flight state is cleared every time the object
 * is enabled.
 */
using Storybook.BulletSystem.FireParams;
using UnityEngine;

namespace Storybook.BulletSystem
{
    public class StraightWithExplosionBullet : BaseBullet
    {
        [Header("Straight Bullet with explosion")]
        [Tooltip("Use this field to configure the layers the bullet will collide and explode")]
        public LayerMask collisionLayerMask;

        [Header("Default parameters")]
        public StraightBulletExplosionParams defaultParameters;

        /// <summary>
        /// Once true, distance stops being tracked and contacts are ignored until the next enable
        /// clears it.
        /// </summary>
        private bool m_exploding = false;
        private float m_distanceCovered = 0f;

        [Tooltip("Id of the bullet end animation")]
        public ObjectId endAnimationId = new ObjectId("End Animation Id", ObjectId.Usage.Animator);

        [Tooltip("Id of the explosion effect")]
        public ObjectId explosionId = new ObjectId("Explosion Effect ID", ObjectId.Usage.Animator);

        public override void Awake()
        {
            base.Awake();

            // Only a missing collider is caught here, and it disables the component.
            if (ColliderComponent == null)
            {
                Debug.LogError("Attached Collider Must be a BoxCollider2d");
                enabled = false;
                return;
            }
        }

        public override void OnEnable()
        {
            // Flight state, including velocity, is cleared before the base enable logic runs.
            StraightExplosionBulletReset();

            base.OnEnable();
        }

        public override void ResetBullet()
        {
            base.ResetBullet();
        }

        protected override void ApplyParams()
        {
            if (mParameters == null)
            {
                mParameters = defaultParameters;
            }

            StraightBulletExplosionParams cachedParams = (StraightBulletExplosionParams)mParameters;
            // The direction is left unnormalized while the angle and scale are taken from it.
            // Atan2 depends only on the ratio of the components, so the length does not matter.
            Vector2 direction = (Vector2)(cachedParams.TargetPosition - cachedParams.OriginPosition);

            BodyComponent.transform.position = cachedParams.OriginPosition;
            BodyComponent.transform.rotation = Quaternion.Euler(0, 0, cachedParams.OriginRotation);

            float targetAngle = cachedParams.TargetRotation;
            if (cachedParams.useDirectionAsTargetRotation)
            {
                targetAngle = (float)System.Math.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            }

            UpdateScaleFromDirection(cachedParams, direction.x);
            SetupRotationToTargetAngle(cachedParams.alignToTargetDuration, cachedParams.OriginRotation, targetAngle);

            direction.Normalize();
            // With speed 5 and direction (3,4), the unit vector is (0.6,0.8), which gives a
            // velocity of (3,4).
            Vector2 velocity = cachedParams.speed * direction;
            BodyComponent.velocity = velocity;
        }

        public void FixedUpdate()
        {
            if (m_pausableObjectAnimator.IsPaused)
            {
                return;
            }

            if (!m_exploding)
            {
                m_distanceCovered += BodyComponent.velocity.magnitude * Time.fixedDeltaTime;

                StraightBulletExplosionParams cachedParams = (StraightBulletExplosionParams)mParameters;
                if (m_distanceCovered >= cachedParams.maxDistance)
                {
                    Explode();
                }
            }
            else if (AnimatorComponent.GetCurrentAnimatorStateInfo(0).shortNameHash == endAnimationId.Id)
            {
                Deactivate();
            }

            // Rotation keeps updating while the explosion plays.
            UpdateRotationToTargetAngle(Time.fixedDeltaTime);
        }

        public void OnTriggerEnter2D(Collider2D collider)
        {
            // Any trigger explodes the bullet, whatever its layer. The layer mask is only handed
            // on to the explosion effect.
            if (!m_exploding)
            {
                Explode();
            }
        }

        private void Deactivate()
        {
            gameObject.SetActive(false);

            OnDeactivate();
        }

        private void StraightExplosionBulletReset()
        {
            m_exploding = false;
            m_distanceCovered = 0f;
            BodyComponent.velocity = Vector2.zero;
        }

        private void Explode()
        {
            BodyComponent.velocity = Vector2.zero;
            AnimatorComponent.SetTrigger(BaseBullet.HIT_TRIGGER.Id);

            m_exploding = true;

            EffectSystem effectSystem = EffectSystem.Instance;
            GameObject explosion = effectSystem.SpawnBombEffect(explosionId);
            if (explosion == null)
            {
                // Without an effect, the bullet is still stopped and marked as exploding, so it
                // still deactivates at the end animation.
                return;
            }

            explosion.transform.position = gameObject.transform.position;

            ExplosionEffect ee = explosion.GetComponent<ExplosionEffect>();
            StraightBulletExplosionParams cachedParams = (StraightBulletExplosionParams)mParameters;
            ee.SetParams(cachedParams.explosionScale, cachedParams.immediateRespawn);
            // The effect damages with the bullet's own attack, stun and freeze data.
            ee.attackTechnique.attackData = bulletAttack.attackData;
            ee.attackTechnique.stunInfo = bulletAttack.stunInfo;
            ee.attackTechnique.freezeInfo = bulletAttack.freezeInfo;
            ee.collisionMaskLayer = collisionLayerMask;
            explosion.SetActive(true);
        }

    }
}
