/*
 * Four blend modes, normal at 0 as the default, followed by additive, multiply and screen.
 */
namespace Spine
{
   public enum BlendMode
   {
      normal = 0,
      additive = 1,
      multiply = 2,
      screen = 3,
   }
}
