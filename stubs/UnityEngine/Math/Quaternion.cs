// Stand-in for UnityEngine's Quaternion (Unity is absent): rotations with Unity's conventions (degrees, Euler order Z, X, Y).
using System;
using System.Globalization;

namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's Quaternion, this stub has no indexer, no normalized property, no public
    /// Normalize, and no ToAngleAxis, SetFromToRotation, SetLookRotation, LerpUnclamped or public
    /// SlerpUnclamped.
    /// </summary>
    public struct Quaternion : IEquatable<Quaternion>
    {
        public const float kEpsilon = 0.000001f;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public void Set(float newX, float newY, float newZ, float newW)
        {
            x = newX;
            y = newY;
            z = newZ;
            w = newW;
        }

        // Euler angles in degrees, as Euler() takes them; each in [0, 360), except that values within
        // 0.0001 rad below 0 stay slightly negative instead of wrapping to just under 360, as in Unity.
        public Vector3 eulerAngles
        {
            get { return ToEulerDegrees(this); }
            set { this = Euler(value.x, value.y, value.z); }
        }

        // Rotates z degrees around the z axis, then x degrees around the x axis, then y degrees around the y axis.
        public static Quaternion Euler(float x, float y, float z)
        {
            double hx = x * Math.PI / 360.0;
            double hy = y * Math.PI / 360.0;
            double hz = z * Math.PI / 360.0;
            double sx = Math.Sin(hx), cx = Math.Cos(hx);
            double sy = Math.Sin(hy), cy = Math.Cos(hy);
            double sz = Math.Sin(hz), cz = Math.Cos(hz);
            // Product qy * qx * qz written out.
            return new Quaternion(
                (float)(cy * sx * cz + sy * cx * sz),
                (float)(sy * cx * cz - cy * sx * sz),
                (float)(cy * cx * sz - sy * sx * cz),
                (float)(cy * cx * cz + sy * sx * sz));
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        // Rotation of angle degrees around axis; identity when the axis is (nearly) zero.
        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            double mag = Math.Sqrt((double)axis.x * axis.x + (double)axis.y * axis.y + (double)axis.z * axis.z);
            if (mag < 0.000001)
            {
                return identity;
            }
            double half = angle * Math.PI / 360.0;
            double s = Math.Sin(half) / mag;
            return new Quaternion((float)(axis.x * s), (float)(axis.y * s), (float)(axis.z * s), (float)Math.Cos(half));
        }

        // Shortest rotation turning fromDirection onto toDirection.
        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            double[] f = UnitOrNull(fromDirection);
            double[] t = UnitOrNull(toDirection);
            if (f == null || t == null)
            {
                return identity;
            }
            double e = f[0] * t[0] + f[1] * t[1] + f[2] * t[2];
            double[,] m = new double[3, 3];
            if (Math.Abs(e) > 1.0 - 0.000001)
            {
                // Nearly parallel or opposite: two reflections through a coordinate axis far from f.
                double[] p = new double[3];
                double ax = Math.Abs(f[0]), ay = Math.Abs(f[1]), az = Math.Abs(f[2]);
                if (ax < ay && ax < az)
                {
                    p[0] = 1.0;
                }
                else if (ay < az)
                {
                    p[1] = 1.0;
                }
                else
                {
                    p[2] = 1.0;
                }
                double[] u = { p[0] - f[0], p[1] - f[1], p[2] - f[2] };
                double[] v = { p[0] - t[0], p[1] - t[1], p[2] - t[2] };
                double c1 = 2.0 / (u[0] * u[0] + u[1] * u[1] + u[2] * u[2]);
                double c2 = 2.0 / (v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
                double c3 = c1 * c2 * (u[0] * v[0] + u[1] * v[1] + u[2] * v[2]);
                for (int i = 0; i < 3; i++)
                {
                    for (int j = 0; j < 3; j++)
                    {
                        m[i, j] = -c1 * u[i] * u[j] - c2 * v[i] * v[j] + c3 * v[i] * u[j];
                    }
                    m[i, i] += 1.0;
                }
            }
            else
            {
                double vx = f[1] * t[2] - f[2] * t[1];
                double vy = f[2] * t[0] - f[0] * t[2];
                double vz = f[0] * t[1] - f[1] * t[0];
                double h = 1.0 / (1.0 + e);
                m[0, 0] = e + h * vx * vx;
                m[0, 1] = h * vx * vy - vz;
                m[0, 2] = h * vx * vz + vy;
                m[1, 0] = h * vx * vy + vz;
                m[1, 1] = e + h * vy * vy;
                m[1, 2] = h * vy * vz - vx;
                m[2, 0] = h * vx * vz - vy;
                m[2, 1] = h * vy * vz + vx;
                m[2, 2] = e + h * vz * vz;
            }
            return FromMatrix(m);
        }

        public static Quaternion LookRotation(Vector3 forward)
        {
            return LookRotation(forward, Vector3.up);
        }

        // Rotation whose z axis points along forward and whose y axis is as close to upwards as possible.
        // Identity for a zero forward; when upwards is parallel to forward, the shortest turn from the z axis.
        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            double[] zAxis = UnitOrNull(forward);
            // A zero forward gives identity without any message here, whereas Unity also logs a
            // message saying the viewing vector is zero.
            if (zAxis == null)
            {
                return identity;
            }
            double[] xAxis = UnitOrNull(new double[]
            {
                upwards.y * zAxis[2] - upwards.z * zAxis[1],
                upwards.z * zAxis[0] - upwards.x * zAxis[2],
                upwards.x * zAxis[1] - upwards.y * zAxis[0]
            });
            if (xAxis == null)
            {
                return FromToRotation(Vector3.forward, forward);
            }
            double[] yAxis =
            {
                zAxis[1] * xAxis[2] - zAxis[2] * xAxis[1],
                zAxis[2] * xAxis[0] - zAxis[0] * xAxis[2],
                zAxis[0] * xAxis[1] - zAxis[1] * xAxis[0]
            };
            double[,] m = new double[3, 3];
            for (int i = 0; i < 3; i++)
            {
                m[i, 0] = xAxis[i];
                m[i, 1] = yAxis[i];
                m[i, 2] = zAxis[i];
            }
            return FromMatrix(m);
        }

        // The conjugate, which undoes a unit rotation.
        public static Quaternion Inverse(Quaternion rotation)
        {
            return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w);
        }

        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        // Angle in degrees between two rotations, in [0, 180].
        public static float Angle(Quaternion a, Quaternion b)
        {
            float dot = Math.Min(Math.Abs(Dot(a, b)), 1f);
            if (dot > 1f - kEpsilon)
            {
                return 0f;
            }
            return (float)(Math.Acos(dot) * 2.0 * 180.0 / Math.PI);
        }

        // Normalised linear blend, the short way round; t is clamped to [0, 1].
        public static Quaternion Lerp(Quaternion a, Quaternion b, float t)
        {
            t = Mathf.Clamp01(t);
            float sign = Dot(a, b) < 0f ? -1f : 1f;
            float s = 1f - t;
            return Normalized(new Quaternion(
                s * a.x + sign * t * b.x,
                s * a.y + sign * t * b.y,
                s * a.z + sign * t * b.z,
                s * a.w + sign * t * b.w));
        }

        // Spherical blend, the short way round; t is clamped to [0, 1].
        public static Quaternion Slerp(Quaternion a, Quaternion b, float t)
        {
            return SlerpUnclamped(a, b, Mathf.Clamp01(t));
        }

        // Turns from towards to by at most maxDegreesDelta degrees.
        public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta)
        {
            float angle = Angle(from, to);
            if (angle == 0f)
            {
                return to;
            }
            return SlerpUnclamped(from, to, Math.Min(1f, maxDegreesDelta / angle));
        }

        // Applies rhs first, then lhs.
        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float x2 = rotation.x * 2f;
            float y2 = rotation.y * 2f;
            float z2 = rotation.z * 2f;
            float xx = rotation.x * x2;
            float yy = rotation.y * y2;
            float zz = rotation.z * z2;
            float xy = rotation.x * y2;
            float xz = rotation.x * z2;
            float yz = rotation.y * z2;
            float wx = rotation.w * x2;
            float wy = rotation.w * y2;
            float wz = rotation.w * z2;
            return new Vector3(
                (1f - (yy + zz)) * point.x + (xy - wz) * point.y + (xz + wy) * point.z,
                (xy + wz) * point.x + (1f - (xx + zz)) * point.y + (yz - wx) * point.z,
                (xz - wy) * point.x + (yz + wx) * point.y + (1f - (xx + yy)) * point.z);
        }

        // Approximate, as in Unity: true when the dot product exceeds 1 - kEpsilon (so q and -q differ).
        public static bool operator ==(Quaternion lhs, Quaternion rhs)
        {
            return Dot(lhs, rhs) > 1f - kEpsilon;
        }

        public static bool operator !=(Quaternion lhs, Quaternion rhs)
        {
            return !(lhs == rhs);
        }

        // Exact comparison, as in Unity.
        public bool Equals(Quaternion other)
        {
            return x == other.x && y == other.y && z == other.z && w == other.w;
        }

        public override bool Equals(object other)
        {
            return other is Quaternion && Equals((Quaternion)other);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1);
        }

        public override string ToString()
        {
            CultureInfo c = CultureInfo.InvariantCulture;
            return "(" + x.ToString("F5", c) + ", " + y.ToString("F5", c) + ", " + z.ToString("F5", c) + ", " + w.ToString("F5", c) + ")";
        }

        /// <summary>
        /// Private in this stub, whereas Unity's Quaternion.SlerpUnclamped is public.
        /// </summary>
        private static Quaternion SlerpUnclamped(Quaternion a, Quaternion b, float t)
        {
            double dot = (double)a.x * b.x + (double)a.y * b.y + (double)a.z * b.z + (double)a.w * b.w;
            double sign = 1.0;
            if (dot < 0.0)
            {
                dot = -dot;
                sign = -1.0;
            }
            double wa;
            double wb;
            if (dot > 0.9995)
            {
                wa = 1.0 - t;
                wb = t;
            }
            else
            {
                double theta = Math.Acos(Math.Min(dot, 1.0));
                double sinTheta = Math.Sin(theta);
                wa = Math.Sin((1.0 - t) * theta) / sinTheta;
                wb = Math.Sin(t * theta) / sinTheta;
            }
            wb *= sign;
            return Normalized(new Quaternion(
                (float)(wa * a.x + wb * b.x),
                (float)(wa * a.y + wb * b.y),
                (float)(wa * a.z + wb * b.z),
                (float)(wa * a.w + wb * b.w)));
        }

        /// <summary>
        /// Private in this stub, whereas Unity offers it as the public Quaternion.Normalize; Unity
        /// falls back to identity when the magnitude is below Mathf.Epsilon, while this stub's
        /// cut-off is 1e-15.
        /// </summary>
        private static Quaternion Normalized(Quaternion q)
        {
            double mag = Math.Sqrt((double)q.x * q.x + (double)q.y * q.y + (double)q.z * q.z + (double)q.w * q.w);
            if (mag < 1e-15)
            {
                return identity;
            }
            return new Quaternion((float)(q.x / mag), (float)(q.y / mag), (float)(q.z / mag), (float)(q.w / mag));
        }

        private static double[] UnitOrNull(Vector3 v)
        {
            return UnitOrNull(new double[] { v.x, v.y, v.z });
        }

        private static double[] UnitOrNull(double[] v)
        {
            double mag = Math.Sqrt(v[0] * v[0] + v[1] * v[1] + v[2] * v[2]);
            if (mag < 0.00001)
            {
                return null;
            }
            return new double[] { v[0] / mag, v[1] / mag, v[2] / mag };
        }

        // Rotation matrix (row, column) to quaternion; the sign follows the usual trace / largest-diagonal method.
        private static Quaternion FromMatrix(double[,] m)
        {
            double trace = m[0, 0] + m[1, 1] + m[2, 2];
            double[] q = new double[4];
            if (trace > 0.0)
            {
                double root = Math.Sqrt(trace + 1.0);
                q[3] = 0.5 * root;
                root = 0.5 / root;
                q[0] = (m[2, 1] - m[1, 2]) * root;
                q[1] = (m[0, 2] - m[2, 0]) * root;
                q[2] = (m[1, 0] - m[0, 1]) * root;
            }
            else
            {
                int i = 0;
                if (m[1, 1] > m[0, 0])
                {
                    i = 1;
                }
                if (m[2, 2] > m[i, i])
                {
                    i = 2;
                }
                int j = (i + 1) % 3;
                int k = (j + 1) % 3;
                double root = Math.Sqrt(m[i, i] - m[j, j] - m[k, k] + 1.0);
                q[i] = 0.5 * root;
                root = 0.5 / root;
                q[3] = (m[k, j] - m[j, k]) * root;
                q[j] = (m[j, i] + m[i, j]) * root;
                q[k] = (m[k, i] + m[i, k]) * root;
            }
            return Normalized(new Quaternion((float)q[0], (float)q[1], (float)q[2], (float)q[3]));
        }

        private static Vector3 ToEulerDegrees(Quaternion rotation)
        {
            double qx = rotation.x, qy = rotation.y, qz = rotation.z, qw = rotation.w;
            double mag = Math.Sqrt(qx * qx + qy * qy + qz * qz + qw * qw);
            if (mag < 1e-15)
            {
                return new Vector3(0f, 0f, 0f);
            }
            qx /= mag;
            qy /= mag;
            qz /= mag;
            qw /= mag;
            // Matrix entries needed for R = Ry * Rx * Rz.
            double m00 = 1.0 - 2.0 * (qy * qy + qz * qz);
            double m02 = 2.0 * (qx * qz + qw * qy);
            double m10 = 2.0 * (qx * qy + qw * qz);
            double m11 = 1.0 - 2.0 * (qx * qx + qz * qz);
            double m12 = 2.0 * (qy * qz - qw * qx);
            double m20 = 2.0 * (qx * qz - qw * qy);
            double m22 = 1.0 - 2.0 * (qx * qx + qy * qy);
            double ex;
            double ey;
            double ez;
            // The general split is exact in double precision; only at (float-noise distance from) a
            // straight up or down view are y and z no longer separable.
            if (Math.Abs(m12) < 1.0 - 1e-9)
            {
                ex = Math.Asin(-m12);
                ey = Math.Atan2(m02, m22);
                ez = Math.Atan2(m10, m11);
            }
            else
            {
                // Looking straight up or down: y and z turn about the same axis, so z is taken as 0.
                ex = m12 < 0.0 ? Math.PI / 2.0 : -Math.PI / 2.0;
                ey = Math.Atan2(-m20, m00);
                ez = 0.0;
            }
            double toDeg = 180.0 / Math.PI;
            return new Vector3(MakePositive((float)(ex * toDeg)), MakePositive((float)(ey * toDeg)), MakePositive((float)(ez * toDeg)));
        }

        private static float MakePositive(float degrees)
        {
            float negativeFlip = -0.0001f * Mathf.Rad2Deg;
            float positiveFlip = 360f + negativeFlip;
            if (degrees < negativeFlip)
            {
                degrees += 360f;
            }
            else if (degrees > positiveFlip)
            {
                degrees -= 360f;
            }
            // Adding zero turns -0 into 0.
            return degrees + 0f;
        }
    }
}
