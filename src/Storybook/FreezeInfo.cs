/*
 * Serializable freeze settings: a mask drawn through a BitMask attribute tied to
 * FreezeLayerAssociation, plus durations for the stun phase and the awakening phase.
 */
using UnityEngine;

namespace Storybook
{
   [System.Serializable]
   public struct FreezeInfo
   {
      [BitMask(typeof(BitMask), typeof(FreezeLayerAssociation))]
      [Header("Freeze Mask")]
      public BitMask freezeMask;
      [Tooltip("Stun phase duration")]
      public float freezeDuration;
      [Tooltip("Awakening phase duration")]
      public float awakeningDuration;
   }
}
