/*
 * Simulates a ray that grows from the trap along its local up axis each physics step, until it
 * reaches maxLenght or is cut short by a hit on collidingLayerMask. It keeps a BoxCollider2D
 * stretched to the same length. StartCollidingRay enables the component and shows the graphics;
 * StopCollidingRay shrinks the ray and hides them. CollidingRayGfx reads the length and end point
 * back through the getters to draw the ray, and physics steps are skipped while the game is
 * paused.
 */
using UnityEngine;

namespace Storybook
{
    public class CollidingRay : Trap
    {
        [Header("Colliding Ray")]
        [Tooltip("Maximum lenght of the ray in world unit")]
        public float maxLenght;
        [Tooltip("Time reach the maximum lenght")]
        public float timeToMaxLenght;
        [Tooltip("Layer used to filter the objects colliding with this ray")]
        public LayerMask collidingLayerMask;

        [Header("Gfx ray reference")]
        public CollidingRayGfx collidingRayGfx;

        private ContactFilter2D m_contactFilter;
        private BoxCollider2D m_rayCollider;
        private float m_currentLenght;
        private bool m_isTouching;

        /// <summary>
        /// Single-slot buffer: at most one hit is recorded per step, and no array is allocated
        /// during the cast.
        /// </summary>
        private RaycastHit2D[] m_castResults = new RaycastHit2D[1];
        private Vector2 m_rayColliderOffset = Vector2.zero;
        private Vector2 m_rayColliderSize = Vector2.zero;
        private Vector2 m_endPoint = Vector2.zero;

		private PausableObject m_pausableObject = new PausableObject();

        /// <summary>
        /// Start the simulation of a colliding ray.
        /// </summary>
        public void StartCollidingRay()
        {
            // The ray restarts from a short 0.1 length and its end point sits at the trap origin,
            // so the graphics begin collapsed.
            SetRayLenght(0.1f);
            m_endPoint = transform.position;
            collidingRayGfx.ShowCollidingRay();
            enabled = true;
        }

        /// <summary>
        /// Stop the simulation of a collidingray.
        /// </summary>
        public void StopCollidingRay()
        {
            SetRayLenght(0.1f);
            collidingRayGfx.HideCollidingRay();
            enabled = false;
        }

        /// <summary>
        /// Gets the current lenght of the ray.
        /// </summary>
        public float GetRayLenght()
        {
            return m_currentLenght;
        }

        /// <summary>
        /// Gets the flag reporting if the ray is stopped by a collision.
        /// </summary>
        public bool IsTouching()
        {
            return m_isTouching;
        }

        /// <summary>
        /// Gets the current point position of the raycast.
        /// </summary>
        public Vector2 GetRayEndPoint()
        {
            return m_endPoint;
        }


        protected override void Awake()
        {
			base.Awake();
			// The technique collider must be a BoxCollider2D; otherwise the cast yields null and
			// SetRayLenght fails when it touches the size.
			m_rayCollider = trapAttackTecnique.tecniqueCollider as BoxCollider2D;
			m_contactFilter.useTriggers = true;
			m_contactFilter.SetLayerMask(collidingLayerMask);
			collidingRayGfx.SetCollidingRay(this);
            // Starts disabled, so FixedUpdate runs only between StartCollidingRay and
            // StopCollidingRay.
            enabled = false;
        }

		private void OnEnable()
		{
			m_pausableObject.SubscribeToGamePauseEvent();
		}

		private void OnDisable()
		{
			m_pausableObject.UnsubscribeFromGamePauseEvent();
		}

		private void FixedUpdate()
        {
			if (m_pausableObject.IsPaused)
			{
				return;
			}

			m_isTouching = false;
            // Growth speed in world units per second. For example, maxLenght 10 and
            // timeToMaxLenght 2 give 5, which is 0.1 per step at a 0.02 fixed step. A zero time
            // gives infinity, which the clamp turns into an immediate jump to maxLenght.
            float velocity = maxLenght / timeToMaxLenght;
            // Growth continues from last step's length, which may have been shortened by a hit, so
            // after an obstacle leaves, the ray regrows gradually rather than snapping back.
            float newLenght = Mathf.Clamp(GetRayLenght() + velocity * Time.fixedDeltaTime, 0, maxLenght);

            Vector2 castOrigin = transform.position;
            Vector2 castDirection = transform.TransformDirection(Vector2.up);
            castDirection = castDirection.normalized;
            // The cast is limited to the grown length, so only obstacles inside the new reach can
            // stop the ray.
            int resultCount = Physics2D.Raycast(castOrigin, castDirection, m_contactFilter, m_castResults, newLenght);
            if (resultCount > 0)
            {
                // A hit cuts the ray at the contact distance and marks it as touching.
                newLenght = m_castResults[0].distance;
                m_isTouching = true;
            }

            m_endPoint = castOrigin + castDirection * newLenght;

            SetRayLenght(newLenght);
            // Damage is applied after the collider has been resized to this step's length.
            ApplyDamage();
        }

        /// <summary>
        /// Converts a world-space length into the collider's local height, so the collider covers
        /// the same distance whatever the transform's scale.
        /// </summary>
        private void SetRayLenght(float lenght)
        {
            m_currentLenght = lenght;
            m_rayColliderSize.Set(0, m_currentLenght);
            // Rotating then inverse-transforming (0, length) strips the transform's rotation and
            // scale. For example, length 4 with a local y scale of 2 gives a local height of 2.
            m_rayColliderSize = transform.rotation * m_rayColliderSize;
            m_rayColliderSize = transform.InverseTransformVector(m_rayColliderSize);
            float size = m_rayColliderSize.magnitude;
            m_rayColliderSize.Set(m_rayCollider.size.x, size);
            // The y offset is half the height, so the box runs from the pivot outward along local
            // up instead of being centred on it. Width and x offset are kept.
            m_rayColliderOffset.Set(m_rayCollider.offset.x, size * 0.5f);
            m_rayCollider.size = m_rayColliderSize;
            m_rayCollider.offset = m_rayColliderOffset;
        }
    }
}
