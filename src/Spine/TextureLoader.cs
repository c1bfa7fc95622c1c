/*
 * Callbacks that load a texture for an atlas page from a path and later unload it, passed as an
 * untyped object.
 */
namespace Spine
{
   public interface TextureLoader
   {
      void Load(AtlasPage page, string path);
      void Unload(object texture);
   }
}
