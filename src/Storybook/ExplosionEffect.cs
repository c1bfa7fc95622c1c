/*
 * Plays an explosion animation and, when an animation event calls SendEvent, damages every
 * collider in the masked layers that overlaps a scaled, animated bounding box. Awake caches the
 * Animator, the bounding-box updater and the attack technique's box collider. SetParams scales the
 * object, DoStart fires the start trigger, and Update deactivates the object once the animator
 * reaches the configured wait state. SendEvent also resizes the technique collider to the tested
 * area in local space, so the hit uses the same region that was queried.
 */
using UnityEngine;
using UnityEngine.Timeline;

namespace Storybook
{
    public class ExplosionEffect : MonoBehaviour
    {
        [Header("Wait for this animation state before deactivate."), SerializeField]
        public string waitForAnimationState;

        [Header("Use this field to configure the Layers this bullet has to make damage to."), SerializeField]
        public LayerMask collisionMaskLayer;

        [Header("Animator Start Trigger")]
        public ObjectId AnimatorStartTrigger = new ObjectId("StartTrigger", ObjectId.Usage.Animator);

        [Header("Damage Area size Scale")]
        public Vector2 DamageAreaScale = new Vector2(1.0f, 1.0f);

        [Header("Attack Data")]
        public AttackTecnique attackTechnique;

        protected Animator mAnimator;
        protected BoxCollider2D mBoxCollider;
        private ObjectId mWaitStateId;

        private BoundingBoxUpdater mBoundingBoxUpdater;
        private ObjectId mBoundingBoxId = new ObjectId("bbox_damage", ObjectId.Usage.Animator);

        /// <summary>
        /// A fixed buffer reused by the non-allocating overlap query; at most this many colliders
        /// are handled per event.
        /// </summary>
        private static readonly int MAX_COLLIDERS = 20;
        private Collider2D[] colliders = new Collider2D[MAX_COLLIDERS];

        private BoxCollider2D m_boxTecniqueCollider;

        private Vector3 m_localScale = Vector3.one;

        private Vector2 m_hitColliderSize = Vector2.zero;
        private Vector2 m_hitColliderOffset = Vector2.zero;

        private bool mImmediateRespawn = false;

        public void SetParams(float explosionScale, bool immediateRespawn)
        {
            mImmediateRespawn = immediateRespawn;
            m_localScale.Set(explosionScale, explosionScale, 1);
            transform.localScale = m_localScale;
        }

        public void DoStart()
        {
            mAnimator.SetTrigger(AnimatorStartTrigger.Id);
        }

        public void OnEnable()
        {
            // Rebind returns the animator to its default state on each activation, so a pooled
            // explosion waits for DoStart again.
            mAnimator.Rebind();
        }

        /// <summary>
        /// Looks for a Character on the collider first and then on its attached Rigidbody2D, so
        /// child colliders of a character count; the push side comes from comparing x positions,
        /// and an equal x counts as RIGHT.
        /// </summary>
        protected void ApplyDamage(Collider2D collider, bool mImmediateRespawn)
        {
            // Check if we hit the Character.
            var chara = collider.gameObject.GetComponent<Character>();
            if (chara == null)
            {
                if (collider.attachedRigidbody != null)
                {
                    chara = collider.attachedRigidbody.GetComponent<Character>();
                }
            }
            if (chara != null)
            {
                // Get where the Character is now.
                Vector2 charaPosition = chara.transform.position;

                // Check the side that the Character is going to be pushed.
                bool isCharaOnTheLeft = charaPosition.x < transform.position.x;
                var charaSide = isCharaOnTheLeft ? CharacterSide.LEFT : CharacterSide.RIGHT;

                attackTechnique.HitOpponent(collider, charaSide, transform, false);
            }
        }

        public void Awake()
        {
            mAnimator = GetComponent<Animator>();
            mBoxCollider = GetComponent<BoxCollider2D>();
            mBoundingBoxUpdater = GetComponent<BoundingBoxUpdater>();
            mBoundingBoxUpdater.SetBoundingBoxUpdatable(mBoundingBoxId, true);
            // The inspector state name is turned into an id once here, so changing
            // waitForAnimationState afterwards has no effect.
            mWaitStateId = new ObjectId(waitForAnimationState, ObjectId.Usage.Animator);
            attackTechnique.InitAttackTechnique();
            m_boxTecniqueCollider = attackTechnique.tecniqueCollider as BoxCollider2D;
        }

        public void Update()
        {
            if (mAnimator.GetCurrentAnimatorStateInfo(0).shortNameHash == mWaitStateId.Id)
            {
                this.gameObject.SetActive(false);
            }
        }

        public void SendEvent(string param)
        {
            var box = mBoundingBoxUpdater.GetBoundingBox(mBoundingBoxId);
            if (box == null)
            {
                Debug.LogError("Bounding Box is Null");
                return;
            }

            // After all this the bounding box is foced to update.
            mBoundingBoxUpdater.UpdateBB();

            box.min.Scale(DamageAreaScale);
            box.max.Scale(DamageAreaScale);

            // The transform is fetched here to it does not fetch the already updated BB.
            Vector2 minWorldPos = transform.TransformPoint(box.min);
            // TransformPoint applies the object's position, rotation and scale, including the
            // explosionScale set by SetParams.
            Vector2 maxWorldPos = transform.TransformPoint(box.max);

            int numCollisions = Physics2D.OverlapAreaNonAlloc(minWorldPos, maxWorldPos, colliders, (int)collisionMaskLayer);
            if (numCollisions > colliders.Length)
            {
                Debug.LogErrorFormat("More Colliders were detected in OverlapAreaNonAlloc! colliders.Length: {0} / collisionCount {1}", colliders.Length, numCollisions);
            }

            // Clamps the number of collisions in such a way we do not read outside the array.
            int collisionCount = System.Math.Min(numCollisions, colliders.Length);

            // Updates the AttackTechnique Collider size.
            if (m_boxTecniqueCollider != null )
            {
                // Example: world corners (-1, 0) and (3, 2) give a size of (4, 2) and a center of
                // (1, 1).
                m_hitColliderSize = maxWorldPos - minWorldPos;

                m_hitColliderOffset = ((maxWorldPos + minWorldPos) * 0.5f);
                // Offset is box center minus position, so a box centered 1 unit right of the
                // object gives an offset of +1 on x.
                m_hitColliderOffset -= (Vector2)transform.position;

                // InverseTransformVector removes the object's rotation and scale, so with an
                // explosion scale of 2 a world size of (4, 2) becomes a local size of (2, 1).
                m_boxTecniqueCollider.size = transform.InverseTransformVector(m_hitColliderSize);
                m_boxTecniqueCollider.offset = transform.InverseTransformVector(m_hitColliderOffset);
            }

            for (int i = 0; i < collisionCount; ++i)
            {
                // Gets a reference to the Collider.
                Collider2D collider = colliders[i];
                // Every overlapping collider is passed on, so a character with several colliders
                // inside the area reaches HitOpponent once per collider.
                ApplyDamage(collider, mImmediateRespawn);
            }
        }
    }
}
