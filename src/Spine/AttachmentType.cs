/*
 * Four attachment kinds with lowercase names, numbered 0 through 3 from region to skinnedmesh.
 */
namespace Spine
{
   public enum AttachmentType
   {
      region = 0,
      boundingbox = 1,
      mesh = 2,
      skinnedmesh = 3,
   }
}
