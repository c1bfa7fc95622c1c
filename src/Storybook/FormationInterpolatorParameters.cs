/*
 * Serializable tuning for formation interpolation: two fractions, an easing function choice and a
 * drag multiplier.
 */
using UnityEngine;

namespace Storybook
{
   [System.Serializable]
   public struct FormationInterpolatorParameters
   {
      /// <summary>
      /// Range clamps only edits made in the Unity inspector, so code can still assign values
      /// outside 0 to 1.
      /// </summary>
      [Range(0f, 1f)]
      public float clumpFactor;
      [Range(0f, 1f)]
      public float clumpTimePercentage;
      public DTEasingFunctions.Functions easingType;
      [Tooltip("Factor that multiply the body drag during formation interpolation")]
      public float dragMultiplier;
   }
}
