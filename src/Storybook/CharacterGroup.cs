/*
 * Two serializable character groups, BRIGADE at 0 and OTHER at 1.
 */
namespace Storybook
{
   [System.Serializable]
   public enum CharacterGroup
   {
      BRIGADE,
      OTHER,
   }
}
