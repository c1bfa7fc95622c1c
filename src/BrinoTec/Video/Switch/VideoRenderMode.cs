/*
 * Defines one render mode value, RenderTexture, which is fixed at 2 instead of starting from zero.
 */
namespace BrinoTec.Video.Switch
{
   public enum VideoRenderMode
   {
      RenderTexture = 2,
   }
}
