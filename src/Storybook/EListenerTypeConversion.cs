/*
 * Three listener type conversions, with eNone at 0 as the default.
 */
namespace Storybook
{
   public enum EListenerTypeConversion
   {
      eNone,
      eDialogIdToTutorial,
      eNpcOrDialogIdToCharacter,
   }
}
