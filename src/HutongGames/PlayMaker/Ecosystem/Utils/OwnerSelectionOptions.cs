/*
 * Chooses between the owner and an explicitly specified GameObject, with Owner at 0 as the
 * default.
 */
namespace HutongGames.PlayMaker.Ecosystem.Utils
{
   public enum OwnerSelectionOptions
   {
      Owner = 0,
      SpecifyGameObject = 1,
   }
}
