// Stand-in for Spine's SkeletonRenderer component (the Spine runtime is absent): builds a Skeleton from its SkeletonDataAsset; nothing is drawn.
using Spine.Unity;
using UnityEngine;

public class SkeletonRenderer : MonoBehaviour
{
    public SkeletonDataAsset skeletonDataAsset;

    /// <summary>True once a skeleton has been built from the asset's data.</summary>
    [System.NonSerialized]
    public bool valid;

    [System.NonSerialized]
    public Spine.Skeleton skeleton;

    public Spine.Skeleton Skeleton
    {
        get
        {
            Initialize(false);
            return skeleton;
        }
    }

    /// <summary>Builds the skeleton (again when overwrite) from the asset's data; without data the renderer is not valid.</summary>
    public virtual void Initialize(bool overwrite)
    {
        if (valid && !overwrite)
        {
            return;
        }
        valid = false;
        skeleton = null;
        Spine.SkeletonData data = skeletonDataAsset == null ? null : skeletonDataAsset.GetSkeletonData(false);
        if (data == null)
        {
            return;
        }
        skeleton = new Spine.Skeleton(data);
        valid = true;
    }

    internal override void EngineAwake()
    {
        Initialize(false);
    }
}
