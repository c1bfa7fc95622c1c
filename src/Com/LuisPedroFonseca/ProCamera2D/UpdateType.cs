/*
 * Selects among three update timings: LateUpdate, FixedUpdate, or ManualUpdate, with LateUpdate as
 * the zero default.
 */
namespace Com.LuisPedroFonseca.ProCamera2D
{
   public enum UpdateType
   {
      LateUpdate = 0,
      FixedUpdate = 1,
      ManualUpdate = 2,
   }
}
