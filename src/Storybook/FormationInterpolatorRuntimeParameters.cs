/*
 * Runtime interpolation settings: a duration and three switches, one each for gravity correction,
 * formation position updates and skipping position interpolation.
 */
namespace Storybook
{
   [System.Serializable]
   public struct FormationInterpolatorRuntimeParameters
   {
      public float timeToInterpolate;
      public bool applyGravityCorrection;
      public bool updateFormationPosition;
      public bool dontInterpolatePosition;
   }
}
