/*
 * Singleton registry that maps object ids to scene GameObjects. Objects register through the
 * ISceneReference interface. Get logs an error and returns null for an unknown id, while Has tests
 * for presence without logging. A second instance destroys itself and throws in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    public class SceneReferenceSystem : MonoBehaviour
    {
        private static SceneReferenceSystem m_instance;

        private Dictionary<ObjectId, GameObject> mObjectMap = new Dictionary<ObjectId, GameObject>();

        private SceneReferenceSystem()
        {

        }

        private void Awake()
        {
            if (m_instance != null && m_instance != this)
            {
                Destroy(this);
                throw new System.Exception("An instance of this singleton already exists.");
            }
            else
            {
                m_instance = this;
            }
        }

        public static SceneReferenceSystem Instance
        {
            get { return m_instance; }
        }

        /// <summary>
        /// Only the registered instance clears the static, so a rejected duplicate leaves it in
        /// place.
        /// </summary>
        private void OnDestroy()
        {
            if (m_instance == this)
            {
                m_instance = null;
            }
        }

        public void RegisterObject(ISceneReference referenceable)
        {
            ObjectId id = referenceable.GetReferenceId();
            GameObject referenceableObject = referenceable.GetGameObject();
            // A duplicate id keeps the newest object and logs a warning that names both objects.
            if (mObjectMap.ContainsKey(id))
            {
                Debug.LogWarningFormat("SceneReferenceSystem overwriting existing reference {0}: old {1} -> new {2}", id, mObjectMap[id], referenceableObject);
            }
            mObjectMap[id] = referenceableObject;
        }

        /// <summary>
        /// Call Has first when the object may be absent, to avoid the error log.
        /// </summary>
        public GameObject Get(ObjectId id)
        {
            GameObject result = null;
            bool found = mObjectMap.TryGetValue(id,out result);
            if (found == false)
            {
                Debug.LogErrorFormat("SceneReferenceSystem try to get ObjectId {0} not found!", id);
            }

            return result;
        }

        public bool Has(ObjectId id)
        {
            return mObjectMap.ContainsKey(id);
        }
    }
}
