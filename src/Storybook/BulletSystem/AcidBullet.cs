/*
 * Acid projectile that flies from its origin toward its target, stops after covering maxDistance
 * and damages colliders inside its damage bounding box at a fixed interval. ApplyParams, run from
 * the base OnEnable, sets velocity, scale and rotation; FixedUpdate then advances distance,
 * lifetime and damage checks. When the lifetime ends, Deactivate starts the hit animation, and the
 * object turns itself off once the animator reaches the configured wait state.
 */
using System;
using Storybook.BulletSystem.FireParams;
using UnityEngine;

namespace Storybook.BulletSystem
{
    public class AcidBullet : BaseBullet
    {
        [Tooltip("Id of the bounding box used to generate damage")]
        public ObjectId boundingBoxId = new ObjectId("bbox_damage", ObjectId.Usage.Animator);

        [Header("Acid Bullet Section")]
        [Tooltip("Prefab default parameters")]
        [ExecuteInEditMode]
        public AcidFireParams defaultParameters;

        [Tooltip("Wait for this animations state before deactivation")]
        public string waitForAnimationState;

        [Tooltip("Use this field to configure the Layers this bullet has to make damage to.")]
        public LayerMask collisionMaskLayer;

        [Header("Damage bounding box")]
        public BoundingBoxUpdater boundingBoxUpdater;

        [Tooltip("If true udpate the bounding box in every frame")]
        public bool updateBBox;

        /// <summary>
        /// Distance travelled since the last reset, summed from speed times fixed step; compared
        /// with maxDistance to halt the bullet.
        /// </summary>
        private float mDistanceCovered;
        /// <summary>
        /// Remaining lifetime in seconds; e.g. a timer of 3 with a 0.02 s fixed step reaches zero
        /// after 150 steps and triggers Deactivate.
        /// </summary>
        private float mTimer;
        private float mDamageTimer;
        private BoundingBox mBoundingBox;
        private BoundingBoxUpdater mBoundingBoxUpdater;
        private ObjectId mWaitStateId;
        private Vector2 mWorldBoundingBoxMin;
        private Vector2 mWorldBoundingBoxMax;
        /// <summary>
        /// Set by Deactivate so damage checks and the lifetime countdown stop while the hit
        /// animation plays.
        /// </summary>
        private bool mDeactivated = false;
        /// <summary>
        /// Reused overlap buffer sized to the attack's maximum target count, so OverlapAreaNonAlloc
        /// returns at most that many colliders.
        /// </summary>
        private Collider2D[] m_enemiesToHitArray;

        public override void Awake()
        {
            base.Awake();

            AnimatorComponent.Rebind();
            mBoundingBoxUpdater = boundingBoxUpdater;
            mWaitStateId = new ObjectId(waitForAnimationState, ObjectId.Usage.Animator);
            
            m_enemiesToHitArray = new Collider2D[bulletAttack.maxTargetAttack];

        }

        public override void OnEnable()
        {
            base.OnEnable();

            AnimatorComponent.Rebind();
        }

        public override void ResetBullet()
        {
            base.ResetBullet();

            ColliderComponent.enabled = true;
            mBoundingBox = mBoundingBoxUpdater.GetBoundingBox(boundingBoxId);
            mDistanceCovered = 0;
            mDeactivated = false;
        }

        protected override void ApplyParams()
        {
            if (mParameters == null)
            {
                mParameters = defaultParameters;
            }

            AcidFireParams param = (AcidFireParams)mParameters;

            if (param != null)
            {

                Vector3 scale = Vector2.zero;
                scale.Set(param.scale, param.scale, 1f);
                MeshRendererComponent.transform.localScale = scale;

                // Direction is the normalized origin-to-target vector; if origin and target
                // coincide, Normalize leaves it at zero and the bullet starts still.
                Vector2 direction = param.TargetPosition - param.OriginPosition;
                direction.Normalize();
                Vector2 startVelocity = param.speed * direction;

                BodyComponent.velocity = startVelocity;
                BodyComponent.transform.rotation = Quaternion.Euler(0f, 0f, param.OriginRotation);
                BodyComponent.transform.position = param.OriginPosition;

                float targetRotation = param.TargetRotation;

                if (param.useDirectionAsTargetRotation)
                {
                    // Atan2 turns the direction into degrees, e.g. direction (0, 1) gives 90.
                    targetRotation = (float)Math.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
                }

                UpdateScaleFromDirection(param, startVelocity.x);
                SetupRotationToTargetAngle(param.alignToTargetDuration, param.OriginRotation, targetRotation);

                mTimer = param.timer;
                // Resetting to 0 makes the first damage check happen as soon as the bullet leaves
                // its start state.
                mDamageTimer = 0f;
                mBoundingBoxUpdater.SetBoundingBoxUpdatable(boundingBoxId, updateBBox);
            }
        }

        private void CheckDamage(float dt)
        {
            mDamageTimer -= dt;
           
            // While no collider is hit, the overlap check repeats every step; a hit pushes the
            // next check damageTimeInterval seconds away.
            if (mDamageTimer <= 0f)
            {
                // Corners of the local bounding box are moved into world space through the mesh
                // renderer's transform, so its scale and rotation apply.
                mWorldBoundingBoxMin = MeshRendererComponent.transform.TransformPoint(mBoundingBox.min);
                mWorldBoundingBoxMax = MeshRendererComponent.transform.TransformPoint(mBoundingBox.max);
                int collidersAmount = Physics2D.OverlapAreaNonAlloc(mWorldBoundingBoxMin, mWorldBoundingBoxMax, m_enemiesToHitArray, collisionMaskLayer);
                AcidFireParams acidParams = (AcidFireParams) mParameters;
               
                for (int i = 0; i < collidersAmount; i++)
                {
                    if (m_enemiesToHitArray[i] != null)
                    { 
                        ApplyDamage(m_enemiesToHitArray[i], mParameters.immediateRespawn);
                        mDamageTimer = acidParams.damageTimeInterval;
                    }
                }   
            }
        }

        public void FixedUpdate()
        {
            if (m_pausableObjectAnimator.IsPaused)
            {
                return;
            }

            mDistanceCovered += BodyComponent.velocity.magnitude * Time.fixedDeltaTime;
            AcidFireParams param = (AcidFireParams)mParameters;

            // Reaching maxDistance only stops movement; the bullet keeps living until its timer
            // ends.
            if (mDistanceCovered >= param.maxDistance)
            {
                BodyComponent.velocity = Vector2.zero;
            }

            mTimer -= Time.fixedDeltaTime;
            var stateInfo = AnimatorComponent.GetCurrentAnimatorStateInfo(0);

            // Damage and lifetime run only before Deactivate and outside the hit state; the start
            // state is excluded from damage alone.
            if (stateInfo.shortNameHash != HIT_STATE.Id && !mDeactivated)
            {
                if (stateInfo.shortNameHash != START_STATE.Id)
                {
                    CheckDamage(Time.fixedDeltaTime);
                }

                if (mTimer <= 0)
                {
                    Deactivate();
                }
            }

            // Reaching the wait state disables the object, ending the bullet.
            if (stateInfo.shortNameHash == mWaitStateId.Id)
            {
                gameObject.SetActive(false);
            }

            UpdateRotationToTargetAngle(Time.fixedDeltaTime);
        }

        private void Deactivate()
        {
            BodyComponent.velocity = Vector2.zero;
            AnimatorComponent.SetTrigger(HIT_TRIGGER.Id);
            ColliderComponent.enabled = false;
            mDeactivated = true;
            mBoundingBoxUpdater.SetBoundingBoxUpdatable(boundingBoxId, false);
            OnDeactivate();
        }
    }
}
