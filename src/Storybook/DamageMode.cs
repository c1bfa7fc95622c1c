/*
 * Two damage modes, FORCE at 0 as the default and VELOCITY at 1.
 */
namespace Storybook
{
   public enum DamageMode
   {
      FORCE,
      VELOCITY,
   }
}
