/*
 * Launches a pooled debris piece along a random direction and speed, optionally sprays blood
 * opposite to its flight, then tints it and deactivates it once the tint finishes. OnEnable caches
 * the Rigidbody2D. Configure places the object, sets its velocity and clears any tint left from a
 * previous use. Update spawns a fresh tint on the first frame after that and polls it until it
 * stops running.
 */
using System;
using UnityEngine;

namespace Storybook.Effects
{
    public class GibEffect : MonoBehaviour
    {
        [Header("Blood Effect parameters")]
        public bool SpawnBloodParticles = true;
        public Vector2 BloodDisplacementFromEnemyCenter = new Vector2(0.0f, 0.0f);
        public float MaxBloodAngleVariation = 30;
        public ObjectId BloodEffectId = new ObjectId("EnemyBloodEffect", ObjectId.Usage.Animator);

        [Header("Tint Fx")]
        public ObjectId GibTintEffectId = new ObjectId("GibTintEffectId", ObjectId.Usage.Animator);

        private TintEffect mTintFx;
        private Vector2 mVelocity = default(Vector2);
        private Vector2 mVelocityInverse = default(Vector2);
        private float mLifeTime;
        private Rigidbody2D mRigidBody;

        /// <summary>
        /// Clearing the tint reference here means a reused object always gets a new tint on its
        /// first Update; without a Rigidbody2D the component disables itself.
        /// </summary>
        private void OnEnable()
        {
            mTintFx = null;
            mRigidBody = GetComponent<Rigidbody2D>();
            if (mRigidBody == null)
            {
                Debug.LogError("Unable to find RigidBody2D");
                enabled = false;
                return;
            }
        }

        /// <summary>
        /// Basic parameters configuration.
        /// </summary>
        /// <param name="position"> starting position. </param>
        /// <param name="gibParams">effects parameters</param>
        public void Configure(Vector3 position, GibsParams gibParams)
        {
            // Test for Invalid Rotation request
            if (gibParams.maxSpawnAngle < gibParams.minSpawnAngle)
            {
                // Rejecting a reversed angle range returns before anything changes, so position,
                // velocity and tint state from any previous use stay as they were.
                Debug.LogError("Invalid Rotation requested for Effect. Failed!");
                return;
            }

            float angleInRadians = (Mathf.Deg2Rad) * (UnityEngine.Random.Range(gibParams.minSpawnAngle, gibParams.maxSpawnAngle));
            float speed = UnityEngine.Random.Range(gibParams.minSpeed, gibParams.maxSpeed);

            mLifeTime = gibParams.duration;
            // Angles are picked in degrees: a 90° pick at speed 5 gives a velocity of about (0, 5)
            // and an inverse of (0, -5), and that inverse is the direction handed to the blood
            // spray.
            mVelocity.x = Mathf.Cos(angleInRadians) * speed;
            mVelocity.y = Mathf.Sin(angleInRadians) * speed;
            mVelocityInverse.x = -mVelocity.x;
            mVelocityInverse.y = -mVelocity.y;

            if (gibParams.startTransform != null)
            {
                this.transform.position = gibParams.startTransform.position;
                this.transform.rotation = gibParams.startTransform.rotation;
                var dir = gibParams.startTransform.TransformDirection(Vector3.right);
                // Only the sign of the x scale follows the start transform's facing and the
                // magnitude is kept, so an x scale of -2 becomes 2 when that transform's right
                // axis points toward positive x.
                var xSign = (dir.x > 0) ? 1.0f : -1.0f;
                var localScale = this.transform.localScale;
                localScale.Set(Mathf.Abs(localScale.x) * xSign, localScale.y, localScale.z);
                this.transform.localScale = localScale;
            }
            else
            {
                this.transform.position = position;
            }

            mRigidBody.velocity   = mVelocity;

            if (SpawnBloodParticles)
            {
                EffectSystem.Instance.SpawnBloodParticles(BloodEffectId, mVelocityInverse, MaxBloodAngleVariation, this.transform, BloodDisplacementFromEnemyCenter, true);
            }

            // Ensures the Tint Effect from the last activation is stopped.
            if (mTintFx != null)
            {
                // The tint from the previous activation is reset on its material and stopped
                // before the reference is dropped.
                mTintFx.ResetTarget(mTintFx.GetMaterialProperties());
                mTintFx.StopAndClear();
            }
            mTintFx = null;

            enabled = true;
            gameObject.SetActive(true);
            this.enabled = true;
        }

        private void Update()
        {
            mLifeTime -= Time.deltaTime;

            // The first frame after Configure spawns a tint on this object's MaterialProperties
            // and starts it.
            if (mTintFx == null)
            {
                MaterialProperties materialProperties = GetComponent<MaterialProperties>();
                var tintEffect = EffectSystem.Instance.SpawnTintEffect(GibTintEffectId, materialProperties);
                mTintFx = tintEffect.GetComponent<TintEffect>();
                mTintFx.ConfigureAndStart(materialProperties);
            }
            else if (mLifeTime <= 0 || mTintFx != null)
            {
                // This branch is reached on every frame where a tint exists, so the object is
                // switched off as soon as that tint stops running.
                if (!mTintFx.IsRunning())
                {
                    gameObject.SetActive(false);
                    mTintFx.StopAndClear();
                    mTintFx.enabled = false;
                    mTintFx = null;
                    enabled = false;
                }
            }
        }
    }
}
