/*
 * Abstract base for platform components; each subclass must provide trigger toggling and occlusion
 * handling.
 */
using UnityEngine;

namespace Storybook
{
    public abstract class PlatformBehavior : MonoBehaviour
    {
        public abstract void ManageTrigger( bool enable );
        public abstract void SetOccluded( bool occluded );
    } // PlatformBehavior
} // Storybook
