// Stand-in for Spine's SkeletonUtilityBone component (the Spine runtime is absent): the settings of a bone follower / overrider, kept.
using UnityEngine;

public class SkeletonUtilityBone : MonoBehaviour
{
    public enum Mode
    {
        Follow,
        Override,
    }

    public Mode mode;
    public bool position = true;
    public bool zPosition = true;
    public bool rotation = true;
    public bool scale = true;
    public bool flip;
    public bool flipX;

    [Range(0, 1)]
    public float overrideAlpha = 1.0f;
}
