using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class EnemiesTests : IDisposable
    {
        public EnemiesTests()
        {
            Host.ResetWorld();
            Host.BootLevelSystems();
            Host.Build<EffectSystem>();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>An enemy placed in the scene, active, with its main FSM's health variables.</summary>
        private static Character Enemy(string name, Vector3 position, Action<GameObject> extra = null)
        {
            GameObject go = Host.EnemyPrefab(name, e =>
            {
                e.GetComponent<PlayMakerFSM>().Fsm.Variables.AddVariable(new FsmFloat("InitialHealth") { Value = 100 });
                e.GetComponent<PlayMakerFSM>().Fsm.Variables.AddVariable(new FsmFloat("CurrentHealth") { Value = 100 });
                extra?.Invoke(e);
            });
            go.transform.position = position;
            go.SetActive(true);
            return go.GetComponent<Character>();
        }

        [Fact]
        public void EnemyResetControllerRestoresTheCheckpointStateOnRespawn()
        {
            int deactivated = 0;
            Character enemy = Enemy("Goblin", new Vector3(1, 0, 0), e =>
            {
                EnemyCharacterResetController reset = e.GetComponent<EnemyCharacterResetController>();
                reset.EventObserver.subscribeToCheckPointActivation = true;
                reset.EventObserver.subscribeToCheckPointRespawn = true;
                reset.characterDeactivatedOnRestore.AddListener(() => deactivated++);
            });
            PlayMakerFSM fsm = enemy.GetComponent<PlayMakerFSM>();
            EngineLoop.RunFrame();
            Host.ActivateCheckpoint("Checkpoint1");

            enemy.transform.position = new Vector3(6, 2, 0);
            enemy.transform.localScale = new Vector3(-1, 1, 1);
            fsm.SetState("Chase");
            enemy.SetStunned();
            Host.RespawnAtCheckpoint();
            Assert.True(Vector3.Distance(new Vector3(1, 0, 0), enemy.transform.position) < 0.01f);
            Assert.Equal(1f, enemy.transform.localScale.x);
            Assert.Equal("Idle", fsm.ActiveStateName);
            Assert.False(enemy.IsStunned);

            enemy.SetDead(DeathType.NORMAL);
            Host.ActivateCheckpoint("Checkpoint2");
            Host.RespawnAtCheckpoint();
            Assert.False(enemy.gameObject.activeSelf);
            Assert.True(enemy.IsDead);
            Assert.Equal(1, deactivated);
        }

        [Fact]
        public void HealerHealsTheEnemiesOfItsGroupInItsAreaUpToTheirInitialHealth()
        {
            BoxCollider2D area = new GameObject("HealingArea").AddComponent<BoxCollider2D>();
            area.size = new Vector2(10, 10);
            area.isTrigger = true;
            Character healer = Enemy("Shaman", Vector3.zero, e =>
            {
                e.AddComponent<HealerBehaviour>().healingArea = area;
            });
            Character hurt = Enemy("Goblin", new Vector3(2, 0, 0), e =>
            {
                e.AddComponent<BoxCollider2D>();
                EnemyHealingComponent healing = e.AddComponent<EnemyHealingComponent>();
                healing.damageFSM = e.GetComponent<PlayMakerFSM>();
                healing.initialHealthVariable = "InitialHealth";
                e.GetComponent<Character>().healingComponent = healing;
                e.GetComponent<EnemyCharacterResetController>().healingComponent = healing;
            });
            FsmFloat health = hurt.GetComponent<PlayMakerFSM>().FsmVariables.FindFsmFloat("CurrentHealth");
            health.Value = 99;

            EngineLoop.RunFrame();
            Assert.Equal(99.2f, health.Value, 3);
            Assert.True(hurt.IsHealing);
            Assert.True(Host.RunUntil(() => !hurt.IsHealing));
            Assert.Equal(100f, health.Value);

            health.Value = 50;
            EngineLoop.RunFrame();
            Assert.True(hurt.IsHealing);
            hurt.GetComponent<EnemyCharacterResetController>().ExecuteReset();
            Assert.False(hurt.IsHealing);

            healer.SetDead(DeathType.NORMAL);
            float before = health.Value;
            EngineLoop.RunFrame();
            Assert.Equal(before, health.Value);
        }
    }
}
