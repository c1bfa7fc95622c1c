/*
 * A two-state switch whose Disable and Enable members map to 0 and 1.
 */
namespace Com.LuisPedroFonseca.ProCamera2D
{
   public enum TriggerRailsMode
   {
      Disable = 0,
      Enable = 1,
   }
}
