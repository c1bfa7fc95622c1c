/*
 * Two death kinds, NORMAL at 0 as the default and CRITICAL at 1.
 */
namespace Storybook
{
   public enum DeathType
   {
      NORMAL,
      CRITICAL,
   }
}
