// Stand-in for UnityEngine's 2D query results and filters (Unity is absent): RaycastHit2D, ContactPoint2D, ColliderDistance2D, ContactFilter2D, Collision2D.
using System;

namespace UnityEngine
{
    public struct RaycastHit2D
    {
        private Collider2D m_Collider;
        private Vector2 m_Point;
        private Vector2 m_Normal;
        private float m_Distance;
        private float m_Fraction;

        internal RaycastHit2D(Collider2D collider, Vector2 point, Vector2 normal, float distance, float fraction)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
            m_Fraction = fraction;
        }

        public Collider2D collider
        {
            get { return m_Collider; }
        }

        public Vector2 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }

        public Vector2 normal
        {
            get { return m_Normal; }
            set { m_Normal = value; }
        }

        public float distance
        {
            get { return m_Distance; }
            set { m_Distance = value; }
        }

        public float fraction
        {
            get { return m_Fraction; }
            set { m_Fraction = value; }
        }

        public Transform transform
        {
            // Gives the collider's own transform, unlike Unity, which gives the transform of the
            // attached Rigidbody2D when there is one and the collider's transform only when there
            // is none.
            get { return m_Collider != null ? m_Collider.transform : null; }
        }

        public Rigidbody2D rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }

        /// <summary>True when something was hit.</summary>
        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.m_Collider != null;
        }
    }

    public struct ContactPoint2D
    {
        private Vector2 m_Point;
        private Vector2 m_Normal;
        private float m_Separation;
        private Collider2D m_Collider;
        private Collider2D m_OtherCollider;

        internal ContactPoint2D(Vector2 point, Vector2 normal, float separation, Collider2D collider, Collider2D otherCollider)
        {
            m_Point = point;
            m_Normal = normal;
            m_Separation = separation;
            m_Collider = collider;
            m_OtherCollider = otherCollider;
        }

        public Vector2 point
        {
            get { return m_Point; }
        }

        /// <summary>The surface normal of the incoming collider, pointing toward otherCollider (the one asked).</summary>
        public Vector2 normal
        {
            get { return m_Normal; }
        }

        public float separation
        {
            get { return m_Separation; }
        }

        /// <summary>The incoming collider.</summary>
        public Collider2D collider
        {
            get { return m_Collider; }
        }

        /// <summary>The collider whose contacts these are.</summary>
        public Collider2D otherCollider
        {
            get { return m_OtherCollider; }
        }

        /// <summary>The incoming collider's body.</summary>
        public Rigidbody2D rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }
    }

    public struct ColliderDistance2D
    {
        private Vector2 m_PointA;
        private Vector2 m_PointB;
        private Vector2 m_Normal;
        private float m_Distance;
        private bool m_IsValid;

        internal ColliderDistance2D(Vector2 pointA, Vector2 pointB, Vector2 normal, float distance)
        {
            m_PointA = pointA;
            m_PointB = pointB;
            m_Normal = normal;
            m_Distance = distance;
            m_IsValid = true;
        }

        public Vector2 pointA
        {
            get { return m_PointA; }
        }

        public Vector2 pointB
        {
            get { return m_PointB; }
        }

        /// <summary>Unit vector from collider A toward collider B (the way B would move to separate).</summary>
        public Vector2 normal
        {
            get { return m_Normal; }
        }

        /// <summary>Signed distance: negative by the overlap depth when the colliders overlap.</summary>
        public float distance
        {
            get { return m_Distance; }
        }

        public bool isOverlapped
        {
            get { return m_IsValid && m_Distance < 0.0f; }
        }

        public bool isValid
        {
            get { return m_IsValid; }
        }
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;

        /// <summary>Filters by the mask from now on.</summary>
        public void SetLayerMask(LayerMask layerMask)
        {
            this.layerMask = layerMask;
            useLayerMask = true;
        }

        internal bool Accepts(Collider2D collider)
        {
            // Filters only by the trigger flag and the layer mask; Unity's ContactFilter2D can
            // also filter by depth and normal angle, and this stub has no fields for those.
            if (collider.isTrigger && !useTriggers)
            {
                return false;
            }
            return !useLayerMask || Physics2D.InMask(collider, layerMask.value);
        }
    }

    /// <summary>What OnCollisionEnter2D / Stay / Exit receive; built by Physics2DHost.SendCollision.</summary>
    public class Collision2D
    {
        private readonly Collider2D m_Collider;
        private readonly Collider2D m_OtherCollider;
        private readonly ContactPoint2D[] m_Contacts;
        private readonly Vector2 m_RelativeVelocity;

        internal Collision2D(Collider2D collider, Collider2D otherCollider, ContactPoint2D[] contacts, Vector2 relativeVelocity)
        {
            m_Collider = collider;
            m_OtherCollider = otherCollider;
            m_Contacts = contacts;
            m_RelativeVelocity = relativeVelocity;
        }

        /// <summary>The incoming collider.</summary>
        public Collider2D collider
        {
            get { return m_Collider; }
        }

        /// <summary>The receiver's own collider.</summary>
        public Collider2D otherCollider
        {
            get { return m_OtherCollider; }
        }

        /// <summary>The incoming body.</summary>
        public Rigidbody2D rigidbody
        {
            get { return m_Collider != null ? m_Collider.attachedRigidbody : null; }
        }

        /// <summary>The incoming object: that of its body, or of its collider when it has none.</summary>
        public GameObject gameObject
        {
            get
            {
                Rigidbody2D body = rigidbody;
                return body != null ? body.gameObject : (m_Collider != null ? m_Collider.gameObject : null);
            }
        }

        public Transform transform
        {
            get
            {
                GameObject go = gameObject;
                return go != null ? go.transform : null;
            }
        }

        public ContactPoint2D[] contacts
        {
            get { return (ContactPoint2D[])m_Contacts.Clone(); }
        }

        public int contactCount
        {
            get { return m_Contacts.Length; }
        }

        /// <summary>The incoming body's velocity relative to the receiver's.</summary>
        public Vector2 relativeVelocity
        {
            get { return m_RelativeVelocity; }
        }
    }
}
