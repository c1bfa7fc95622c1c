using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Joint construction and box tests used by the formations, and the launch velocity of
    /// parabolic bullets.
    /// </summary>
    public static class PhysicsUtility
    {
        private static readonly Collider2D[] s_overlapResult = new Collider2D[1];
        private static readonly RaycastHit2D[] s_castResult = new RaycastHit2D[1];

        /// <summary>
        /// Spring from the centre of gameObject to the centre of connectedBody, with a fixed rest
        /// length.
        /// </summary>
        public static Joint2D CreateSpringJoint(GameObject gameObject, Rigidbody2D connectedBody, float frequency, float dampingRatio, float distance)
        {
            return CreateSpringJoint(gameObject, connectedBody, frequency, dampingRatio, distance, Vector2.zero, Vector2.zero);
        }

        /// <summary>
        /// Spring between anchor (local to gameObject) and connectedAnchor (local to connectedBody,
        /// or a world point without one). The rest length stays as given.
        /// </summary>
        public static Joint2D CreateSpringJoint(GameObject gameObject, Rigidbody2D connectedBody, float frequency, float dampingRatio, float distance, Vector2 anchor, Vector2 connectedAnchor)
        {
            SpringJoint2D joint = gameObject.AddComponent<SpringJoint2D>();
            joint.connectedBody = connectedBody;
            joint.autoConfigureConnectedAnchor = false;
            joint.anchor = anchor;
            joint.connectedAnchor = connectedAnchor;
            joint.autoConfigureDistance = false;
            joint.distance = distance;
            joint.frequency = frequency;
            joint.dampingRatio = dampingRatio;
            return joint;
        }

        /// <summary>
        /// Hinge at anchor (local to gameObject) whose turn is limited to minAngle..maxAngle
        /// degrees; the connected anchor is the connected body's origin.
        /// </summary>
        public static HingeJoint2D CreateHingeJoint(GameObject gameObject, Rigidbody2D connectedBody, float minAngle, float maxAngle, Vector2 anchor)
        {
            return CreateHingeJoint(gameObject, connectedBody, minAngle, maxAngle, anchor, Vector2.zero, false);
        }

        /// <summary>
        /// Hinge between anchor and connectedAnchor, limited to minAngle..maxAngle degrees
        /// (0..0 holds the two bodies rigidly). enableCollision lets the joined bodies collide.
        /// </summary>
        public static HingeJoint2D CreateHingeJoint(GameObject gameObject, Rigidbody2D connectedBody, float minAngle, float maxAngle, Vector2 anchor, Vector2 connectedAnchor, bool enableCollision = false)
        {
            HingeJoint2D joint = gameObject.AddComponent<HingeJoint2D>();
            joint.connectedBody = connectedBody;
            joint.enableCollision = enableCollision;
            joint.autoConfigureConnectedAnchor = false;
            joint.anchor = anchor;
            joint.connectedAnchor = connectedAnchor;

            JointAngleLimits2D limits = joint.limits;
            limits.min = minAngle;
            limits.max = maxAngle;
            joint.limits = limits;
            joint.useLimits = true;
            return joint;
        }

        /// <summary>
        /// Distance joint from anchor (local to gameObject) to the connected body's origin.
        /// </summary>
        public static DistanceJoint2D CreateDistanceJoint(GameObject gameObject, Rigidbody2D connectedBody, float distance, Vector2 anchor)
        {
            return CreateDistanceJoint(gameObject, connectedBody, distance, anchor, Vector2.zero, false);
        }

        /// <summary>
        /// Distance joint keeping anchor and connectedAnchor at the given distance.
        /// enableCollision lets the joined bodies collide.
        /// </summary>
        public static DistanceJoint2D CreateDistanceJoint(GameObject gameObject, Rigidbody2D connectedBody, float distance, Vector2 anchor, Vector2 connectedAnchor, bool enableCollision = false)
        {
            DistanceJoint2D joint = gameObject.AddComponent<DistanceJoint2D>();
            joint.connectedBody = connectedBody;
            joint.enableCollision = enableCollision;
            joint.autoConfigureConnectedAnchor = false;
            joint.anchor = anchor;
            joint.connectedAnchor = connectedAnchor;
            joint.autoConfigureDistance = false;
            joint.distance = distance;
            return joint;
        }

        /// <summary>
        /// First collider on layerMask that overlaps the box (angle in degrees), or null.
        /// </summary>
        public static Collider2D TestOverlapBox(Vector2 position, Vector2 size, float angle, int layerMask, bool draw, Color drawColor = default(Color), float drawTime = 0.0f)
        {
            if (draw)
            {
                DrawBox(position, size, angle, drawColor, drawTime);
            }

            s_overlapResult[0] = null;
            int count = Physics2D.OverlapBoxNonAlloc(position, size, angle, s_overlapResult, layerMask);
            Collider2D result = count > 0 ? s_overlapResult[0] : null;
            s_overlapResult[0] = null;
            return result;
        }

        /// <summary>
        /// Sweeps the box along direction for distance and returns the nearest hit on layerMask
        /// (a hit with no collider when nothing is met).
        /// </summary>
        public static RaycastHit2D TestBoxCollision(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, int layerMask, bool draw, Color drawColor = default(Color))
        {
            if (draw)
            {
                DrawBoxCast(origin, size, angle, direction, distance, drawColor);
            }

            s_castResult[0] = new RaycastHit2D();
            int count = Physics2D.BoxCastNonAlloc(origin, size, angle, direction, s_castResult, distance, layerMask);
            RaycastHit2D result = count > 0 ? s_castResult[0] : new RaycastHit2D();
            s_castResult[0] = new RaycastHit2D();
            return result;
        }

        /// <summary>
        /// Sweeps the box along direction for distance and fills results with every hit on
        /// layerMask, nearest first; returns how many were written.
        /// </summary>
        public static int TestBoxCollisionAllNonAlloc(Vector2 origin, Vector2 size, float angle, Vector2 direction, RaycastHit2D[] results, float distance, int layerMask, bool draw, Color drawColor = default(Color))
        {
            if (draw)
            {
                DrawBoxCast(origin, size, angle, direction, distance, drawColor);
            }

            return Physics2D.BoxCastNonAlloc(origin, size, angle, direction, results, distance, layerMask);
        }

        /// <summary>
        /// Launch velocity that lands a body with this gravity scale on the point at direction
        /// (target minus origin). The desired angle (degrees above the horizontal, toward the
        /// target) is raised toward maxLaunchAngle when the shot would need more than maxSpeed;
        /// when no allowed angle reaches, the shot leaves at maxSpeed and falls short.
        /// </summary>
        public static Vector2 CalculateParabolicTrajectory(float desiredLaunchAngle, float maxLaunchAngle, Vector2 direction, float gravityScale, float maxSpeed)
        {
            float gravity = -Physics2D.gravity.y * gravityScale;
            float horizontalSign = direction.x < 0.0f ? -1.0f : 1.0f;
            float dx = Mathf.Abs(direction.x);
            float dy = direction.y;

            // Without gravity, or with the target straight above or below, the body flies along
            // the direction itself.
            if (gravity <= 0.0f || dx < Mathf.Epsilon)
            {
                if (gravity > 0.0f && dy > 0.0f)
                {
                    return new Vector2(0.0f, Mathf.Min(Mathf.Sqrt(2.0f * gravity * dy), maxSpeed));
                }
                return direction.normalized * maxSpeed;
            }

            float angle = desiredLaunchAngle;
            float speed = LaunchSpeed(angle, dx, dy, gravity);

            if (speed > maxSpeed)
            {
                // The needed speed falls as the angle rises up to the angle of least speed, so the
                // search stays below that angle and below the allowed maximum.
                float bestAngle = 45.0f + 0.5f * Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
                float upperAngle = Mathf.Max(desiredLaunchAngle, Mathf.Min(maxLaunchAngle, bestAngle));

                if (LaunchSpeed(upperAngle, dx, dy, gravity) <= maxSpeed)
                {
                    float lowerAngle = desiredLaunchAngle;
                    for (int i = 0; i < 24; i++)
                    {
                        float middleAngle = 0.5f * (lowerAngle + upperAngle);
                        if (LaunchSpeed(middleAngle, dx, dy, gravity) <= maxSpeed)
                        {
                            upperAngle = middleAngle;
                        }
                        else
                        {
                            lowerAngle = middleAngle;
                        }
                    }
                    angle = upperAngle;
                    speed = LaunchSpeed(angle, dx, dy, gravity);
                }
                else
                {
                    angle = upperAngle;
                    speed = maxSpeed;
                }
            }

            float radians = angle * Mathf.Deg2Rad;
            return new Vector2(horizontalSign * speed * Mathf.Cos(radians), speed * Mathf.Sin(radians));
        }

        /// <summary>
        /// Speed that carries a body launched at angle degrees over dx and up dy under gravity;
        /// infinity when that angle can't reach the point.
        /// </summary>
        private static float LaunchSpeed(float angle, float dx, float dy, float gravity)
        {
            float radians = angle * Mathf.Deg2Rad;
            float cos = Mathf.Cos(radians);
            float denominator = 2.0f * cos * cos * (dx * Mathf.Tan(radians) - dy);
            if (cos <= 0.0f || denominator <= 0.0f)
            {
                return float.PositiveInfinity;
            }
            return Mathf.Sqrt(gravity * dx * dx / denominator);
        }

        private static void DrawBox(Vector2 center, Vector2 size, float angle, Color color, float duration)
        {
            Quaternion rotation = Quaternion.Euler(0.0f, 0.0f, angle);
            Vector2 halfSize = size * 0.5f;
            Vector3 a = (Vector3)center + rotation * new Vector3(-halfSize.x, -halfSize.y, 0.0f);
            Vector3 b = (Vector3)center + rotation * new Vector3(halfSize.x, -halfSize.y, 0.0f);
            Vector3 c = (Vector3)center + rotation * new Vector3(halfSize.x, halfSize.y, 0.0f);
            Vector3 d = (Vector3)center + rotation * new Vector3(-halfSize.x, halfSize.y, 0.0f);
            Debug.DrawLine(a, b, color, duration);
            Debug.DrawLine(b, c, color, duration);
            Debug.DrawLine(c, d, color, duration);
            Debug.DrawLine(d, a, color, duration);
        }

        private static void DrawBoxCast(Vector2 origin, Vector2 size, float angle, Vector2 direction, float distance, Color color)
        {
            DrawBox(origin, size, angle, color, 0.0f);
            DrawBox(origin + direction.normalized * distance, size, angle, color, 0.0f);
        }
    }
}
