using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Expects the list sorted by start time. SeekAt must run before GetNext, because m_actualSub
    /// starts null.
    /// </summary>
    public class Subtitle: MonoBehaviour
    {
        /// <summary>Content of the CSV file parsed</summary>
        [SerializeField] private List<SubsCSVData> m_subsCSVDataList = null;

        /// <summary>
        /// Reused search probe. Only its StartMs is read by the comparer.
        /// </summary>
        SubsCSVData m_seekSub = new SubsCSVData();
        SubsCSVDataComparer m_csvComparer = new SubsCSVDataComparer();

        bool m_initialized = false;

        SubsCSVData m_actualSub = null;
        int m_actualSubIndex = 0;

        public string GetNext(float timeSec)
        {
            long ms = (long)(timeSec * 1000);

            // The timeSec is > the end of the last subtitle
            // Need to setup the next one
            if (ms > (m_actualSub.StartMs + m_actualSub.DurationMs))
            {
                // Skips every subtitle that has already ended. When the list runs out, m_actualSub
                // stays on the last entry.
                do
                {
                    m_actualSubIndex++;
                    if (m_actualSubIndex < m_subsCSVDataList.Count)
                    {
                        m_actualSub = m_subsCSVDataList[m_actualSubIndex];
                    }
                    else
                    {
                        break;
                    }

                // Go further until we find the good subtitle
                // In case we have more ms than the next subtitle, we want
                // the last subtitle => the latest
                } while (m_actualSub.StartMs + m_actualSub.DurationMs < ms);
            }

            // Both bounds are inclusive. Between subtitles or after the last one, this returns an
            // empty string.
            if (ms >= m_actualSub.StartMs && ms <= (m_actualSub.StartMs + m_actualSub.DurationMs))
            {
                string localizedText = LocalizationSystem.Instance.GetLocalizedString(m_actualSub.SubId);
                return localizedText;
            }
            return string.Empty;

        }

        /// <summary>
        /// Use this function when using slider to jump at given time in the cinematic
        /// </summary>
        /// <param name="timeSec">The new time of the cinematic</param>
        public void SeekAt(float timeSec)
        {
            if (!m_initialized)
            {
                // Runs once, on the first seek, so the inspector's Vector3 times are converted
                // before any search.
                InitSubData();
                m_initialized = true;
            }
            m_seekSub.StartMs = (long)(timeSec * 1000);

            // Need to find index of the subtitle that is displayed by this time
            int index = m_subsCSVDataList.BinarySearch(m_seekSub, m_csvComparer);
            if (index >= 0)
            {
                m_actualSubIndex = index;
            }
            else
            {
                // Special value returned
                int newIndex = ~index;
                // The complement is the first entry that starts later than the seek time, so step
                // back one. With starts at 0, 5000 and 9000 ms, seeking 6000 gives 2, so index 1.
                // Before the first start this clamps to 0.
                m_actualSubIndex = newIndex <= 0 ? 0 : newIndex - 1;
            }

            m_actualSub = m_subsCSVDataList[m_actualSubIndex];
        }

        /// <summary>
        /// Convert time from each entry
        /// </summary>
        private void InitSubData()
        {
            for (int i = 0; i < m_subsCSVDataList.Count; i++)
            {
                m_subsCSVDataList[i].Init();
            }
        }
    }
}
