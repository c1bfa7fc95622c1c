// Stand-in for Spine's AnimationState and TrackEntry (the Spine runtime is absent): tracks of timed entries with Start / End / Complete / Event callbacks.
using System;

namespace Spine
{
    public delegate void StartEndDelegate(AnimationState state, int trackIndex);

    public delegate void EventDelegate(AnimationState state, int trackIndex, Event e);

    public delegate void CompleteDelegate(AnimationState state, int trackIndex, int loopCount);

    /// <summary>
    /// Plays animations on tracks. Update advances the current entries' times; Apply poses the
    /// skeleton and fires, per track: Event for each event key crossed, Complete each time the
    /// entry reaches its end (every loop), then End and Start when a queued entry takes over, or
    /// End when a non-looping entry with nothing queued has finished and its track is cleared.
    /// While End runs, GetCurrent still returns the ending entry; while Start runs, the new one.
    /// </summary>
    public class AnimationState
    {
        // Bounds the entries that can follow one another on one track in a single Apply.
        private const int MAX_SWITCHES_PER_APPLY = 100;

        private readonly SkeletonData m_data;
        private readonly ExposedList<TrackEntry> m_tracks = new ExposedList<TrackEntry>();

        public event StartEndDelegate Start;
        public event StartEndDelegate End;
        public event CompleteDelegate Complete;
        public event EventDelegate Event;

        public AnimationState(SkeletonData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            m_data = data;
        }

        /// <summary>The entry playing on the track, or null.</summary>
        public TrackEntry GetCurrent(int trackIndex)
        {
            return trackIndex >= 0 && trackIndex < m_tracks.Count ? m_tracks.Items[trackIndex] : null;
        }

        /// <summary>Ends the track's entry (End fires) and drops what was queued after it.</summary>
        public void ClearTrack(int trackIndex)
        {
            TrackEntry current = GetCurrent(trackIndex);
            if (current == null)
            {
                return;
            }
            current.next = null;
            FireEnd(current);
            if (m_tracks.Items[trackIndex] == current)
            {
                m_tracks.Items[trackIndex] = null;
            }
        }

        public TrackEntry SetAnimation(int trackIndex, string animationName, bool loop)
        {
            return SetAnimation(trackIndex, FindAnimation(animationName), loop);
        }

        /// <summary>Replaces the track's entry at once (End for the old one, Start for the new one); queued entries are dropped.</summary>
        public TrackEntry SetAnimation(int trackIndex, Animation animation, bool loop)
        {
            if (animation == null)
            {
                throw new ArgumentNullException("animation");
            }
            TrackEntry current = GetCurrent(trackIndex);
            if (current != null)
            {
                current.next = null;
            }
            TrackEntry entry = new TrackEntry(trackIndex, animation, loop);
            SetCurrent(trackIndex, entry);
            return entry;
        }

        /// <summary>
        /// Queues the animation after the last entry of the track, starting when that entry's time
        /// reaches delay; a delay of zero or less counts from that entry's end. On an empty track it
        /// starts at once.
        /// </summary>
        public TrackEntry AddAnimation(int trackIndex, string animationName, bool loop, float delay)
        {
            TrackEntry entry = new TrackEntry(trackIndex, FindAnimation(animationName), loop);
            TrackEntry last = GetCurrent(trackIndex);
            if (last == null)
            {
                SetCurrent(trackIndex, entry);
                return entry;
            }
            while (last.next != null)
            {
                last = last.next;
            }
            if (delay <= 0.0f)
            {
                delay += last.endTime;
            }
            entry.delay = delay;
            last.next = entry;
            return entry;
        }

        /// <summary>Advances every current entry by delta seconds times the entry's time scale.</summary>
        public void Update(float delta)
        {
            for (int i = 0; i < m_tracks.Count; i++)
            {
                TrackEntry current = m_tracks.Items[i];
                if (current != null)
                {
                    current.time += delta * current.timeScale;
                }
            }
        }

        /// <summary>Poses the skeleton from every track and fires the callbacks the new times call for.</summary>
        public void Apply(Skeleton skeleton)
        {
            for (int i = 0; i < m_tracks.Count; i++)
            {
                for (int step = 0; step < MAX_SWITCHES_PER_APPLY; step++)
                {
                    TrackEntry current = m_tracks.Items[i];
                    if (current == null || !ApplyEntry(skeleton, i, current))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>Applies one entry; true when another entry took the track and is to be applied too.</summary>
        private bool ApplyEntry(Skeleton skeleton, int index, TrackEntry entry)
        {
            entry.previous = null;
            float lastTime = entry.lastTime;
            float time = entry.time;
            float endTime = entry.endTime;
            if (!entry.loop && lastTime > time)
            {
                // Seeking back in a one-shot animation crosses no keys.
                lastTime = time;
            }
            // Recorded first, so that an Update from inside a callback does not fire the same keys again.
            entry.lastTime = time;

            ExposedList<Spine.Event> fired = new ExposedList<Spine.Event>();
            entry.animation.Apply(skeleton, lastTime, time, entry.loop, fired, 1.0f, false, false);
            foreach (Spine.Event e in fired)
            {
                EventDelegate onEvent = Event;
                if (onEvent != null)
                {
                    onEvent(this, index, e);
                }
                if (m_tracks.Items[index] != entry)
                {
                    return true;
                }
            }

            bool complete;
            if (entry.loop && endTime > 0.0f)
            {
                int loops = (int)(time / endTime);
                complete = loops > (lastTime < 0.0f ? 0 : (int)(lastTime / endTime));
                if (complete)
                {
                    entry.loopCount = loops;
                }
            }
            else if (entry.loop)
            {
                complete = time > lastTime;
                if (complete)
                {
                    entry.loopCount++;
                }
            }
            else
            {
                complete = lastTime < endTime && time >= endTime;
                if (complete)
                {
                    entry.loopCount = 1;
                }
            }
            if (complete)
            {
                CompleteDelegate onComplete = Complete;
                if (onComplete != null)
                {
                    onComplete(this, index, entry.loopCount);
                }
                if (m_tracks.Items[index] != entry)
                {
                    return true;
                }
            }

            TrackEntry next = entry.next;
            if (next != null)
            {
                if (time < next.delay)
                {
                    return false;
                }
                // The queued entry starts with the time the current one ran past its start.
                next.time = time - next.delay;
                entry.next = null;
                SetCurrent(index, next);
                return true;
            }
            if (!entry.loop && time >= endTime)
            {
                ClearTrack(index);
            }
            return false;
        }

        private void SetCurrent(int index, TrackEntry entry)
        {
            while (m_tracks.Count <= index)
            {
                m_tracks.Add(null);
            }
            TrackEntry old = m_tracks.Items[index];
            if (old != null)
            {
                FireEnd(old);
            }
            m_tracks.Items[index] = entry;
            entry.previous = old;
            StartEndDelegate onStart = Start;
            if (onStart != null)
            {
                onStart(this, index);
            }
        }

        private void FireEnd(TrackEntry entry)
        {
            if (entry.ended)
            {
                return;
            }
            entry.ended = true;
            StartEndDelegate onEnd = End;
            if (onEnd != null)
            {
                onEnd(this, entry.trackIndex);
            }
        }

        private Animation FindAnimation(string animationName)
        {
            Animation animation = m_data.FindAnimation(animationName);
            if (animation == null)
            {
                throw new ArgumentException("Animation not found: " + animationName, "animationName");
            }
            return animation;
        }
    }

    /// <summary>One animation playing (or queued) on a track.</summary>
    public class TrackEntry
    {
        internal readonly int trackIndex;
        internal readonly Animation animation;
        internal readonly bool loop;
        internal float delay;
        internal float time;
        internal float lastTime = -1.0f;
        internal float endTime;
        internal float timeScale = 1.0f;
        internal TrackEntry next;
        internal TrackEntry previous;
        internal int loopCount;
        internal bool ended;

        internal TrackEntry(int trackIndex, Animation animation, bool loop)
        {
            this.trackIndex = trackIndex;
            this.animation = animation;
            this.loop = loop;
            endTime = animation.duration;
        }

        public Animation Animation { get { return animation; } }

        /// <summary>Seconds since the entry started (its own time scale applied).</summary>
        public float Time { get { return time; } set { time = value; } }

        /// <summary>The time at which the entry completes; the animation's duration unless set.</summary>
        public float EndTime { get { return endTime; } set { endTime = value; } }

        public override string ToString()
        {
            return animation.name;
        }
    }
}
