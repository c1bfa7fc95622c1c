using System;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// One subtitle row. Times are kept both as a Vector3 of (minutes, seconds, milliseconds) and
    /// as milliseconds; Init and the two setters keep them in step.
    /// </summary>
    [Serializable]
    public class SubsCSVData
    {
        [Tooltip("Id of the subtitle to show")]
        public ObjectId SubId = null;

        [Tooltip("Start time (0:00.000) of the subtitle")]
        public Vector3 Start = Vector3.zero;

        [Tooltip("Duration time (0:00.000) of the subtitle")]
        public Vector3 Duration = Vector3.zero;

        [Tooltip("Not used")]
        public string Time_Format = null;

        [Tooltip("Not used")]
        public string Type = null;

        [Tooltip("Not used")]
        public string Description = null;


        private long m_startMs = 0;
        /// <summary>
        /// Time of start in milliseconds
        /// </summary>
        public long StartMs
        {
            get { return m_startMs; }
            set
            {
                // Fill the start vector3
                m_startMs = value;
                MsToVector3(m_startMs, ref Start);
            }
        }

        private long m_durationMs = 0;
        /// <summary>
        /// Time of duration in milliseconds
        /// </summary>
        public long DurationMs
        {
            get { return m_durationMs; }
            set
            {
                // Fill the duration vector3
                m_durationMs = value;
                MsToVector3(m_durationMs, ref Duration);
            }
        }

        /// <summary>
        /// Use this function only at the end of constructing this data
        /// </summary>
        public void Init()
        {
            // We have to fill the start and duration from the value of the vector3 or vice-versa
            m_startMs = Vector3ToMs(Start);
            m_durationMs = Vector3ToMs(Duration);
        }

        private long Vector3ToMs(Vector3 time)
        {
            // For example, (1, 2, 500) gives 60000 + 2000 + 500 = 62500 ms. Any fraction of a
            // millisecond is truncated.
            return (long)(60000 * time.x + 1000 * time.y + time.z);
        }

        private void MsToVector3(long time, ref Vector3 outVector3)
        {
            // For example, 62500 ms gives 62 s with 500 ms left over, then 1 min and 2 s, which is
            // (1, 2, 500).
            long totalSeconds = time / 1000;
            long actualMs = time - totalSeconds * 1000;
            long actualMins = totalSeconds / 60;
            long actualSecs = totalSeconds - actualMins * 60;
            outVector3.Set(actualMins, actualSecs, actualMs);
        }
    }
}
