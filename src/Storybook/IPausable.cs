/*
 * Reports through IsPaused whether the implementing object is currently paused.
 */
using UnityEngine;

namespace Storybook
{
    public interface IPausable
    {
        bool    IsPaused    { get; }
    }
}
