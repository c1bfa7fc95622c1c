using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Storybook
{
    /// <summary>
    /// Links ids to prefabs. InstantiateAssets makes one hidden copy of each prefab; GetAssetById
    /// then returns the copy made for the id.
    /// </summary>
    [Serializable]
    public class IdAssetLink
    {
        [Serializable]
        public class IdAsset
        {
            public ObjectId id = new ObjectId("Asset Id", ObjectId.Usage.Animator);

            public GameObject asset;
        }

        [SerializeField]
        private List<IdAsset> m_idAssetList = new List<IdAsset>();

        [NonSerialized]
        private Dictionary<int, GameObject> m_instances = new Dictionary<int, GameObject>();

        /// <summary>
        /// Copies every linked prefab under parent, inactive. A prefab linked to an id already seen
        /// replaces the earlier copy for that id.
        /// </summary>
        public void InstantiateAssets(Transform parent, bool instantiateInWorldSpace)
        {
            m_instances.Clear();
            foreach (IdAsset idAsset in m_idAssetList)
            {
                if (idAsset.asset == null)
                {
                    Debug.LogErrorFormat("IdAssetLink: no asset for the id {0}.", idAsset.id.Id);
                    continue;
                }

                GameObject instance = Object.Instantiate(idAsset.asset, parent, instantiateInWorldSpace);
                instance.SetActive(false);
                m_instances[idAsset.id.Id] = instance;
            }
        }

        /// <summary>
        /// The copy made for the id, or null when there is none (unknown id, or before
        /// InstantiateAssets).
        /// </summary>
        public GameObject GetAssetById(ObjectId id)
        {
            GameObject instance;
            if (id != null && m_instances.TryGetValue(id.Id, out instance))
            {
                return instance;
            }

            Debug.LogErrorFormat("IdAssetLink: no instantiated asset for the id {0}.", id == null ? "null" : id.Id.ToString());
            return null;
        }
    }
}
