/*
 * Pairs a character group with a Unity layer mask and is serializable, so it can be set up in the
 * inspector.
 */
using UnityEngine;

namespace Storybook
{
   [System.Serializable]
   public struct GroupLayer
   {
      public CharacterGroup group;
      public LayerMask layer;
   }
}
