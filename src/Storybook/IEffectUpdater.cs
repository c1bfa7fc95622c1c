using UnityEngine;

namespace Storybook
{
   public interface IEffectUpdater
   {
      /// <summary>
      /// Only reports a position. Nothing in this interface sets it.
      /// </summary>
      Vector3 GetPosition();
   }
}
