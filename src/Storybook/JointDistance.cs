/*
 * Plain value type pairing a Joint2D with a float distance.
 */
using UnityEngine;

namespace Storybook
{
    public struct JointDistance
    {
        public Joint2D joint2D;
        public float distance;
    }
}
