// Stand-in for Spine's SkeletonDataAsset (the Spine runtime is absent): an asset holding the skeleton data the host fills in.
using Spine;
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonDataAsset : ScriptableObject
    {
        [System.NonSerialized]
        private SkeletonData m_skeletonData;

        /// <summary>Where a real asset would read its exported files, the host hands in the data.</summary>
        public void SetSkeletonData(SkeletonData data)
        {
            m_skeletonData = data;
        }

        /// <summary>The data, or null (logged unless quiet) when none has been given.</summary>
        public SkeletonData GetSkeletonData(bool quiet)
        {
            if (m_skeletonData == null && !quiet)
            {
                Debug.LogError("Skeleton data is missing for SkeletonDataAsset: " + name);
            }
            return m_skeletonData;
        }
    }
}
