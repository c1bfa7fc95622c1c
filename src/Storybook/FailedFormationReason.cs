/*
 * Three reasons for a failed formation, with NOT_AVAILABLE at 0.
 */
namespace Storybook
{
   public enum FailedFormationReason
   {
      NOT_AVAILABLE,
      HANGING,
      PHYSICAL,
   }
}
