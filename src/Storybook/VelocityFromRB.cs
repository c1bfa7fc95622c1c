using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Measures the velocity of a body from how far its rigidbody moved in the last fixed step.
    /// Bodies moved by MovePosition, animation or tweens report no velocity of their own, so the
    /// platform followers and ground checks read this instead.
    /// </summary>
    [RequireComponent(typeof(Rigidbody2D))]
    public class VelocityFromRB : MonoBehaviour
    {
        private Rigidbody2D m_rigidbody;
        private Vector2 m_previousPosition;
        private Vector2 m_velocity;

        void Awake()
        {
            m_rigidbody = GetComponent<Rigidbody2D>();
        }

        void OnEnable()
        {
            m_previousPosition = m_rigidbody.position;
            m_velocity = Vector2.zero;
        }

        void FixedUpdate()
        {
            Vector2 position = m_rigidbody.position;
            m_velocity = (position - m_previousPosition) / Time.fixedDeltaTime;
            m_previousPosition = position;
        }

        public Vector2 GetVelocity()
        {
            return m_velocity;
        }
    }
}
