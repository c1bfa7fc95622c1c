/*
 * Arrow projectile that flies straight toward its target, sticks to what it hits and damages it if
 * its layer is in the mask. On a trigger hit the arrow is parented under a helper object, itself
 * parented to the struck object, so the arrow follows it; ResetParent undoes this. The arrow turns
 * itself off after travelling maxDistance or once its animator reaches the deactivation state.
 */
using Storybook.BulletSystem.FireParams;
using System;
using UnityEngine;

namespace Storybook.BulletSystem
{

    public class ArrowBullet : BaseBullet
    {
        [Header("Arrow Bullet Section")]
        [ExecuteInEditMode]
        [Tooltip("Prefab default parameters")]
        public ArrowFireParams defaultParameters;

        [Tooltip("Use this field to configure the Layers this bullet has to make damage to.")]
        public LayerMask collisionLayerMask;

        [Tooltip("Wait for this animation state before deactivate")]
        public ObjectId deactivationStateId;

        private BoxCollider2D mBoxCollider2D = null;
        private float mDistanceCovered;
        private BoundingBoxUpdater mBoundingBoxUpdater;
        ObjectId mBoundingBoxId = new ObjectId("bbox_damage", ObjectId.Usage.Animator);
        private BoundingBox mBoundingBox;
        /// <summary>
        /// Parent the arrow had before it first stuck; restored by ResetParent.
        /// </summary>
        private Transform mOriginalParent = null;
        /// <summary>
        /// Helper object created once in Awake that sits between the arrow and the object it sticks
        /// to.
        /// </summary>
        private GameObject mParentGameObject;

        public override void Awake()
        {
            base.Awake();

            mBoxCollider2D = ColliderComponent as BoxCollider2D;

            // Non-box colliders disable the component, since ResetBullet resizes the collider as a
            // box.
            if (!mBoxCollider2D)
            {
                Debug.LogError("Attached Collider must be a BoxCollider2d on " + gameObject.name);
                enabled = false;
                return;
            }

            mBoundingBoxUpdater = GetComponent<BoundingBoxUpdater>();
            mParentGameObject = new GameObject("parent_game_object");
        }

        public override void ResetBullet()
        {
            base.ResetBullet();

            ColliderComponent.enabled = true;

            if (mBoundingBoxUpdater != null)
            { 
                mBoundingBox = mBoundingBoxUpdater.GetBoundingBox(mBoundingBoxId);
                // Fits the collider to the box, e.g. min (-0.5, -0.1) and max (0.5, 0.1) gives
                // size (1, 0.2) and offset (0, 0).
                mBoxCollider2D.size = mBoundingBox.max - mBoundingBox.min;
                mBoxCollider2D.offset = (mBoundingBox.max + mBoundingBox.min) * 0.5f;
            }

            mDistanceCovered = 0f;
        }

        protected override void ApplyParams()
        {
            if (mParameters == null)
            {
                mParameters = defaultParameters;
            }

            // On reuse, an arrow still parented to the helper is first detached; otherwise its
            // current parent is remembered as the one to restore.
            if (transform.parent == mParentGameObject.transform)
            {
                ResetParent();
            }
            else
            {
                mOriginalParent = transform.parent;
            }

            ArrowFireParams param = (ArrowFireParams)mParameters;

            Vector2 direction = param.TargetPosition - param.OriginPosition;
            direction.Normalize();
            Vector2 startVelocity = param.speed * direction;
            BodyComponent.velocity = startVelocity;
            BodyComponent.transform.rotation = Quaternion.Euler(0f, 0f, param.OriginRotation);
            BodyComponent.transform.position = param.OriginPosition;

            float targetRotation = param.TargetRotation;
            if (param.useDirectionAsTargetRotation)
            {
                targetRotation = (float)Math.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
            }

            UpdateScaleFromDirection(param, startVelocity.x);
            SetupRotationToTargetAngle(param.alignToTargetDuration, param.OriginRotation, targetRotation);
        }

        public void FixedUpdate()
        {
           if(m_pausableObjectAnimator.IsPaused)
            {
                return;
            }

            mDistanceCovered += BodyComponent.velocity.magnitude * Time.fixedDeltaTime;
            ArrowFireParams param = (ArrowFireParams)mParameters;

            // Once the flown distance reaches maxDistance, e.g. speed 5 with limit 20 after 4
            // seconds, the arrow is detached and turned off.
            if (mDistanceCovered >= param.maxDistance)
            {
                ResetParent();

                gameObject.SetActive(false);
                Deactivate();
                
                return;
            }

            var stateInfo = AnimatorComponent.GetCurrentAnimatorStateInfo(0);

            // An arrow that hit something stays active until its animator reaches the deactivation
            // state.
            if (stateInfo.shortNameHash == deactivationStateId.Id)
            {
                ResetParent();
                gameObject.SetActive(false);

                return;
            }

            UpdateRotationToTargetAngle(Time.fixedDeltaTime);
        }

        public void OnTriggerEnter2D(Collider2D collider)
        {
            AnimatorComponent.SetTrigger(HIT_TRIGGER.Id);


            // Sticking: the helper follows the collider and the arrow follows the helper, and
            // assigning parents this way keeps the arrow's world position at the moment of the
            // hit.
            transform.parent = mParentGameObject.transform;
            mParentGameObject.transform.parent = collider.gameObject.transform;
            Deactivate();
            ArrowFireParams param = (ArrowFireParams) mParameters;

            // Bit mask operations show that a Layer can be fetched from a GameObject by using the bit shift operator <<
            if (((1 << collider.gameObject.layer) & collisionLayerMask) != 0)
            {
                // Damage is applied only for masked layers, e.g. layer 8 needs bit 256 set in
                // collisionLayerMask; the arrow still sticks either way.
                ApplyDamage(collider, param.immediateRespawn);
            }
        }

        private void Deactivate()
        {
            // Clears the distance, halts the body and turns off the collider so a stuck arrow
            // registers no further hits before raising the deactivate event.
            mDistanceCovered = 0;
            BodyComponent.velocity = Vector2.zero;
            ColliderComponent.enabled = false;
            OnDeactivate();
        }

        void ResetParent()
        {
            if(mOriginalParent != null)
            {
                transform.parent = mOriginalParent;
                Vector3 scale = transform.localScale;
                // Absolute values undo any negative scale picked up from direction flips.
                scale.Set(Mathf.Abs(scale.x), Mathf.Abs(scale.y), Mathf.Abs(scale.z));
                transform.localScale = scale;
            }

            // The helper is detached and its transform reset before it is reused on the next hit.
            mParentGameObject.transform.SetParent(null);
            mParentGameObject.transform.position = Vector3.one;
            mParentGameObject.transform.rotation = Quaternion.identity;
            mParentGameObject.transform.localScale = Vector3.one;
        }
    }
}
