// Stand-in for UnityEngine's 2D colliders (Unity is absent): shapes placed by their transform, answering overlaps and contacts by plain geometry.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        [SerializeField]
        private bool m_IsTrigger;
        [SerializeField]
        private Vector2 m_Offset = Vector2.zero;

        public Collider2D()
        {
            Physics2D.Register(this);
        }

        public bool isTrigger
        {
            get { return m_IsTrigger; }
            set { m_IsTrigger = value; }
        }

        public Vector2 offset
        {
            get { return m_Offset; }
            set { m_Offset = value; }
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent, which the collider moves with.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        /// <summary>The world-space axis-aligned box around the shape.</summary>
        public Bounds bounds
        {
            get
            {
                Shape2D shape = WorldShape();
                return shape == null ? new Bounds(transform.position, Vector3.zero) : shape.GetBounds(transform.position.z);
            }
        }

        /// <summary>The shape in world space, from the transform (position, rotation about z, lossy scale) and the offset.</summary>
        internal virtual Shape2D WorldShape()
        {
            return null;
        }

        /// <summary>Enabled, on an active object, not destroyed, with a shape: the colliders that queries see.</summary>
        internal bool IsLive
        {
            get { return !m_destroyed && isActiveAndEnabled; }
        }

        internal Vector2 WorldPoint(Vector2 local)
        {
            return transform.TransformPoint(new Vector3(local.x, local.y, 0.0f));
        }

        internal float WorldAngle
        {
            get
            {
                Vector3 right = transform.rotation * Vector3.right;
                return Mathf.Atan2(right.y, right.x) * Mathf.Rad2Deg;
            }
        }

        internal Vector2 AbsScale
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return new Vector2(Math.Abs(s.x), Math.Abs(s.y));
            }
        }

        public bool IsTouching(Collider2D collider)
        {
            return Physics2D.IsTouching(this, collider);
        }

        /// <summary>True when a collider on one of the layers touches this one.</summary>
        public bool IsTouchingLayers(int layerMask = Physics2D.AllLayers)
        {
            foreach (Collider2D other in Physics2D.LiveColliders())
            {
                if (Physics2D.InMask(other, layerMask) && Physics2D.IsTouching(this, other))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>Colliders that overlap this one and pass the filter, written into results; returns how many.</summary>
        public int OverlapCollider(ContactFilter2D contactFilter, Collider2D[] results)
        {
            return Physics2D.OverlapCollider(this, contactFilter, results);
        }

        /// <summary>
        /// One contact per collider touching this one (and passing the filter): the point between the surfaces and the
        /// normal of the other collider's surface, pointing toward this collider.
        /// </summary>
        public int GetContacts(ContactFilter2D contactFilter, ContactPoint2D[] contacts)
        {
            List<ContactPoint2D> found = Physics2D.ContactsOf(this, contactFilter);
            int count = Math.Min(found.Count, contacts.Length);
            for (int i = 0; i < count; i++)
            {
                contacts[i] = found[i];
            }
            return count;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        [SerializeField]
        private Vector2 m_Size = Vector2.one;

        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        internal override Shape2D WorldShape()
        {
            Vector2 half = m_Size * 0.5f;
            Vector2 o = offset;
            return new Shape2D(new[]
            {
                WorldPoint(new Vector2(o.x - half.x, o.y - half.y)),
                WorldPoint(new Vector2(o.x + half.x, o.y - half.y)),
                WorldPoint(new Vector2(o.x + half.x, o.y + half.y)),
                WorldPoint(new Vector2(o.x - half.x, o.y + half.y)),
            }, 0.0f);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        [SerializeField]
        private float m_Radius = 0.5f;

        public float radius
        {
            get { return m_Radius; }
            set { m_Radius = value; }
        }

        internal override Shape2D WorldShape()
        {
            Vector2 scale = AbsScale;
            return Shape2D.Circle(WorldPoint(offset), m_Radius * Math.Max(scale.x, scale.y));
        }
    }

    public enum CapsuleDirection2D
    {
        Vertical = 0,
        Horizontal = 1,
    }

    public class CapsuleCollider2D : Collider2D
    {
        [SerializeField]
        private Vector2 m_Size = new Vector2(0.5f, 1.0f);
        [SerializeField]
        private CapsuleDirection2D m_Direction = CapsuleDirection2D.Vertical;

        public Vector2 size
        {
            get { return m_Size; }
            set { m_Size = value; }
        }

        public CapsuleDirection2D direction
        {
            get { return m_Direction; }
            set { m_Direction = value; }
        }

        internal override Shape2D WorldShape()
        {
            Vector2 scale = AbsScale;
            float width = Math.Abs(m_Size.x) * scale.x;
            float height = Math.Abs(m_Size.y) * scale.y;
            float angle = WorldAngle * Mathf.Deg2Rad;
            Vector2 axisX = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            Vector2 axisY = new Vector2(-axisX.y, axisX.x);
            bool vertical = m_Direction == CapsuleDirection2D.Vertical;
            float radius = (vertical ? width : height) * 0.5f;
            float half = Math.Max(0.0f, (vertical ? height : width) * 0.5f - radius);
            Vector2 axis = vertical ? axisY : axisX;
            Vector2 center = WorldPoint(offset);
            if (half <= 0.0f)
            {
                return Shape2D.Circle(center, radius);
            }
            return new Shape2D(new[] { center - axis * half, center + axis * half }, radius);
        }
    }
}
