/*
 * Delays and rolls the reward drops for one RewardInfo. The object switches itself off in Awake,
 * and OnStart stores the info and the target and switches it back on. Update then counts the delay
 * down, and once it reaches zero SetupRewards picks first-time or regular rates, CalculateRewards
 * rolls the drops through RewardSystem, and the object switches off until the next OnStart.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
    public class InvisibleSpawnerBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Every reward is spawned with this one prefab id; the reward type argument tells health
        /// from memory.
        /// </summary>
        static private ObjectId s_rewardId = new ObjectId("RewardPrefab", ObjectId.Usage.Animator);

        [SerializeField]
        private UnityEvent m_rewardsSpawnedEvent;

        private RewardSystem m_RewardSystemInstance;
        private RewardSystem.RewardInfo m_Info;
        private GameObject m_ObjectToLookAt;
        private float m_SpawnDelayTime;

        void Awake()
        {
            // Starting inactive keeps Update from counting down or spawning before OnStart
            // supplies the info.
            gameObject.SetActive(false);
            m_RewardSystemInstance = RewardSystem.Instance;
        }


        /// <summary>
        /// Called after phase plus... Don't try to implement this using Unity callback methods! AWAKE is too soon!
        /// </summary>
        public void OnStart(RewardSystem.RewardInfo info, GameObject go, bool isCriticalDeath = false)
        {
            m_Info = info;
            m_ObjectToLookAt = go;
            // A critical death sets no delay, so the rewards spawn on the next Update.
            m_SpawnDelayTime = isCriticalDeath ? 0f : m_Info.SpawnDelay;
            gameObject.SetActive(true);
        }

        void Update()
        {
            m_SpawnDelayTime -= Time.deltaTime;
            if (m_SpawnDelayTime <= 0f)
            {
                SetupRewards();
                gameObject.SetActive(false);
            }
        }

        private void SetupRewards()
        {
            // Nothing drops once the one-time reward has been given. The first-time table applies
            // while the first-time flag is unset and the reward is first-time only or one-time
            // only, and only that table can complete a lost-object task.
            if (!m_Info.OneTimeDone)
            {
                m_Info.IsAwakening = true;
                if (!m_Info.FirstTimeDone && (m_Info.FirstTimeOnly || m_Info.OneTimeOnly))
                {
                    CalculateRewards(m_Info.FirstTimeDropRate, m_Info.FirstTimeHealthOccurrence, m_Info.FirstTimeHealthQuantity, m_Info.FirstTimeMemoryOccurrence, m_Info.FirstTimeMemoryQuantity, m_Info.DropLostObject);
                }
                else
                {
                    CalculateRewards(m_Info.DropRate, m_Info.HealthOccurrence, m_Info.HealthQuantity, m_Info.MemoryOccurrence, m_Info.MemoryQuantity, false);
                }
            }
        }

        private void CalculateRewards(
            float dropRate, float healthOccurrence, int healthQuantity, float memoryOccurence, int memoryQuantity,
            bool dropLostObject)
        {
            bool rewardsSpawned = false;
            // Each roll is uniform from 0 to 100 and is compared with a percentage: with dropRate
            // 25, a roll of 20 passes and a roll of 30 fails. Health and memory then roll
            // independently, so one drop can give both, one or neither.
            float result = Random.Range(0f, 100f);
            if (result <= dropRate)
            {
                // Then, health?
                result = Random.Range(0f, 100f);
                if (result <= healthOccurrence)
                {
                    m_RewardSystemInstance.SpawnReward(m_ObjectToLookAt, s_rewardId, RewardSystem.RewardType.HEALTH, m_Info.SourceType, m_Info.IsAwakening, healthQuantity);
                    rewardsSpawned = true;
                }

                // Then, ink, pool, memory?
                result = Random.Range(0f, 100f);
                if (result <= memoryOccurence)
                {
                    m_RewardSystemInstance.SpawnReward(m_ObjectToLookAt, s_rewardId, RewardSystem.RewardType.MEMORY, m_Info.SourceType, m_Info.IsAwakening, memoryQuantity);
                    rewardsSpawned = true;
                }

                if (rewardsSpawned && m_rewardsSpawnedEvent != null)
                {
                    m_rewardsSpawnedEvent.Invoke();
                }

                // If a lost object has to be found, complete its quest task
                if(dropLostObject)
                {
                    // The quest task completes whenever the drop roll passes, even if neither
                    // health nor memory spawned.
                    var questSystem = QuestSystem.Instance;
                    questSystem.SetTaskCompleted(m_Info.LostObjectQuestId, Task.TaskType.FIND);
                }
            }
        }
    }
}
