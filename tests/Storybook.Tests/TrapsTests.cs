/*
 * Checks trap behaviour: hidden spikes that damage only brigade targets they overlap, a
 * coordinator that puts one technique into every trap, a bullet trap switched by a pressure plate,
 * swing and fountain traps whose PlayMaker FSM state is saved at a checkpoint and forced back at
 * respawn, and a ray that grows until it meets a wall. Each test starts from a reset world and a
 * GameDB built from the HERO and ENEMY layers, which Dispose destroys. Spikes and Fountain build
 * the shared trap fixtures. Targets get a list that the asserts read as per-hit damage, and time
 * moves only through EngineLoop frames and Physics2DHost trigger messages.
 */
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
        /// <summary>
        /// Layer numbers used by targets, bodies and masks; WALL is left out of the GameDB and is
        /// only used in the ray's collidingLayerMask.
        /// </summary>
        private const int HERO = 8;
        private const int ENEMY = 9;
        private const int WALL = 10;
        /// <summary>
        /// Kept so Dispose can destroy it before the world reset.
        /// </summary>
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

        /// <summary>
        /// Builds a 2 by 2 trigger-box trap that deals the given damage; during its 0.5 s cooldown
        /// the minimum and maximum are both 1, so a hit inside the cooldown always deals 1.
        /// </summary>
        private static HiddenTrap Spikes(float damage)
        {
            return Host.Build<HiddenTrap>(t =>
            {
                BoxCollider2D box = t.gameObject.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(2f, 2f);
                t.targetType = TargetType.Brigade;
                t.trapAttackTecnique = Host.Attack<TrapTechnique>(damage);
                // The technique uses the trap's own trigger box as its hit area.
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
            // Hero at x 0.5 and enemy at x -0.5 both lie inside the 2 by 2 box; FarHero at x 10
            // shares enemyHits, so an empty enemyHits shows neither the enemy nor the far hero was
            // hit.
            Character hero = Host.Target("Hero", HERO, new Vector2(0.5f, 0f), heroHits);
            Host.Target("Enemy", ENEMY, new Vector2(-0.5f, 0f), enemyHits);
            Host.Target("FarHero", HERO, new Vector2(10f, 0f), enemyHits);
            EngineLoop.RunFrame();
            Collider2D heroBox = hero.GetComponent<Collider2D>();
            Collider2D spikesBox = spikes.GetComponent<Collider2D>();

            // Enter deals the full 5; the Stay right after falls inside the cooldown and deals 1;
            // after 30 frames the cooldown is expected to be over, so the next Stay deals 5 again.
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
            // The coordinator picks a technique by matching tecniqueId against the id carried in
            // the event.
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

            // The event carries one objectId parameter under the coordinator's parameter id with
            // the value Fire, so both traps are expected to swap their 5-damage spikes technique
            // for fire's 7.
            EventParameters parameters = new EventParameters();
            EventObjectIdParameter technique = new EventObjectIdParameter();
            technique.parameterId.SetId(coordinator.parameterObjectdId);
            technique.value.SetId(new ObjectId("Fire", ObjectId.Usage.Animator));
            parameters.objectIdParameterList.Add(technique);
            coordinator.SetTrapsAttackTechnique(parameters);

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, first.GetComponent<Collider2D>(), hero.GetComponent<Collider2D>());
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, second.GetComponent<Collider2D>(), hero.GetComponent<Collider2D>());
            // Each trap's Enter deals 7, and Assert.Same shows the second trap holds the very same
            // fire instance.
            Assert.Equal(new[] { 7f, 7f }, hits);
            Assert.Same(fire, second.trapAttackTecnique);
        }

        [Fact]
        public void StraightBulletTrapSwitchedOnByItsTriggerFiresAtItsFrequencyAndIsRestoredAtRespawn()
        {
            // The returned checkpoint id is activated later to save the trap's on state.
            ObjectId checkpoint = Host.BuildRespawn();
            Host.Bullets(3, Host.StraightBulletPrefab("Shot", HERO, 1f));
            StraightBulletTrap trap = Host.Build<StraightBulletTrap>(t =>
            {
                t.BulletId = new ObjectId("Shot", ObjectId.Usage.Animator);
                // Equal min and max fix the firing frequency instead of drawing it from a range.
                t.FrequencyMin = t.FrequencyMax = 10f;
                t.GameObserver = Host.Observer();
                // The target lies 4 units along x; after firing, maxDistance is expected to be 4,
                // taken from that target.
                t.Params = new Storybook.BulletSystem.FireParams.StraightBulletFireParams { speed = 20f, TargetPosition = new Vector3(4f, 0f, 0f) };
            });
            Storybook.Triggers.HiddenTrigger plate = Host.Build<Storybook.Triggers.HiddenTrigger>(h =>
            {
                h.collider2d = h.gameObject.AddComponent<BoxCollider2D>();
                // The plate reacts only to colliders on the HERO layer and passes its trigger on
                // to the trap as a listener.
                h.collisionMask = 1 << HERO;
                h.listeners = new List<Storybook.Triggers.Base.TriggerListener> { trap };
                h.mGameEventObserver = new GameEventObserver();
            });
            Collider2D hero = Host.Body("Hero", HERO, Vector2.zero, Vector2.one);
            LevelSystem.Instance.LoadComplete();
            EngineLoop.RunFrame();
            Func<int> flying = () => Object.FindObjectsOfType<Storybook.BulletSystem.StraightFireBullet>().Length;
            // Ten frames pass before the plate is touched, and no bullet may fly in that time.
            for (int i = 0; i < 10; i++) { EngineLoop.RunFrame(); }
            Assert.Equal(0, flying());

            Physics2DHost.SendTrigger(ContactPhase2D.Enter, plate.collider2d, hero);
            // Seven frames after the hero steps on, the trap has fired twice and both bullets are
            // still flying.
            for (int i = 0; i < 7; i++) { EngineLoop.RunFrame(); }
            Assert.Equal(2, flying());
            Assert.Equal(4f, trap.Params.maxDistance);

            // Saved on at the checkpoint; switched off on leaving; back on at the respawn.
            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(checkpoint);
            Physics2DHost.SendTrigger(ContactPhase2D.Exit, plate.collider2d, hero);
            // Thirty frames after the hero steps off, the trap no longer fires and both earlier
            // bullets have gone.
            for (int i = 0; i < 30; i++) { EngineLoop.RunFrame(); }
            Assert.Equal(0, flying());
            // Three frames after a quick respawn one bullet flies, so the on state saved at the
            // checkpoint was restored.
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
                // At save time: active true, m_angle -30, which becomes m_forceAngleSign -1, and
                // delay 0.5; the elapsed time of 0.2 is expected to come back as 0.
                v.AddVariable(new FsmFloat("Angle") { Value = 30f });
                v.AddVariable(new FsmBool("m_active") { Value = true });
                v.AddVariable(new FsmFloat("m_angle") { Value = -30f });
                v.AddVariable(new FsmFloat("m_delay") { Value = 0.5f });
                v.AddVariable(new FsmFloat("m_elapsedTime") { Value = 0.2f });
                foreach (string name in new[] { "m_forceVarValue", "m_forceActiveVar" }) { v.AddVariable(new FsmBool(name)); }
                foreach (string name in new[] { "m_forceAngleSign", "m_forceDelayVar", "m_forceElapsedTimeVar" }) { v.AddVariable(new FsmFloat(name)); }
                v.AddVariable(new FsmQuaternion("m_forceTargetRotation"));
                t.GameObserver = Host.Observer();
                // A z rotation of 20 degrees at save time, which the respawn is expected to
                // restore.
                t.transform.localRotation = Quaternion.Euler(0f, 0f, 20f);
            });
            EngineLoop.RunFrame();

            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(checkpoint);
            // Changes made after the checkpoint, which the respawn must undo.
            swing.transform.localRotation = Quaternion.Euler(0f, 0f, 50f);
            fsm.Fsm.Variables.GetFsmBool("m_active").Value = false;
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);

            FsmVariables vars = fsm.Fsm.Variables;
            // Respawn forces START, sets both force flags, copies sign -1, delay 0.5 and elapsed
            // 0, and puts the rotation back to 20 degrees, checked to 3 decimal places.
            Assert.Equal("START", fsm.ActiveStateName);
            Assert.True(vars.GetFsmBool("m_forceVarValue").Value && vars.GetFsmBool("m_forceActiveVar").Value);
            Assert.Equal(-1f, vars.GetFsmFloat("m_forceAngleSign").Value);
            Assert.Equal(0.5f, vars.GetFsmFloat("m_forceDelayVar").Value);
            Assert.Equal(0f, vars.GetFsmFloat("m_forceElapsedTimeVar").Value);
            Assert.Equal(20f, swing.transform.localRotation.eulerAngles.z, 3);
        }

        /// <summary>A fountain whose FSM goes IDLE --SPRAY--> SPRAY (attack on) --STOP--> DRY (attack off); its damage box follows bbox_damage.</summary>
        private static FountainTrap Fountain(out PlayMakerFSM fsm)
        {
            PlayMakerFSM machine = null;
            FountainTrap trap = Host.Build<FountainTrap>(t =>
            {
                machine = t.gameObject.AddComponent<PlayMakerFSM>();
                machine.Fsm.RestartOnEnable = false;
                // Each action's FsmOwnerDefault points at the FSM's owner, the fountain itself; on
                // runs when SPRAY is entered and off when DRY is entered.
                ActivateFountainAttackTechnique on = new ActivateFountainAttackTechnique { fountainTrapGameObject = new FsmOwnerDefault(), activateAttack = true };
                ActivateFountainAttackTechnique off = new ActivateFountainAttackTechnique { fountainTrapGameObject = new FsmOwnerDefault(), activateAttack = false };
                machine.Fsm.AddState("IDLE").AddTransition("SPRAY", "SPRAY");
                machine.Fsm.AddState("SPRAY", on).AddTransition("STOP", "DRY");
                machine.Fsm.AddState("DRY", off);
                // RESTORE has no transitions; the respawn test expects the FSM to be forced into
                // it.
                machine.Fsm.AddState("RESTORE");
                // Boolean variables that the fountain's checkpoint save and respawn restore read
                // and write.
                foreach (string name in new[] { "Internal_Activate", "Z0_m_forceVarValue", "Z0_m_forceInternalActivateVar", "m_started" })
                {
                    machine.Fsm.Variables.AddVariable(new FsmBool(name));
                }
                t.gameObject.AddComponent<BoundingBoxUpdater>();
                new GameObject("bbox_damage").transform.SetParent(t.transform, false);
                BoxCollider2D box = t.gameObject.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                t.targetType = TargetType.Brigade;
                t.trapAttackTecnique = Host.Attack<TrapTechnique>(2f);
                t.trapAttackTecnique.tecniqueCollider = box;
                t.GameObserver = Host.Observer();
            }, "Fountain");
            // One frame runs so the trap and its FSM have updated once before the caller sends
            // events.
            EngineLoop.RunFrame();
            fsm = machine;
            return trap;
        }

        [Fact]
        public void FountainHurtsTheBrigadeOverItsDamageBoxWhileItsFsmStateHasTheAttackOn()
        {
            List<float> hits = new List<float>();
            List<float> enemyHits = new List<float>();
            // Hero at y 1.2 and enemy at y 0.5; only the hero, which is in the brigade, is
            // expected to be hit.
            Host.Target("Hero", HERO, new Vector2(0f, 1.2f), hits);
            Host.Target("Enemy", ENEMY, new Vector2(0f, 0.5f), enemyHits);
            Fountain(out PlayMakerFSM fsm);
            // In IDLE the attack is off, so three frames pass with no hits.
            EngineLoop.RunFrames(3);
            Assert.Empty(hits);

            // SPRAY switches the attack on, and every hit deals the technique's 2.
            fsm.SendEvent("SPRAY");
            EngineLoop.RunFrames(3);
            Assert.NotEmpty(hits);
            Assert.All(hits, h => Assert.Equal(2f, h));
            Assert.Empty(enemyHits);

            // STOP moves to DRY, which switches the attack off, so the hit count must stay the
            // same over the next three frames.
            fsm.SendEvent("STOP");
            int count = hits.Count;
            EngineLoop.RunFrames(3);
            Assert.Equal(count, hits.Count);
        }

        [Fact]
        public void FountainIsForcedIntoRestoreAtRespawnUnlessAStateMutedItsObserver()
        {
            ObjectId checkpoint = Host.BuildRespawn();
            FountainTrap trap = Fountain(out PlayMakerFSM fsm);
            fsm.SendEvent("SPRAY");
            // Internal_Activate is true when saved and then cleared, so the respawn must bring it
            // back to true while forcing RESTORE.
            fsm.FsmVariables.GetFsmBool("Internal_Activate").Value = true;
            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(checkpoint);
            fsm.FsmVariables.GetFsmBool("Internal_Activate").Value = false;
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);
            Assert.Equal("RESTORE", fsm.ActiveStateName);
            Assert.True(fsm.FsmVariables.GetFsmBool("Z0_m_forceVarValue").Value);
            Assert.True(fsm.FsmVariables.GetFsmBool("Z0_m_forceInternalActivateVar").Value);
            Assert.True(fsm.FsmVariables.GetFsmBool("Internal_Activate").Value);

            // The mute action runs from a separate FSM aimed at the fountain, switching off its
            // event observer; after that a respawn is expected to leave the FSM in DRY.
            ActivateTrapEventObserver mute = new ActivateTrapEventObserver { trapGameObject = new FsmOwnerDefault(), activateEventObserver = false };
            mute.trapGameObject.OwnerOption = OwnerDefaultOption.SpecifyGameObject;
            mute.trapGameObject.GameObject.Value = trap.gameObject;
            Host.Fsm("Mute", mute).SendEvent("GO");
            fsm.SetState("DRY");
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);
            Assert.Equal("DRY", fsm.ActiveStateName);
        }

        [Fact]
        public void SwingTrapMutedByItsStateIsNotForcedBackAtRespawn()
        {
            ObjectId checkpoint = Host.BuildRespawn();
            PlayMakerFSM fsm = null;
            SwingTrap swing = Host.Build<SwingTrap>(t =>
            {
                fsm = t.gameObject.AddComponent<PlayMakerFSM>();
                fsm.Fsm.AddState("SWING");
                fsm.Fsm.AddState("START");
                fsm.Fsm.Variables.AddVariable(new FsmBool("IsTriggered"));
                fsm.Fsm.Variables.AddVariable(new FsmBool("ImmediateStop"));
                t.GameObserver = Host.Observer();
            });
            EngineLoop.RunFrame();
            ActivateSwingTrapEventObserver mute = new ActivateSwingTrapEventObserver { swingTrapGameObject = new FsmOwnerDefault(), activateEventObserver = false };
            mute.swingTrapGameObject.OwnerOption = OwnerDefaultOption.SpecifyGameObject;
            mute.swingTrapGameObject.GameObject.Value = swing.gameObject;
            // The observer is muted before the checkpoint, so nothing saved or forced is expected
            // at respawn and the FSM stays in SWING instead of moving to START.
            Host.Fsm("Mute", mute).SendEvent("GO");

            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(checkpoint);
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);
            Assert.Equal("SWING", fsm.ActiveStateName);
        }

        [Fact]
        public void CollidingRayGrowsUntilAWallStopsItHurtingWhatItsBoxCoversUntilStopped()
        {
            List<float> hits = new List<float>();
            // The hero at y 1.5 is in the ray's path; the wall is centred at y 3.5 with height 1,
            // so its bottom edge is at y 3.
            Host.Target("Hero", HERO, new Vector2(0f, 1.5f), hits);
            Host.Body("Wall", WALL, new Vector2(0f, 3.5f), Vector2.one);
            Animator beam = new GameObject("Beam").AddComponent<Animator>();
            Animator impact = new GameObject("Impact").AddComponent<Animator>();
            CollidingRayGfx gfx = Host.Build<CollidingRayGfx>(g =>
            {
                g.collidingRayAnimator = beam;
                g.impactRayAnimator = impact;
                // At 1 world unit per unit of scale, the beam's y scale is expected to equal the
                // ray length.
                g.worldUnitAtUnitScale = 1f;
                g.deactivateDuration = 0.1f;
                g.activateParameter = new ObjectId("active", ObjectId.Usage.Animator);
            });
            CollidingRay ray = Host.Build<CollidingRay>(r =>
            {
                BoxCollider2D box = r.gameObject.AddComponent<BoxCollider2D>();
                box.isTrigger = true;
                box.size = new Vector2(0.5f, 0.1f);
                r.targetType = TargetType.Brigade;
                r.trapAttackTecnique = Host.Attack<TrapTechnique>(4f);
                r.trapAttackTecnique.tecniqueCollider = box;
                r.GameObserver = new GameEventObserver();
                // The ray grows toward 6 over 0.5 s but only the WALL layer stops it, so it is
                // expected to stop at the wall's bottom edge after 40 frames.
                r.maxLenght = 6f;
                r.timeToMaxLenght = 0.5f;
                r.collidingLayerMask = 1 << WALL;
                r.collidingRayGfx = gfx;
            });
            EngineLoop.RunFrames(5);
            Assert.Empty(hits);

            ray.StartCollidingRay();
            EngineLoop.RunFrames(40);
            // Length 3 comes from the wall bottom at 3.5 minus half its height; the impact sits at
            // y 3 and the beam's y scale is 3.
            Assert.True(ray.IsTouching());
            Assert.Equal(3f, ray.GetRayLenght(), 2);
            Assert.Equal(3f, impact.transform.position.y, 2);
            Assert.Equal(3f, beam.transform.localScale.y, 2);
            Assert.NotEmpty(hits);

            // No new hits may land in the five frames after stopping, and the ray length then
            // reads 0.1 rather than 0.
            ray.StopCollidingRay();
            int count = hits.Count;
            EngineLoop.RunFrames(5);
            Assert.Equal(count, hits.Count);
            Assert.Equal(0.1f, ray.GetRayLenght(), 3);
        }
    }
}
