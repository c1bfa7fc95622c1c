/*
 * Item type flags set as powers of two above eNone, so they combine with OR; for example, eAction
 * | eSkill is 1 + 4 = 5.
 */
namespace Storybook
{
   public enum EChangingStatusItemType
   {
      eNone = 0,
      eAction = 1,
      eBrigadeCharacter = 2,
      eSkill = 4,
      eTutorial = 8,
      eNPC = 16,
   }
}
