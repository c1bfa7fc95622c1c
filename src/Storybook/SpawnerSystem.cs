using System;
using System.Collections.Generic;
using UnityEngine;
using Storybook.Utils;

namespace Storybook
{
    /// <summary>
    /// Creation des pools suivant le nombre de GameObject demandé
    /// Sauvegarde des pools dans un dictionnaire
    /// La fonction [GetSpawnableObject(ObjectId spawnableObjectId)] permet de récupérer un élément sans avoir à instancier un nouveau GameObject
    /// </summary>
    public class SpawnerSystem : MonoBehaviour
	{
		// The object pool list will contain the references of the Enemies type (alien, dragon, monster)
		public List<ObjectPool> PoolList = new List<ObjectPool>();
		public int minZOffset = 1;
		public int maxZOffset = 100;
		/// <summary>
		/// Offsets go from minZOffset to maxZOffset minus one, times this, e.g. 1..99 with 0.0001
		/// gives 0.0001..0.0099.
		/// </summary>
		public float ZOffsetMutiplier = 0.0001f;

		// ObjectPools stores all the pools of the enemies
		private Dictionary<int, ObjectPool> m_poolDictionary = new Dictionary<int, ObjectPool>();
		private float[] m_ZOffsetBuffer = null;
		private int m_lastZOffsetIndex = 0;

		// singleton instance
		private static SpawnerSystem m_instance;
        public static SpawnerSystem Instance { get { return m_instance; } }

		private ObjectId m_objectID;

		/// <summary>
		/// Return a valid spawnable object if an object is avaible or null
		/// </summary>
		/// <param name="spawnableObjectId">type of spawnable object</param>
		/// <returns>valid object if there are some available (spawned and disabled) or null value</returns>
		public GameObject GetSpawnableObject(ObjectId spawnableObjectId)
		{
			// the reference model of the spawnable object used to access the object pool
			ObjectPool pool = null;
			// the object retrieved from the pool
			GameObject poolObject = null;
			// the object counter
			int modelIndex = 0;

            // query the pool that matches with the spawnabele object
            do
            {
                // Bounds the search: after poolSize plus one attempts an active object may be
                // returned anyway.
                ++modelIndex;

                // retrieve the object pool depending on the object model
                if (!m_poolDictionary.TryGetValue(spawnableObjectId.Id, out pool))
                {
                    // Unknown id, or pools not created yet by the load coroutine.
                    return null;
                }

                // retrieve the next object model
                poolObject = pool.Get();

								if (poolObject == null)
								{
									Debug.LogWarning("SpawnerSystem: pool returned null object.");
									return null;
								}
            } while (poolObject.activeInHierarchy && (modelIndex <= pool.poolSize));

			return poolObject;
		}

		public float GetNextZOffset()
		{
			// Cycles so successive spawns get rising offsets, wrapping after the buffer end; a min
			// of at least max leaves it empty or throws.
			int ZOffsetIndex = m_lastZOffsetIndex % m_ZOffsetBuffer.Length;
			++m_lastZOffsetIndex;

			return m_ZOffsetBuffer[ZOffsetIndex];
		}

		public void ResetSpawnerSystem()
		{
			foreach (ObjectPool pool in PoolList)
			{
				for (int i = 0; i < pool.poolSize; ++i)
				{
					// query the pool for a new gameobject
					GameObject g = pool.Get();
					g.SetActive(false);
				}
			}
		}

		private void Awake()
        {
            if(m_instance != null && m_instance != this)
            {
                Destroy(this);
                // Destroy only runs at frame end, so the exception also stops the rest of this
                // Awake.
                throw new Exception("SpawnerSystem: an instance of this singleton already exists.");
            }

            m_instance = this;

            m_objectID = new ObjectId(this.name, ObjectId.Usage.Animator);

            // Pools are built one index per call from 0 to PoolList.Count during the load group,
            // not immediately.
            CoroutineSystem.Instance.RegisterCoroutine(
                m_objectID,
                "CreatePools",
                CoroutineSystem.CoroutineGroup.LOAD,
                CreatePools,
                0,
                PoolList.Count);

			int ZOffsetRange = (maxZOffset - minZOffset);
			m_ZOffsetBuffer = new float[ZOffsetRange];
			for (int i = 0; i < ZOffsetRange; ++i)
			{
				m_ZOffsetBuffer[i] = ((minZOffset + i) * ZOffsetMutiplier);
			}
		}

        private void OnDestroy()
        {
            if (m_instance == this)
            {
                m_instance = null;
            }
        }

		// coroutine
		private void CreatePools(int i)
        {
            // verify the model reference.
            if (PoolList[i].prefab != null)
            {
                // Key is built from the prefab name, so a spawner's ObjectId must be made from the
                // same name to find the pool.
                int poolKey = new ObjectId(PoolList[i].prefab.name, ObjectId.Usage.Animator).Id;
                // create the pool and save it
                m_poolDictionary[poolKey] = PoolList[i];
                m_poolDictionary[poolKey].OnStart(gameObject);
            }
            else
            {
                Debug.LogError("SpawnerSystem: prefab missing in pool configuration. Skipping.");
            }
        }
	}
}
