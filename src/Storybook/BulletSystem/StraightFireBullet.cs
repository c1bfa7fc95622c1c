/*
 * A bullet that flies in a straight line. ApplyParams sets its velocity toward the target at the
 * configured speed, along with its rotation, x scale and position. FixedUpdate adds up the
 * distance flown and, at maxDistance, fires the hit trigger and deactivates the bullet. The bullet
 * hides itself when layer 0 of the animator reaches the wait state. Contacts on the mask layers
 * apply damage and, when destroyOnContact is set, also end the flight. When a BoundingBoxUpdater
 * is attached, each reset sizes the box collider from a named bounding box.
 */
using Storybook.BulletSystem.FireParams;
using UnityEngine;

namespace Storybook.BulletSystem
{
    public class StraightFireBullet : BaseBullet
    {
        [Header("Straight Bullet Section")]
        [Tooltip("Prefab default parameters")]
        public StraightBulletFireParams defaultParameters;

        [Tooltip("Use this field to configure the Layers this bullet has to make damage to.")]
        public LayerMask collisionLayerMask;

        [Tooltip("Wait for this animation state before deactivate")]
        public string waitForAnimationState;

        /// <summary>
        /// Summed from speed times the fixed step, not from the change in position.
        /// </summary>
        private float mDistanceCovered = 0f;

        protected ObjectId mWaitStateObject;

        // Bounding Box Updater
        private BoundingBoxUpdater mBoundingBoxUpdater = null;
        private BoundingBox mBoundingBox;
        /// <summary>
        /// The box looked up on every reset when an updater is present.
        /// </summary>
        private ObjectId mBoundingBoxId = new ObjectId("bbox_damage", ObjectId.Usage.Animator);


        public override void Awake()
        {
            base.Awake();

            mWaitStateObject = new ObjectId(waitForAnimationState, ObjectId.Usage.Animator);

            // BoundingBoxUpdater adjusts internal, opt-in boundig box .
            mBoundingBoxUpdater = GetComponent<BoundingBoxUpdater>();
        }

        public override void ResetBullet()
        {
            base.ResetBullet();

            ColliderComponent.enabled = true;

            if (mBoundingBoxUpdater != null)
            {
                BoxCollider2D boxCollider = (BoxCollider2D)ColliderComponent;
                if (boxCollider == null)
                {
                    Debug.LogError("Attached Collider Must be a BoxCollider2d if a BoundingBoxUpdater is used");
                }

                mBoundingBox = mBoundingBoxUpdater.GetBoundingBox(mBoundingBoxId);
                // The collider takes the box's extent. Min (-1,-0.5) and max (1,0.5) give a size
                // of (2,1).
                boxCollider.size = mBoundingBox.max - mBoundingBox.min;
            }

            mDistanceCovered = 0f;
        }

        protected override void ApplyParams()
        {
            if (mParameters == null)
            {
                mParameters = defaultParameters;
            }

            StraightBulletFireParams cached = (StraightBulletFireParams)mParameters;
            Vector2 vec = (Vector2)(cached.TargetPosition - cached.OriginPosition);
            // If the origin equals the target, the vector normalizes to zero and the bullet gets
            // no velocity.
            vec.Normalize();

            Vector2 velocity = cached.speed * vec;
            BodyComponent.velocity = velocity;
            BodyComponent.transform.rotation = Quaternion.Euler(0, 0, cached.OriginRotation);
            float targetRot = cached.TargetRotation;
            if (cached.useDirectionAsTargetRotation)
            {
                // The angle is taken from the flight direction. (0,1) gives 90 degrees and (-1,0)
                // gives 180.
                targetRot = (float)System.Math.Atan2(vec.y, vec.x) * Mathf.Rad2Deg;
            }

            UpdateScaleFromDirection(cached, velocity.x);
            SetupRotationToTargetAngle(cached.alignToTargetDuration, cached.OriginRotation, targetRot);

            // The origin position is applied last, after velocity, rotation and scale are set.
            BodyComponent.transform.position = cached.OriginPosition;
        }

        public void FixedUpdate()
        {
            if (m_pausableObjectAnimator.IsPaused)
            {
                return;
            }

            mDistanceCovered += BodyComponent.velocity.magnitude * Time.fixedDeltaTime;
            {
                StraightBulletFireParams cachedParams = (StraightBulletFireParams)mParameters;
                // Deactivate sets the distance back to 0, so this fires once per maxDistance. At
                // speed 10 with a 0.02 step, each step adds 0.2, so a maxDistance of 1 is reached
                // after 5 steps.
                if (mDistanceCovered >= cachedParams.maxDistance)
                {
                    AnimatorComponent.SetTrigger(BaseBullet.HIT_TRIGGER.Id);
                    Deactivate();
                }

                if (AnimatorComponent.GetCurrentAnimatorStateInfo(0).shortNameHash == mWaitStateObject.Id)
                {
                    // The object stays active after deactivation until the animator reaches this
                    // state.
                    gameObject.SetActive(false);
                }

                if (mBoundingBoxUpdater != null && mBoundingBox == null)
                {
                    Debug.LogError("Bounding Box Null!");
                    // Returns before the rotation update, so the bullet stops turning while the
                    // box is missing.
                    return;
                }

                UpdateRotationToTargetAngle(Time.fixedDeltaTime);
            }

        }

        public void OnTriggerEnter2D(Collider2D collider)
        {
            if (((1 << collider.gameObject.layer) & collisionLayerMask.value) != 0)
            {
                StraightBulletFireParams cachedParams = (StraightBulletFireParams)mParameters;

                // Without destroyOnContact the bullet keeps flying and can damage every matching
                // collider it enters.
                if (cachedParams.destroyOnContact)
                {
                    AnimatorComponent.SetTrigger(BaseBullet.HIT_TRIGGER.Id);
                    Deactivate();
                }

                // Damage is applied even when Deactivate has just disabled the collider in this
                // same call.
                ApplyDamage(collider, cachedParams.immediateRespawn);
            }
        }

        private void Deactivate()
        {
            mDistanceCovered = 0f;
            StraightBulletFireParams cachedParams = (StraightBulletFireParams)mParameters;
            if (cachedParams.stopOnDestroy)
            {
                // Unless stopOnDestroy is set, the bullet keeps moving after it is deactivated.
                BodyComponent.velocity = Vector2.zero;
            }
            // Disabling the collider stops further trigger contacts while the hit animation plays.
            ColliderComponent.enabled = false;
            OnDeactivate();
        }

    }
}
