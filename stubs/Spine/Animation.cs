// Stand-in for Spine's Animation, CurveTimeline and EventTimeline (the Spine runtime is absent): named, timed keys the host fills in.
using System;

namespace Spine
{
    public class Animation
    {
        internal string name;
        internal ExposedList<Timeline> timelines;
        internal float duration;

        public Animation(string name, ExposedList<Timeline> timelines, float duration)
        {
            if (name == null)
            {
                throw new ArgumentNullException("name");
            }
            this.name = name;
            this.timelines = timelines ?? new ExposedList<Timeline>();
            this.duration = duration;
        }

        public string Name { get { return name; } }

        /// <summary>Length in seconds.</summary>
        public float Duration { get { return duration; } }

        /// <summary>Poses the skeleton at time and collects the events keyed in (lastTime, time] into events (when not null).</summary>
        public void Apply(Skeleton skeleton, float lastTime, float time, bool loop, ExposedList<Event> events, bool setupPose, bool mixingOut)
        {
            Apply(skeleton, lastTime, time, loop, events, 1.0f, setupPose, mixingOut);
        }

        internal void Apply(Skeleton skeleton, float lastTime, float time, bool loop, ExposedList<Event> events, float alpha, bool setupPose, bool mixingOut)
        {
            if (skeleton == null)
            {
                throw new ArgumentNullException("skeleton");
            }
            if (loop && duration > 0)
            {
                time %= duration;
                if (lastTime > 0)
                {
                    lastTime %= duration;
                }
            }
            foreach (Timeline timeline in timelines)
            {
                timeline.Apply(skeleton, lastTime, time, events, alpha, setupPose, mixingOut);
            }
        }

        /// <summary>Index (a multiple of step) of the first key whose time is after target; the last key when none is.</summary>
        internal static int binarySearch(float[] values, float target, int step)
        {
            int low = 0;
            int high = values.Length / step - 1;
            while (low < high)
            {
                int middle = (low + high) / 2;
                if (values[middle * step] > target)
                {
                    high = middle;
                }
                else
                {
                    low = middle + 1;
                }
            }
            return low * step;
        }

        public override string ToString()
        {
            return name;
        }
    }

    /// <summary>A timeline whose keys are eased: linear (the default), stepped, or a Bezier curve per key.</summary>
    public abstract class CurveTimeline : Timeline
    {
        private const int LINEAR = 0;
        private const int STEPPED = 1;
        private const int BEZIER = 2;

        private readonly int[] m_types;
        private readonly float[] m_bezier;

        protected CurveTimeline(int frameCount)
        {
            if (frameCount <= 0)
            {
                throw new ArgumentException("frameCount must be > 0: " + frameCount, "frameCount");
            }
            m_types = new int[frameCount - 1];
            m_bezier = new float[(frameCount - 1) * 4];
        }

        /// <summary>From this key to the next the value holds, then jumps.</summary>
        public void SetStepped(int frameIndex)
        {
            m_types[frameIndex] = STEPPED;
        }

        /// <summary>From this key to the next the value follows the Bezier curve (0,0) (cx1,cy1) (cx2,cy2) (1,1).</summary>
        public void SetCurve(int frameIndex, float cx1, float cy1, float cx2, float cy2)
        {
            m_types[frameIndex] = BEZIER;
            m_bezier[frameIndex * 4] = cx1;
            m_bezier[frameIndex * 4 + 1] = cy1;
            m_bezier[frameIndex * 4 + 2] = cx2;
            m_bezier[frameIndex * 4 + 3] = cy2;
        }

        /// <summary>The eased fraction between key frameIndex and the next, for the linear fraction percent.</summary>
        public float GetCurvePercent(int frameIndex, float percent)
        {
            percent = Math.Max(0.0f, Math.Min(1.0f, percent));
            if (frameIndex < 0 || frameIndex >= m_types.Length)
            {
                return percent;
            }
            switch (m_types[frameIndex])
            {
                case STEPPED:
                    return 0.0f;
                case BEZIER:
                    return Bezier(frameIndex, percent);
                default:
                    return percent;
            }
        }

        private float Bezier(int frameIndex, float x)
        {
            float cx1 = m_bezier[frameIndex * 4];
            float cy1 = m_bezier[frameIndex * 4 + 1];
            float cx2 = m_bezier[frameIndex * 4 + 2];
            float cy2 = m_bezier[frameIndex * 4 + 3];
            // x(t) rises from 0 to 1 for control x in [0, 1]; find t by bisection, then give y(t).
            float low = 0.0f;
            float high = 1.0f;
            float t = x;
            for (int i = 0; i < 30; i++)
            {
                t = (low + high) * 0.5f;
                if (Cubic(cx1, cx2, t) < x)
                {
                    low = t;
                }
                else
                {
                    high = t;
                }
            }
            return Cubic(cy1, cy2, t);
        }

        private static float Cubic(float p1, float p2, float t)
        {
            float u = 1.0f - t;
            return 3.0f * u * u * t * p1 + 3.0f * u * t * t * p2 + t * t * t;
        }

        public abstract void Apply(Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha, bool setupPose = false, bool mixingOut = false);
    }

    /// <summary>Event keys, in time order; applying collects those keyed in (lastTime, time].</summary>
    public class EventTimeline : Timeline
    {
        private readonly float[] m_frames;
        private readonly Event[] m_events;

        public EventTimeline(int frameCount)
        {
            m_frames = new float[frameCount];
            m_events = new Event[frameCount];
        }

        /// <summary>Sets the key at frameIndex to the event, at the event's time.</summary>
        public void SetFrame(int frameIndex, Event e)
        {
            m_frames[frameIndex] = e.Time;
            m_events[frameIndex] = e;
        }

        public void Apply(Skeleton skeleton, float lastTime, float time, ExposedList<Event> firedEvents, float alpha, bool setupPose = false, bool mixingOut = false)
        {
            if (firedEvents == null)
            {
                return;
            }
            if (lastTime > time)
            {
                // A loop wrapped: the rest of the last lap, then the new lap from its start.
                Apply(skeleton, lastTime, float.MaxValue, firedEvents, alpha, setupPose, mixingOut);
                lastTime = -1.0f;
            }
            for (int i = 0; i < m_frames.Length; i++)
            {
                if (m_events[i] != null && m_frames[i] > lastTime && m_frames[i] <= time)
                {
                    firedEvents.Add(m_events[i]);
                }
            }
        }
    }
}
