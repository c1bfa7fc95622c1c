/*
 * Keeps one scene-wide instance that hands out pooled bullet objects by id. In Awake it registers
 * a load-group coroutine that calls CreateInGamePools once per index of the serialized pools list.
 * Each call keys a pool by the id built from its prefab name and gives the pool a new child
 * GameObject as its parent. Fire looks up a pool by that key, takes an object, applies the fire
 * params to its BaseBullet, parents it and reactivates it. Until the coroutine has registered a
 * pool, Fire for that id logs an error and returns null.
 */
using System;
using System.Collections.Generic;
using Storybook.BulletSystem.FireParams;
using Storybook.Utils;
using UnityEngine;

namespace Storybook.BulletSystem
{
    public class BulletSystem : MonoBehaviour
    {
        private static BulletSystem m_instance;

	    public List<ObjectPool> pools = new List<ObjectPool>();
        /// <summary>
        /// Keyed by the Id of an ObjectId built from the prefab name, so the id passed to Fire must
        /// be built the same way. Two pools whose prefabs share a name end up under one key, and
        /// the later index overwrites the earlier one.
        /// </summary>
        private Dictionary<int, ObjectPool> m_PoolsDictionary = new Dictionary<int, ObjectPool>();

		// BulletSystem Start coroutine id
		private ObjectId m_ObjId;

		private BulletSystem()
        {
        }

        private void Awake()
        {
            // A second instance destroys its own component and throws, so the rest of Awake never
            // runs for it and the first instance stays registered.
            if (m_instance != null && m_instance != this)
            {
                Destroy(this);
                throw new Exception("An instance of this singleton already exists.");
            }

            m_instance = this;
			m_ObjId = new ObjectId(name, ObjectId.Usage.Animator);
			// The pool count is read here, at registration time, and each index from that range is
			// handed to CreateInGamePools.
			CoroutineSystem.Instance.RegisterCoroutine(m_ObjId, "CreateInGamePools", CoroutineSystem.CoroutineGroup.LOAD,
				CreateInGamePools, 0, pools.Count, null, null);
        }

        private void OnDestroy()
        {
            if (m_instance == this)
            {
                m_instance = null;
            }
        }

        public static BulletSystem Instance
        {
            get { return m_instance; }
        }

        private void CreateInGamePools(int i)
        {
			// A pool with no prefab never enters the dictionary, so Fire for it always fails its
			// lookup.
			if (pools[i].prefab == null)
			{
				Debug.LogError("Prefab missing in pool configuration. Skipping.");
				return;
			}


            int hash = new ObjectId(pools[i].prefab.name, ObjectId.Usage.Animator).Id;
            m_PoolsDictionary[hash] = pools[i];
            // The per-pool parent is named after the prefab and sits under this object, and the
            // pool receives it through OnStart.
            GameObject newFather = new GameObject(pools[i].prefab.name);
            newFather.transform.parent = transform;
            m_PoolsDictionary[hash].OnStart(newFather);
        }

        public List<ObjectId> GetSpawnableObjectIds()
        {
            List<ObjectId> result = new List<ObjectId>();
            for (int i = 0; i < pools.Count; i++)
            {
                // The ids are built the same way as the dictionary keys, so each one can be passed
                // straight to Fire.
                result.Add(new ObjectId(pools[i].prefab.name, ObjectId.Usage.Animator));
            }
            return result;
        }

        public GameObject Fire(ObjectId kind, BaseFireParams par)
        {
            ObjectPool pool = null;
            if (!m_PoolsDictionary.TryGetValue(kind.Id, out pool))
            {
                Debug.LogError(String.Format("BulletSystem firing not pooled object -> {0}", kind));
                return null;
            }

            GameObject current = pool.Get();

            if (current == null)
            {
                Debug.LogError("BulletSystem::Fire pool returned null bullet.");
                return null;
            }

            // The object is inactive while its params are applied and it is reparented, then
            // reactivated, and ResetBullet runs last, after activation.
            current.SetActive(false);
            BaseBullet bullet = current.GetComponent<BaseBullet>();

            bullet.SetParams(par);

            GameObject father = pool.GetFatherGameObject();
            // With no parent object from the pool, the bullet is placed at the scene root.
            if (father)
            {
                current.transform.parent = father.transform;
            }
            else
            {
                current.transform.parent = null;
            }
            current.SetActive(true);
            bullet.ResetBullet();

            return current;
        }

        public void DisableAllBullets()
        {
            // Only pools that made it into the dictionary are disabled, so pools skipped for a
            // missing prefab are not touched.
            foreach (var entry in m_PoolsDictionary)
            {
                entry.Value.Disable();
            }
        }
    }
}
