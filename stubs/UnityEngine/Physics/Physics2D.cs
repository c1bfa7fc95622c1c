// Stand-in for UnityEngine.Physics2D (Unity is absent): no contact solving; queries answer from the enabled colliders by plain geometry, bodies move in the fixed step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>How near two colliders must come to touch (IsTouching, GetContacts).</summary>
        internal const float CONTACT_OFFSET = 0.01f;

        /// <summary>When false, the fixed step moves no bodies.</summary>
        public static bool autoSimulation = true;

        public static Vector2 gravity = new Vector2(0.0f, -9.81f);

        /// <summary>Whether layer-mask queries (raycasts, casts, overlaps) see trigger colliders.</summary>
        public static bool queriesHitTriggers = true;

        /// <summary>Whether a ray or cast that starts inside a collider hits it (at distance 0).</summary>
        public static bool queriesStartInColliders = true;

        private static readonly List<Collider2D> s_colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> s_bodies = new List<Rigidbody2D>();
        private static readonly List<Joint2D> s_joints = new List<Joint2D>();

        static Physics2D()
        {
            EngineLoop.PhysicsStep += Step;
        }

        internal static void Register(Collider2D collider)
        {
            s_colliders.Add(collider);
        }

        internal static void Register(Rigidbody2D body)
        {
            s_bodies.Add(body);
        }

        internal static void Register(Joint2D joint)
        {
            s_joints.Add(joint);
        }

        internal static List<Collider2D> LiveColliders()
        {
            s_colliders.RemoveAll(c => c.m_destroyed);
            return s_colliders.Where(c => c.IsLive).ToList();
        }

        internal static bool InMask(Collider2D collider, int layerMask)
        {
            return ((1 << collider.gameObject.layer) & layerMask) != 0;
        }

        private static bool PassesMask(Collider2D collider, int layerMask)
        {
            return InMask(collider, layerMask) && (queriesHitTriggers || !collider.isTrigger);
        }

        // ---- The fixed step ----

        private static void Step()
        {
            if (!autoSimulation)
            {
                return;
            }
            float dt = Time.fixedDeltaTime;
            s_bodies.RemoveAll(b => b.m_destroyed);
            foreach (Rigidbody2D body in s_bodies.ToArray())
            {
                if (!body.m_destroyed && body.gameObject.activeInHierarchy)
                {
                    body.Simulate(dt);
                }
            }
            s_joints.RemoveAll(j => j.m_destroyed);
            foreach (Joint2D joint in s_joints.ToArray())
            {
                if (joint.isActiveAndEnabled)
                {
                    joint.AutoConfigure();
                }
            }
        }

        // ---- Raycasts and casts ----

        private static float Fraction(float distance, float maxDistance)
        {
            return maxDistance > 0.0f && !float.IsInfinity(maxDistance) ? distance / maxDistance : 0.0f;
        }

        /// <summary>Every collider accepted by the predicate that the ray meets within distance, nearest first.</summary>
        private static List<RaycastHit2D> RayHits(Vector2 origin, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (distance < 0.0f)
            {
                return hits;
            }
            foreach (Collider2D collider in LiveColliders())
            {
                Shape2D shape;
                if (!accept(collider) || (shape = collider.WorldShape()) == null)
                {
                    continue;
                }
                float d;
                Vector2 normal;
                if (dir == Vector2.zero)
                {
                    if (shape.Contains(origin) && queriesStartInColliders)
                    {
                        hits.Add(new RaycastHit2D(collider, origin, Vector2.zero, 0.0f, 0.0f));
                    }
                }
                else if (shape.Raycast(origin, dir, distance, queriesStartInColliders, out d, out normal))
                {
                    hits.Add(new RaycastHit2D(collider, origin + dir * d, normal, d, Fraction(d, distance)));
                }
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        private static List<RaycastHit2D> ShapeHits(Shape2D shape, Vector2 direction, float distance, Func<Collider2D, bool> accept)
        {
            List<RaycastHit2D> hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            foreach (Collider2D collider in LiveColliders())
            {
                Shape2D other;
                if (!accept(collider) || (other = collider.WorldShape()) == null)
                {
                    continue;
                }
                float d;
                Vector2 point;
                Vector2 normal;
                if (shape.Cast(other, dir, dir == Vector2.zero ? 0.0f : distance, queriesStartInColliders, out d, out point, out normal))
                {
                    hits.Add(new RaycastHit2D(collider, point, normal, d, Fraction(d, distance)));
                }
            }
            return hits.OrderBy(h => h.distance).ToList();
        }

        private static int Fill<T>(List<T> found, T[] results)
        {
            int count = Math.Min(found.Count, results.Length);
            for (int i = 0; i < count; i++)
            {
                results[i] = found[i];
            }
            return count;
        }

        /// <summary>The nearest collider on the layers that the ray meets (a false hit when none).</summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // Unlike Unity's Raycast, there are no minDepth and maxDepth parameters for filtering
            // hits by Z.
            List<RaycastHit2D> hits = RayHits(origin, direction, distance, c => PassesMask(c, layerMask));
            return hits.Count > 0 ? hits[0] : new RaycastHit2D();
        }

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, RaycastHit2D[] results, float distance = float.PositiveInfinity)
        {
            return Fill(RayHits(origin, direction, distance, contactFilter.Accepts), results);
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(RayHits(origin, direction, distance, c => PassesMask(c, layerMask)), results);
        }

        /// <summary>Sweeps a box (turned by angle degrees) along direction; hits nearest first.</summary>
        public static int BoxCastNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Fill(ShapeHits(Shape2D.Box(origin, size, angle, 0.0f), direction, distance, c => PassesMask(c, layerMask)), results);
        }

        // ---- Overlaps ----

        private static List<Collider2D> Overlapping(Shape2D shape, Func<Collider2D, bool> accept)
        {
            List<Collider2D> found = new List<Collider2D>();
            Bounds area = shape.GetBounds(0.0f);
            foreach (Collider2D collider in LiveColliders())
            {
                Shape2D other;
                if (!accept(collider) || (other = collider.WorldShape()) == null)
                {
                    continue;
                }
                Bounds b = other.GetBounds(0.0f);
                if (!area.Intersects(b))
                {
                    continue;
                }
                Vector2 pa;
                Vector2 pb;
                Vector2 n;
                if (Shape2D.Distance(shape, other, out pa, out pb, out n) <= 0.0f)
                {
                    found.Add(collider);
                }
            }
            return found;
        }

        /// <summary>
        /// Its default mask is AllLayers, so colliders on the Ignore Raycast layer are found too,
        /// unlike Unity, whose overlap queries default to DefaultRaycastLayers; OverlapAreaNonAlloc
        /// and OverlapCircleNonAlloc default the same way. There are no minDepth and maxDepth
        /// parameters here, which Unity offers for filtering by Z.
        /// </summary>
        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results, int layerMask = AllLayers)
        {
            return Fill(Overlapping(Shape2D.Box(point, size, angle, 0.0f), c => PassesMask(c, layerMask)), results);
        }

        /// <summary>Colliders overlapping the axis-aligned rectangle with corners pointA and pointB.</summary>
        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results, int layerMask = AllLayers)
        {
            Vector2 center = (pointA + pointB) * 0.5f;
            Vector2 size = new Vector2(Math.Abs(pointB.x - pointA.x), Math.Abs(pointB.y - pointA.y));
            return Fill(Overlapping(Shape2D.Box(center, size, 0.0f, 0.0f), c => PassesMask(c, layerMask)), results);
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = AllLayers)
        {
            return Fill(Overlapping(Shape2D.Circle(point, radius), c => PassesMask(c, layerMask)), results);
        }

        /// <summary>Colliders (other than collider itself) that overlap collider and pass the filter.</summary>
        public static int OverlapCollider(Collider2D collider, ContactFilter2D contactFilter, Collider2D[] results)
        {
            Shape2D shape = collider == null || !collider.IsLive ? null : collider.WorldShape();
            if (shape == null)
            {
                return 0;
            }
            return Fill(Overlapping(shape, c => !ReferenceEquals(c, collider) && contactFilter.Accepts(c)), results);
        }

        // ---- Contacts and distance ----

        /// <summary>Whether the two could touch: different colliders, not on one body, not joined by a joint that disables collision.</summary>
        private static bool CanContact(Collider2D a, Collider2D b)
        {
            if (ReferenceEquals(a, b) || !a.IsLive || !b.IsLive)
            {
                return false;
            }
            Rigidbody2D bodyA = a.attachedRigidbody;
            Rigidbody2D bodyB = b.attachedRigidbody;
            if (bodyA != null && bodyA == bodyB)
            {
                return false;
            }
            if (bodyA != null && bodyB != null)
            {
                foreach (Joint2D joint in s_joints)
                {
                    if (!joint.m_destroyed && joint.isActiveAndEnabled && !joint.enableCollision && joint.Joins(bodyA, bodyB))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        private static bool Touching(Collider2D a, Collider2D b, out float distance, out Vector2 pointA, out Vector2 pointB, out Vector2 normal)
        {
            distance = float.PositiveInfinity;
            pointA = pointB = normal = Vector2.zero;
            if (!CanContact(a, b))
            {
                return false;
            }
            Shape2D shapeA = a.WorldShape();
            Shape2D shapeB = b.WorldShape();
            if (shapeA == null || shapeB == null)
            {
                return false;
            }
            distance = Shape2D.Distance(shapeA, shapeB, out pointA, out pointB, out normal);
            // Touching is judged from the shapes' current placement, so IsTouching and the
            // contacts given to ContactsOf reflect positions at the moment of the call. In Unity,
            // touching and contact queries report the state from the last physics simulation step.
            return distance <= CONTACT_OFFSET;
        }

        /// <summary>True when the colliders touch or overlap (within the contact offset).</summary>
        public static bool IsTouching(Collider2D collider1, Collider2D collider2)
        {
            if (collider1 == null || collider2 == null)
            {
                return false;
            }
            float d;
            Vector2 pa;
            Vector2 pb;
            Vector2 n;
            return Touching(collider1, collider2, out d, out pa, out pb, out n);
        }

        internal static List<ContactPoint2D> ContactsOf(Collider2D collider, ContactFilter2D contactFilter)
        {
            List<ContactPoint2D> contacts = new List<ContactPoint2D>();
            if (collider == null || !collider.IsLive)
            {
                return contacts;
            }
            foreach (Collider2D other in LiveColliders())
            {
                if (!contactFilter.Accepts(other) || (collider.isTrigger && !contactFilter.useTriggers))
                {
                    continue;
                }
                float d;
                Vector2 pa;
                Vector2 pb;
                Vector2 n;
                if (Touching(collider, other, out d, out pa, out pb, out n))
                {
                    contacts.Add(new ContactPoint2D((pa + pb) * 0.5f, -n, d, other, collider));
                }
            }
            return contacts;
        }

        /// <summary>The signed distance between the shapes (negative when they overlap).</summary>
        public static ColliderDistance2D Distance(Collider2D colliderA, Collider2D colliderB)
        {
            ColliderDistance2D result = new ColliderDistance2D();
            if (colliderA == null || colliderB == null || ReferenceEquals(colliderA, colliderB))
            {
                return result;
            }
            Shape2D a = colliderA.WorldShape();
            Shape2D b = colliderB.WorldShape();
            if (a == null || b == null || !colliderA.IsLive || !colliderB.IsLive)
            {
                return result;
            }
            Vector2 pa;
            Vector2 pb;
            Vector2 n;
            float d = Shape2D.Distance(a, b, out pa, out pb, out n);
            return new ColliderDistance2D(pa, pb, n, d);
        }
    }
}
