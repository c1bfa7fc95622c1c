/*
 * Names the four directions a door can face, numbered 0 to 3 from Left to Down.
 */
namespace Com.LuisPedroFonseca.ProCamera2D.TopDownShooter
{
   public enum DoorDirection
   {
      Left = 0,
      Right = 1,
      Up = 2,
      Down = 3,
   }
}
