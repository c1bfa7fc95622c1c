using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// An axis-aligned box in the local space of the object whose BoundingBoxUpdater fills it.
    /// </summary>
    public class BoundingBox
    {
        public Vector2 min;

        public Vector2 max;
    }
}
