using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Storybook.Utils
{
    /// <summary>
    /// A fixed number of copies of one prefab, made once under a father object and handed out in
    /// turn. Get does not look at whether a copy is in use; the caller decides.
    /// </summary>
    [Serializable]
    public class ObjectPool
    {
        public GameObject prefab;

        public int poolSize;

        [NonSerialized]
        private List<GameObject> m_objects = new List<GameObject>();

        [NonSerialized]
        private int m_nextIndex = 0;

        [NonSerialized]
        private GameObject m_father = null;

        /// <summary>
        /// Makes the poolSize copies as inactive children of father.
        /// </summary>
        public void OnStart(GameObject father)
        {
            m_father = father;
            m_objects.Clear();
            m_nextIndex = 0;

            if (prefab == null)
            {
                Debug.LogError("ObjectPool: prefab missing.");
                return;
            }

            Transform parent = father != null ? father.transform : null;
            for (int i = 0; i < poolSize; ++i)
            {
                GameObject copy = Object.Instantiate(prefab, parent, false);
                copy.SetActive(false);
                m_objects.Add(copy);
            }
        }

        /// <summary>
        /// The next copy in turn, wrapping after the last one; null before OnStart or for an empty
        /// pool.
        /// </summary>
        public GameObject Get()
        {
            if (m_objects.Count == 0)
            {
                return null;
            }

            GameObject current = m_objects[m_nextIndex];
            m_nextIndex = (m_nextIndex + 1) % m_objects.Count;
            return current;
        }

        public GameObject GetFatherGameObject()
        {
            return m_father;
        }

        /// <summary>
        /// Deactivates every copy that still exists.
        /// </summary>
        public void Disable()
        {
            foreach (GameObject pooledObject in m_objects)
            {
                if (pooledObject != null)
                {
                    pooledObject.SetActive(false);
                }
            }
        }
    }
}
