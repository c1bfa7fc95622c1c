/*
 * Runs the enemy spawning chain end to end. A SpawnerSystem pool supplies EnemySpawners, each wave
 * groups spawners, and a SpawnerCoordinator runs the waves in order. Every test drives frames with
 * Host.RunUntil and counts enemies with Live. LoadArena builds the common level and places each
 * wave's spawner at x = 10, 20 and so on, so an enemy's x shows which wave produced it. The tests
 * cover wave switching on deaths, manual starts and looping, deactivation and reactivation, pool
 * reuse across coordinators, checkpoint save and restore, and the config each spawner kind writes
 * into its enemy.
 */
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
        /// <summary>
        /// Resetting here and again in Dispose gives each test a fresh world, whether or not the
        /// previous test passed.
        /// </summary>
        public SpawnersTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>
        /// Handles to what LoadArena built, filled inside the level-load callback. waves keeps
        /// build order, which is also the coordinator's run order because SpawnerWaveList is filled
        /// from it.
        /// </summary>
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
            // The callback assigns arena's fields. The test bodies read arena.coordinator right
            // after LoadArena, so they depend on the callback having run by the time LoadLevel
            // returns.
            Host.LoadLevel("Arena", () =>
            {
                GameObject prefab = Host.EnemyPrefab("Goblin");
                // One pool of poolSize goblins serves every wave, and tests choose poolSize to
                // allow or force reuse. For example, LoadArena(2, 2, 3) asks for two waves of two
                // goblins from only three pooled ones.
                Host.Build<SpawnerSystem>(s => s.PoolList.Add(new ObjectPool { prefab = prefab, poolSize = poolSize }));
                // A single EnemyConfig is shared by all spawners. Its SearchArea is the object the
                // first test expects in each spawned goblin's "Searching Area" FSM variable.
                arena.config = Host.Build<EnemyConfig>(c => c.SearchArea = new GameObject("SearchArea"));
                for (int i = 0; i < waves; i++)
                {
                    EnemySpawner spawner = Host.Build<EnemySpawner>(s =>
                    {
                        s.SpawnNumber = count;
                        s.SpawnableObjectId = new ObjectId("Goblin");
                        s.spawnerConfig = new EnemySpawnerUtils.EnemySpawnerConfig { enemyConfigReference = arena.config };
                        // Wave i's spawner sits at x = 10 * (i + 1): wave 0 spawns at 10 and wave
                        // 1 at 20. The tests identify the running wave by this x.
                        s.transform.position = new Vector3(10 * (i + 1), 0, 0);
                    }, "Spawner" + i);
                    arena.waves.Add(Host.Build<SpawnerWave>(w =>
                    {
                        w.SpawnerList.Add(spawner);
                        // With this condition a wave finishes once none of its spawned enemies is
                        // alive, which is what lets killing them advance the coordinator.
                        w.NextWaveCondition = SpawnerWave.NextSpawnerWaveCondition.RemainingLiveSpawnedObjects;
                    }, "Wave" + i));
                }
                arena.coordinator = Host.Build<SpawnerCoordinator>(c =>
                {
                    c.GameObserver = new GameEventObserver();
                    // Fresh event objects so tests can attach listeners to EndEvent and
                    // WaveCompletedEvent and count how often each fires.
                    c.EndEvent.endSpawnerEvent = new EventWithParameters();
                    c.WaveCompletedEvent.spawnerWaveCompletedEvent = new EventWithParameters();
                    c.SpawnerWaveList.AddRange(arena.waves);
                    // setup runs last, after the waves are in SpawnerWaveList. That lets it read
                    // or rearrange them, as the cross-coordinator test does when it moves wave 1
                    // away.
                    if (setup != null)
                    {
                        setup(c);
                    }
                });
            });
            return arena;
        }

        /// <summary>
        /// An enemy counts as live only if it is active in the hierarchy, not dead, and carries an
        /// EnemyCharacterResetController. Inactive pooled copies and characters without that
        /// component are therefore left out. ToList returns a snapshot, so callers can kill enemies
        /// while iterating it.
        /// </summary>
        private static List<Character> Live()
        {
            return UnityEngine.Object.FindObjectsOfType<Character>().Where(c => c.gameObject.activeInHierarchy && !c.IsDead && c.GetComponent<EnemyCharacterResetController>() != null).ToList();
        }

        /// <summary>
        /// Two waves of two goblins from a pool of three. Wave 0's pair appears at x 10, under the
        /// SpawnerSystem object, with the shared search area. Killing them brings wave 1's pair at
        /// x 20, and killing those ends the coordinator exactly once.
        /// </summary>
        [Fact]
        public void CoordinatorRunsWavesOfPooledEnemiesConfiguredFromTheSpawnerAndEnds()
        {
            Arena arena = LoadArena(2, 2, 3);
            int ends = 0;
            arena.coordinator.EndEvent.endSpawnerEvent.AddListener(p => ends++);

            // RunUntil is asserted true where a condition must come about, and false with a frame
            // limit where it must not happen within those frames.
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
            // Only three goblins are pooled and two are dead, so wave 1's pair must include at
            // least one goblin reused from wave 0.
            Assert.True(Host.RunUntil(() => Live().Count == 2));
            Assert.All(Live(), c => Assert.Equal(20f, c.transform.position.x));

            foreach (Character c in Live())
            {
                c.SetDead(DeathType.NORMAL);
            }
            // The end count is checked rather than Live alone, because an empty field also occurs
            // briefly between waves.
            Assert.True(Host.RunUntil(() => ends == 1));
            Assert.Empty(Live());
        }

        /// <summary>
        /// Kills through SetDead, so each wave sees real deaths and its RemainingLiveSpawnedObjects
        /// condition can complete.
        /// </summary>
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
            // ManualWaveSpawn keeps the coordinator from starting waves by itself, and Loop lets
            // the third start wrap back to wave 0. Each wave spawns one goblin from a pool of two.
            Arena arena = LoadArena(2, 1, 2, c => { c.ManualWaveSpawn = true; c.Loop = true; });
            int completed = 0, ends = 0;
            arena.coordinator.WaveCompletedEvent.spawnerWaveCompletedEvent.AddListener(p => completed++);
            arena.coordinator.EndEvent.endSpawnerEvent.AddListener(p => ends++);
            // A two-state director: NEXT moves Wait to Start, whose StartSpawnerWave action
            // targets the coordinator's GameObject and returns to Wait on FINISHED. Each NEXT is
            // therefore expected to start one wave.
            PlayMakerFSM director = Host.Build<PlayMakerFSM>(f =>
            {
                f.Fsm.AddState("Wait").AddTransition("NEXT", "Start");
                FsmOwnerDefault target = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject };
                target.GameObject.Value = arena.coordinator.gameObject;
                f.Fsm.AddState("Start", new StartSpawnerWave { spawnerCoordinatorGO = target }).AddTransition("FINISHED", "Wait");
            });
            // Twenty frames without any enemy show that nothing spawns before the first manual
            // start.
            Assert.False(Host.RunUntil(() => Live().Count > 0, 20));

            // Positions for three starts: wave 0, wave 1, then wave 0 again because Loop wraps the
            // list.
            float[] expected = { 10f, 20f, 10f };
            for (int wave = 0; wave < expected.Length; wave++)
            {
                director.SendEvent("NEXT");
                Assert.True(Host.RunUntil(() => Live().Count == 1));
                Assert.Equal(expected[wave], Live()[0].transform.position.x);
                KillAll();
                Assert.True(Host.RunUntil(() => completed == wave + 1));
                // After each wave completes, ten quiet frames show that the next wave waits for
                // NEXT rather than starting by itself.
                Assert.False(Host.RunUntil(() => Live().Count > 0, 10));
            }
            // With Loop set, finishing the last wave never raises the end event, so ends stays at
            // zero through all three rounds.
            Assert.Equal(0, ends);
        }

        [Fact]
        public void ManualWaveStartBeyondTheLastWaveIsIgnored()
        {
            // No Loop here, so the wave list ends after wave 1.
            Arena arena = LoadArena(2, 1, 3, c => c.ManualWaveSpawn = true);
            int completed = 0, ends = 0;
            arena.coordinator.WaveCompletedEvent.spawnerWaveCompletedEvent.AddListener(p => completed++);
            arena.coordinator.EndEvent.endSpawnerEvent.AddListener(p => ends++);
            arena.coordinator.StartNextWave();
            Assert.True(Host.RunUntil(() => Live().Count == 1));
            KillAll();
            Assert.True(Host.RunUntil(() => completed == 1));
            arena.coordinator.StartNextWave();
            Assert.True(Host.RunUntil(() => Live().Count == 1));
            Assert.Equal(20f, Live()[0].transform.position.x);

            // both waves started: one more start spawns nothing
            arena.coordinator.StartNextWave();
            // Checking for more than one enemy catches a third spawn alongside wave 1's goblin,
            // which is still alive.
            Assert.False(Host.RunUntil(() => Live().Count > 1, 20));
            KillAll();
            // The end event still fires once the second wave's only enemy dies, despite the extra
            // start.
            Assert.True(Host.RunUntil(() => ends == 1));
        }

        [Fact]
        public void CoordinatorDeactivatedWhileASpawnerSpawnsRunsItsWavesAgainWhenReactivated()
        {
            // A one-second SpawnDelay on wave 0's spawner spaces out its two goblins, so the
            // coordinator can be deactivated when only the first has appeared.
            Arena arena = LoadArena(2, 2, 4, c => c.SpawnerWaveList[0].SpawnerList[0].SpawnDelay = 1.0f);
            Assert.True(Host.RunUntil(() => Live().Count == 1));
            arena.coordinator.Deactivate();
            // Deactivate is expected to remove the goblin already spawned at once, without running
            // another frame.
            Assert.Empty(Live());

            arena.coordinator.Activate();
            // On reactivation wave 0 runs again and yields both goblins, not only the one still
            // pending. Killing them then moves on to wave 1 at x 20.
            Assert.True(Host.RunUntil(() => Live().Count == 2));
            KillAll();
            Assert.True(Host.RunUntil(() => Live().Count == 2));
            Assert.All(Live(), c => Assert.Equal(20f, c.transform.position.x));
        }

        [Fact]
        public void AnEnemyThatAnotherCoordinatorTookFromThePoolIsNotDeactivatedByTheFirst()
        {
            SpawnerCoordinator other = null;
            // A pool of one goblin. setup moves wave 1 out of the main coordinator into a second
            // coordinator, so both coordinators draw the same single pooled enemy.
            Arena arena = LoadArena(2, 1, 1, c =>
            {
                c.ManualWaveSpawn = true;
                c.Loop = true;
                SpawnerWave second = c.SpawnerWaveList[1];
                c.SpawnerWaveList.RemoveAt(1);
                other = Host.Build<SpawnerCoordinator>(o =>
                {
                    o.GameObserver = new GameEventObserver();
                    o.ManualWaveSpawn = true;
                    o.SpawnerWaveList.Add(second);
                });
            });
            int completed = 0;
            arena.coordinator.WaveCompletedEvent.spawnerWaveCompletedEvent.AddListener(p => completed++);
            arena.coordinator.StartNextWave();
            Assert.True(Host.RunUntil(() => Live().Count == 1));
            KillAll();
            Assert.True(Host.RunUntil(() => completed == 1));

            // the pool's one goblin, taken again by the other coordinator's spawner
            other.StartNextWave();
            Assert.True(Host.RunUntil(() => Live().Count == 1));
            Assert.Equal(20f, Live()[0].transform.position.x);
            // The first coordinator must not deactivate the goblin, because the other
            // coordinator's wave now holds it. It stays alive.
            arena.coordinator.Deactivate();
            Assert.Single(Live());
        }

        [Fact]
        public void AnEnemyASpawnerTakesAgainFromThePoolIsCountedOnce()
        {
            // One wave spawns two goblins a second apart from a pool of one, so the second spawn
            // has to take back the first goblin after it dies.
            Arena arena = LoadArena(1, 2, 1, c => c.SpawnerWaveList[0].SpawnerList[0].SpawnDelay = 1.0f);
            Assert.True(Host.RunUntil(() => Live().Count == 1));
            KillAll();
            // A longer frame limit covers the one-second SpawnDelay before the second spawn.
            Assert.True(Host.RunUntil(() => Live().Count == 1, 100));
            // The reused goblin must count once in the active total, not as both the dead first
            // spawn and the live second.
            Assert.Equal(1, arena.coordinator.GetActiveSpawnedObjectsCount());
        }

        [Fact]
        public void TriggeredCoordinatorIsSavedAtACheckpointAndRestoredOnRespawn()
        {
            // isTriggered keeps the coordinator idle until Activate. The observer flags subscribe
            // it to checkpoint activation and to respawn.
            Arena arena = LoadArena(1, 2, 2, c =>
            {
                c.isTriggered = true;
                c.GameObserver.subscribeToCheckPointActivation = true;
                c.GameObserver.subscribeToCheckPointRespawn = true;
            });
            Assert.False(Host.RunUntil(() => Live().Count > 0, 20));

            arena.coordinator.Activate();
            Assert.True(Host.RunUntil(() => Live().Count == 2));
            // No checkpoint has been activated since the coordinator started, so respawning
            // returns it to disabled and clears its enemies.
            Host.RespawnAtCheckpoint();
            Assert.False(arena.coordinator.enabled);
            Assert.Empty(Live());

            arena.coordinator.Activate();
            Assert.True(Host.RunUntil(() => Live().Count == 2));
            // Activating a checkpoint while the coordinator runs saves that state, so the
            // following respawn leaves it enabled with its two goblins alive.
            Host.ActivateCheckpoint("Checkpoint1");
            Host.RespawnAtCheckpoint();
            Assert.True(arena.coordinator.enabled);
            Assert.Equal(2, Live().Count);
        }

        /// <summary>
        /// Builds a named child object whose PlayMakerFSM has one Idle state and declares the given
        /// variables, so a spawner config has FSM variables to write into.
        /// </summary>
        private static PlayMakerFSM FsmChild(GameObject parent, string name, params NamedVariable[] variables)
        {
            GameObject go = new GameObject(name);
            // worldPositionStays false keeps the child at the parent's local origin.
            go.transform.SetParent(parent.transform, false);
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Idle");
            foreach (NamedVariable v in variables)
            {
                fsm.Fsm.Variables.AddVariable(v);
            }
            return fsm;
        }

        /// <summary>
        /// Builds a spawner of type T for a single enemy of the named prefab at x, applies setup,
        /// adds it to the wave and sets the wave as its owner.
        /// </summary>
        private static T Spawn<T>(SpawnerWave wave, string prefab, float x, Action<T> setup) where T : Spawner
        {
            T spawner = Host.Build<T>(s =>
            {
                s.SpawnNumber = 1;
                s.SpawnableObjectId = new ObjectId(prefab);
                s.transform.position = new Vector3(x, 0, 0);
                setup(s);
            }, prefab + "Spawner");
            wave.SpawnerList.Add(spawner);
            spawner.SetSpawnerWaveOwner(wave);
            return spawner;
        }

        [Fact]
        public void FlyingGenericAndProtectedSpawnersWriteTheirConfigsIntoTheSpawnedEnemy()
        {
            FlyingEnemyConfig flying = null;
            HealerBehaviour templateHealer = null;
            SpawnerWave wave = null;
            Host.LoadLevel("Arena", () =>
            {
                // The bat's main FSM points at Patrol and Attack children. Their variables are the
                // ones the flying config is expected to fill in the spawned bat.
                GameObject bat = Host.EnemyPrefab("Bat", e =>
                {
                    FsmVariables main = e.GetComponent<PlayMakerFSM>().FsmVariables;
                    main.FindFsmGameObject("PatrolGameObject").Value = FsmChild(e, "Patrol", new FsmGameObject("PathGameObject")).gameObject;
                    main.FindFsmGameObject("AttackGameObject").Value = FsmChild(e, "Attack", new FsmGameObject("ChasingHeightGameObject"),
                        new FsmFloat("ChasingHeightOffsetMin"), new FsmFloat("ChasingHeightOffsetMax"), new FsmGameObject("Attack Area")).gameObject;
                });
                // Shared setup for the healer prefab and its template: a Speed variable starting
                // at 1, plus a HealerBehaviour.
                Action<GameObject> healer = e =>
                {
                    e.GetComponent<PlayMakerFSM>().Fsm.Variables.AddVariable(new FsmFloat("Speed") { Value = 1 });
                    e.AddComponent<HealerBehaviour>();
                };
                GameObject healerPrefab = Host.EnemyPrefab("Healer", healer);
                GameObject template = Host.EnemyPrefab("HealerTemplate", healer);
                // The template's Speed of 7 differs from the prefab's 1. The later assertion
                // therefore proves the value came from the template.
                template.GetComponent<PlayMakerFSM>().FsmVariables.FindFsmFloat("Speed").Value = 7;
                templateHealer = template.GetComponent<HealerBehaviour>();
                templateHealer.healingArea = new GameObject("HealingArea").AddComponent<BoxCollider2D>();
                template.SetActive(true);
                // The knight is an inactive parent holding the enemy body and a shield. That
                // parent, not the body, is what gets pooled.
                GameObject knight = new GameObject("Knight");
                knight.SetActive(false);
                GameObject knightBody = Host.EnemyPrefab("KnightBody");
                knightBody.transform.SetParent(knight.transform, false);
                knightBody.SetActive(true);
                Host.ShieldPrefab(knightBody, knight).gameObject.SetActive(true);

                Host.Build<SpawnerSystem>(s =>
                {
                    foreach (GameObject prefab in new[] { bat, healerPrefab, knight })
                    {
                        s.PoolList.Add(new ObjectPool { prefab = prefab, poolSize = 1 });
                    }
                });
                flying = Host.Build<FlyingEnemyConfig>(c =>
                {
                    c.path = new GameObject("Path");
                    c.chasingHeight = new GameObject("Height");
                    c.chasingHeightOffsetMin = 2;
                    c.chasingHeightOffsetMax = 3;
                    c.attackArea = new GameObject("BatAttackArea");
                });
                GenericEnemyConfig generic = Host.Build<GenericEnemyConfig>(c =>
                {
                    // The generic config gets the template and one FSMData entry naming the FSM
                    // "FSM" and its variable Speed. This is the value the test later expects on
                    // the spawned healer.
                    Host.Set(c, "enemyTemplate", template);
                    Host.Set(c, "fsmDataList", Host.ListOf(typeof(GenericEnemyConfig), "FSMData",
                        new object[] { "fsmName", "FSM", "varNameList", new List<string> { "Speed" } }));
                    Host.Set(c, "arrayListProxyNameList", new List<string>());
                });
                wave = Host.Build<SpawnerWave>();
                Spawn<FlyingEnemySpawner>(wave, "Bat", 10, s => s.spawnerConfig = new EnemySpawnerUtils.FlyingEnemySpawnerConfig { flyingEnemyConfigReference = flying });
                Spawn<GenericEnemySpawner>(wave, "Healer", 20, s => s.spawnerConfig = new EnemySpawnerUtils.GenericEnemySpawnerConfig { genericEnemyConfigReference = generic });
                // The protected spawner gets a plain config; the test only checks that the body
                // and shield end up at the spawner's position.
                Spawn<ProtectedEnemySpawner>(wave, "Knight", 30, s => s.spawnerConfig = new EnemySpawnerUtils.EnemySpawnerConfig());
                wave.NextWaveCondition = SpawnerWave.NextSpawnerWaveCondition.RemainingLiveSpawnedObjects;
                Host.Build<SpawnerCoordinator>(c =>
                {
                    c.GameObserver = new GameEventObserver();
                    c.SpawnerWaveList.Add(wave);
                });
            });

            // All three spawners belong to one wave, so three enemies are live at once: bat,
            // healer and knight body.
            Assert.True(Host.RunUntil(() => Live().Count == 3));
            Character batBody = Live().Single(c => c.name.StartsWith("Bat"));
            PlayMakerFSM attack = batBody.transform.Find("Attack").GetComponent<PlayMakerFSM>();
            Assert.Same(flying.path, batBody.transform.Find("Patrol").GetComponent<PlayMakerFSM>().FsmVariables.FindFsmGameObject("PathGameObject").Value);
            Assert.Equal(2f, attack.FsmVariables.FindFsmFloat("ChasingHeightOffsetMin").Value);
            Assert.Same(flying.attackArea, attack.FsmVariables.FindFsmGameObject("Attack Area").Value);

            Character healerBody = Live().Single(c => c.name.StartsWith("Healer"));
            Assert.Equal(7f, healerBody.GetComponent<PlayMakerFSM>().FsmVariables.FindFsmFloat("Speed").Value);
            Assert.Same(templateHealer.healingArea, healerBody.GetComponent<HealerBehaviour>().healingArea);

            Character knightBody = Live().Single(c => c.name.StartsWith("KnightBody"));
            EngineLoop.RunFrame();
            Assert.Equal(30f, knightBody.transform.position.x);
            // The shield is found through the body's parent, the pooled knight object, and must
            // also sit at the spawner's x of 30.
            Assert.Equal(30f, knightBody.transform.parent.GetComponentInChildren<ShieldCoordinator>().transform.position.x);

            KillAll();
            // Once none of its three enemies is alive, the wave is expected to disable itself.
            Assert.True(Host.RunUntil(() => !wave.enabled));
        }
    }
}
