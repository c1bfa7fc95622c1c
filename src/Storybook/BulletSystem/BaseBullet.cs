/*
 * Shared base for pooled projectiles. Awake prepares the attack and registers checkpoint and
 * quick-respawn handlers; OnEnable calls the subclass's ApplyParams and hides the mesh renderer,
 * which LateUpdate shows again once ResetBullet has set mWillEnable. Subclasses use the shared
 * helpers for damage, x-scale flipping from direction, timed rotation toward a target angle and
 * the deactivate event, and any respawn restore turns the bullet off.
 */
using Storybook.BulletSystem.FireParams;
using UnityEngine;
using UnityEngine.Events;

namespace Storybook.BulletSystem
{
    public abstract class BaseBullet : MonoBehaviour
    {
        /// <summary>
        /// Animator ids shared by all bullets: triggers for hit and start, and the loop, start and
        /// crash state names.
        /// </summary>
        protected static readonly ObjectId HIT_TRIGGER = new ObjectId("HitTrigger", ObjectId.Usage.Animator);
        protected static readonly ObjectId START_TRIGGER = new ObjectId("StartTrigger", ObjectId.Usage.Animator);

        protected static readonly ObjectId LOOP_STATE = new ObjectId("loop", ObjectId.Usage.Animator);
        protected static readonly ObjectId START_STATE = new ObjectId("start", ObjectId.Usage.Animator);
        protected static readonly ObjectId HIT_STATE = new ObjectId("crash", ObjectId.Usage.Animator);

        public Rigidbody2D BodyComponent;
        public Collider2D ColliderComponent;
        public Animator AnimatorComponent;
        public MeshRenderer MeshRendererComponent;
        public AttackTecnique bulletAttack;
        public UnityEvent deactivateEvent;
        public GameEventObserver gameEventObserver;

        /// <summary>
        /// Fire parameters for the current shot, set through SetParams; a null value makes
        /// subclasses fall back to their prefab defaults in ApplyParams.
        /// </summary>
        protected FireParams.BaseFireParams mParameters = null;

        /// <summary>
        /// Set by ResetBullet; LateUpdate shows the renderer once and clears it.
        /// </summary>
        protected bool mWillEnable;
        private float m_startAngle;
        private float m_targetAngle;
        /// <summary>
        /// Seconds left in the rotation blend; -1 or any non-positive value means no blend is
        /// running.
        /// </summary>
        private float m_timeToTargetAngleTimer;
        private float m_timeToTargetAngleDuration;

        protected abstract void ApplyParams();

        protected AttackInfo mAttackInfo = new AttackInfo();
        protected PausableObjectAnimator m_pausableObjectAnimator = new PausableObjectAnimator();

        public virtual void Awake()
        {
           
            bulletAttack.InitAttackTechnique();
            m_pausableObjectAnimator.SetTargetAnimator(AnimatorComponent);
            gameEventObserver.SetOnCheckpointActivated(SaveState);
            gameEventObserver.SetOnCheckpointRespawn(RestoreState);
            gameEventObserver.SetOnQuickRespawnActivated(SaveState);
            gameEventObserver.SetOnQuickRespawnRespawn(RestoreState);
        }

        public virtual void OnEnable()
        {
            gameEventObserver.Activate();

            // Rotation blend is cleared before ApplyParams, which may start a new one.
            m_timeToTargetAngleTimer = -1f;
            ApplyParams();

            if (MeshRendererComponent)
            {
                MeshRendererComponent.enabled = false;
            }

            m_pausableObjectAnimator.SubscribeToGamePauseEvent();
        }

        private void OnDisable()
        {

            m_pausableObjectAnimator.UnsubscribeFromGamePauseEvent();
            gameEventObserver.Deactivate();
        }

        public virtual void ResetBullet()
        {
            mWillEnable = true;
        }

        public void LateUpdate()
        {
            if (mWillEnable)
            {
                if (MeshRendererComponent)
                {
                    MeshRendererComponent.enabled = true;
                }

                mWillEnable = false;
            }
        }

        public void SetParams(BaseFireParams param)
        {
            mParameters = param;
        }

        public virtual void ApplyDamage(Collider2D collider, bool immediateRespawn)
        {
            Character character = collider.gameObject.GetComponent<Character>();

            // A collider without a Character on its own object falls back to the Character on its
            // attached rigidbody.
            if (character == null && collider.attachedRigidbody != null)
            {
                character = collider.attachedRigidbody.GetComponent<Character>();
            }

            if (character != null)
            {
                Vector2 characterPosition = character.transform.position;
                // Side is LEFT when the character's x is smaller than the bullet's, e.g. character
                // at x 2 and bullet at x 5.
                CharacterSide characterSide = characterPosition.x < transform.position.x ? CharacterSide.LEFT : CharacterSide.RIGHT;

                bulletAttack.attackData.ImmediateRespawn = immediateRespawn;
                bulletAttack.HitOpponent(collider, characterSide, transform, false);
            }
        }

        protected void UpdateScaleFromDirection(BaseFireParams param, float speedX)
        {
            if (param.useDirectionAsTargetXScale)
            {
                Vector3 scale = transform.localScale;
                // Keeps the magnitude of x scale and takes the sign of horizontal speed, e.g.
                // speed -3 and scale 2 give -2, or 2 when inverted; zero speed counts as positive.
                float sign = Mathf.Sign(speedX) * Mathf.Abs(scale.x);

                if (param.invertXScaleForDirection)
                {
                    sign = -sign;
                }

                scale.Set(sign, scale.y, scale.z);
                transform.localScale = scale;
            }
        }

        protected void SetupRotationToTargetAngle(float timeToTargetAngleDuration, float startAngle, float targetAngle)
        {
            if (timeToTargetAngleDuration > 0)
            {
                m_timeToTargetAngleDuration = timeToTargetAngleDuration;
                m_timeToTargetAngleTimer = timeToTargetAngleDuration;
                m_startAngle = startAngle;
                // Target angle is converted by MathUtility for the shortest rotation side before
                // being stored.
                m_targetAngle = MathUtility.GetAngleUsingBehaviourDegree(startAngle, targetAngle, RotationSide.SHORTEST);
            }
            else
            {
                // Zero or negative duration snaps straight to the target angle.
                m_timeToTargetAngleTimer = -1;
                BodyComponent.transform.rotation = Quaternion.Euler(0f, 0f, targetAngle);
            }
        }

        protected void UpdateRotationToTargetAngle(float dt)
        {
            if (m_timeToTargetAngleTimer > 0)
            {
                m_timeToTargetAngleTimer -= dt;
                // Progress runs from 0 to 1, e.g. duration 0.5 with 0.25 s left gives 0.5, halfway
                // between start and target.
                float angleT = Mathf.Clamp(1f - m_timeToTargetAngleTimer / m_timeToTargetAngleDuration, 0, 1);
                float angle = Mathf.LerpAngle(m_startAngle, m_targetAngle, angleT);
                BodyComponent.transform.rotation = Quaternion.Euler(0f, 0f, angle);
            }
        }

        protected void OnDeactivate()
        {
            if (deactivateEvent != null)
            {
                deactivateEvent.Invoke();
            }
        }

        protected void SaveState(ObjectId respawnerId)
        {
        }

        protected void RestoreState(ObjectId respawnerId)
        {
            // Respawning at a checkpoint or quick respawn turns off any active bullet.
            gameObject.SetActive(false);
        }
    }
}
