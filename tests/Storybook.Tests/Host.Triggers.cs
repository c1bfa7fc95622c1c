using HutongGames.PlayMaker;
using UnityEngine;

namespace Storybook.Tests
{
    /// <summary>Shared by the trigger, trap and bullet tests: bodies on layers, FSMs built in place, the respawn systems.</summary>
    internal static partial class Host
    {
        /// <summary>A trigger-box body on the given layer (a hero, an enemy, a plate's visitor).</summary>
        public static BoxCollider2D Body(string name, int layer, Vector2 position, Vector2 size)
        {
            GameObject go = new GameObject(name);
            go.layer = layer;
            go.transform.position = position;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            box.isTrigger = true;
            return box;
        }

        /// <summary>An FSM whose first state is idle; the named state runs the given actions.</summary>
        public static PlayMakerFSM Fsm(string actState, params FsmStateAction[] actions)
        {
            PlayMakerFSM fsm = new GameObject("Fsm").AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Idle").AddTransition("GO", actState);
            fsm.Fsm.AddState(actState, actions).AddTransition("BACK", "Idle");
            EngineLoop.RunFrame();
            return fsm;
        }

        /// <summary>MainRespawnSystem with a published respawn point, and a camera system for its respawn signal.</summary>
        public static ObjectId BuildRespawn(string point = "Checkpoint")
        {
            Build<MainRespawnSystem>();
            Build<CameraSystem.CameraSystem>(c => c.Camera = new GameObject("Camera").AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>());
            new GameObject(point).AddComponent<RespawnPoint>();
            EngineLoop.RunFrame();
            return new ObjectId(point, ObjectId.Usage.Animator);
        }

        /// <summary>The game's database with each group on its layer (brigade, other); destroy it after the test.</summary>
        public static GameDB Layers(int brigade, int other)
        {
            LayerGroupDB layers = ScriptableObject.CreateInstance<LayerGroupDB>();
            System.Collections.Generic.List<GroupLayer> groups = new System.Collections.Generic.List<GroupLayer>
            {
                new GroupLayer { group = CharacterGroup.BRIGADE, layer = 1 << brigade },
                new GroupLayer { group = CharacterGroup.OTHER, layer = 1 << other },
            };
            Set(layers, "m_groupLayers", groups);
            GameDB db = ScriptableObject.CreateInstance<GameDB>();
            db.layerGroup = layers;
            return db;
        }

        /// <summary>A character that can be hurt, with a trigger box on the layer; the damage of each hit it takes goes to hits.</summary>
        public static Character Target(string name, int layer, Vector2 position, System.Collections.Generic.List<float> hits = null)
        {
            if (LastUpdateObserver.Instance == null)
            {
                Build<LastUpdateObserver>();
            }
            return Build<Character>(c =>
            {
                c.gameObject.layer = layer;
                c.transform.position = position;
                c.gameObject.AddComponent<BoxCollider2D>().isTrigger = true;
                c.damageReceivedEvent.damageEvent = new EventWithParameters();
                if (hits != null)
                {
                    c.damageReceivedEvent.damageEvent.AddListener(p => hits.Add(p.GetFloatParameter(DamageEvent.DAMAGE_PARAM)));
                }
            }, name);
        }

        /// <summary>An attack that deals the given damage.</summary>
        public static T Attack<T>(float damage) where T : AttackTecnique, new()
        {
            T attack = new T();
            attack.attackData = new AttackData();
            attack.attackData.DamageMin = damage;
            attack.attackData.DamageMax = damage;
            return attack;
        }

        /// <summary>A straight bullet prefab (inactive, as an asset is) hurting the layer; its animator crashes on HitTrigger.</summary>
        public static GameObject StraightBulletPrefab(string name, int hitLayer, float defaultSpeed)
        {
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
            Storybook.BulletSystem.StraightFireBullet bullet = prefab.AddComponent<Storybook.BulletSystem.StraightFireBullet>();
            bullet.BodyComponent = body;
            bullet.ColliderComponent = box;
            bullet.AnimatorComponent = animator;
            bullet.bulletAttack = Attack<AttackTecnique>(3f);
            bullet.gameEventObserver = new GameEventObserver();
            bullet.collisionLayerMask = 1 << hitLayer;
            bullet.waitForAnimationState = "crash";
            bullet.defaultParameters = new Storybook.BulletSystem.FireParams.StraightBulletFireParams { speed = defaultSpeed, maxDistance = 100f, TargetPosition = Vector3.right };
            return prefab;
        }

        /// <summary>The BulletSystem with a pool per prefab, its pools built by the level's load group.</summary>
        public static Storybook.BulletSystem.BulletSystem Bullets(int poolSize, params GameObject[] prefabs)
        {
            if (CoroutineSystem.Instance == null)
            {
                Build<CoroutineSystem>();
            }
            if (LevelSystem.Instance == null)
            {
                Build<LevelSystem>();
            }
            Storybook.BulletSystem.BulletSystem system = Build<Storybook.BulletSystem.BulletSystem>(b =>
            {
                foreach (GameObject prefab in prefabs)
                {
                    b.pools.Add(new Storybook.Utils.ObjectPool { prefab = prefab, poolSize = poolSize });
                }
            });
            CoroutineSystem.Instance.LaunchCoroutine(CoroutineSystem.CoroutineGroup.LOAD);
            RunUntil(() => CoroutineSystem.Instance.IsGroupFinished(CoroutineSystem.CoroutineGroup.LOAD));
            return system;
        }

        /// <summary>An observer that follows checkpoints and quick respawns, as the scene's flags set it.</summary>
        public static GameEventObserver Observer()
        {
            GameEventObserver observer = new GameEventObserver();
            observer.subscribeToCheckPointActivation = true;
            observer.subscribeToCheckPointRespawn = true;
            observer.subscribeToQuickRespawnActivation = true;
            observer.subscribeToQuickRespawnRespawn = true;
            return observer;
        }
    }
}
