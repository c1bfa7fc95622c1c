using System;
using System.Collections.Generic;
using Storybook.Utils;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Storybook
{
    /// <summary>
    /// Drops the rewards of enemies, chests and objects. SpawnReward with a RewardInfo hands the
    /// roll to a free InvisibleSpawnerBehaviour of its pool, which waits the spawn delay and asks
    /// back for each pickup. A pickup comes from the pool named by its id, bursts out of the source
    /// and follows the brigade; when it reaches it, the brigade gets its health or memory, plus the
    /// brigade's bonus for that kind of source.
    /// </summary>
    public class RewardSystem : MonoBehaviour
    {
        public enum RewardType
        {
            HEALTH,
            MEMORY,
        }

        public enum RewardSourceType
        {
            ENEMY,
            CHEST,
            OBJECT,
            QUEST,
            NPC,
        }

        /// <summary>
        /// A value type: each spawner keeps its own copy, taken when the roll starts, so flags set
        /// on the source afterwards do not change a roll in progress. Rates and occurrences are
        /// percentages (0 to 100); quantities are the health or memory each pickup gives.
        /// </summary>
        [Serializable]
        public struct RewardInfo
        {
            public RewardSourceType SourceType;
            [Tooltip("Seconds between the request and the drop (skipped on a critical death)")]
            public float SpawnDelay;

            [Header("Standard drop")]
            public float DropRate;
            public float HealthOccurrence;
            public int HealthQuantity;
            public float MemoryOccurrence;
            public int MemoryQuantity;

            [Header("First time drop")]
            [Tooltip("The first-time drop is used once, then the standard one")]
            public bool FirstTimeOnly;
            [Tooltip("The first-time drop is used once, then nothing drops")]
            public bool OneTimeOnly;
            public float FirstTimeDropRate;
            public float FirstTimeHealthOccurrence;
            public int FirstTimeHealthQuantity;
            public float FirstTimeMemoryOccurrence;
            public int FirstTimeMemoryQuantity;

            [Header("Lost object")]
            [Tooltip("The first-time drop completes the FIND task of the lost object quest")]
            public bool DropLostObject;
            public ObjectId LostObjectQuestId;

            [HideInInspector]
            public bool FirstTimeDone;
            [HideInInspector]
            public bool OneTimeDone;
            [HideInInspector]
            public bool IsAwakening;
        }

        /// <summary>
        /// A pickup on its way to the brigade.
        /// </summary>
        private class FlyingReward
        {
            public GameObject rewardObject;
            public PathFollower pathFollower;
            public RewardType rewardType;
            public float value;
            public Brigade brigade;
            public GameObject target;
        }

        private static RewardSystem s_instance = null;

        [Tooltip("Copies of the InvisibleSpawnerBehaviour prefab; one roll waits in each")]
        [SerializeField]
        private ObjectPool m_invisibleSpawnerPool = new ObjectPool();

        [Tooltip("Pickup prefabs (with a PathFollower); a pool's id is its prefab's name")]
        [SerializeField]
        private List<ObjectPool> m_rewardPools = new List<ObjectPool>();

        [SerializeField]
        private ObjectId m_brigadeReferenceId = new ObjectId("Brigade", ObjectId.Usage.Animator);

        [Tooltip("Distance from the brigade at which a pickup is collected")]
        [SerializeField]
        private float m_collectDistance = 0.5f;

        [Tooltip("Distance of the burst point from the source when a pickup awakens")]
        [SerializeField]
        private float m_awakeningDistance = 1.5f;

        private Dictionary<int, ObjectPool> m_rewardPoolDictionary = new Dictionary<int, ObjectPool>();

        private List<FlyingReward> m_flyingRewards = new List<FlyingReward>();

        public static RewardSystem Instance
        {
            get { return s_instance; }
        }

        /// <summary>
        /// Starts the drop of a reward source: a free spawner takes the info and rolls after its
        /// delay, with go as the place the pickups come from.
        /// </summary>
        public void SpawnReward(RewardInfo info, GameObject go, bool isCriticalDeath)
        {
            InvisibleSpawnerBehaviour spawner = GetFreeSpawner();
            if (spawner == null)
            {
                Debug.LogWarning("RewardSystem: every spawner is busy, reward skipped.");
                return;
            }

            spawner.transform.position = go.transform.position;
            spawner.OnStart(info, go, isCriticalDeath);
        }

        /// <summary>
        /// Sends one pickup of the given kind from go to the brigade, worth quantity plus the
        /// brigade's bonus for the source.
        /// </summary>
        public void SpawnReward(GameObject go, ObjectId rewardId, RewardType rewardType, RewardSourceType sourceType, bool isAwakening, int quantity)
        {
            Brigade brigade = GetBrigade();
            if (brigade == null)
            {
                Debug.LogError("RewardSystem: brigade not found, reward skipped.");
                return;
            }

            ObjectPool pool;
            if (!m_rewardPoolDictionary.TryGetValue(rewardId.Id, out pool))
            {
                Debug.LogErrorFormat("RewardSystem: no reward pool for id {0}.", rewardId.Id);
                return;
            }

            GameObject rewardObject = GetFreeObject(pool);
            if (rewardObject == null)
            {
                Debug.LogWarning("RewardSystem: every reward object is busy, reward skipped.");
                return;
            }

            GameObject target = brigade.GetFormationManager().GetFormationReference();
            PathFollower pathFollower = rewardObject.GetComponent<PathFollower>();

            FlyingReward reward = new FlyingReward();
            reward.rewardObject = rewardObject;
            reward.pathFollower = pathFollower;
            reward.rewardType = rewardType;
            reward.value = quantity + GetBonus(brigade.brigadeStatistics, rewardType, sourceType);
            reward.brigade = brigade;
            reward.target = target;

            Vector3 startPoint = go.transform.position;
            rewardObject.transform.position = startPoint;
            rewardObject.SetActive(true);

            if (pathFollower != null)
            {
                // The burst goes up and to either side of the source.
                float angle = Random.Range(0.0f, Mathf.PI);
                Vector3 awakeningPoint = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0.0f) * m_awakeningDistance;
                pathFollower.ApplyFollowParams(startPoint, target, isAwakening, awakeningPoint);
                pathFollower.StartFollow();
            }

            m_flyingRewards.Add(reward);
        }

        private void Awake()
        {
            if (s_instance != null && s_instance != this)
            {
                Debug.LogError("RewardSystem: an instance of this singleton already exists.");
                Destroy(this);
                return;
            }

            // Set before the pools are made: the spawners read it in their Awake.
            s_instance = this;

            m_invisibleSpawnerPool.OnStart(gameObject);

            for (int i = 0; i < m_rewardPools.Count; ++i)
            {
                ObjectPool pool = m_rewardPools[i];
                if (pool.prefab == null)
                {
                    Debug.LogError("RewardSystem: prefab missing in reward pool configuration. Skipping.");
                    continue;
                }

                int poolKey = new ObjectId(pool.prefab.name, ObjectId.Usage.Animator).Id;
                m_rewardPoolDictionary[poolKey] = pool;
                pool.OnStart(gameObject);
            }
        }

        private void OnDestroy()
        {
            if (s_instance == this)
            {
                s_instance = null;
            }
        }

        /// <summary>
        /// Gives the pickups that reached the brigade and frees their objects.
        /// </summary>
        private void Update()
        {
            for (int i = m_flyingRewards.Count - 1; i >= 0; --i)
            {
                FlyingReward reward = m_flyingRewards[i];

                // A pickup turned off or destroyed by someone else is forgotten.
                if (reward.rewardObject == null || !reward.rewardObject.activeInHierarchy || reward.target == null)
                {
                    m_flyingRewards.RemoveAt(i);
                    continue;
                }

                Vector3 difference = reward.target.transform.position - reward.rewardObject.transform.position;
                difference.z = 0.0f;
                if (difference.magnitude <= m_collectDistance)
                {
                    Collect(reward);
                    m_flyingRewards.RemoveAt(i);
                }
            }
        }

        private void Collect(FlyingReward reward)
        {
            switch (reward.rewardType)
            {
                case RewardType.HEALTH:
                    reward.brigade.Heal(reward.value);
                    break;
                case RewardType.MEMORY:
                    reward.brigade.CollectMemory(reward.value);
                    break;
            }

            if (reward.pathFollower != null)
            {
                reward.pathFollower.StopFollow();
            }
            reward.rewardObject.SetActive(false);
        }

        private static float GetBonus(BrigadeStats stats, RewardType rewardType, RewardSourceType sourceType)
        {
            if (stats == null)
            {
                return 0.0f;
            }

            if (rewardType == RewardType.HEALTH)
            {
                switch (sourceType)
                {
                    case RewardSourceType.ENEMY: return stats.BonusHealthFromEnemy;
                    case RewardSourceType.CHEST: return stats.BonusHealthFromChest;
                    case RewardSourceType.OBJECT: return stats.BonusHealthFromObject;
                    default: return 0.0f;
                }
            }

            switch (sourceType)
            {
                case RewardSourceType.ENEMY: return stats.BonusMemoryFromEnemy;
                case RewardSourceType.CHEST: return stats.BonusMemoryFromChest;
                case RewardSourceType.OBJECT: return stats.BonusMemoryFromObject;
                case RewardSourceType.QUEST: return stats.BonusMemoryFromQuest;
                case RewardSourceType.NPC: return stats.BonusMemoryFromNPC;
                default: return 0.0f;
            }
        }

        private InvisibleSpawnerBehaviour GetFreeSpawner()
        {
            GameObject spawnerObject = GetFreeObject(m_invisibleSpawnerPool);
            return spawnerObject != null ? spawnerObject.GetComponent<InvisibleSpawnerBehaviour>() : null;
        }

        /// <summary>
        /// The next inactive copy of the pool, or null when every copy is in use.
        /// </summary>
        private static GameObject GetFreeObject(ObjectPool pool)
        {
            for (int i = 0; i < pool.poolSize; ++i)
            {
                GameObject pooledObject = pool.Get();
                if (pooledObject != null && !pooledObject.activeSelf)
                {
                    return pooledObject;
                }
            }

            return null;
        }

        private Brigade GetBrigade()
        {
            GameObject brigadeObject = SceneReferenceSystem.Instance.Get(m_brigadeReferenceId);
            return brigadeObject != null ? brigadeObject.GetComponent<Brigade>() : null;
        }
    }
}
