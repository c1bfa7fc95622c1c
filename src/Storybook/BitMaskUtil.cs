namespace Storybook
{
    /// <summary>
    /// Flag tests on BitMask values (parry layers, immunities, freeze and petrify masks).
    /// </summary>
    public static class BitMaskUtil
    {
        /// <summary>
        /// True when the two masks share at least one flag.
        /// </summary>
        public static bool HasCommonFlags(BitMask first, BitMask second)
        {
            return ((int)first & (int)second) != 0;
        }

        /// <summary>
        /// True when mask has flags and every one of them is also in filter, so the filter lets
        /// nothing of it through. An empty mask (an attack on no parry layer) is never filtered.
        /// </summary>
        public static bool IsFullyFiltered(BitMask mask, BitMask filter)
        {
            return (int)mask != 0 && ((int)mask & ~(int)filter) == 0;
        }
    }
}
