/*
 * Tests reward drops from a chest. The scene holds a brigade, a FIND quest for a lost object, and
 * a RewardSystem whose private pools, brigade link and collect distance are set by reflection
 * through Host.Set. Chest places a RewardConfig at the brigade's formation reference, so dropped
 * rewards start at distance 0 from it. Spawns are started by a PlayMaker action or by
 * SpawnRewards, and each test runs frames until the brigade's memory rises before checking exact
 * totals.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker.Actions;
using Storybook.Utils;
using UnityEngine;
using UnityEngine.Events;
using Xunit;

namespace Storybook.Tests
{
    public class RewardsTests : IDisposable
    {
        public RewardsTests()
        {
            // The world is reset before and after each test, because xUnit builds a fresh instance
            // per test.
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>The brigade, the reward system with its spawner and pickup pools, and a quest for a lost object.</summary>
        private static Host.SpecialBrigade BuildRewardScene()
        {
            Host.SpecialBrigade brigade = Host.BuildSpecialBrigade();
            Host.QuestSystem(Host.Quest("Ring", "Miller", Task.TaskType.FIND));
            // The prefab holder is inactive, so in Unity the spawner and pickup prefabs under it
            // are inactive in the hierarchy and don't run as live scene objects.
            GameObject assets = new GameObject("PrefabAssets");
            assets.SetActive(false);
            GameObject spawnerPrefab = new GameObject("Spawner");
            spawnerPrefab.transform.SetParent(assets.transform, false);
            // The spawner prefab gets its rewards-spawned UnityEvent assigned directly into the
            // private field.
            Host.Set(spawnerPrefab.AddComponent<InvisibleSpawnerBehaviour>(), "m_rewardsSpawnedEvent", new UnityEvent());
            GameObject pickupPrefab = new GameObject("RewardPrefab");
            pickupPrefab.transform.SetParent(assets.transform, false);
            Host.Build<RewardSystem>(r =>
            {
                // The pools hold 2 spawners and 4 pickups.
                Host.Set(r, "m_invisibleSpawnerPool", new ObjectPool { prefab = spawnerPrefab, poolSize = 2 });
                Host.Set(r, "m_rewardPools", new List<ObjectPool> { new ObjectPool { prefab = pickupPrefab, poolSize = 4 } });
                // The reward system is linked by reference id to the brigade whose memory the
                // tests read.
                Host.Set(r, "m_brigadeReferenceId", brigade.Brigade.GetReferenceId());
                // Collect distance is 3.0, while the chest sits at the formation reference
                // (distance 0), so pickups are within reach.
                Host.Set(r, "m_collectDistance", 3.0f);
            });
            return brigade;
        }

        private static RewardConfig Chest(Host.SpecialBrigade brigade, RewardSystem.RewardInfo info, GameEventObserver observer = null)
        {
            RewardConfig chest = Host.Build<RewardConfig>(c =>
            {
                c.RewardParameters = info;
                // When no observer is passed, a default GameEventObserver is used.
                c.eventObserver = observer ?? new GameEventObserver();
            }, "Chest");
            chest.transform.position = brigade.Brigade.GetFormationManager().GetFormationReference().transform.position;
            return chest;
        }

        [Fact]
        public void SpawnRewardsActionDropsTheFirstTimeRewardThatTheBrigadeCollectsThenTheStandardOne()
        {
            Host.SpecialBrigade brigade = BuildRewardScene();
            QuestSystem quests = QuestSystem.Instance;
            // First-time rewards give 5 memory and standard ones give 1, with every rate set to
            // 100. The lost object is tied to the Ring quest.
            RewardConfig chest = Chest(brigade, new RewardSystem.RewardInfo
            {
                SourceType = RewardSystem.RewardSourceType.CHEST,
                FirstTimeOnly = true, FirstTimeDropRate = 100.0f, FirstTimeMemoryOccurrence = 100.0f, FirstTimeMemoryQuantity = 5,
                DropRate = 100.0f, MemoryOccurrence = 100.0f, MemoryQuantity = 1,
                DropLostObject = true, LostObjectQuestId = Host.Id("Ring"),
            });
            // This is the baseline that later totals are compared against.
            float memory = brigade.Brigade.brigadeStatistics.CurrentMemory;

            // A PlayMaker FSM runs SpawnRewardsAction on the chest and finishes with the FINISHED
            // event.
            Host.Fsm(new SpawnRewardsAction { gameObject = Host.Target(chest.gameObject) }, "FINISHED");
            // RunUntil allows at most 20 frames for the pickup to be collected.
            Assert.True(Host.RunUntil(() => brigade.Brigade.brigadeStatistics.CurrentMemory > memory, 20));
            // The first drop gives the first-time amount, memory + 5, and the lost object
            // completes the Ring FIND task.
            Assert.Equal(memory + 5.0f, brigade.Brigade.brigadeStatistics.CurrentMemory);
            Assert.True(quests.IsTasksOfQuestCompleted(Host.Id("Ring"), Task.TaskType.FIND));

            // The second drop gives the standard 1, for a total of memory + 6.
            chest.SpawnRewards();
            Assert.True(Host.RunUntil(() => brigade.Brigade.brigadeStatistics.CurrentMemory > memory + 5.0f, 20));
            Assert.Equal(memory + 6.0f, brigade.Brigade.brigadeStatistics.CurrentMemory);
        }

        [Fact]
        public void OneTimeRewardDropsOnceAndARespawnBeforeTheNextCheckpointGivesItBack()
        {
            Host.SpecialBrigade brigade = BuildRewardScene();
            CameraSystem.CameraSystem.Instance.Camera.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRooms>();
            // This chest is OneTimeOnly, and its observer listens for both checkpoint activation
            // and checkpoint respawn.
            RewardConfig chest = Chest(brigade, new RewardSystem.RewardInfo
            {
                SourceType = RewardSystem.RewardSourceType.CHEST,
                OneTimeOnly = true, FirstTimeDropRate = 100.0f, FirstTimeMemoryOccurrence = 100.0f, FirstTimeMemoryQuantity = 5,
                DropRate = 100.0f, MemoryOccurrence = 100.0f, MemoryQuantity = 1,
            }, new GameEventObserver { subscribeToCheckPointActivation = true, subscribeToCheckPointRespawn = true });
            BrigadeStats stats = brigade.Brigade.brigadeStatistics;
            float memory = stats.CurrentMemory;
            EngineLoop.RunFrame();

            chest.SpawnRewards();
            Assert.True(Host.RunUntil(() => stats.CurrentMemory > memory, 20));
            // A second spawn before any respawn gives nothing. Ten frames later the total is still
            // memory + 5.
            chest.SpawnRewards();
            EngineLoop.RunFrames(10);
            Assert.Equal(memory + 5.0f, stats.CurrentMemory);

            // A death respawn with no checkpoint activated since the drop makes the reward
            // available again. The next spawn gives the first-time 5 again, so memory + 10 in all.
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.DEATH);
            chest.SpawnRewards();
            Assert.True(Host.RunUntil(() => stats.CurrentMemory > memory + 5.0f, 20));
            Assert.Equal(memory + 10.0f, stats.CurrentMemory);
        }
    }
}
