/*
 * Turns a character into a projectile: the bullet copies the character's collider shape, then
 * follows its rigidbody each physics step and rotates both to face the direction of travel. On a
 * trigger contact with a layer in collisionMaskLayer it applies damage and kills the character
 * with a CRITICAL death. On the next physics step it deactivates itself and disables itself. The
 * fire params can temporarily override the character's gravity scale, and a countdown in
 * FixedUpdate or Deactivate puts the old value back.
 */
using Storybook.BulletSystem.FireParams;
using UnityEngine;

namespace Storybook.BulletSystem
{
    public class CharacterBullet : BaseBullet
    {
        [Header("Use this field to configure the Layers this bullet has to make damage to.")]
        [SerializeField]
        public LayerMask collisionMaskLayer;

        [Header("TrailRenderer")]
        public TrailRenderer Trails;

        private BoxCollider2D mBoxCollider2D;
        public Character controlledCharacter;

        private FireParams.CharacterBulletFireParams mParams;

        /// <summary>
        /// ENABLED follows the character, HIT is set by a trigger and handled on the next
        /// FixedUpdate, and DONE does nothing until ResetBullet sets ENABLED again.
        /// </summary>
        private enum CharacterBulletState
        {
            ENABLED,
            HIT,
            DONE
        }
        private CharacterBulletState mCharaBulletState;

        /// <summary>
        /// Seconds of physics time left before the character's gravity scale is restored. It counts
        /// only while m_GravityFlag is set.
        /// </summary>
        private float m_TimeToReactivateGravity = 0.0f;
        private bool m_GravityFlag = false;

        private float m_PreviousGravityScale = 0.0f;

        /// <summary>
        /// mBoxCollider2D is assigned only in ApplyParams, so params must have been applied before
        /// this runs.
        /// </summary>
        public override void ResetBullet()
        {
            base.ResetBullet();
            mCharaBulletState = CharacterBulletState.ENABLED;
            enabled = true;

            mBoxCollider2D.enabled = true;
            if (Trails != null)
            {
                // The trail stays off until the first unpaused physics step in the ENABLED state
                // turns it on.
                Trails.enabled = false;
            }
        }

        public void FixedUpdate()
        {
            // While paused, the gravity countdown, the rotation and the following all stop.
            if (m_pausableObjectAnimator.IsPaused)
            {
                return;
            }

            switch (mCharaBulletState)
            {
                case CharacterBulletState.ENABLED:
                    {
                        if (Trails != null)
                        {
                            Trails.enabled = true;
                        }

                        if(m_GravityFlag)
                        {
                            m_TimeToReactivateGravity -= Time.fixedDeltaTime;
                            if(m_TimeToReactivateGravity <= 0.0f)
                            {
                                controlledCharacter.RigidBody.gravityScale = m_PreviousGravityScale;
                                m_GravityFlag = false;
                            }
                        }

                        Vector2 vel = controlledCharacter.RigidBody.velocity;
                        Vector2 dir = vel.normalized;
                        float angle = Mathf.Atan2(dir.y, dir.x);
                        // The velocity angle is shifted by -90 degrees so that the up axis points
                        // along travel. Velocity (0,5) gives 90-90 = 0, and (3,0) gives -90. Zero
                        // velocity normalizes to zero and Atan2(0,0) is 0, which gives -90.
                        float angleDegrees = (180f / Mathf.PI) * angle - 90;
                        controlledCharacter.RigidBody.freezeRotation = false;
                        controlledCharacter.RigidBody.rotation = angleDegrees;

                        // Copies the character's velocity and position every step, so the bullet
                        // body stays on the character.
                        Reposition(controlledCharacter);
                        BodyComponent.freezeRotation = false;
                        BodyComponent.rotation = angleDegrees;
                    }
                    break;
                case CharacterBulletState.HIT:
                    // Cleanup runs one step after the hit and disables the component, so
                    // FixedUpdate stops until ResetBullet enables it again.
                    Deactivate();
                    mCharaBulletState = CharacterBulletState.DONE;
                    gameObject.SetActive(false);
                    enabled = false;
                    break;
                case CharacterBulletState.DONE:
                    break;
            }
        }

        public void OnTriggerEnter2D(Collider2D collider)
        {
            // Contacts with the followed character's own object are ignored.
            if (collider.gameObject == controlledCharacter.gameObject)
            {
                return;
            }

            ElevatorCannonComponent localCannonComp = collider.GetComponentInChildren<ElevatorCannonComponent>();
            if (localCannonComp != null)
            {
                // Colliders carrying an ElevatorCannonComponent whose special has started, or that
                // has offenders, are ignored entirely.
                if (localCannonComp.IsSpecialStarted() || localCannonComp.GetOffendersCount() > 0)
                {
                    Debug.Log("CharacterBullet colliding with another CharacterBullet");
                    return;
                }
            }

            // Layer bit test: a collider on layer 8 gives 1<<8 = 256, which matches only if that
            // bit is set in the mask. Requiring ENABLED means a second contact before the HIT step
            // does no more damage.
            if (mCharaBulletState == CharacterBulletState.ENABLED && ((1 << collider.gameObject.layer) & collisionMaskLayer.value) != 0)
            {
                ApplyDamage(collider, mParams.immediateRespawn);
                mCharaBulletState = CharacterBulletState.HIT;

                // The followed character dies along with the hit, and its rotation is frozen again
                // after the free rotation set while flying.
                controlledCharacter.SetDead(DeathType.CRITICAL);
                controlledCharacter.RigidBody.freezeRotation = true;
            }
        }

        /// <summary>
        /// Puts the gravity scale back if the countdown has not yet done so, stops the bullet,
        /// disables its collider and sets the character's rotation back to 0.
        /// </summary>
        private void Deactivate()
        {
            if(m_GravityFlag)
            {
                controlledCharacter.RigidBody.gravityScale = m_PreviousGravityScale;
            }
            m_GravityFlag = false;
            BodyComponent.velocity = Vector2.zero;
            mBoxCollider2D.enabled = false;
            controlledCharacter.RigidBody.rotation = 0;
            if (Trails != null)
            {
                Trails.enabled = false;
            }

            OnDeactivate();
        }

        protected override void ApplyParams()
        {
            mParams = (FireParams.CharacterBulletFireParams)mParameters;
            // With no parameters set, nothing is rebuilt and the previous character and collider
            // setup stay in place.
            if (mParams == null)
            {
                return;
            }

            controlledCharacter = mParams.CharacterToFollow;

            transform.localScale = controlledCharacter.transform.localScale;
            
            Collider2D characterCollider = controlledCharacter.CharacterPhysicsCollider;
            mBoxCollider2D = (BoxCollider2D)ColliderComponent;
            mBoxCollider2D.offset = new Vector2(characterCollider.offset.x, characterCollider.offset.y);
            // World bounds are divided by the absolute scale of the collider's transform to get
            // local units. A bounds width of 2 with an x scale of -2 gives a size of 1 along x.
            mBoxCollider2D.size = new Vector2((characterCollider.bounds.max.x - characterCollider.bounds.min.x) / Mathf.Abs(characterCollider.transform.localScale.x),
                                        (characterCollider.bounds.max.y - characterCollider.bounds.min.y) / Mathf.Abs(characterCollider.transform.localScale.y));

            // When the collider shares the character's transform and its x scale is -2, the copied
            // x scale of -2 is multiplied by sign -1 and becomes 2. An x scale of 2 stays 2.
            transform.localScale = new Vector3(transform.localScale.x * Mathf.Sign(characterCollider.transform.localScale.x), transform.localScale.y, transform.localScale.z);

            Reposition(controlledCharacter);

            m_GravityFlag = mParams.SetGravityScaleOnEnable;
            if (m_GravityFlag)
            {
                // The old gravity scale is saved so that both the countdown in FixedUpdate and
                // Deactivate can restore it.
                m_PreviousGravityScale = controlledCharacter.RigidBody.gravityScale;
                controlledCharacter.charaRigidBody.gravityScale = mParams.NewGravityScale;
                m_TimeToReactivateGravity = mParams.TimeToResetGravityScale;
            }

            // Pause checks in FixedUpdate follow the character's animator from here on.
            m_pausableObjectAnimator.SetTargetAnimator(controlledCharacter.Animator);
        }

        private void Reposition(Character controlledCharacter)
        {
            // The parameter shadows the field of the same name. Both the velocity and the position
            // are copied from the character's rigidbody.
            BodyComponent.velocity = controlledCharacter.charaRigidBody.velocity;
            BodyComponent.position = controlledCharacter.charaRigidBody.position;
        }
    }
}
