// Stand-in for UnityEngine's AnimationCurve (Unity is absent): keys joined by cubic Hermite segments, clamped outside the keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AnimationCurve
    {
        private readonly List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            SetKeys(keys);
        }

        // A copy of the keys, sorted by time; assigning replaces them all.
        public Keyframe[] keys
        {
            get { return m_Keys.ToArray(); }
            set { SetKeys(value); }
        }

        public int length
        {
            get { return m_Keys.Count; }
        }

        // Value at time: 0 with no keys, the first or last key's value outside the keys, otherwise a
        // cubic Hermite between the two surrounding keys using their out / in tangents (stepped when
        // either tangent is infinite).
        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0)
            {
                return 0f;
            }
            Keyframe first = m_Keys[0];
            Keyframe last = m_Keys[count - 1];
            if (count == 1 || time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }
            int index = 0;
            while (index < count - 2 && m_Keys[index + 1].time <= time)
            {
                index++;
            }
            Keyframe left = m_Keys[index];
            Keyframe right = m_Keys[index + 1];
            float dt = right.time - left.time;
            if (dt <= 0f)
            {
                return right.value;
            }
            if (float.IsInfinity(left.outTangent) || float.IsInfinity(right.inTangent))
            {
                return left.value;
            }
            float t = (time - left.time) / dt;
            float t2 = t * t;
            float t3 = t2 * t;
            float m0 = left.outTangent * dt;
            float m1 = right.inTangent * dt;
            return (2f * t3 - 3f * t2 + 1f) * left.value
                + (t3 - 2f * t2 + t) * m0
                + (-2f * t3 + 3f * t2) * right.value
                + (t3 - t2) * m1;
        }

        // Adds a key whose tangents are the smooth slope through its neighbours; returns its index,
        // or -1 when a key already exists at that time.
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value));
            if (index >= 0)
            {
                SmoothTangents(index);
            }
            return index;
        }

        // Returns the new key's index, or -1 when a key already exists at that time.
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < m_Keys.Count && m_Keys[index].time < key.time)
            {
                index++;
            }
            if (index < m_Keys.Count && m_Keys[index].time == key.time)
            {
                return -1;
            }
            m_Keys.Insert(index, key);
            return index;
        }

        // A straight line from (timeStart, valueStart) to (timeEnd, valueEnd); a single key when the times are equal.
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, tangent),
                new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        // An S-shaped curve with flat tangents at both ends; a single key when the times are equal.
        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd)
            {
                return new AnimationCurve(new Keyframe(timeStart, valueStart));
            }
            return new AnimationCurve(
                new Keyframe(timeStart, valueStart, 0f, 0f),
                new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        private void SetKeys(Keyframe[] keys)
        {
            m_Keys.Clear();
            if (keys == null)
            {
                return;
            }
            m_Keys.AddRange(keys);
            // Stable sort by time.
            Keyframe[] sorted = m_Keys.ToArray();
            int[] order = new int[sorted.Length];
            float[] times = new float[sorted.Length];
            for (int i = 0; i < sorted.Length; i++)
            {
                order[i] = i;
                times[i] = sorted[i].time;
            }
            Array.Sort(order, (a, b) =>
            {
                int byTime = times[a].CompareTo(times[b]);
                return byTime != 0 ? byTime : a.CompareTo(b);
            });
            m_Keys.Clear();
            for (int i = 0; i < order.Length; i++)
            {
                m_Keys.Add(sorted[order[i]]);
            }
        }

        // End keys take the slope towards their neighbour; inner keys the mean of the two slopes.
        private void SmoothTangents(int index)
        {
            int count = m_Keys.Count;
            if (count < 2)
            {
                return;
            }
            Keyframe key = m_Keys[index];
            float slope;
            if (index == 0)
            {
                slope = Slope(key, m_Keys[1]);
            }
            else if (index == count - 1)
            {
                slope = Slope(m_Keys[index - 1], key);
            }
            else
            {
                slope = 0.5f * Slope(m_Keys[index - 1], key) + 0.5f * Slope(key, m_Keys[index + 1]);
            }
            key.inTangent = slope;
            key.outTangent = slope;
            m_Keys[index] = key;
        }

        private static float Slope(Keyframe a, Keyframe b)
        {
            float dt = b.time - a.time;
            if (Math.Abs(dt) < 0.0001f)
            {
                return 0f;
            }
            return (b.value - a.value) / dt;
        }
    }
}
