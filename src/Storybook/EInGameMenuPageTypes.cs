/*
 * Menu page kinds. eNone comes last, so the default value 0 is eBrigade, not eNone.
 */
namespace Storybook
{
   public enum EInGameMenuPageTypes
   {
      eBrigade,
      eNPC,
      eTutorial,
      eOptions,
      eItemsDetail,
      eNone,
   }
}
