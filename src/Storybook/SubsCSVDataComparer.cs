/*
 * Orders subtitle entries by StartMs alone, ascending, so equal start times compare as equal;
 * Subtitle's binary search uses this ordering.
 */
using System.Collections;
using System.Collections.Generic;

namespace Storybook
{
    public class SubsCSVDataComparer : IComparer<SubsCSVData>
    {
        public int Compare(SubsCSVData x, SubsCSVData y)
        {
            if (x.StartMs < y.StartMs)
            {
                return -1;
            }

            if (x.StartMs > y.StartMs)
            {
                return 1;
            }

            return 0;
        }
    }
}
