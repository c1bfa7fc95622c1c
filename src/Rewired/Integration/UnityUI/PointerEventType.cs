/*
 * Distinguishes pointer events that come from a mouse from those that come from touch, with Mouse
 * at 0.
 */
namespace Rewired.Integration.UnityUI
{
   public enum PointerEventType
   {
      Mouse = 0,
      Touch = 1,
   }
}
