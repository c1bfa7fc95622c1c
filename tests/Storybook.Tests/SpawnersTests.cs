using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Storybook.Utils;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class SpawnersTests : IDisposable
    {
        public SpawnersTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        private class Arena
        {
            public SpawnerCoordinator coordinator;
            public List<SpawnerWave> waves = new List<SpawnerWave>();
            public EnemyConfig config;
        }

        /// <summary>
        /// A level with a SpawnerSystem pooling "Goblin" and a coordinator whose waves each hold one
        /// EnemySpawner of count enemies; waves switch when none of theirs is alive.
        /// </summary>
        private static Arena LoadArena(int waves, int count, int poolSize, Action<SpawnerCoordinator> setup = null)
        {
            Arena arena = new Arena();
            Host.LoadLevel("Arena", () =>
            {
                GameObject prefab = Host.EnemyPrefab("Goblin");
                Host.Build<SpawnerSystem>(s => s.PoolList.Add(new ObjectPool { prefab = prefab, poolSize = poolSize }));
                arena.config = Host.Build<EnemyConfig>(c => c.SearchArea = new GameObject("SearchArea"));
                for (int i = 0; i < waves; i++)
                {
                    EnemySpawner spawner = Host.Build<EnemySpawner>(s =>
                    {
                        s.SpawnNumber = count;
                        s.SpawnableObjectId = new ObjectId("Goblin");
                        s.spawnerConfig = new EnemySpawnerUtils.EnemySpawnerConfig { enemyConfigReference = arena.config };
                        s.transform.position = new Vector3(10 * (i + 1), 0, 0);
                    }, "Spawner" + i);
                    arena.waves.Add(Host.Build<SpawnerWave>(w =>
                    {
                        w.SpawnerList.Add(spawner);
                        w.NextWaveCondition = SpawnerWave.NextSpawnerWaveCondition.RemainingLiveSpawnedObjects;
                    }, "Wave" + i));
                }
                arena.coordinator = Host.Build<SpawnerCoordinator>(c =>
                {
                    c.GameObserver = new GameEventObserver();
                    c.EndEvent.endSpawnerEvent = new EventWithParameters();
                    c.WaveCompletedEvent.spawnerWaveCompletedEvent = new EventWithParameters();
                    c.SpawnerWaveList.AddRange(arena.waves);
                    if (setup != null)
                    {
                        setup(c);
                    }
                });
            });
            return arena;
        }

        private static List<Character> Live()
        {
            return UnityEngine.Object.FindObjectsOfType<Character>().Where(c => c.gameObject.activeInHierarchy && !c.IsDead).ToList();
        }

        [Fact]
        public void CoordinatorRunsWavesOfPooledEnemiesConfiguredFromTheSpawnerAndEnds()
        {
            Arena arena = LoadArena(2, 2, 3);
            int ends = 0;
            arena.coordinator.EndEvent.endSpawnerEvent.AddListener(p => ends++);

            Assert.True(Host.RunUntil(() => Live().Count == 2));
            Assert.All(Live(), c =>
            {
                Assert.Equal(10f, c.transform.position.x);
                Assert.Same(arena.config.SearchArea, c.GetComponent<PlayMakerFSM>().FsmVariables.FindFsmGameObject("Searching Area").Value);
                Assert.Equal("SpawnerSystem", c.transform.parent.name);
            });

            foreach (Character c in Live())
            {
                c.SetDead(DeathType.NORMAL);
            }
            Assert.True(Host.RunUntil(() => Live().Count == 2));
            Assert.All(Live(), c => Assert.Equal(20f, c.transform.position.x));

            foreach (Character c in Live())
            {
                c.SetDead(DeathType.NORMAL);
            }
            Assert.True(Host.RunUntil(() => ends == 1));
            Assert.Empty(Live());
        }

        private static void KillAll()
        {
            foreach (Character c in Live())
            {
                c.SetDead(DeathType.NORMAL);
            }
        }

        [Fact]
        public void StartSpawnerWaveStateStartsEachManualWaveAndTheWavesLoop()
        {
            Arena arena = LoadArena(2, 1, 2, c => { c.ManualWaveSpawn = true; c.Loop = true; });
            int completed = 0, ends = 0;
            arena.coordinator.WaveCompletedEvent.spawnerWaveCompletedEvent.AddListener(p => completed++);
            arena.coordinator.EndEvent.endSpawnerEvent.AddListener(p => ends++);
            PlayMakerFSM director = Host.Build<PlayMakerFSM>(f =>
            {
                f.Fsm.AddState("Wait").AddTransition("NEXT", "Start");
                FsmOwnerDefault target = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject };
                target.GameObject.Value = arena.coordinator.gameObject;
                f.Fsm.AddState("Start", new StartSpawnerWave { spawnerCoordinatorGO = target }).AddTransition("FINISHED", "Wait");
            });
            Assert.False(Host.RunUntil(() => Live().Count > 0, 20));

            float[] expected = { 10f, 20f, 10f };
            for (int wave = 0; wave < expected.Length; wave++)
            {
                director.SendEvent("NEXT");
                Assert.True(Host.RunUntil(() => Live().Count == 1));
                Assert.Equal(expected[wave], Live()[0].transform.position.x);
                KillAll();
                Assert.True(Host.RunUntil(() => completed == wave + 1));
                Assert.False(Host.RunUntil(() => Live().Count > 0, 10));
            }
            Assert.Equal(0, ends);
        }

        [Fact]
        public void TriggeredCoordinatorIsSavedAtACheckpointAndRestoredOnRespawn()
        {
            Arena arena = LoadArena(1, 2, 2, c =>
            {
                c.isTriggered = true;
                c.GameObserver.subscribeToCheckPointActivation = true;
                c.GameObserver.subscribeToCheckPointRespawn = true;
            });
            Assert.False(Host.RunUntil(() => Live().Count > 0, 20));

            arena.coordinator.Activate();
            Assert.True(Host.RunUntil(() => Live().Count == 2));
            Host.RespawnAtCheckpoint();
            Assert.False(arena.coordinator.enabled);
            Assert.Empty(Live());

            arena.coordinator.Activate();
            Assert.True(Host.RunUntil(() => Live().Count == 2));
            Host.ActivateCheckpoint("Checkpoint1");
            Host.RespawnAtCheckpoint();
            Assert.True(arena.coordinator.enabled);
            Assert.Equal(2, Live().Count);
        }
    }
}
