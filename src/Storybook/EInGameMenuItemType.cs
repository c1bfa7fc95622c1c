/*
 * Seven menu item kinds, with eInvalid taking the default value 0.
 */
namespace Storybook
{
   public enum EInGameMenuItemType
   {
      eInvalid,
      eHero,
      eAction,
      eSkill,
      eNPC,
      eTutorial,
      eMenu,
   }
}
