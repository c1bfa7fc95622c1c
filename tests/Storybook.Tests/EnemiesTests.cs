/*
 * Tests enemy behaviour by building small scenes through Host, stepping them with
 * EngineLoop.RunFrame or Host.RunUntil, and asserting on transforms, FSM states and variables,
 * animator parameters and pooled effect copies. xUnit creates a new instance for each test, so the
 * constructor's world reset and system boot run before every test and Dispose runs after it.
 * Helpers build effect pools, inactive prefabs, attacks and enemies whose main FSM carries
 * InitialHealth and CurrentHealth. Most tests build pools before the enemies that draw from them,
 * run one frame so the new components start, and only then trigger the behaviour under test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using Storybook.ActionScript;
using UnityEngine;
using Xunit;

namespace Storybook.Tests
{
    public class EnemiesTests : IDisposable
    {
        /// <summary>
        /// Resets the world before anything else so nothing from an earlier test remains. It then
        /// gives LastUpdateObserver order 1000 in EngineLoop's execution order table before the
        /// level systems boot, and creates a GameDB with its constants.
        /// </summary>
        public EnemiesTests()
        {
            Host.ResetWorld();
            // Dispose removes this entry again, so the order setting does not carry over into
            // other tests.
            EngineLoop.ExecutionOrder[typeof(LastUpdateObserver)] = 1000;
            Host.BootLevelSystems();
            m_gameDB = ScriptableObject.CreateInstance<GameDB>();
            m_gameDB.gameConstants = ScriptableObject.CreateInstance<GameConstantsDB>();
            m_gameDB.gameConstants.maxSpeedUnderAttack = 100;
        }

        private readonly GameDB m_gameDB;

        /// <summary>
        /// Undoes the constructor: it resets the world, destroys the GameDB the constructor created
        /// and removes the LastUpdateObserver order entry.
        /// </summary>
        public void Dispose()
        {
            Host.ResetWorld();
            UnityEngine.Object.DestroyImmediate(m_gameDB);
            EngineLoop.ExecutionOrder.Remove(typeof(LastUpdateObserver));
        }

        /// <summary>The effect system with a pool for each of the effect prefabs.</summary>
        private static EffectSystem Effects(params GameObject[] prefabs)
        {
            // Each prefab gets a pool of two copies, stored through Host.Set into the private
            // field m_effectPools. Two copies matter in the gib test: the Arm gib is drawn once
            // for the valid launch and again for the refused one.
            return Host.Build<EffectSystem>(e => Host.Set(e, "m_effectPools", prefabs.Select(p => new Utils.ObjectPool { prefab = p, poolSize = 2 }).ToList()));
        }

        /// <summary>
        /// The object is deactivated before the component is added, so Unity defers the component's
        /// Awake until a copy is activated. The name becomes the prefab name, and spawned copies
        /// appear as name plus "(Clone)", which is what the tests look up.
        /// </summary>
        private static T EffectPrefab<T>(string name) where T : Component
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            return go.AddComponent<T>();
        }

        /// <summary>
        /// The impulse is along x only. For example, Attack(8, 10) has impulse (8, 0), magnitude 8,
        /// which is above the strong-hit threshold of 5 used in the animation test.
        /// </summary>
        private static AttackInfo Attack(float impulse, float damage)
        {
            return new AttackInfo { Impulse = new Vector2(impulse, 0), Damage = damage };
        }

        /// <summary>An enemy placed in the scene, active, with its main FSM's health variables.</summary>
        private static Character Enemy(string name, Vector3 position, Action<GameObject> extra = null)
        {
            // Both health variables are added inside the prefab callback, before the object is
            // positioned and activated. Both start at 100, so every enemy begins at full health,
            // and the caller's extra setup runs after them.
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
            // Subscribing to checkpoint activation and respawn lets the reset controller capture
            // state and restore it. The listener counts how often a restore deactivates the
            // character.
            Character enemy = Enemy("Goblin", new Vector3(1, 0, 0), e =>
            {
                EnemyCharacterResetController reset = e.GetComponent<EnemyCharacterResetController>();
                reset.EventObserver.subscribeToCheckPointActivation = true;
                reset.EventObserver.subscribeToCheckPointRespawn = true;
                reset.characterDeactivatedOnRestore.AddListener(() => deactivated++);
            });
            PlayMakerFSM fsm = enemy.GetComponent<PlayMakerFSM>();
            // One frame lets the components start before Checkpoint1 records the enemy at (1, 0,
            // 0), facing right and in Idle.
            EngineLoop.RunFrame();
            Host.ActivateCheckpoint("Checkpoint1");

            // Changes position, facing (scale x of -1), FSM state and stun, all of which the
            // respawn must undo.
            enemy.transform.position = new Vector3(6, 2, 0);
            enemy.transform.localScale = new Vector3(-1, 1, 1);
            fsm.SetState("Chase");
            enemy.SetStunned();
            Host.RespawnAtCheckpoint();
            Assert.True(Vector3.Distance(new Vector3(1, 0, 0), enemy.transform.position) < 0.01f);
            Assert.Equal(1f, enemy.transform.localScale.x);
            Assert.Equal("Idle", fsm.ActiveStateName);
            Assert.False(enemy.IsStunned);

            // The enemy is already dead when Checkpoint2 is activated, so the respawn keeps it
            // dead and inactive. The deactivation event fires exactly once.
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
            // A 10 by 10 trigger area centred at the origin, so the Goblin at x 2 lies inside it.
            BoxCollider2D area = new GameObject("HealingArea").AddComponent<BoxCollider2D>();
            area.size = new Vector2(10, 10);
            area.isTrigger = true;
            Character healer = Enemy("Shaman", Vector3.zero, e =>
            {
                e.AddComponent<HealerBehaviour>().healingArea = area;
            });
            Character hurt = Enemy("Goblin", new Vector3(2, 0, 0), e =>
            {
                // Gives the hurt enemy a collider that can overlap the healing area.
                e.AddComponent<BoxCollider2D>();
                EnemyHealingComponent healing = e.AddComponent<EnemyHealingComponent>();
                healing.damageFSM = e.GetComponent<PlayMakerFSM>();
                healing.initialHealthVariable = "InitialHealth";
                e.GetComponent<Character>().healingComponent = healing;
                // The reset controller shares the healing component, so ExecuteReset below can end
                // the healing.
                e.GetComponent<EnemyCharacterResetController>().healingComponent = healing;
            });
            FsmFloat health = hurt.GetComponent<PlayMakerFSM>().FsmVariables.FindFsmFloat("CurrentHealth");
            health.Value = 99;

            // One frame raises health from 99 to 99.2, a step of 0.2 compared to three decimals.
            EngineLoop.RunFrame();
            Assert.Equal(99.2f, health.Value, 3);
            Assert.True(hurt.IsHealing);
            // RunUntil returns true once healing stops, and health then stands at exactly the
            // InitialHealth of 100, not above it.
            Assert.True(Host.RunUntil(() => !hurt.IsHealing));
            Assert.Equal(100f, health.Value);

            health.Value = 50;
            EngineLoop.RunFrame();
            Assert.True(hurt.IsHealing);
            // A reset during healing ends it at once, without another frame.
            hurt.GetComponent<EnemyCharacterResetController>().ExecuteReset();
            Assert.False(hurt.IsHealing);

            // With the healer dead, a further frame leaves the enemy's health unchanged.
            healer.SetDead(DeathType.NORMAL);
            float before = health.Value;
            EngineLoop.RunFrame();
            Assert.Equal(before, health.Value);
        }

        [Fact]
        public void EnemyAnimationInputTurnsReceivedAttacksAndStatesIntoAnimatorParametersAndEffects()
        {
            // The blood prefab has a child Drops with a ParticleSystem, registered as its only
            // particle system owner.
            Effects.BloodParticleBehaviour blood = EffectPrefab<Effects.BloodParticleBehaviour>("BloodEffect");
            GameObject drops = new GameObject("Drops");
            drops.transform.SetParent(blood.transform, false);
            drops.AddComponent<ParticleSystem>();
            blood.particleSystemOwners = new List<GameObject> { drops };
            // The StunStars pool name matches the id in stunEffectList and in the stun attack's
            // StunInfo.
            Effects(blood.gameObject, EffectPrefab<StunEffect>("StunStars").gameObject);
            Character enemy = Enemy("Goblin", Vector3.zero, e =>
            {
                EnemyAnimationInput input = e.GetComponent<EnemyAnimationInput>();
                // With a threshold of 5, an impulse of 2 sets only the normal-hit trigger and an
                // impulse of 8 sets the strong-hit trigger.
                input.strongHitImpulseThreshold = 5;
                input.stunEffectList.Add(new ObjectId("StunStars"));
                input.StunDummy = e.transform;
                input.FreezeEffect = false;
                input.ParryAnimationEnabled = true;
                Character c = e.GetComponent<Character>();
                c.parryModule.enabled = true;
                // One enabled protection module with parry mask 1. Its id "Shield block" is also
                // the animator trigger checked after the parried attack.
                c.parryModule.protectionModuleList = new[] { new ProtectionModule { moduleEnabled = true, parryMask = (BitMask)1, protectionModuleId = new ObjectId("Shield block") } };
            });
            EnemyAnimationInput anim = enemy.GetComponent<EnemyAnimationInput>();
            Animator animator = enemy.animator;
            EngineLoop.RunFrame();

            enemy.ReceiveAttack(Attack(2, 10));
            EngineLoop.RunFrame();
            Assert.True(animator.GetTrigger(anim.NormalHitParam.Id));
            Assert.False(animator.GetTrigger(anim.StrongHitParam.Id));
            Assert.True(GameObject.Find("BloodEffect(Clone)").activeSelf);

            enemy.ReceiveAttack(Attack(8, 10));
            EngineLoop.RunFrame();
            Assert.True(animator.GetTrigger(anim.StrongHitParam.Id));

            // Clears the normal-hit trigger left by earlier hits, so the later check shows that
            // the parried attack did not set it again.
            animator.ResetTrigger(anim.NormalHitParam.Id);
            AttackInfo parried = Attack(2, 10);
            // Parry layer 1 matches the module's parry mask of 1, and the attack needs a collider
            // of its own.
            parried.ParryLayer = (BitMask)1;
            parried.AttackCollider = new GameObject("Sword").AddComponent<BoxCollider2D>();
            enemy.ReceiveAttack(parried);
            EngineLoop.RunFrame();
            Assert.True(animator.GetTrigger(new ObjectId("Shield block").Id));
            Assert.False(animator.GetTrigger(anim.NormalHitParam.Id));

            // A zero-damage attack that carries stun info, followed by SetStunned. The stun flag
            // sets the animator bool and activates a pooled StunStars copy, and ResetStunned
            // clears both.
            AttackInfo stun = Attack(2, 0);
            stun.StunInfo = new StunInfo { stunEffectId = new ObjectId("StunStars") };
            enemy.ReceiveAttack(stun);
            enemy.SetStunned();
            EngineLoop.RunFrame();
            Assert.True(animator.GetBool(anim.stunParam.Id));
            StunEffect stars = UnityEngine.Object.FindObjectOfType<StunEffect>();
            Assert.True(stars != null && stars.gameObject.activeSelf);
            enemy.ResetStunned();
            EngineLoop.RunFrame();
            Assert.False(animator.GetBool(anim.stunParam.Id));
            Assert.False(stars.gameObject.activeSelf);

            // Freeze first, then death. Death sets NormalDead and also clears the freeze bool.
            enemy.SetFreezed();
            EngineLoop.RunFrame();
            Assert.True(animator.GetBool(anim.freezeParam.Id));
            enemy.SetDead(DeathType.NORMAL);
            EngineLoop.RunFrame();
            Assert.True(animator.GetBool(anim.NormalDeadParam.Id));
            Assert.False(animator.GetBool(anim.freezeParam.Id));
        }

        [Fact]
        public void SpawnEnemyGibsLaunchesThePooledGibsWithinTheirRangesWithBloodAndFinishes()
        {
            Effects.BloodParticleBehaviour blood = EffectPrefab<Effects.BloodParticleBehaviour>("EnemyBloodEffect");
            blood.particleSystemOwners = new List<GameObject>();
            // Pools for the blood effect and the three gib prefabs, each with two copies.
            Effects(blood.gameObject, Gib("Head"), Gib("Body"), Gib("Arm"));
            Character enemy = Enemy("Goblin", new Vector3(4, 1, 0));
            // Angles are in degrees. Head gets 30 to 60, Body 100 to 150 and Arm 0 to 10, and all
            // share the speed range of 5 to 8 from Params.
            SpawnEnemyGibs gibs = new SpawnEnemyGibs { HeadGib = Params("Head", 30, 60), BodyGib = Params("Body", 100, 150), SecondaryGib = Params("Arm", 0, 10) };
            PlayMakerFSM fsm = enemy.GetComponent<PlayMakerFSM>();
            // The gib action sits in a new Dead state. Entering that state runs it at once, so
            // Finished and the blood copy are checked without another frame.
            fsm.Fsm.AddState("Dead", gibs);
            EngineLoop.RunFrame();

            fsm.SetState("Dead");
            Assert.True(gibs.Finished);
            Assert.True(GameObject.Find("EnemyBloodEffect(Clone)").activeSelf);
            // FindObjectsOfTypeAll also returns the inactive prefabs, so filtering on activeSelf
            // leaves only the three launched copies.
            Effects.GibEffect[] launched = Resources.FindObjectsOfTypeAll<Effects.GibEffect>().Where(g => g.gameObject.activeSelf).ToArray();
            Assert.Equal(3, launched.Length);
            foreach ((string name, GibsParams gib) in new[] { ("Head", gibs.HeadGib), ("Body", gibs.BodyGib), ("Arm", gibs.SecondaryGib) })
            {
                Effects.GibEffect copy = launched.Single(g => g.name.StartsWith(name));
                Vector2 velocity = copy.GetComponent<Rigidbody2D>().velocity;
                // The launch angle comes from Atan2 of the velocity, in degrees, with a tolerance
                // of 0.01. For example, the Head velocity must point between 30 and 60 degrees.
                Assert.InRange(Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg, gib.minSpawnAngle - 0.01f, gib.maxSpawnAngle + 0.01f);
                Assert.InRange(velocity.magnitude, gib.minSpeed - 0.01f, gib.maxSpeed + 0.01f);
                // Each copy starts at the enemy's position of (4, 1, 0).
                Assert.True(Vector3.Distance(new Vector3(4, 1, 0), copy.transform.position) < 0.01f);
            }

            // A minimum angle of 10 above a maximum of 0 is an invalid range. The action logs an
            // "Invalid Rotation" error for it.
            gibs.SecondaryGib = Params("Arm", 10, 0);
            // Leaving Dead and entering it again runs the action a second time with the new
            // parameters.
            fsm.SetState("Idle");
            fsm.SetState("Dead");
            Assert.Contains(Debug.Logs, l => l.type == LogType.Error && l.message.Contains("Invalid Rotation"));
            // The second active Arm copy, not among the first launch, keeps zero velocity. Its
            // launch is refused, yet the action still reports Finished.
            Effects.GibEffect refused = Resources.FindObjectsOfTypeAll<Effects.GibEffect>().Single(g => g.name.StartsWith("Arm") && g.gameObject.activeSelf && !launched.Contains(g));
            Assert.Equal(Vector2.zero, refused.GetComponent<Rigidbody2D>().velocity);
            Assert.True(gibs.Finished);
        }

        /// <summary>A gib prefab: a body that GibEffect launches.</summary>
        private static GameObject Gib(string name)
        {
            // The Rigidbody2D carries the launch velocity that the test reads back.
            GameObject go = EffectPrefab<Effects.GibEffect>(name).gameObject;
            go.AddComponent<Rigidbody2D>();
            return go;
        }

        private static GibsParams Params(string prefab, float minAngle, float maxAngle)
        {
            GibsParams gib = new GibsParams { minSpawnAngle = minAngle, maxSpawnAngle = maxAngle, minSpeed = 5, maxSpeed = 8 };
            // The gib's prefab name links it to the effect pool of the same name.
            gib.SetGibPrefabName(prefab);
            return gib;
        }

        [Fact]
        public void EnemyHudShowsAPooledGaugeWithTheFsmHealthWhileTheEnemyIsHit()
        {
            GameObject gaugePrefab = null;
            Character enemy = null;
            // The level content is built inside the LoadLevel callback, so the enemy and HUD are
            // assigned from there.
            Host.LoadLevel("Den", () =>
            {
                gaugePrefab = new GameObject("EnemyGauge");
                gaugePrefab.SetActive(false);
                // Skeleton data with a single one-second animation called "fill", which BarGauge
                // drives to show the fill.
                Spine.SkeletonData data = new Spine.SkeletonData();
                data.Animations.Add(new Spine.Animation("fill", null, 1));
                Spine.Unity.SkeletonDataAsset asset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
                asset.SetSkeletonData(data);
                BarGauge gauge = gaugePrefab.AddComponent<BarGauge>();
                gauge.targetGauge = gaugePrefab.AddComponent<SkeletonRenderer>();
                gauge.targetGauge.skeletonDataAsset = asset;
                gauge.animationName = "fill";
                // One gauge copy in the spawner pool. Its prefab name matches the HUD's gaugeId
                // "EnemyGauge".
                Host.Build<SpawnerSystem>(s => s.PoolList.Add(new Utils.ObjectPool { prefab = gaugePrefab, poolSize = 1 }));
                // An empty effect system.
                Effects();
                enemy = Enemy("Goblin", new Vector3(3, 0, 0));
                Host.Build<EnemyHUD>(h =>
                {
                    h.enemy = enemy.gameObject;
                    h.damageFSM = enemy.GetComponent<PlayMakerFSM>();
                    h.initialHealthVariable = "InitialHealth";
                    h.currentHealthVariable = "CurrentHealth";
                    h.showTime = 0.5f;
                    h.gaugeId = new ObjectId("EnemyGauge");
                    h.positionOffset = new Vector3(0, 2, 0);
                });
            });
            PlayMakerFSM damage = enemy.GetComponent<PlayMakerFSM>();
            EngineLoop.RunFrame();
            // The gauge copy spawned from the pool: the only BarGauge other than the inactive
            // prefab. It stays hidden until the enemy is hit.
            BarGauge shown = Resources.FindObjectsOfTypeAll<BarGauge>().Single(g => g.gameObject != gaugePrefab);
            Assert.False(shown.gameObject.activeSelf);

            // Damage of 30 with CurrentHealth set to 70 gives a fill of 70 / 100 = 0.7. The gauge
            // sits at the enemy's (3, 0, 0) plus the offset (0, 2, 0), which is (3, 2, 0).
            enemy.ReceiveAttack(Attack(0, 30));
            damage.FsmVariables.FindFsmFloat("CurrentHealth").Value = 70;
            EngineLoop.RunFrame();
            Assert.True(shown.gameObject.activeSelf);
            Assert.Equal(enemy.transform.position + new Vector3(0, 2, 0), shown.transform.position);
            Assert.Equal(0.7f, (float)Host.Get(shown, "m_currentFillPercentage"), 3);
            // After showTime of 0.5 the gauge hides again within 40 frames.
            Assert.True(Host.RunUntil(() => !shown.gameObject.activeSelf, 40));

            // A hit that brings health to 0 leaves the gauge hidden.
            enemy.ReceiveAttack(Attack(0, 70));
            damage.FsmVariables.FindFsmFloat("CurrentHealth").Value = 0;
            EngineLoop.RunFrame();
            Assert.False(shown.gameObject.activeSelf);
        }

        [Fact]
        public void ShieldFollowsItsEnemyTakesItsFsmActionsAndIsRestoredAtTheCheckpoint()
        {
            Character knight = Enemy("Knight", Vector3.zero);
            // Zero gravity keeps the knight exactly where the test places it.
            knight.RigidBody.gravityScale = 0;
            ShieldCoordinator shield = Host.ShieldPrefab(knight.gameObject);
            ShieldCharacterResetController reset = shield.GetComponent<ShieldCharacterResetController>();
            reset.eventObserver.subscribeToCheckPointActivation = true;
            reset.eventObserver.subscribeToCheckPointRespawn = true;
            // Points the FSM actions at the shield coordinator's own object.
            FsmOwnerDefault target = new FsmOwnerDefault { OwnerOption = OwnerDefaultOption.SpecifyGameObject };
            target.GameObject.Value = shield.gameObject;
            PlayMakerFSM damage = shield.damage.GetComponent<PlayMakerFSM>();
            // The Hit state stores an attack of damage 10 and turns refilling on.
            damage.Fsm.GetState("Hit").AddActions(new SetShieldAttackInfo { shieldCoordinatorGameObject = target, damage = 10 },
                new SetShieldRefill { shieldCoordinatorGameObject = target, refilling = true });
            shield.gameObject.SetActive(true);
            EngineLoop.RunFrame();
            // The first generator sits at an offset of (1, 1, 0) from the shield.
            Assert.Equal(new Vector3(1, 1, 0), shield.firstGenerator.transform.position - shield.transform.position);

            knight.transform.position = new Vector3(5, 1, 0);
            EngineLoop.RunFrame();
            Assert.Equal(new Vector3(5, 1, 0), shield.transform.position);
            // While the left body touches the wall, the shield stops following: the knight moves
            // to x 2 but the shield stays at 5. After the contact ends, it catches up to 2.
            BoxCollider2D wall = new GameObject("Wall").AddComponent<BoxCollider2D>();
            Physics2DHost.SendCollision(ContactPhase2D.Enter, shield.leftBody.GetComponent<Collider2D>(), wall);
            knight.transform.position = new Vector3(2, 1, 0);
            EngineLoop.RunFrame();
            Assert.Equal(5f, shield.transform.position.x);
            Physics2DHost.SendCollision(ContactPhase2D.Exit, shield.leftBody.GetComponent<Collider2D>(), wall);
            EngineLoop.RunFrame();
            Assert.Equal(2f, shield.transform.position.x);

            // SendEvent runs the Hit actions at once. The stored attack info is valid only until
            // the next frame clears it.
            damage.SendEvent("HIT");
            Assert.True(shield.ReceivedAttackInfo.IsValid && shield.ReceivedAttackInfo.Damage == 10 && shield.IsRefilling);
            EngineLoop.RunFrame();
            Assert.False(shield.ReceivedAttackInfo.IsValid);

            // Checkpoint1 is taken while the shield is active. Killing its generator and
            // deactivating it is then undone by the respawn, which also returns the damage FSM to
            // Ready.
            Host.ActivateCheckpoint("Checkpoint1");
            shield.firstGenerator.GetComponent<Character>().SetDead(DeathType.NORMAL);
            shield.gameObject.SetActive(false);
            Host.RespawnAtCheckpoint();
            Assert.True(shield.gameObject.activeSelf);
            Assert.False(shield.firstGenerator.GetComponent<Character>().IsDead);
            Assert.Equal("Ready", damage.ActiveStateName);

            // The shield is inactive when Checkpoint2 is taken, so the respawn leaves it inactive.
            shield.gameObject.SetActive(false);
            Host.ActivateCheckpoint("Checkpoint2");
            Host.RespawnAtCheckpoint();
            Assert.False(shield.gameObject.activeSelf);
        }

        [Fact]
        public void ExplosionAnimationEventHitsTheCharactersInsideItsScaledDamageBoxThenItEnds()
        {
            ExplosionEffect explosion = InactiveExplosion();
            GameObject go = explosion.gameObject;
            Animator animator = go.GetComponent<Animator>();
            // Idle moves to Blast on StartTrigger, and Blast, lasting 0.1, moves on to End, the
            // state the explosion waits for before it ends.
            animator.AddState("Idle");
            animator.AddState("Blast", 0.1f);
            animator.AddState("End");
            animator.AddTransition("Idle", "Blast", "StartTrigger");
            animator.AddTransition("Blast", "End");
            // The damage box is scaled to 4 by 2. The assertion of a single 20 shows that the
            // enemy at x 3 is inside it and the one at x 6 is not.
            go.transform.Find("bbox_damage").localScale = new Vector3(4, 2, 1);
            Character near = Enemy("Near", new Vector3(3, 0, 0), e => e.AddComponent<BoxCollider2D>());
            Character far = Enemy("Far", new Vector3(6, 0, 0), e => e.AddComponent<BoxCollider2D>());
            List<float> damages = new List<float>();
            // Each enemy gets a fresh event. Far's listener records -1, so any hit on it would
            // show up in the list.
            near.damageReceivedEvent.damageEvent = new EventWithParameters();
            far.damageReceivedEvent.damageEvent = new EventWithParameters();
            near.damageReceivedEvent.damageEvent.AddListener(p => damages.Add(near.ReceivedAttackInfo.Damage));
            far.damageReceivedEvent.damageEvent.AddListener(p => damages.Add(-1));
            go.SetActive(true);
            EngineLoop.RunFrame();

            explosion.SetParams(2, false);
            explosion.DoStart();
            explosion.SendEvent("Damage");
            Assert.Equal(new[] { 20f }, damages);
            // After the blast, the explosion deactivates itself within 20 frames.
            Assert.True(Host.RunUntil(() => !go.activeSelf, 20));
        }

        [Fact]
        public void ExplosionOverAWallWithoutABodyStillHitsTheCharacterInItsDamageBoxAndPutsItsHitBoxOverIt()
        {
            ExplosionEffect explosion = InactiveExplosion();
            GameObject go = explosion.gameObject;
            BoxCollider2D hitBox = go.GetComponent<BoxCollider2D>();
            // The explosion's own box becomes the technique collider, so its offset can be checked
            // afterwards.
            explosion.attackTechnique.tecniqueCollider = hitBox;
            // The damage box is moved to x 3, where both the wall and the enemy stand.
            go.transform.Find("bbox_damage").localPosition = new Vector3(3, 0, 0);
            Host.At("Wall", 3).AddComponent<BoxCollider2D>();
            Character near = Enemy("Near", new Vector3(3, 0, 0), e => e.AddComponent<BoxCollider2D>());
            List<float> damages = new List<float>();
            near.damageReceivedEvent.damageEvent = new EventWithParameters();
            near.damageReceivedEvent.damageEvent.AddListener(p => damages.Add(near.ReceivedAttackInfo.Damage));
            go.SetActive(true);
            EngineLoop.RunFrame();

            explosion.SendEvent("Damage");
            Assert.Equal(new[] { 20f }, damages);
            // The hit box offset moves over the hit character, to x 3.
            Assert.Equal(3f, hitBox.offset.x, 3);
        }

        /// <summary>
        /// An inactive explosion on layer 2 that hits layer 1 for 20 damage, with its hit box and
        /// its damage box child bbox_damage; each test shapes it before activating it.
        /// </summary>
        private static ExplosionEffect InactiveExplosion()
        {
            GameObject go = new GameObject("Explosion");
            go.SetActive(false);
            go.AddComponent<Animator>();
            go.AddComponent<BoxCollider2D>();
            go.AddComponent<BoundingBoxUpdater>();
            new GameObject("bbox_damage").transform.SetParent(go.transform, false);
            ExplosionEffect explosion = go.AddComponent<ExplosionEffect>();
            explosion.waitForAnimationState = "End";
            go.layer = 2;
            explosion.collisionMaskLayer = 1;
            // Equal minimum and maximum damage make every hit exactly 20, the value the explosion
            // tests assert.
            explosion.attackTechnique = new AttackTecnique { attackData = new AttackData { DamageMin = 20, DamageMax = 20 } };
            return explosion;
        }
    }
}
