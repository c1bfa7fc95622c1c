/*
 * Checks pooled bullets of each kind: straight, arrow, acid, bomb, straight with explosion and
 * character-carrying. They are fired through PlayMaker actions, firing components, traps and
 * BulletSystem.Fire, then followed frame by frame for velocity, position, hits on characters and
 * deactivation. Private helpers build inactive prefabs with body, trigger box and a small animator
 * graph, fill FSM fire parameters, and find live instances with FindObjectsOfType. Contacts are
 * injected with Physics2DHost.SendTrigger, so target positions matter only where a bullet damages
 * without one.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Storybook.BulletSystem;
using Storybook.BulletSystem.ActionScripts;
using Storybook.BulletSystem.FireParams;
using Storybook.BulletSystem.FireParams.FSM;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace Storybook.Tests
{
    public class BulletsTests : IDisposable
    {
        /// <summary>
        /// Layer index for targets bullets may hurt; HERO + 1 is also given to Host.Layers and is
        /// used for targets that must be spared.
        /// </summary>
        private const int HERO = 8;
        /// <summary>
        /// GameDB returned by Host.Layers, destroyed in Dispose before the world reset.
        /// </summary>
        private readonly GameDB m_db;

        public BulletsTests()
        {
            Host.ResetWorld();
            m_db = Host.Layers(HERO, HERO + 1);
        }

        public void Dispose()
        {
            Object.DestroyImmediate(m_db);
            Host.ResetWorld();
        }

        /// <summary>
        /// usePrefabParameters is false, so the speed and target given here are used; origin and
        /// target objects are left empty and positions come from the vectors, and maxDistance 50
        /// keeps range from ending a shot during a test.
        /// </summary>
        private static StraightFireActionScript StraightFire(string id, float speed, Vector3 from, Vector3 to)
        {
            StraightFireActionScript fire = new StraightFireActionScript { toSpawn = id, usePrefabParameters = false };
            fire.parameters = new FsmStraightBulletFireParamsWithTransform
            {
                origin = new FsmGameObject(), target = new FsmGameObject(),
                originPosition = new FsmVector3 { Value = from }, originRotation = 0f,
                targetPosition = new FsmVector3 { Value = to }, targetRotation = 0f,
                immediateRespawn = false, speed = speed, maxDistance = 50f,
            };
            return fire;
        }

        /// <summary>
        /// FindObjectsOfType returns only active objects, so inactive pooled bullets are skipped
        /// and this yields the first flying bullet or null.
        /// </summary>
        private static StraightFireBullet Flying()
        {
            foreach (StraightFireBullet bullet in Object.FindObjectsOfType<StraightFireBullet>())
            {
                return bullet;
            }
            return null;
        }

        [Fact]
        public void StraightFireActionFiresAPooledBulletThatFliesHitsAndEnds()
        {
            // Pool of 2 Shot bullets hurting HERO, with the hero standing at x = 5 on the line of
            // fire.
            Host.Bullets(2, Host.StraightBulletPrefab("Shot", HERO, 1f));
            Character hero = Host.Target("Hero", HERO, new Vector2(5f, 0f));
            // GO enters the firing state, which spawns the bullet before any frame runs, so Flying
            // can find it straight away.
            Host.Fsm("Fire", StraightFire("Shot", 10f, Vector3.zero, new Vector3(5f, 0f, 0f))).SendEvent("GO");

            StraightFireBullet bullet = Flying();
            Assert.NotNull(bullet);
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            // After two frames the bullet has left the origin and flies at the action's speed of
            // 10 along +x.
            Assert.True(bullet.transform.position.x > 0.1f && bullet.BodyComponent.velocity.x == 10f);

            // The injected contact records a valid attack of 3 on the hero, stops the bullet at
            // once, and deactivates it within the bound.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, bullet.ColliderComponent, hero.GetComponent<Collider2D>());
            Assert.True(hero.ReceivedAttackInfo.IsValid);
            Assert.Equal(3f, hero.ReceivedAttackInfo.Damage);
            Assert.Equal(Vector2.zero, bullet.BodyComponent.velocity);
            Assert.True(Host.RunUntil(() => !bullet.gameObject.activeSelf, 20));
        }

        [Fact]
        public void PrefabParametersAreUsedAfterAPooledBulletFlewWithTheStatesParameters()
        {
            // With a pool of 1, both shots below come from the one pooled bullet.
            Host.Bullets(1, Host.StraightBulletPrefab("Shot", HERO, 2f));
            StraightFireActionScript fire = StraightFire("Shot", 10f, Vector3.zero, Vector3.right);
            PlayMakerFSM fsm = Host.Fsm("Fire", fire);
            fsm.SendEvent("GO");
            Assert.Equal(10f, Flying().BodyComponent.velocity.magnitude);

            // Setting the flag on the action instance the FSM holds, then BACK and GO, fires
            // again; the shot now takes the prefab's speed, the 2f given to StraightBulletPrefab,
            // not the 10 from the earlier flight.
            fire.usePrefabParameters = true;
            fsm.SendEvent("BACK");
            fsm.SendEvent("GO");
            StraightFireBullet bullet = Flying();
            Assert.Equal(2f, bullet.BodyComponent.velocity.magnitude);

            // An id with no pool fires nothing.
            Assert.Null(Storybook.BulletSystem.BulletSystem.Instance.Fire(new ObjectId("NoSuchShot", ObjectId.Usage.Animator), null));
        }

        [Fact]
        public void StraightBulletEndsAtItsMaxDistanceAndFiringBaseUsesItsOwnParameters()
        {
            Host.Bullets(1, Host.StraightBulletPrefab("Shot", HERO, 2f));
            // The component fires with its own parameters: speed 10 toward Vector3.left, ending
            // after 1 unit.
            StraightBulletFire gun = Host.Build<StraightBulletFire>(g =>
            {
                g.bulletId = new ObjectId("Shot", ObjectId.Usage.Animator);
                g.straightBulletFireParams = new StraightBulletFireParams { speed = 10f, maxDistance = 1f, TargetPosition = Vector3.left };
            });
            EngineLoop.RunFrame();
            gun.DoFire();
            StraightFireBullet bullet = Flying();
            Assert.Equal(-10f, bullet.BodyComponent.velocity.x);
            Assert.True(Host.RunUntil(() => !bullet.gameObject.activeSelf, 30));
            // The range around -1 allows for the last frame's step past the 1-unit limit before
            // deactivation.
            Assert.InRange(bullet.transform.position.x, -1.3f, -0.9f);
        }

        [Fact]
        public void DisableAllBulletsStatePutsAwayEveryFlyingBullet()
        {
            Host.Bullets(2, Host.StraightBulletPrefab("Shot", HERO, 2f));
            // Speed 1 keeps both shots well inside range, so after two GOs both bullets of the
            // pool are flying.
            PlayMakerFSM fsm = Host.Fsm("Fire", StraightFire("Shot", 1f, Vector3.zero, Vector3.right));
            fsm.SendEvent("GO");
            fsm.SendEvent("BACK");
            fsm.SendEvent("GO");
            Assert.Equal(2, Object.FindObjectsOfType<StraightFireBullet>().Length);

            // A separate FSM runs DisableAllBullets, after which no active bullet is found.
            Host.Fsm("Clear", new DisableAllBullets()).SendEvent("GO");
            Assert.Empty(Object.FindObjectsOfType<StraightFireBullet>());
        }

        /// <summary>A bullet prefab (inactive, as an asset is) with its body, trigger box and an animator going loop to crash on HitTrigger.</summary>
        private static T Prefab<T>(string name, Action<T> setup) where T : BaseBullet
        {
            // Gravity 0 and a trigger box give a straight flight, and the attack deals 3, the
            // value the arrow and acid tests expect; setup runs after every default, so it can
            // override them, as the bomb's gravity and the acid's target cap do.
            GameObject prefab = new GameObject(name);
            prefab.SetActive(false);
            Rigidbody2D body = prefab.AddComponent<Rigidbody2D>();
            body.gravityScale = 0f;
            BoxCollider2D box = prefab.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            Animator animator = prefab.AddComponent<Animator>();
            animator.AddState("loop", 1f);
            animator.AddState("crash", 0.1f);
            animator.AddTransition("loop", "crash", "HitTrigger");
            T bullet = prefab.AddComponent<T>();
            bullet.BodyComponent = body;
            bullet.ColliderComponent = box;
            bullet.AnimatorComponent = animator;
            bullet.bulletAttack = Host.Attack<AttackTecnique>(3f);
            bullet.gameEventObserver = new GameEventObserver();
            setup(bullet);
            return bullet;
        }

        /// <summary>
        /// Fills only the base fields shared by every FSM fire parameter type and returns the same
        /// object, so kind-specific fields go in the caller's initializer and the result is
        /// assigned inline.
        /// </summary>
        private static T FsmParams<T>(T p, Vector3 from, Vector3 to) where T : FSMBaseFireParams
        {
            p.origin = new FsmGameObject();
            p.target = new FsmGameObject();
            p.originPosition = new FsmVector3 { Value = from };
            p.originRotation = 0f;
            p.targetPosition = new FsmVector3 { Value = to };
            p.targetRotation = 0f;
            p.immediateRespawn = false;
            return p;
        }

        /// <summary>
        /// Like Flying for any component type: the first active instance, or null.
        /// </summary>
        private static T Live<T>() where T : Component
        {
            T[] all = Object.FindObjectsOfType<T>();
            return all.Length > 0 ? all[0] : null;
        }

        [Fact]
        public void ArrowFireActionShootsAnArrowThatSticksInWhatItHitsHurtingOnlyItsLayer()
        {
            Host.Bullets(2, Prefab<ArrowBullet>("Arrow", a =>
            {
                // The mask 1 << HERO = 256 limits harm to the HERO layer.
                a.collisionLayerMask = 1 << HERO;
                a.deactivationStateId = new ObjectId("crash", ObjectId.Usage.Animator);
                a.defaultParameters = new ArrowFireParams { speed = 5f, maxDistance = 1f, TargetPosition = Vector3.right };
            }).gameObject);
            List<float> hits = new List<float>();
            // Both targets share the hits list and stand at (4, 0), off the arrow's upward path;
            // only injected contacts reach them.
            Character hero = Host.Target("Hero", HERO, new Vector2(4f, 0f), hits);
            Character crate = Host.Target("Crate", HERO + 1, new Vector2(4f, 0f), hits);
            ArrowFireActionScript fire = new ArrowFireActionScript { toSpawn = "Arrow", usePrefabParameters = false };
            // State parameters send the arrow at speed 10 toward (0, 4) with range 50; the
            // prefab's speed 5 and 1-unit range matter only in the last part.
            fire.parameters = FsmParams(new FsmArrowFireParamsWithTransform { speed = 10f, maxDistance = 50f }, Vector3.zero, new Vector3(0f, 4f, 0f));
            PlayMakerFSM fsm = Host.Fsm("Fire", fire);
            fsm.SendEvent("GO");

            ArrowBullet arrow = Live<ArrowBullet>();
            EngineLoop.RunFrame();
            Assert.Equal(10f, arrow.BodyComponent.velocity.y, 3);
            Assert.True(arrow.transform.position.y > 0.1f);

            // A crate off the arrow's layer stops it without harm; the arrow hangs in it until its crash state.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, arrow.ColliderComponent, crate.GetComponent<Collider2D>());
            Assert.Empty(hits);
            Assert.Equal(Vector2.zero, arrow.BodyComponent.velocity);
            // The arrow hangs one level below the crate: its parent's parent is the crate's
            // transform.
            Assert.Same(crate.transform, arrow.transform.parent.parent);
            Assert.True(Host.RunUntil(() => !arrow.gameObject.activeSelf, 20));
            // After deactivation the arrow is no longer a direct child of the crate.
            Assert.NotSame(crate.transform, arrow.transform.parent);

            // The second pooled arrow is fired and hits the HERO-layer hero for the 3 set in
            // Prefab.
            fsm.SendEvent("BACK");
            fsm.SendEvent("GO");
            arrow = Live<ArrowBullet>();
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, arrow.ColliderComponent, hero.GetComponent<Collider2D>());
            Assert.Equal(new[] { 3f }, hits);

            // With the prefab's parameters it ends at its max distance.
            fire.usePrefabParameters = true;
            fsm.SendEvent("BACK");
            fsm.SendEvent("GO");
            arrow = Live<ArrowBullet>();
            // At speed 5 the 1-unit range is covered in about 0.2 s, and the distance check allows
            // for the last step past it.
            Assert.True(Host.RunUntil(() => !arrow.gameObject.activeSelf, 80));
            Assert.InRange(arrow.transform.position.magnitude, 0.9f, 1.3f);
        }

        private static AcidBullet AcidPrefab()
        {
            return Prefab<AcidBullet>("Acid", a =>
            {
                // The cloud gets a renderer, a BoundingBoxUpdater and a child named bbox_damage
                // scaled 2 by 2; the acid test injects no contacts, so its hits come from the
                // cloud's own setup.
                a.MeshRendererComponent = a.gameObject.AddComponent<MeshRenderer>();
                a.boundingBoxUpdater = a.gameObject.AddComponent<BoundingBoxUpdater>();
                GameObject damageBox = new GameObject("bbox_damage");
                damageBox.transform.SetParent(a.transform, false);
                damageBox.transform.localScale = new Vector3(2f, 2f, 1f);
                // maxTargetAttack 4 is set on the attack Prefab created; the mask limits harm to
                // HERO and the bullet waits for the crash state.
                a.bulletAttack.maxTargetAttack = 4;
                a.collisionMaskLayer = 1 << HERO;
                a.waitForAnimationState = "crash";
            });
        }

        [Fact]
        public void AcidFireActionSendsACloudThatStopsAtItsRangeHurtsItsLayerEachIntervalAndEndsOnItsTimer()
        {
            Host.Bullets(1, AcidPrefab().gameObject);
            List<float> hits = new List<float>();
            List<float> enemyHits = new List<float>();
            // Both targets stand at x = 0.5, where the cloud stops, and only the HERO-layer one
            // may be hurt.
            Host.Target("Hero", HERO, new Vector2(0.5f, 0f), hits);
            Host.Target("Enemy", HERO + 1, new Vector2(0.5f, 0f), enemyHits);
            AcidFireActionScript fire = new AcidFireActionScript { toSpawn = "Acid", usePrefabParameters = false };
            // State parameters: speed 5 along +x, stop after 0.5 units, damage every 0.3 s, end
            // after a 1 s timer.
            fire.parameters = FsmParams(new FsmAcidFireParamsWithTransform { timer = 1f, damageTimeInterval = 0.3f, maxDistance = 0.5f, speed = 5f, scale = 1f }, Vector3.zero, Vector3.right);
            Host.Fsm("Fire", fire).SendEvent("GO");

            AcidBullet acid = Live<AcidBullet>();
            Assert.Equal(5f, acid.BodyComponent.velocity.x);
            for (int i = 0; i < 10; i++) { EngineLoop.RunFrame(); }
            // After ten frames the cloud has stopped near its 0.5 range, with 0.4 to 0.7 covering
            // the last frame's step.
            Assert.Equal(Vector2.zero, acid.BodyComponent.velocity);
            Assert.InRange(acid.transform.position.x, 0.4f, 0.7f);
            Assert.True(Host.RunUntil(() => !acid.gameObject.activeSelf, 80));
            // Four hits of 3 are expected, all on the HERO target; the timer, the interval and
            // maxTargetAttack all bear on this count.
            Assert.Equal(new[] { 3f, 3f, 3f, 3f }, hits);
            Assert.Empty(enemyHits);
        }

        [Fact]
        public void FiringComponentsFireTheirKindWithTheirOwnParameters()
        {
            // Each prefab gets empty default parameters, so the velocities asserted below can only
            // come from each component's own settings; the bomb alone gets gravity 1 so it arcs.
            Host.Bullets(1, AcidPrefab().gameObject, Prefab<ArrowBullet>("Arrow", a => a.defaultParameters = new ArrowFireParams()).gameObject,
                Prefab<BombBullet>("Bomb", b => { b.defaultParameters = new BombFireParams(); b.BodyComponent.gravityScale = 1f; }).gameObject,
                Prefab<StraightWithExplosionBullet>("Rocket", r => r.defaultParameters = new StraightBulletExplosionParams()).gameObject);
            ArrowFire bow = Host.Build<ArrowFire>(f => { f.bulletId = new ObjectId("Arrow", ObjectId.Usage.Animator); f.arrowFireParams = new ArrowFireParams { speed = 6f, maxDistance = 9f, TargetPosition = Vector3.up }; });
            AcidFire spitter = Host.Build<AcidFire>(f => { f.bulletId = new ObjectId("Acid", ObjectId.Usage.Animator); f.acidFireParameters = new AcidFireParams { speed = 2f, maxDistance = 9f, timer = 5f, TargetPosition = Vector3.left }; });
            BombFire mortar = Host.Build<BombFire>(f => { f.bulletId = new ObjectId("Bomb", ObjectId.Usage.Animator); f.bombFireParams = new BombFireParams { desiredlaunchAngle = 45f, maxLaunchAngle = 60f, maxSpeed = 20f, TargetPosition = new Vector3(4f, 0f, 0f) }; });
            StraightBulletExplosionFire launcher = Host.Build<StraightBulletExplosionFire>(f => { f.bulletId = new ObjectId("Rocket", ObjectId.Usage.Animator); f.straightBulletExplosionParams = new StraightBulletExplosionParams { speed = 3f, maxDistance = 9f, TargetPosition = Vector3.down }; });
            EngineLoop.RunFrame();

            bow.DoFire();
            spitter.DoFire();
            mortar.DoFire();
            launcher.DoFire();
            // Each shot flies at its component's speed toward its target direction: arrow 6 up,
            // acid 2 left, rocket 3 down, while the bomb only has to head up and toward x = 4.
            Assert.Equal(new Vector2(0f, 6f), Live<ArrowBullet>().BodyComponent.velocity);
            Assert.Equal(new Vector2(-2f, 0f), Live<AcidBullet>().BodyComponent.velocity);
            Assert.Equal(new Vector2(0f, -3f), Live<StraightWithExplosionBullet>().BodyComponent.velocity);
            Vector2 lob = Live<BombBullet>().BodyComponent.velocity;
            Assert.True(lob.x > 0f && lob.y > 0f, lob.ToString());
        }

        [Fact]
        public void ArrowAndAcidTrapsFireTheirBulletAtTheirFrequencyReachingTheirTarget()
        {
            Host.Bullets(2, AcidPrefab().gameObject, Prefab<ArrowBullet>("Arrow", a => a.defaultParameters = new ArrowFireParams()).gameObject);
            ArrowBulletTrap bow = Host.Build<ArrowBulletTrap>(t =>
            {
                t.BulletId = new ObjectId("Arrow", ObjectId.Usage.Animator);
                t.Activate = true;
                // Min and max frequency are equal, so the interval between shots is fixed.
                t.FrequencyMin = t.FrequencyMax = 10f;
                t.GameObserver = new GameEventObserver();
                // Neither trap's Params sets maxDistance.
                t.Params = new ArrowFireParams { speed = 10f, TargetPosition = new Vector3(0f, 3f, 0f) };
            });
            AcidBulletTrap spitter = Host.Build<AcidBulletTrap>(t =>
            {
                t.BulletId = new ObjectId("Acid", ObjectId.Usage.Animator);
                t.Activate = true;
                t.FrequencyMin = t.FrequencyMax = 10f;
                t.GameObserver = new GameEventObserver();
                t.Params = new AcidFireParams { speed = 1f, timer = 5f, TargetPosition = new Vector3(-2f, 0f, 0f) };
            });
            EngineLoop.RunFrames(7);

            // The traps filled maxDistance with the distance to their target: (0, 3) gives 3 and
            // (-2, 0) gives 2.
            Assert.Equal(3f, bow.Params.maxDistance);
            Assert.Equal(2f, spitter.Params.maxDistance);
            // Each pool holds 2, and both bullets of each are flying after 7 frames.
            Assert.Equal(2, Object.FindObjectsOfType<AcidBullet>().Length);
            Assert.Equal(2, Object.FindObjectsOfType<ArrowBullet>().Length);
            Assert.Equal(new Vector2(0f, 10f), Live<ArrowBullet>().BodyComponent.velocity);
            Assert.Equal(new Vector2(-1f, 0f), Live<AcidBullet>().BodyComponent.velocity);
        }

        [Fact]
        public void ImmediateArrowFireStateShootsAnArrowAtItsTargetEveryTwentyFrames()
        {
            // The action is given a target object at (-3, 0) and no fire parameters.
            Host.Bullets(3, Prefab<ArrowBullet>("Arrow", a => a.defaultParameters = new ArrowFireParams()).gameObject);
            GameObject target = new GameObject("Target");
            target.transform.position = new Vector3(-3f, 0f, 0f);
            Host.Fsm("Fire", new ImmediateArrowFireActionScript { toSpawn = "Arrow", target = target }).SendEvent("GO");

            EngineLoop.RunFrames(20);
            // After 20 frames exactly one arrow flies along -x at 5, and after 20 more a second
            // one has been fired.
            Assert.Single(Object.FindObjectsOfType<ArrowBullet>());
            Assert.Equal(new Vector2(-5f, 0f), Live<ArrowBullet>().BodyComponent.velocity);
            EngineLoop.RunFrames(20);
            Assert.Equal(2, Object.FindObjectsOfType<ArrowBullet>().Length);
        }

        /// <summary>An explosion prefab in the EffectSystem's pool: blast tells SendEvent at 0.02 s, then ends; its damage box is bbox_damage.</summary>
        private static void Explosions(string name, int hitLayer)
        {
            // The pool holds a single explosion, so a second blast needs the first to have ended;
            // blast moves on to end with no trigger, only hitLayer is hurt, and the attack of 6
            // uses the effect's trigger box.
            GameObject prefab = new GameObject(name);
            prefab.SetActive(false);
            Animator animator = prefab.AddComponent<Animator>();
            animator.AddState(0, "blast", 0.1f).AddEvent(new AnimationEvent { time = 0.02f, functionName = "SendEvent", stringParameter = "Damage" });
            animator.AddState("end", 1f);
            animator.AddTransition("blast", "end");
            prefab.AddComponent<BoundingBoxUpdater>();
            new GameObject("bbox_damage").transform.SetParent(prefab.transform, false);
            BoxCollider2D box = prefab.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            ExplosionEffect effect = prefab.AddComponent<ExplosionEffect>();
            effect.waitForAnimationState = "end";
            effect.collisionMaskLayer = 1 << hitLayer;
            effect.attackTechnique = Host.Attack<AttackTecnique>(6f);
            effect.attackTechnique.tecniqueCollider = box;
            Host.Build<EffectSystem>(e => Host.Set(e, "m_effectPools", new List<Storybook.Utils.ObjectPool> { new Storybook.Utils.ObjectPool { prefab = prefab, poolSize = 1 } }));
        }

        /// <summary>
        /// Unlike Prefab, gravity stays at the Rigidbody2D default of 1, the attack deals 5, crash
        /// leads on to end, and there is no setup callback, so callers adjust the returned
        /// component before pooling it.
        /// </summary>
        private static T Projectile<T>(string name, Vector3 target) where T : BaseBullet
        {
            GameObject prefab = new GameObject(name);
            prefab.SetActive(false);
            Rigidbody2D body = prefab.AddComponent<Rigidbody2D>();
            BoxCollider2D box = prefab.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            Animator animator = prefab.AddComponent<Animator>();
            animator.AddState("loop", 1f);
            animator.AddState("crash", 0.1f);
            animator.AddState("end", 1f);
            animator.AddTransition("loop", "crash", "HitTrigger");
            animator.AddTransition("crash", "end");
            T bullet = prefab.AddComponent<T>();
            bullet.BodyComponent = body;
            bullet.ColliderComponent = box;
            bullet.AnimatorComponent = animator;
            bullet.bulletAttack = Host.Attack<AttackTecnique>(5f);
            bullet.gameEventObserver = new GameEventObserver();
            return bullet;
        }

        /// <summary>
        /// Returns the first active ExplosionEffect or null, so an inactive pooled explosion is not
        /// found.
        /// </summary>
        private static ExplosionEffect Explosion()
        {
            return Object.FindObjectOfType<ExplosionEffect>();
        }

        [Fact]
        public void BombFireActionThrowsABombWhoseFuseStartsOnContactAndWhoseExplosionHurtsItsLayer()
        {
            Explosions("Blast", HERO);
            // The bomb keeps default gravity for its lob, and its own attack of 5 differs from the
            // explosion's 6, so the hit value shows which one landed.
            BombBullet prefab = Projectile<BombBullet>("Bomb", Vector3.zero);
            prefab.waitForAnimationState = "crash";
            prefab.explosionFx = "Blast";
            prefab.collisionLayerMask = 1 << HERO;
            prefab.defaultParameters = new BombFireParams();
            Host.Bullets(1, prefab.gameObject);
            List<float> hits = new List<float>();
            List<float> others = new List<float>();
            Character hero = Host.Target("Hero", HERO, new Vector2(4f, 0f), hits);
            Host.Target("Other", HERO + 1, new Vector2(4f, 0f), others);
            BombFireActionScript fire = new BombFireActionScript { toSpawn = "Bomb", usePrefabParameters = false };
            fire.parameters = new FsmBombFireParamsWithTransform
            {
                origin = new FsmGameObject(), target = new FsmGameObject(),
                originPosition = new FsmVector3 { Value = Vector3.zero }, originRotation = 0f,
                targetPosition = new FsmVector3 { Value = new Vector3(4f, 0f, 0f) }, targetRotation = 0f, immediateRespawn = false,
                desiredlaunchAngle = 45f, maxLaunchAngle = 60f, maxSpeed = 30f, timeToExplode = 0.1f, explodeOnContact = false, explosionScale = 4f,
            };
            Host.Fsm("Throw", fire).SendEvent("GO");

            BombBullet bomb = Object.FindObjectOfType<BombBullet>();
            EngineLoop.RunFrames(2);
            Assert.True(bomb.BodyComponent.velocity.x > 0f && bomb.BodyComponent.velocity.y > 0f);
            // The lob reaches x >= 3.5 with y within 1 of the launch height, so the 45 degree arc
            // lands near the (4, 0) target.
            Assert.True(Host.RunUntil(() => bomb.transform.position.x >= 3.5f, 200));
            Assert.True(bomb.transform.position.y > -1f && bomb.transform.position.y < 1f);

            // The bomb is still active two frames after contact and deactivates when the fuse
            // ends; the blast then hurts the hero once for 6 and never the HERO + 1 target.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, bomb.ColliderComponent, hero.GetComponent<Collider2D>());
            EngineLoop.RunFrames(2);
            Assert.True(bomb.gameObject.activeSelf);
            Assert.True(Host.RunUntil(() => !bomb.gameObject.activeSelf, 30));
            ExplosionEffect explosion = Explosion();
            Assert.NotNull(explosion);
            Assert.Equal(4f, explosion.transform.localScale.x);
            Assert.True(Host.RunUntil(() => hits.Count > 0, 10));
            Assert.Equal(new[] { 6f }, hits);
            Assert.Empty(others);
            Assert.True(Host.RunUntil(() => !explosion.gameObject.activeSelf, 80));
        }

        [Fact]
        public void StraightBulletWithExplosionBlowsUpAtItsRangeOrOnContactWithItsOwnAttack()
        {
            Explosions("Blast", HERO);
            StraightWithExplosionBullet prefab = Projectile<StraightWithExplosionBullet>("Grenade", Vector3.right);
            prefab.BodyComponent.gravityScale = 0f;
            prefab.collisionLayerMask = 1 << HERO;
            prefab.endAnimationId = new ObjectId("end", ObjectId.Usage.Animator);
            prefab.explosionId = new ObjectId("Blast", ObjectId.Usage.Animator);
            // The grenade has no gravity, and its defaults of speed 10 toward +x with a 2-unit
            // range apply because Fire is called with null parameters.
            prefab.defaultParameters = new StraightBulletExplosionParams { speed = 10f, maxDistance = 2f, explosionScale = 1f, TargetPosition = Vector3.right };
            BulletSystem.BulletSystem system = Host.Bullets(1, prefab.gameObject);
            List<float> hits = new List<float>();
            Host.Target("Hero", HERO, new Vector2(2.5f, 0f), hits);
            ObjectId grenade = new ObjectId("Grenade", ObjectId.Usage.Animator);

            StraightWithExplosionBullet shot = system.Fire(grenade, null).GetComponent<StraightWithExplosionBullet>();
            // The explosion appears at range with the shot stopped at x about 2, compared with
            // precision 0, that is rounded to whole units.
            Assert.True(Host.RunUntil(() => Explosion() != null, 30));
            Assert.Equal(Vector2.zero, shot.BodyComponent.velocity);
            Assert.Equal(2f, shot.transform.position.x, 0);
            // The hero at 2.5 takes 5, the grenade's own attack from Projectile, not the
            // explosion's 6.
            Assert.True(Host.RunUntil(() => hits.Count > 0, 10));
            Assert.Equal(new[] { 5f }, hits);
            Assert.True(Host.RunUntil(() => !shot.gameObject.activeSelf, 80));
            // Waiting for the explosion to end frees the single pooled explosion for the second
            // shot.
            Assert.True(Host.RunUntil(() => Explosion() == null, 80));

            // Blown up at once by what it touches, far from the hero.
            shot = system.Fire(grenade, null).GetComponent<StraightWithExplosionBullet>();
            EngineLoop.RunFrame();
            // The wall is on HERO + 2, outside the mask, yet the contact stops the shot and blows
            // it up near the origin; hits still holds one entry, so the hero at 2.5 takes no
            // second hit.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, shot.ColliderComponent, Host.Body("Wall", HERO + 2, Vector2.zero, Vector2.one));
            Assert.Equal(Vector2.zero, shot.BodyComponent.velocity);
            Assert.NotNull(Explosion());
            EngineLoop.RunFrames(10);
            Assert.Single(hits);
        }

        [Fact]
        public void CharacterBulletCarriesItsCharacterAlongAndKillsItOnHittingItsLayer()
        {
            CharacterBullet prefab = Projectile<CharacterBullet>("Cannonball", Vector3.zero);
            prefab.BodyComponent.gravityScale = 0f;
            // Only HERO is in the mask, so the flyer on HERO + 1 is never hurt by its own bullet's
            // contact.
            prefab.collisionMaskLayer = 1 << HERO;
            BulletSystem.BulletSystem system = Host.Bullets(1, prefab.gameObject);
            List<float> hits = new List<float>();
            Character hero = Host.Target("Hero", HERO, new Vector2(5f, 0f), hits);
            Character flyer = Host.Build<Character>(c =>
            {
                c.gameObject.layer = HERO + 1;
                c.charaRigidBody = c.gameObject.AddComponent<Rigidbody2D>();
                c.charaRigidBody.gravityScale = 0f;
                c.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1f, 2f);
                c.Animator = c.gameObject.AddComponent<Animator>();
                c.damageReceivedEvent.damageEvent = new EventWithParameters();
            }, "Flyer");
            EngineLoop.RunFrame();
            // The flyer has no gravity and a 1 by 2 box, and moves at 8 along x from here.
            flyer.RigidBody.velocity = new Vector2(8f, 0f);

            // The fire parameters name the flyer as the character to follow.
            CharacterBulletFireParams shot = new CharacterBulletFireParams { CharacterToFollow = flyer };
            CharacterBullet bullet = system.Fire(new ObjectId("Cannonball", ObjectId.Usage.Animator), shot).GetComponent<CharacterBullet>();
            EngineLoop.RunFrames(5);
            Assert.True(flyer.transform.position.x > 0.5f);
            // Five frames on, the bullet body's x matches the flyer's, the bullet's box takes the
            // flyer's height of 2, and the flyer is turned to -90 degrees within 1 degree.
            Assert.Equal(flyer.RigidBody.position.x, bullet.BodyComponent.position.x, 2);
            Assert.Equal(2f, ((BoxCollider2D)bullet.ColliderComponent).size.y);
            Assert.Equal(0f, Mathf.DeltaAngle(-90f, flyer.RigidBody.rotation), 1);

            // Contact with the flyer itself does nothing; contact with the hero hits for 5 and
            // kills the flyer, and two frames later the bullet is inactive and the flyer's
            // rotation is back to 0.
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, bullet.ColliderComponent, flyer.GetComponent<Collider2D>());
            Assert.False(flyer.IsDead);
            Physics2DHost.SendTrigger(ContactPhase2D.Enter, bullet.ColliderComponent, hero.GetComponent<Collider2D>());
            Assert.Equal(new[] { 5f }, hits);
            Assert.True(flyer.IsDead);
            EngineLoop.RunFrames(2);
            Assert.False(bullet.gameObject.activeSelf);
            Assert.Equal(0f, flyer.RigidBody.rotation);
        }
    }
}
