// Stand-in for UnityEngine.Rigidbody2D (Unity is absent): keeps what the code sets and moves by its velocity in the fixed step; no contact solving.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezePositionX = 1,
        FreezePositionY = 2,
        FreezeRotation = 4,
        FreezePosition = 3,
        FreezeAll = 7,
    }

    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    public sealed class Rigidbody2D : Component
    {
        [SerializeField]
        private float m_Mass = 1.0f;
        [SerializeField]
        private float m_LinearDrag = 0.0f;
        [SerializeField]
        private float m_AngularDrag = 0.05f;
        [SerializeField]
        private float m_GravityScale = 1.0f;
        [SerializeField]
        private bool m_IsKinematic;
        [SerializeField]
        private RigidbodyConstraints2D m_Constraints = RigidbodyConstraints2D.None;

        private Vector2 m_velocity;
        private float m_angularVelocity;
        private Vector2 m_force;
        private float m_torque;
        private bool m_hasMovePosition;
        private Vector2 m_movePosition;
        private bool m_hasMoveRotation;
        private float m_moveRotation;
        private bool m_inertiaSet;
        private float m_inertia;

        public Rigidbody2D()
        {
            Physics2D.Register(this);
        }

        public Vector2 velocity
        {
            get { return m_velocity; }
            set { m_velocity = value; }
        }

        /// <summary>Degrees per second.</summary>
        public float angularVelocity
        {
            get { return m_angularVelocity; }
            set { m_angularVelocity = value; }
        }

        public float mass
        {
            get { return m_Mass; }
            set { m_Mass = Math.Max(value, 0.0001f); }
        }

        public float drag
        {
            get { return m_LinearDrag; }
            set { m_LinearDrag = Math.Max(value, 0.0f); }
        }

        public float angularDrag
        {
            get { return m_AngularDrag; }
            set { m_AngularDrag = Math.Max(value, 0.0f); }
        }

        public float gravityScale
        {
            get { return m_GravityScale; }
            set { m_GravityScale = value; }
        }

        /// <summary>A kinematic body moves only by its velocity (or MovePosition); gravity and forces leave it alone.</summary>
        public bool isKinematic
        {
            get { return m_IsKinematic; }
            set { m_IsKinematic = value; }
        }

        public RigidbodyConstraints2D constraints
        {
            get { return m_Constraints; }
            set
            {
                m_Constraints = value;
                ApplyConstraintsToVelocity();
            }
        }

        public bool freezeRotation
        {
            get { return (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0; }
            set { constraints = value ? m_Constraints | RigidbodyConstraints2D.FreezeRotation : m_Constraints & ~RigidbodyConstraints2D.FreezeRotation; }
        }

        /// <summary>The body's position: its transform's, in the xy plane.</summary>
        public Vector2 position
        {
            get { return transform.position; }
            // Writes the transform at once. In Unity, setting Rigidbody2D.position moves the body,
            // and the transform follows only after the next physics step.
            set { transform.position = new Vector3(value.x, value.y, transform.position.z); }
        }

        /// <summary>The body's angle about z, in degrees.</summary>
        public float rotation
        {
            // Reads back through eulerAngles, so the angle is wrapped into 0 to 360. Setting 370
            // reads back as 10 here, but Unity's Rigidbody2D.rotation is not wrapped and keeps
            // growing past a full turn.
            get { return transform.eulerAngles.z; }
            set
            {
                Vector3 euler = transform.eulerAngles;
                transform.rotation = Quaternion.Euler(euler.x, euler.y, value);
            }
        }

        /// <summary>Moves the body to position in the next fixed step.</summary>
        public void MovePosition(Vector2 position)
        {
            m_hasMovePosition = true;
            m_movePosition = position;
        }

        /// <summary>Turns the body to angle (degrees) in the next fixed step.</summary>
        public void MoveRotation(float angle)
        {
            m_hasMoveRotation = true;
            m_moveRotation = angle;
        }

        /// <summary>Impulse changes the velocity at once by force / mass; Force is applied over the next fixed step. Only dynamic bodies respond.</summary>
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_IsKinematic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                m_velocity += force / m_Mass;
                ApplyConstraintsToVelocity();
            }
            else
            {
                m_force += force;
            }
        }

        public void AddTorque(float torque, ForceMode2D mode = ForceMode2D.Force)
        {
            if (m_IsKinematic)
            {
                return;
            }
            if (mode == ForceMode2D.Impulse)
            {
                float i = inertia;
                if (i > 0.0f)
                {
                    m_angularVelocity += torque / i * Mathf.Rad2Deg;
                }
                ApplyConstraintsToVelocity();
            }
            else
            {
                m_torque += torque;
            }
        }

        /// <summary>Colliders attached to this body (on it or on children without a body of their own), enabled and active.</summary>
        private List<Collider2D> AttachedSolidColliders()
        {
            List<Collider2D> result = new List<Collider2D>();
            foreach (Collider2D c in gameObject.GetComponentsInChildren<Collider2D>())
            {
                if (c.isActiveAndEnabled && !c.isTrigger && c.attachedRigidbody == this && c.WorldShape() != null)
                {
                    result.Add(c);
                }
            }
            return result;
        }

        /// <summary>The mass centre in world space: the area-weighted centre of the attached solid colliders, or the position when there are none.</summary>
        public Vector2 worldCenterOfMass
        {
            get
            {
                float total = 0.0f;
                Vector2 sum = Vector2.zero;
                foreach (Collider2D c in AttachedSolidColliders())
                {
                    Shape2D shape = c.WorldShape();
                    float area = shape.Area;
                    sum += shape.Centroid * area;
                    total += area;
                }
                return total > 0.0f ? sum / total : position;
            }
        }

        /// <summary>Rotational inertia: what the code set, else computed from the mass spread over the attached solid colliders by area.</summary>
        public float inertia
        {
            get
            {
                if (m_inertiaSet)
                {
                    return m_inertia;
                }
                List<Collider2D> colliders = AttachedSolidColliders();
                float total = 0.0f;
                foreach (Collider2D c in colliders)
                {
                    total += c.WorldShape().Area;
                }
                if (total <= 0.0f)
                {
                    return 0.0f;
                }
                Vector2 center = worldCenterOfMass;
                float result = 0.0f;
                foreach (Collider2D c in colliders)
                {
                    Shape2D shape = c.WorldShape();
                    float m = m_Mass * shape.Area / total;
                    result += m * (shape.SecondMomentPerMass + (shape.Centroid - center).sqrMagnitude);
                }
                return result;
            }
            set
            {
                m_inertiaSet = true;
                m_inertia = Math.Max(value, 0.0f);
            }
        }

        private void ApplyConstraintsToVelocity()
        {
            if ((m_Constraints & RigidbodyConstraints2D.FreezePositionX) != 0)
            {
                m_velocity.x = 0.0f;
            }
            if ((m_Constraints & RigidbodyConstraints2D.FreezePositionY) != 0)
            {
                m_velocity.y = 0.0f;
            }
            if ((m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0)
            {
                m_angularVelocity = 0.0f;
            }
        }

        /// <summary>One fixed step: gravity, forces and drag change a dynamic body's velocity; then the body moves by it (or to a MovePosition target), honouring constraints.</summary>
        internal void Simulate(float dt)
        {
            if (!m_IsKinematic)
            {
                m_velocity += (Physics2D.gravity * m_GravityScale + m_force / m_Mass) * dt;
                float i = inertia;
                if (i > 0.0f)
                {
                    m_angularVelocity += m_torque / i * Mathf.Rad2Deg * dt;
                }
                m_velocity *= 1.0f / (1.0f + dt * m_LinearDrag);
                m_angularVelocity *= 1.0f / (1.0f + dt * m_AngularDrag);
                ApplyConstraintsToVelocity();
            }
            m_force = Vector2.zero;
            m_torque = 0.0f;

            bool freezeX = !m_IsKinematic && (m_Constraints & RigidbodyConstraints2D.FreezePositionX) != 0;
            bool freezeY = !m_IsKinematic && (m_Constraints & RigidbodyConstraints2D.FreezePositionY) != 0;
            bool freezeRotation = !m_IsKinematic && (m_Constraints & RigidbodyConstraints2D.FreezeRotation) != 0;

            Vector2 current = position;
            Vector2 target = m_hasMovePosition ? m_movePosition : current + m_velocity * dt;
            m_hasMovePosition = false;
            target = new Vector2(freezeX ? current.x : target.x, freezeY ? current.y : target.y);
            if (target != current)
            {
                position = target;
            }

            if (!freezeRotation)
            {
                if (m_hasMoveRotation)
                {
                    rotation = m_moveRotation;
                }
                else if (m_angularVelocity != 0.0f)
                {
                    rotation = rotation + m_angularVelocity * dt;
                }
            }
            m_hasMoveRotation = false;
        }
    }
}
