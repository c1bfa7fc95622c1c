// Stand-in for UnityEngine's Random (Unity is absent): Unity's API and ranges, backed by System.Random.
using System;

namespace UnityEngine
{
    public static class Random
    {
        private static int s_Seed = Environment.TickCount;
        private static System.Random s_Generator = new System.Random(s_Seed);

        // Setting it restarts the sequence, as InitState does.
        public static int seed
        {
            get { return s_Seed; }
            set { InitState(value); }
        }

        public static void InitState(int seed)
        {
            s_Seed = seed;
            s_Generator = new System.Random(seed);
        }

        // In [0, 1], both ends included.
        public static float value
        {
            get { return (float)NextInclusive(); }
        }

        // In [min, max], both ends included; with min greater than max the roles swap.
        public static float Range(float minInclusive, float maxInclusive)
        {
            double t = NextInclusive();
            return (float)(minInclusive + (maxInclusive - (double)minInclusive) * t);
        }

        // In [min, max): max is excluded; min when they are equal; with min greater than max the
        // result is in (max, min].
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (minInclusive < maxExclusive)
            {
                return (int)(minInclusive + s_Generator.NextInt64(0, (long)maxExclusive - minInclusive));
            }
            if (minInclusive > maxExclusive)
            {
                return (int)(minInclusive - s_Generator.NextInt64(0, (long)minInclusive - maxExclusive));
            }
            return minInclusive;
        }

        // A uniformly spread point inside the circle of radius 1.
        public static Vector2 insideUnitCircle
        {
            get
            {
                double angle = s_Generator.NextDouble() * 2.0 * Math.PI;
                double radius = Math.Sqrt(NextInclusive());
                return new Vector2((float)(radius * Math.Cos(angle)), (float)(radius * Math.Sin(angle)));
            }
        }

        // A uniformly spread point on the sphere of radius 1.
        public static Vector3 onUnitSphere
        {
            get
            {
                double z = NextInclusive() * 2.0 - 1.0;
                double angle = s_Generator.NextDouble() * 2.0 * Math.PI;
                double r = Math.Sqrt(Math.Max(0.0, 1.0 - z * z));
                return new Vector3((float)(r * Math.Cos(angle)), (float)(r * Math.Sin(angle)), (float)z);
            }
        }

        private static double NextInclusive()
        {
            return s_Generator.Next() / (double)(int.MaxValue - 1);
        }
    }
}
