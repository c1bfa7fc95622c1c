/*
 * Lists the two trigger outlines, CIRCLE and RECTANGLE, as the values 0 and 1.
 */
namespace Com.LuisPedroFonseca.ProCamera2D
{
   public enum TriggerShape
   {
      CIRCLE = 0,
      RECTANGLE = 1,
   }
}
