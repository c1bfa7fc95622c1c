// Stand-in for Box2D's shape geometry under Unity's 2D physics (Unity is absent): rounded convex shapes, distances, ray and shape casts.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// A world-space convex core (one point, a segment, or a counter-clockwise polygon) grown by a radius:
    /// a circle is one point with a radius, a capsule a segment with a radius, a box four points (radius = edge radius).
    /// </summary>
    internal sealed class Shape2D
    {
        private const float EPSILON = 1e-6f;

        public readonly Vector2[] points;
        public readonly float radius;

        public Shape2D(Vector2[] points, float radius)
        {
            this.points = points;
            this.radius = Math.Max(0.0f, radius);
            if (points.Length >= 3 && SignedArea(points) < 0.0f)
            {
                Array.Reverse(this.points);
            }
        }

        public static Shape2D Circle(Vector2 center, float radius)
        {
            return new Shape2D(new[] { center }, radius);
        }

        /// <summary>A box of the given size turned by angle degrees about its center.</summary>
        public static Shape2D Box(Vector2 center, Vector2 size, float angle, float edgeRadius)
        {
            Vector2 half = new Vector2(Math.Abs(size.x) * 0.5f, Math.Abs(size.y) * 0.5f);
            float rad = angle * Mathf.Deg2Rad;
            Vector2 ax = new Vector2((float)Math.Cos(rad), (float)Math.Sin(rad));
            Vector2 ay = new Vector2(-ax.y, ax.x);
            return new Shape2D(new[]
            {
                center - ax * half.x - ay * half.y,
                center + ax * half.x - ay * half.y,
                center + ax * half.x + ay * half.y,
                center - ax * half.x + ay * half.y,
            }, edgeRadius);
        }

        public Shape2D Translated(Vector2 delta)
        {
            Vector2[] moved = new Vector2[points.Length];
            for (int i = 0; i < points.Length; i++)
            {
                moved[i] = points[i] + delta;
            }
            return new Shape2D(moved, radius);
        }

        public Bounds GetBounds(float z)
        {
            Vector2 lo = points[0];
            Vector2 hi = points[0];
            foreach (Vector2 p in points)
            {
                lo = new Vector2(Math.Min(lo.x, p.x), Math.Min(lo.y, p.y));
                hi = new Vector2(Math.Max(hi.x, p.x), Math.Max(hi.y, p.y));
            }
            Bounds b = new Bounds();
            b.SetMinMax(new Vector3(lo.x - radius, lo.y - radius, z), new Vector3(hi.x + radius, hi.y + radius, z));
            return b;
        }

        /// <summary>Area of the shape (core polygon, its grown rim and round corners).</summary>
        public float Area
        {
            get
            {
                float perimeter = 0.0f;
                if (points.Length == 2)
                {
                    perimeter = 2.0f * (points[1] - points[0]).magnitude;
                }
                else if (points.Length >= 3)
                {
                    for (int i = 0; i < points.Length; i++)
                    {
                        perimeter += (points[(i + 1) % points.Length] - points[i]).magnitude;
                    }
                }
                float core = points.Length >= 3 ? Math.Abs(SignedArea(points)) : 0.0f;
                return core + perimeter * radius + Mathf.PI * radius * radius;
            }
        }

        /// <summary>Moment of inertia per unit mass about the centroid (boxes and capsules as their enclosing rectangle).</summary>
        public float SecondMomentPerMass
        {
            get
            {
                if (points.Length == 1)
                {
                    return radius * radius * 0.5f;
                }
                // Any core of three or more points is measured as a rectangle, from its first two
                // edges. Box2D, which Unity's 2D physics uses, computes inertia from the polygon
                // itself, so polygons other than rectangles get a different inertia here.
                float w = (points[1] - points[0]).magnitude;
                float h = points.Length == 2 ? 0.0f : (points[2] - points[1]).magnitude;
                if (points.Length == 2)
                {
                    h = w;
                    w = 0.0f;
                }
                w += 2.0f * radius;
                h += 2.0f * radius;
                return (w * w + h * h) / 12.0f;
            }
        }

        public Vector2 Centroid
        {
            get
            {
                Vector2 sum = Vector2.zero;
                foreach (Vector2 p in points)
                {
                    sum += p;
                }
                return sum / points.Length;
            }
        }

        private static float SignedArea(Vector2[] poly)
        {
            float area = 0.0f;
            for (int i = 0; i < poly.Length; i++)
            {
                Vector2 a = poly[i];
                Vector2 b = poly[(i + 1) % poly.Length];
                area += a.x * b.y - b.x * a.y;
            }
            return area * 0.5f;
        }

        private static float Cross(Vector2 a, Vector2 b)
        {
            return a.x * b.y - a.y * b.x;
        }

        public static Vector2 ClosestOnSegment(Vector2 p, Vector2 a, Vector2 b)
        {
            Vector2 ab = b - a;
            float len2 = ab.sqrMagnitude;
            if (len2 < EPSILON * EPSILON)
            {
                return a;
            }
            float t = Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2);
            return a + ab * t;
        }

        private bool CoreContains(Vector2 p)
        {
            if (points.Length < 3)
            {
                return false;
            }
            for (int i = 0; i < points.Length; i++)
            {
                Vector2 a = points[i];
                Vector2 b = points[(i + 1) % points.Length];
                if (Cross(b - a, p - a) < -EPSILON)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>Distance from p to the core (0 inside a polygon core) and the nearest core point.</summary>
        public float CoreDistance(Vector2 p, out Vector2 closest)
        {
            if (CoreContains(p))
            {
                closest = p;
                return 0.0f;
            }
            if (points.Length == 1)
            {
                closest = points[0];
                return (p - closest).magnitude;
            }
            float best = float.MaxValue;
            closest = points[0];
            int edges = points.Length == 2 ? 1 : points.Length;
            for (int i = 0; i < edges; i++)
            {
                Vector2 c = ClosestOnSegment(p, points[i], points[(i + 1) % points.Length]);
                float d = (p - c).magnitude;
                if (d < best)
                {
                    best = d;
                    closest = c;
                }
            }
            return best;
        }

        public bool Contains(Vector2 p)
        {
            Vector2 closest;
            return CoreDistance(p, out closest) <= radius + EPSILON;
        }

        /// <summary>The point of the shape nearest p (p itself when inside).</summary>
        public Vector2 ClosestPoint(Vector2 p)
        {
            Vector2 closest;
            float d = CoreDistance(p, out closest);
            if (d <= radius)
            {
                return p;
            }
            return closest + (p - closest) / d * radius;
        }

        private static bool SegmentsIntersect(Vector2 a, Vector2 b, Vector2 c, Vector2 d)
        {
            float d1 = Cross(b - a, c - a);
            float d2 = Cross(b - a, d - a);
            float d3 = Cross(d - c, a - c);
            float d4 = Cross(d - c, b - c);
            return ((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) && ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0));
        }

        private IEnumerable<KeyValuePair<Vector2, Vector2>> Segments()
        {
            if (points.Length == 2)
            {
                yield return new KeyValuePair<Vector2, Vector2>(points[0], points[1]);
            }
            else if (points.Length >= 3)
            {
                for (int i = 0; i < points.Length; i++)
                {
                    yield return new KeyValuePair<Vector2, Vector2>(points[i], points[(i + 1) % points.Length]);
                }
            }
        }

        /// <summary>Distance between the two cores (0 when they overlap) with the nearest points.</summary>
        private static float CoreDistance(Shape2D a, Shape2D b, out Vector2 pa, out Vector2 pb)
        {
            foreach (KeyValuePair<Vector2, Vector2> sa in a.Segments())
            {
                foreach (KeyValuePair<Vector2, Vector2> sb in b.Segments())
                {
                    if (SegmentsIntersect(sa.Key, sa.Value, sb.Key, sb.Value))
                    {
                        pa = pb = sa.Key;
                        return 0.0f;
                    }
                }
            }
            float best = float.MaxValue;
            pa = a.points[0];
            pb = b.points[0];
            foreach (Vector2 p in a.points)
            {
                Vector2 c;
                float d = b.CoreDistance(p, out c);
                if (d < best)
                {
                    best = d;
                    pa = p;
                    pb = c;
                }
            }
            foreach (Vector2 p in b.points)
            {
                Vector2 c;
                float d = a.CoreDistance(p, out c);
                if (d < best)
                {
                    best = d;
                    pa = c;
                    pb = p;
                }
            }
            return best;
        }

        private IEnumerable<Vector2> Axes()
        {
            foreach (KeyValuePair<Vector2, Vector2> s in Segments())
            {
                Vector2 e = s.Value - s.Key;
                if (e.sqrMagnitude > EPSILON * EPSILON)
                {
                    yield return new Vector2(e.y, -e.x).normalized;
                }
            }
        }

        private void Project(Vector2 axis, out float min, out float max)
        {
            min = float.MaxValue;
            max = float.MinValue;
            foreach (Vector2 p in points)
            {
                float d = Vector2.Dot(p, axis);
                min = Math.Min(min, d);
                max = Math.Max(max, d);
            }
            min -= radius;
            max += radius;
        }

        private Vector2 Support(Vector2 direction)
        {
            Vector2 best = points[0];
            float bestDot = float.MinValue;
            foreach (Vector2 p in points)
            {
                float d = Vector2.Dot(p, direction);
                if (d > bestDot)
                {
                    bestDot = d;
                    best = p;
                }
            }
            return best + direction * radius;
        }

        /// <summary>
        /// Signed distance between the shapes (negative when they overlap, by the depth to push them apart),
        /// the point on a nearest b, the point on b nearest a, and the unit normal pointing from a toward b.
        /// </summary>
        public static float Distance(Shape2D a, Shape2D b, out Vector2 pointA, out Vector2 pointB, out Vector2 normal)
        {
            Vector2 ca;
            Vector2 cb;
            float core = CoreDistance(a, b, out ca, out cb);
            if (core > EPSILON)
            {
                normal = (cb - ca) / core;
                pointA = ca + normal * a.radius;
                pointB = cb - normal * b.radius;
                return core - a.radius - b.radius;
            }
            // Cores overlap: the axis of least penetration.
            float bestOverlap = float.MaxValue;
            normal = Vector2.up;
            List<Vector2> axes = new List<Vector2>(a.Axes());
            axes.AddRange(b.Axes());
            Vector2 centers = b.Centroid - a.Centroid;
            if (centers.sqrMagnitude > EPSILON * EPSILON)
            {
                axes.Add(centers.normalized);
            }
            if (axes.Count == 0)
            {
                axes.Add(Vector2.up);
            }
            foreach (Vector2 axis in axes)
            {
                float minA;
                float maxA;
                float minB;
                float maxB;
                a.Project(axis, out minA, out maxA);
                b.Project(axis, out minB, out maxB);
                float forward = maxA - minB;
                float backward = maxB - minA;
                float overlap = Math.Min(forward, backward);
                if (overlap < bestOverlap)
                {
                    bestOverlap = overlap;
                    normal = forward <= backward ? axis : -axis;
                }
            }
            pointA = a.Support(normal);
            pointB = pointA - normal * bestOverlap;
            return -bestOverlap;
        }

        /// <summary>First entry of the ray into the shape within maxDistance; a ray starting inside hits at once.</summary>
        public bool Raycast(Vector2 origin, Vector2 direction, float maxDistance, bool hitFromInside, out float distance, out Vector2 normal)
        {
            distance = 0.0f;
            normal = -direction;
            if (Contains(origin))
            {
                return hitFromInside;
            }
            float best = float.MaxValue;
            foreach (KeyValuePair<Vector2, Vector2> s in SegmentsBothSides())
            {
                Vector2 e = s.Value - s.Key;
                if (e.sqrMagnitude < EPSILON * EPSILON)
                {
                    continue;
                }
                Vector2 n = new Vector2(e.y, -e.x).normalized;
                float facing = Vector2.Dot(direction, n);
                if (facing >= 0.0f)
                {
                    continue;
                }
                Vector2 a = s.Key + n * radius;
                float denom = Cross(direction, e);
                if (Math.Abs(denom) < EPSILON)
                {
                    continue;
                }
                Vector2 ao = a - origin;
                float t = Cross(ao, e) / denom;
                float u = Cross(ao, direction) / denom;
                if (t >= 0.0f && u >= -EPSILON && u <= 1.0f + EPSILON && t < best)
                {
                    best = t;
                    normal = n;
                }
            }
            if (radius > 0.0f)
            {
                foreach (Vector2 c in points)
                {
                    Vector2 m = origin - c;
                    float b = Vector2.Dot(m, direction);
                    float cc = m.sqrMagnitude - radius * radius;
                    float disc = b * b - cc;
                    if (disc < 0.0f)
                    {
                        continue;
                    }
                    float t = -b - (float)Math.Sqrt(disc);
                    if (t >= 0.0f && t < best)
                    {
                        best = t;
                        normal = (origin + direction * t - c).normalized;
                    }
                }
            }
            if (best <= maxDistance)
            {
                distance = best;
                return true;
            }
            return false;
        }

        private IEnumerable<KeyValuePair<Vector2, Vector2>> SegmentsBothSides()
        {
            if (points.Length == 2)
            {
                yield return new KeyValuePair<Vector2, Vector2>(points[0], points[1]);
                yield return new KeyValuePair<Vector2, Vector2>(points[1], points[0]);
            }
            else
            {
                foreach (KeyValuePair<Vector2, Vector2> s in Segments())
                {
                    yield return s;
                }
            }
        }

        /// <summary>
        /// Sweeps this shape along direction (unit) up to maxDistance: the travel at first touch, the contact point
        /// on other and the normal of other's surface there (pointing back toward this shape).
        /// </summary>
        public bool Cast(Shape2D other, Vector2 direction, float maxDistance, bool hitFromInside, out float distance, out Vector2 point, out Vector2 normal)
        {
            Vector2 pa;
            Vector2 pb;
            Vector2 n;
            float d = Distance(this, other, out pa, out pb, out n);
            distance = 0.0f;
            point = pb;
            normal = -n;
            if (d <= 0.0f)
            {
                return hitFromInside;
            }
            float travelled = 0.0f;
            const float TOLERANCE = 1e-4f;
            for (int i = 0; i < 200; i++)
            {
                if (Vector2.Dot(n, direction) <= EPSILON)
                {
                    // Moving no closer to other along the nearest direction: the convex shapes can no longer meet.
                    return false;
                }
                travelled += d;
                if (travelled > maxDistance)
                {
                    return false;
                }
                d = Distance(Translated(direction * travelled), other, out pa, out pb, out n);
                if (d <= TOLERANCE)
                {
                    distance = travelled;
                    point = pb;
                    normal = -n;
                    return true;
                }
            }
            return false;
        }
    }
}
