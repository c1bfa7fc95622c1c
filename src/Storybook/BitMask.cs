/*
 * Thirty-two single-bit flags, where member n equals 1 shifted left by n-1, so any set of them
 * fits into one int when combined with bitwise OR.
 */
namespace Storybook
{
   public enum BitMask
   {
      /// <summary>
      /// Example: CUSTOM_BITMASK_1 | CUSTOM_BITMASK_3 gives 1 + 4 = 5. No member is named for 0,
      /// the empty mask.
      /// </summary>
      CUSTOM_BITMASK_1 = 1 << 0,
      CUSTOM_BITMASK_2 = 1 << 1,
      CUSTOM_BITMASK_3 = 1 << 2,
      CUSTOM_BITMASK_4 = 1 << 3,
      CUSTOM_BITMASK_5 = 1 << 4,
      CUSTOM_BITMASK_6 = 1 << 5,
      CUSTOM_BITMASK_7 = 1 << 6,
      CUSTOM_BITMASK_8 = 1 << 7,
      CUSTOM_BITMASK_9 = 1 << 8,
      CUSTOM_BITMASK_10 = 1 << 9,
      CUSTOM_BITMASK_11 = 1 << 10,
      CUSTOM_BITMASK_12 = 1 << 11,
      CUSTOM_BITMASK_13 = 1 << 12,
      CUSTOM_BITMASK_14 = 1 << 13,
      CUSTOM_BITMASK_15 = 1 << 14,
      CUSTOM_BITMASK_16 = 1 << 15,
      CUSTOM_BITMASK_17 = 1 << 16,
      CUSTOM_BITMASK_18 = 1 << 17,
      CUSTOM_BITMASK_19 = 1 << 18,
      CUSTOM_BITMASK_20 = 1 << 19,
      CUSTOM_BITMASK_21 = 1 << 20,
      CUSTOM_BITMASK_22 = 1 << 21,
      CUSTOM_BITMASK_23 = 1 << 22,
      CUSTOM_BITMASK_24 = 1 << 23,
      CUSTOM_BITMASK_25 = 1 << 24,
      CUSTOM_BITMASK_26 = 1 << 25,
      CUSTOM_BITMASK_27 = 1 << 26,
      CUSTOM_BITMASK_28 = 1 << 27,
      CUSTOM_BITMASK_29 = 1 << 28,
      CUSTOM_BITMASK_30 = 1 << 29,
      CUSTOM_BITMASK_31 = 1 << 30,
      /// <summary>
      /// 1 &lt;&lt; 31 sets the sign bit of the int, so this member equals -2147483648 and any mask
      /// that holds it is negative.
      /// </summary>
      CUSTOM_BITMASK_32 = 1 << 31,
   }
}
