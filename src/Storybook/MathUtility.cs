using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Angle helpers, box collider world placement, and the convex hull and oriented minimum
    /// bounding box used to fit a formation's trigger around its characters.
    /// </summary>
    public static class MathUtility
    {
        private static readonly System.Comparison<Vector2> s_compareXThenY = CompareXThenY;

        /// <summary>
        /// The target angle restated so that going from startAngle to it turns the way behaviour
        /// asks: SHORTEST and LONGEST by the size of the turn, LEFT counterclockwise (the angle
        /// grows) and RIGHT clockwise (the angle shrinks). For example, from 350 to 10 gives 370
        /// for SHORTEST and LEFT, and 10 for RIGHT and LONGEST.
        /// </summary>
        public static float GetAngleUsingBehaviourDegree(float startAngle, float targetAngle, RotationSide behaviour)
        {
            // Counterclockwise turn in [0, 360).
            float counterclockwise = Mathf.Repeat(targetAngle - startAngle, 360.0f);
            float delta;

            switch (behaviour)
            {
                case RotationSide.LEFT:
                    delta = counterclockwise;
                    break;
                case RotationSide.RIGHT:
                    delta = counterclockwise > 0.0f ? counterclockwise - 360.0f : 0.0f;
                    break;
                case RotationSide.LONGEST:
                    if (counterclockwise == 0.0f)
                    {
                        delta = 0.0f;
                    }
                    else
                    {
                        delta = counterclockwise > 180.0f ? counterclockwise : counterclockwise - 360.0f;
                    }
                    break;
                default:
                    delta = counterclockwise > 180.0f ? counterclockwise - 360.0f : counterclockwise;
                    break;
            }

            return startAngle + delta;
        }

        /// <summary>
        /// The same angle in [0, 360), e.g. -90 gives 270 and 370 gives 10.
        /// </summary>
        public static float NormalizeAngleDegree(float angle)
        {
            return Mathf.Repeat(angle, 360.0f);
        }

        /// <summary>
        /// World position of the collider's centre (its offset taken through the transform).
        /// </summary>
        public static Vector2 GetBoxCollider2DWorldPosition(BoxCollider2D boxCollider)
        {
            Vector2 offset = boxCollider.offset;
            return boxCollider.transform.TransformPoint(new Vector3(offset.x, offset.y, 0.0f));
        }

        /// <summary>
        /// World size of the box, its local size scaled by the transform's world scale.
        /// </summary>
        public static Vector2 GetBoxCollider2DWorldSize(BoxCollider2D boxCollider)
        {
            Vector3 scale = boxCollider.transform.lossyScale;
            Vector2 size = boxCollider.size;
            return new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y));
        }

        /// <summary>
        /// Fills hull with the convex hull of points, counterclockwise, without collinear points
        /// (monotone chain). points is sorted in place.
        /// </summary>
        public static void ConvexHull(List<Vector2> points, List<Vector2> hull)
        {
            hull.Clear();
            int count = points.Count;
            if (count < 3)
            {
                hull.AddRange(points);
                return;
            }

            points.Sort(s_compareXThenY);

            // Lower hull, left to right.
            for (int i = 0; i < count; i++)
            {
                while (hull.Count >= 2 && Cross(hull[hull.Count - 2], hull[hull.Count - 1], points[i]) <= 0.0f)
                {
                    hull.RemoveAt(hull.Count - 1);
                }
                hull.Add(points[i]);
            }

            // Upper hull, right to left.
            int lowerCount = hull.Count + 1;
            for (int i = count - 2; i >= 0; i--)
            {
                while (hull.Count >= lowerCount && Cross(hull[hull.Count - 2], hull[hull.Count - 1], points[i]) <= 0.0f)
                {
                    hull.RemoveAt(hull.Count - 1);
                }
                hull.Add(points[i]);
            }

            // The last point repeats the first.
            hull.RemoveAt(hull.Count - 1);
        }

        /// <summary>
        /// Fills directions with the unit direction of each hull edge: entry i goes from hull[i]
        /// to hull[i + 1], the last one closing back to hull[0].
        /// </summary>
        public static void ComputeHullDirection(List<Vector2> hull, List<Vector2> directions)
        {
            directions.Clear();
            int count = hull.Count;
            if (count < 2)
            {
                return;
            }

            for (int i = 0; i < count; i++)
            {
                Vector2 edge = hull[(i + 1) % count] - hull[i];
                directions.Add(edge.normalized);
            }
        }

        /// <summary>
        /// Oriented minimum bounding box of the hull: the smallest-area rectangle with a side
        /// along one of the hull edges (rotating calipers). The corners come as a 2x2 grid:
        /// corner1-corner2 and corner3-corner4 are the sides along the chosen edge,
        /// corner1-corner3 and corner2-corner4 the sides across it.
        /// </summary>
        public static void ComputeOMBB(List<Vector2> hull, List<Vector2> hullDirections, out Vector2 corner1, out Vector2 corner2, out Vector2 corner3, out Vector2 corner4)
        {
            corner1 = Vector2.zero;
            corner2 = Vector2.zero;
            corner3 = Vector2.zero;
            corner4 = Vector2.zero;
            if (hull.Count == 0)
            {
                return;
            }

            // A hull with no edges (a single point) is boxed along the x axis.
            Vector2 bestAxis = Vector2.right;
            float bestArea = float.PositiveInfinity;
            float bestMinU = 0.0f;
            float bestMaxU = 0.0f;
            float bestMinV = 0.0f;
            float bestMaxV = 0.0f;

            int directionCount = Mathf.Max(1, hullDirections.Count);
            for (int d = 0; d < directionCount; d++)
            {
                Vector2 axis = hullDirections.Count > 0 ? hullDirections[d] : Vector2.right;
                if (axis == Vector2.zero)
                {
                    continue;
                }
                Vector2 normal = new Vector2(-axis.y, axis.x);

                float minU = float.PositiveInfinity;
                float maxU = float.NegativeInfinity;
                float minV = float.PositiveInfinity;
                float maxV = float.NegativeInfinity;
                for (int i = 0; i < hull.Count; i++)
                {
                    float u = Vector2.Dot(hull[i], axis);
                    float v = Vector2.Dot(hull[i], normal);
                    minU = Mathf.Min(minU, u);
                    maxU = Mathf.Max(maxU, u);
                    minV = Mathf.Min(minV, v);
                    maxV = Mathf.Max(maxV, v);
                }

                float area = (maxU - minU) * (maxV - minV);
                if (area < bestArea)
                {
                    bestArea = area;
                    bestAxis = axis;
                    bestMinU = minU;
                    bestMaxU = maxU;
                    bestMinV = minV;
                    bestMaxV = maxV;
                }
            }

            if (float.IsPositiveInfinity(bestArea))
            {
                // Every direction was degenerate: box the points along the x axis.
                bestMinU = bestMaxU = hull[0].x;
                bestMinV = bestMaxV = hull[0].y;
                for (int i = 1; i < hull.Count; i++)
                {
                    bestMinU = Mathf.Min(bestMinU, hull[i].x);
                    bestMaxU = Mathf.Max(bestMaxU, hull[i].x);
                    bestMinV = Mathf.Min(bestMinV, hull[i].y);
                    bestMaxV = Mathf.Max(bestMaxV, hull[i].y);
                }
            }

            Vector2 bestNormal = new Vector2(-bestAxis.y, bestAxis.x);
            corner1 = bestAxis * bestMinU + bestNormal * bestMinV;
            corner2 = bestAxis * bestMaxU + bestNormal * bestMinV;
            corner3 = bestAxis * bestMinU + bestNormal * bestMaxV;
            corner4 = bestAxis * bestMaxU + bestNormal * bestMaxV;
        }

        /// <summary>
        /// point turned around pivot by angle degrees, counterclockwise.
        /// </summary>
        public static Vector2 RotatePointAroundPivot(Vector2 point, Vector2 pivot, float angle)
        {
            Vector2 local = point - pivot;
            float radians = angle * Mathf.Deg2Rad;
            float cos = Mathf.Cos(radians);
            float sin = Mathf.Sin(radians);
            return pivot + new Vector2(local.x * cos - local.y * sin, local.x * sin + local.y * cos);
        }

        /// <summary>
        /// Positive when o, a, b turn counterclockwise.
        /// </summary>
        private static float Cross(Vector2 o, Vector2 a, Vector2 b)
        {
            return (a.x - o.x) * (b.y - o.y) - (a.y - o.y) * (b.x - o.x);
        }

        private static int CompareXThenY(Vector2 a, Vector2 b)
        {
            int byX = a.x.CompareTo(b.x);
            return byX != 0 ? byX : a.y.CompareTo(b.y);
        }
    }
}
