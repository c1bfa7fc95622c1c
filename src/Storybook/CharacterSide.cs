/*
 * Picks the left or right side, with LEFT at 0 as the default.
 */
namespace Storybook
{
   public enum CharacterSide
   {
      LEFT,
      RIGHT,
   }
}
