using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using Storybook.Utils;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Storybook.Tests
{
    public class TrapsTests : IDisposable
    {
        private const int HERO = 8;
        private const int ENEMY = 9;
        private const int WALL = 10;
        private readonly GameDB m_db;

        public TrapsTests()
        {
            Host.ResetWorld();
            m_db = Host.Layers(HERO, ENEMY);
        }

        public void Dispose()
        {
            Object.DestroyImmediate(m_db);
            Host.ResetWorld();
        }

        private static HiddenTrap Spikes(float damage)
        {
            return Host.Build<HiddenTrap>(t =>
            {
                BoxCollider2D box = t.gameObject.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(2f, 2f);
                t.targetType = TargetType.Brigade;
                t.trapAttackTecnique = Host.Attack<TrapTechnique>(damage);
                t.trapAttackTecnique.tecniqueCollider = box;
                t.GameObserver = new GameEventObserver();
                t.CooldownDamage = 0.5f;
                t.minDamageDuringCooldown = 1f;
                t.maxDamageDuringCooldown = 1f;
            }, "Spikes");
        }

        [Fact]
        public void HiddenTrapHurtsTheBrigadeItOverlapsAndLessDuringItsCooldown()
        {
            HiddenTrap spikes = Spikes(5f);
            List<float> heroHits = new List<float>();
            List<float> enemyHits = new List<float>();
            Character hero = Host.Target("Hero", HERO, new Vector2(0.5f, 0f), heroHits);
            Host.Target("Enemy", ENEMY, new Vector2(-0.5f, 0f), enemyHits);
            Host.Target("FarHero", HERO, new Vector2(10f, 0f), enemyHits);
            EngineLoop.RunFrame();
            Collider2D heroBox = hero.GetComponent<Collider2D>();
            Collider2D spikesBox = spikes.GetComponent<Collider2D>();

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, spikesBox, heroBox);
            Physics2DHost.SendTrigger(ContactPhase2D.Stay, spikesBox, heroBox);
            for (int i = 0; i < 30; i++) { EngineLoop.RunFrame(); }
            Physics2DHost.SendTrigger(ContactPhase2D.Stay, spikesBox, heroBox);
            Assert.Equal(new[] { 5f, 1f, 5f }, heroHits);
            Assert.Empty(enemyHits);
        }

        [Fact]
        public void TrapCoordinatorGivesEveryTrapTheTechniqueNamedByTheEvent()
        {
            HiddenTrap first = Spikes(5f);
            HiddenTrap second = Spikes(5f);
            TrapTechnique fire = Host.Attack<TrapTechnique>(7f);
            fire.tecniqueId = new ObjectId("Fire", ObjectId.Usage.Animator);
            TrapTechnique ice = Host.Attack<TrapTechnique>(2f);
            ice.tecniqueId = new ObjectId("Ice", ObjectId.Usage.Animator);
            fire.tecniqueCollider = ice.tecniqueCollider = first.GetComponent<Collider2D>();
            TrapCoordinator coordinator = Host.Build<TrapCoordinator>(c =>
            {
                c.trapList = new List<Trap> { first, second };
                c.trapAttackTechniqueList = new List<TrapTechnique> { fire, ice };
                c.parameterObjectdId = new ObjectId("Technique", ObjectId.Usage.Animator);
            });
            List<float> hits = new List<float>();
            Character hero = Host.Target("Hero", HERO, Vector2.zero, hits);
            EngineLoop.RunFrame();

            EventParameters parameters = new EventParameters();
            EventObjectIdParameter technique = new EventObjectIdParameter();
            technique.parameterId.SetId(coordinator.parameterObjectdId);
            technique.value.SetId(new ObjectId("Fire", ObjectId.Usage.Animator));
            parameters.objectIdParameterList.Add(technique);
            coordinator.SetTrapsAttackTechnique(parameters);

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, first.GetComponent<Collider2D>(), hero.GetComponent<Collider2D>());
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, second.GetComponent<Collider2D>(), hero.GetComponent<Collider2D>());
            Assert.Equal(new[] { 7f, 7f }, hits);
            Assert.Same(fire, second.trapAttackTecnique);
        }

        [Fact]
        public void StraightBulletTrapSwitchedOnByItsTriggerFiresAtItsFrequencyAndIsRestoredAtRespawn()
        {
            ObjectId checkpoint = Host.BuildRespawn();
            Host.Bullets(3, Host.StraightBulletPrefab("Shot", HERO, 1f));
            StraightBulletTrap trap = Host.Build<StraightBulletTrap>(t =>
            {
                t.BulletId = new ObjectId("Shot", ObjectId.Usage.Animator);
                t.FrequencyMin = t.FrequencyMax = 10f;
                t.GameObserver = Host.Observer();
                t.Params = new Storybook.BulletSystem.FireParams.StraightBulletFireParams { speed = 20f, TargetPosition = new Vector3(4f, 0f, 0f) };
            });
            Storybook.Triggers.HiddenTrigger plate = Host.Build<Storybook.Triggers.HiddenTrigger>(h =>
            {
                h.collider2d = h.gameObject.AddComponent<BoxCollider2D>();
                h.collisionMask = 1 << HERO;
                h.listeners = new List<Storybook.Triggers.Base.TriggerListener> { trap };
                h.mGameEventObserver = new GameEventObserver();
            });
            Collider2D hero = Host.Body("Hero", HERO, Vector2.zero, Vector2.one);
            LevelSystem.Instance.LoadComplete();
            EngineLoop.RunFrame();
            Func<int> flying = () => Object.FindObjectsOfType<Storybook.BulletSystem.StraightFireBullet>().Length;
            for (int i = 0; i < 10; i++) { EngineLoop.RunFrame(); }
            Assert.Equal(0, flying());

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, plate.collider2d, hero);
            for (int i = 0; i < 7; i++) { EngineLoop.RunFrame(); }
            Assert.Equal(2, flying());
            Assert.Equal(4f, trap.Params.maxDistance);

            // Saved on at the checkpoint; switched off on leaving; back on at the respawn.
            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(checkpoint);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, plate.collider2d, hero);
            for (int i = 0; i < 30; i++) { EngineLoop.RunFrame(); }
            Assert.Equal(0, flying());
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);
            for (int i = 0; i < 3; i++) { EngineLoop.RunFrame(); }
            Assert.Equal(1, flying());
        }
    
        [Fact]
        public void SwingTrapSwingIsSavedAtACheckpointAndForcedBackIntoItsFsmAtRespawn()
        {
            ObjectId checkpoint = Host.BuildRespawn();
            PlayMakerFSM fsm = null;
            SwingTrap swing = Host.Build<SwingTrap>(t =>
            {
                fsm = t.gameObject.AddComponent<PlayMakerFSM>();
                fsm.Fsm.AddState("SWING");
                fsm.Fsm.AddState("START");
                FsmVariables v = fsm.Fsm.Variables;
                v.AddVariable(new FsmBool("IsTriggered") { Value = true });
                v.AddVariable(new FsmBool("ImmediateStop"));
                v.AddVariable(new FsmFloat("Angle") { Value = 30f });
                v.AddVariable(new FsmBool("m_active") { Value = true });
                v.AddVariable(new FsmFloat("m_angle") { Value = -30f });
                v.AddVariable(new FsmFloat("m_delay") { Value = 0.5f });
                v.AddVariable(new FsmFloat("m_elapsedTime") { Value = 0.2f });
                foreach (string name in new[] { "m_forceVarValue", "m_forceActiveVar" }) { v.AddVariable(new FsmBool(name)); }
                foreach (string name in new[] { "m_forceAngleSign", "m_forceDelayVar", "m_forceElapsedTimeVar" }) { v.AddVariable(new FsmFloat(name)); }
                v.AddVariable(new FsmQuaternion("m_forceTargetRotation"));
                t.GameObserver = Host.Observer();
                t.transform.localRotation = Quaternion.Euler(0f, 0f, 20f);
            });
            EngineLoop.RunFrame();

            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(checkpoint);
            swing.transform.localRotation = Quaternion.Euler(0f, 0f, 50f);
            fsm.Fsm.Variables.GetFsmBool("m_active").Value = false;
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);

            FsmVariables vars = fsm.Fsm.Variables;
            Assert.Equal("START", fsm.ActiveStateName);
            Assert.True(vars.GetFsmBool("m_forceVarValue").Value && vars.GetFsmBool("m_forceActiveVar").Value);
            Assert.Equal(-1f, vars.GetFsmFloat("m_forceAngleSign").Value);
            Assert.Equal(0.5f, vars.GetFsmFloat("m_forceDelayVar").Value);
            Assert.Equal(0f, vars.GetFsmFloat("m_forceElapsedTimeVar").Value);
            Assert.Equal(20f, swing.transform.localRotation.eulerAngles.z, 3);
        }
    }
}
