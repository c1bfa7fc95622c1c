/*
 * Three texture wrap modes, with MirroredRepeat at 0, which makes it the default value.
 */
namespace Spine
{
   public enum TextureWrap
   {
      MirroredRepeat = 0,
      ClampToEdge = 1,
      Repeat = 2,
   }
}
