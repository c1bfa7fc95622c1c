// Stand-in for Spine's SkeletonAnimation component (the Spine runtime is absent): animation speed.
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour
{
    public float timeScale = 1.0f;
}
