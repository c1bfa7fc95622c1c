/*
 * Builds, for tests, the scene a brigade runs in. It creates the game database, the boot and
 * manager systems the brigade reaches, a wide ground collider, and a brigade object holding its
 * formations, characters and sound. BuildBrigade keeps the brigade object and each character
 * inactive until all their data is set, because Unity defers Awake on inactive objects. Loaded
 * fills serialized fields that would otherwise be null, the way scene data would. The order is:
 * fill defaults, wire every formation wrapper, run the caller's setup, register the special ids
 * found in the formations as skills, and only then activate the brigade and run one frame.
 */
using System;
using System.Collections.Generic;
using Storybook.Utils;
using UnityEngine;

namespace Storybook.Tests
{
    /// <summary>
    /// A level's brigade as a scene holds it: the game database, the systems the brigade reaches,
    /// a ground collider and a brigade of characters with their bodies, in its formations.
    /// </summary>
    internal static partial class Host
    {
        /// <summary>
        /// Layer numbers used by the scene; as masks, ground is 1 &lt;&lt; 8 = 256, brigade 512 and
        /// enemy 1024.
        /// </summary>
        public const int GroundLayer = 8;
        public const int BrigadeLayer = 9;
        public const int EnemyLayer = 10;

        /// <summary>ResetWorld, and the game database a brigade test loaded is unloaded too.</summary>
        public static void ResetBrigadeWorld()
        {
            ResetWorld();
            UnityEngine.Object.DestroyImmediate(GameDB.Instance);
        }

        public static GameDB BuildGameDB()
        {
            GameDB db = ScriptableObject.CreateInstance<GameDB>();
            db.layerGroup = ScriptableObject.CreateInstance<LayerGroupDB>();
            // Maps the brigade group to the brigade layer's mask and every other character group
            // to the enemy layer's mask.
            Set(db.layerGroup, "m_groupLayers", new List<GroupLayer>
            {
                new GroupLayer { group = CharacterGroup.BRIGADE, layer = 1 << BrigadeLayer },
                new GroupLayer { group = CharacterGroup.OTHER, layer = 1 << EnemyLayer },
            });
            db.gameConstants = ScriptableObject.CreateInstance<GameConstantsDB>();
            db.gameConstants.maxSpeedUnderAttack = 10.0f;
            InputConfig input = Loaded(ScriptableObject.CreateInstance<InputConfig>());
            // A single game-state modifier for the eGame state, filled through Loaded like the
            // input config that holds it.
            Set(input, "GameStateModifierList", new List<GameStateModifier> { Loaded(new GameStateModifier { GameState = GameState.EState.eGame }) });
            Set(db, "m_inputConfig", input);
            Set(db, "m_inputDevice", Loaded(ScriptableObject.CreateInstance<InputDevice>()));
            return db;
        }

        /// <summary>The boot objects of a level with a brigade, then the brigade itself on a ground collider.</summary>
        public static Brigade BuildBrigade(int characterCount = 3, Action<Brigade> setup = null)
        {
            BuildGameDB();
            CoreFlowTests.BuildLoadingBoot();
            Build<SceneReferenceSystem>();
            Build<GameState>();
            Build<GameTimeManager>();
            Build<PlatformSystem>();
            // Removes captured log messages that mention STEAM_APPID, right after the platform
            // system is built.
            Debug.Logs.RemoveAll(l => l.message.Contains("STEAM_APPID"));
            Build<InputReader>();
            Build<LastUpdateObserver>();
            Build<SaveSystem>(s =>
            {
                Set(s, "m_storybookSaveGameDataConfig", new StorybookSaveGameDataConfig
                {
                    settingsSlotConfig = new StorybookSaveGameDataConfig.IdDirectory { id = new ObjectId("Settings"), directory = "settings" },
                    settingsSectionConfig = new StorybookSaveGameDataConfig.IdFile { id = new ObjectId("Options"), filename = "options" },
                    checkpointSectionConfig = new StorybookSaveGameDataConfig.IdFile { id = new ObjectId("Checkpoint"), filename = "checkpoint" },
                });
                Loaded(s);
            });
            Build<MainRespawnSystem>();
            Build<EffectSystem>(e =>
            {
                // The respawn fader is built and activated before the effect system receives it.
                Set(e, "m_respawnFader", BuildFader("RespawnFader"));
                Set(e, "m_effectPools", new List<ObjectPool>
                {
                    EffectPool("SplashInk", go =>
                    {
                        SkeletonAnimation skeleton = go.AddComponent<SkeletonAnimation>();
                        skeleton.skeletonDataAsset = Skeleton("splash");
                        skeleton.AnimationName = "splash";
                        go.AddComponent<MeshRenderer>();
                        go.AddComponent<SimpleGfxEffect>().target = skeleton;
                    }),
                    EffectPool("RespawnParticle", go => go.AddComponent<PathFollower>().particle = go.AddComponent<ParticleSystem>()),
                    EffectPool("Merman song effect ID", go =>
                    {
                        go.AddComponent<Animator>();
                        BoxCollider2D hitBox = go.AddComponent<BoxCollider2D>();
                        hitBox.isTrigger = true;
                        GameObject damageArea = new GameObject("bbox_damage");
                        damageArea.transform.parent = go.transform;
                        damageArea.transform.localScale = new Vector3(4.0f, 4.0f, 1.0f);
                        go.AddComponent<BoundingBoxUpdater>();
                        ExplosionEffect song = Loaded(go.AddComponent<ExplosionEffect>());
                        song.waitForAnimationState = "End";
                        song.attackTechnique.tecniqueCollider = hitBox;
                        song.attackTechnique.maxTargetAttack = 4;
                    }),
                });
            });
            Build<CameraSystem.CameraSystem>(c =>
            {
                c.Camera = new GameObject("Main Camera").AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
                c.Camera.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRails>();
                c.Camera.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRooms>();
                c.Camera.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DCinematics>();
            });
            Build<FormationStartPointSystem>(f =>
            {
                f.firstLevelName = "Forest";
                f.gameEventObserver = new GameEventObserver();
                f.savableObject = Savable(f.gameObject);
                // The formation start point sits at x 0, y 0.5, where a one-unit-tall body rests
                // on the ground's top at y 0.
                f.transform.position = new Vector3(0.0f, 0.5f, 0.0f);
            });
            Build<BrigadeInputManager>(m =>
            {
                m.testudoTimedInteraction = new AxisButtonTimedInteraction();
                m.cometTimedInteraction = new AxisButtonTimedInteraction();
                m.timeFreezingTimedInteraction = new AxisButtonTimedInteraction();
                m.dashTimedInteraction = new AxisButtonTimedInteraction();
                m.teleportTimedInteraction = new AxisButtonTimedInteraction();
            });
            Build<SpecialManager>(s =>
            {
                s.gameEventObserver = Checkpoints();
                s.savableObject = Savable(s.gameObject);
            });

            GameObject ground = new GameObject("Ground");
            ground.layer = GroundLayer;
            // The ground is 100 wide and 1 tall and is centred at y -0.5, so its top surface lies
            // at y 0.
            ground.AddComponent<BoxCollider2D>().size = new Vector2(100.0f, 1.0f);
            ground.transform.position = new Vector3(0.0f, -0.5f, 0.0f);

            GameObject brigadeObject = new GameObject("Brigade");
            // The brigade object stays inactive until the end of this method, so FormationManager
            // and Brigade do not wake before their fields, characters and setup are complete.
            brigadeObject.SetActive(false);
            brigadeObject.layer = BrigadeLayer;
            FormationManager formationManager = brigadeObject.AddComponent<FormationManager>();
            Brigade brigade = brigadeObject.AddComponent<Brigade>();
            formationManager.brigade = brigade;
            formationManager.glideFormation = new GlideFormation();
            formationManager.hangFormation = new HangFormation();
            formationManager.dashFormation = new DashFormation();
            formationManager.cometFormation = new CometFormation();
            formationManager.pullPushFormation = new PullPushFormation();
            formationManager.pyramidFormation = new PyramidFormation();
            formationManager.petrifiedFormation = new PetrifiedFormation();
            // The formations that need no scene data are created directly; Loaded later fills any
            // formation fields still null.
            formationManager.failFormation = new FailFormation();
            // Prefab assets: active themselves, but out of the running scene.
            GameObject prefabs = new GameObject("Prefabs");
            prefabs.SetActive(false);
            GameObject reference = new GameObject("FormationReferencePrefab");
            reference.transform.parent = prefabs.transform;
            reference.AddComponent<FormationInterpolator>().enabled = false;
            reference.AddComponent<FormationReference>();
            reference.AddComponent<BoxCollider2D>().isTrigger = true;
            // The interpolator on the reference prefab starts disabled.
            formationManager.formationGameObjectPrefab = reference;

            brigade.gameEventObserver = Checkpoints();
            brigade.sceneReferenceName = new ObjectId("Brigade");
            brigade.lastChanceSpecialId = new ObjectId("LastChance");
            brigade.lastChanceFillValue = 30.0f;
            brigade.brigadeStatistics = new BrigadeStats
            {
                initialMaxHealth = 100.0f,
                initialMaxStamina = 30.0f,
                initialSingleStaminaDoseRefillTime = 1.0f,
                initialMaxPower = 50.0f,
                staminaSingleDose = 10.0f,
                powerSingleDose = 10.0f,
            };
            brigade.brigadeDeadEvent = new UnityEngine.Events.UnityEvent();
            // Heroes are placed one unit apart along x at height 0.5: Hero0 at x 0, Hero1 at x 1,
            // and so on. Each one is both a member and a starting character.
            for (int i = 0; i < characterCount; i++)
            {
                Character chara = BuildCharacter("Hero" + i, CharacterGroup.BRIGADE, new Vector3(i, 0.5f, 0.0f));
                chara.transform.parent = brigadeObject.transform;
                brigade.allCharacterList.Add(chara);
                brigade.startCharacterList.Add(chara);
            }
            // One hero joins later in the level: only the starting formations are unlocked.
            Character recruit = BuildCharacter("Recruit", CharacterGroup.BRIGADE, new Vector3(characterCount, 0.5f, 0.0f));
            recruit.transform.parent = brigadeObject.transform;
            recruit.gameObject.SetActive(false);
            brigade.allCharacterList.Add(recruit);
            // Loaded runs before the standard configuration is read, so that configuration exists
            // when its gaps and height are set.
            Loaded(formationManager);
            formationManager.standardFormation.standardConfiguration.baseCharaGap = 1.0f;
            formationManager.standardFormation.standardConfiguration.topCharaGap = 1.0f;
            formationManager.standardFormation.standardConfiguration.height = 1.0f;
            Loaded(brigade);
            SoundComponent sound = Loaded(brigadeObject.AddComponent<SoundComponent>());
            GameObject slot = new GameObject("SlotPrefab");
            slot.transform.parent = prefabs.transform;
            // The slot prefab has a kinematic body and the same 0.8 by 1 box as a character.
            slot.AddComponent<Rigidbody2D>().isKinematic = true;
            slot.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.0f);
            slot.AddComponent<BrigadeAnimationInput>();
            // Every public FormationManager field whose type is a FormationWrapper gets the
            // brigade object, the slot prefab and the brigade's SoundComponent. This runs after
            // Loaded so the wrappers filled there are wired as well.
            foreach (System.Reflection.FieldInfo f in typeof(FormationManager).GetFields())
            {
                if (typeof(FormationWrapper).IsAssignableFrom(f.FieldType))
                {
                    FormationConfigurationWrapper configuration = (FormationConfigurationWrapper)((FormationWrapper)f.GetValue(formationManager)).GetFormationConfiguration();
                    configuration.brigadeGameObject = brigadeObject;
                    configuration.characterPrefab = slot;
                    ((FormationAudioInput)Get(f.GetValue(formationManager), "m_formationAudioInput")).soundComponent = sound;
                }
            }
            if (setup != null)
            {
                // The setup callback runs after all wiring and before the special ids are gathered
                // and the brigade is activated. Its changes are in place when the brigade wakes,
                // and any special ids it sets are registered.
                setup(brigade);
            }
            HashSet<ObjectId> specialIds = new HashSet<ObjectId> { brigade.lastChanceSpecialId };
            StandardController controller = formationManager.standardFormation.standardController;
            // The special ids of the three skill-game activation logics; only these skills are
            // marked as needing a special area.
            List<ObjectId> skillGames = new List<ObjectId> { controller.mechanismActivationLogic.skillGameSpecialId, controller.magicActivationLogic.skillGameSpecialId, controller.timeBendingActivationLogic.skillGameSpecialId };
            SpecialIdsIn(formationManager, specialIds, 0);
            foreach (ObjectId id in specialIds)
            {
                // The HashSet already drops duplicate ids. An id that SpecialManager knows neither
                // as a special nor as a listed skill is added as a skill costing one stamina dose.
                if (SpecialManager.Instance.GetSpecialById(id) == null && !SpecialManager.Instance.skillList.Exists(k => k.specialId == id))
                {
                    // The skill game is played in its areas only.
                    SpecialManager.Instance.skillList.Add(new Skill { specialId = id, staminaDoseRequired = 1.0f, requireSpecialArea = skillGames.Contains(id) });
                }
            }
            brigadeObject.SetActive(true);
            // Activating the brigade wakes it and everything under it; the extra frame lets its
            // first update run before it is returned.
            EngineLoop.RunFrame();
            return brigade;
        }

        /// <summary>
        /// Fills the serialized fields a scene's data never leaves null, as Unity's serializer
        /// does on load: [Serializable] class fields, lists, arrays and strings, to a depth of 7.
        /// </summary>
        public static T Loaded<T>(T target, int depth = 0)
        {
            // Calls deeper than 7 return the target untouched, which bounds recursion through
            // self-referencing types.
            if (target == null || depth > 7)
            {
                return target;
            }
            // Walks the class and its bases, stopping before MonoBehaviour or object, and reads
            // only the fields each type declares itself.
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    // A field counts as serialized if it is public or marked [SerializeField], and
                    // is neither [NonSerialized] nor readonly. Unity object references and
                    // interface fields are never filled.
                    bool serialized = (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsNotSerialized && !f.IsInitOnly;
                    Type ft = f.FieldType;
                    if (!serialized || typeof(UnityEngine.Object).IsAssignableFrom(ft) || ft.IsInterface)
                    {
                        continue;
                    }
                    object value = f.GetValue(target);
                    if (value == null)
                    {
                        // A null string becomes empty, and a null array becomes a zero-length
                        // array. A concrete serializable class or a List<> with a parameterless
                        // constructor is created, so a null List<GroupLayer> becomes an empty
                        // list. Any other null is written back as null.
                        if (ft == typeof(string)) value = string.Empty;
                        else if (ft.IsArray) value = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (ft.IsClass && !ft.IsAbstract && (ft.IsSerializable || (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))) && ft.GetConstructor(Type.EmptyTypes) != null) value = Activator.CreateInstance(ft);
                        else if (ft == typeof(ObjectId)) value = new ObjectId();
                        f.SetValue(target, value);
                    }
                    // Only plain serializable class values are descended into, whether just
                    // created or already set; arrays, lists and other generic types are not, so
                    // their elements stay as they are.
                    if (value != null && ft.IsClass && ft.IsSerializable && ft != typeof(string) && !ft.IsArray && !ft.IsGenericType)
                    {
                        Loaded(value, depth + 1);
                    }
                }
            }
            return target;
        }

        /// <summary>The special ids the formations' serialized data names: the level's specials.</summary>
        private static void SpecialIdsIn(object target, HashSet<ObjectId> ids, int depth)
        {
            if (target == null || depth > 7)
            {
                return;
            }
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                // Only public fields are searched. An ObjectId field counts when its name contains
                // "special" in any case; otherwise the search descends into serializable,
                // non-generic class values that are neither Unity objects nor strings.
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(target);
                    if (value is ObjectId id && f.Name.ToLowerInvariant().Contains("special"))
                    {
                        ids.Add(id);
                    }
                    else if (value != null && f.FieldType.IsClass && f.FieldType.IsSerializable && !(value is UnityEngine.Object) && !(value is string) && !f.FieldType.IsArray && !f.FieldType.IsGenericType)
                    {
                        SpecialIdsIn(value, ids, depth + 1);
                    }
                }
            }
        }

        /// <summary>A fader over a Spine skeleton with its fade animations.</summary>
        public static Fader BuildFader(string name)
        {
            Spine.Unity.SkeletonDataAsset asset = Skeleton("out", "in");
            GameObject go = new GameObject(name);
            // The fader object is kept inactive until FadeInComponent is assigned, so the Fader
            // wakes with its skeleton already set.
            go.SetActive(false);
            SkeletonAnimation skeleton = go.AddComponent<SkeletonAnimation>();
            skeleton.skeletonDataAsset = asset;
            Fader fader = Loaded(go.AddComponent<Fader>());
            fader.FadeInComponent = skeleton;
            go.SetActive(true);
            return fader;
        }

        /// <summary>An observer of checkpoint activations and respawns, as a scene's data sets it.</summary>
        public static GameEventObserver Checkpoints()
        {
            return new GameEventObserver { subscribeToCheckPointActivation = true, subscribeToCheckPointRespawn = true };
        }

        /// <summary>Skeleton data with the named animations, a tenth of a second each.</summary>
        public static Spine.Unity.SkeletonDataAsset Skeleton(params string[] animations)
        {
            Spine.SkeletonData data = new Spine.SkeletonData();
            foreach (string animation in animations)
            {
                // Each named animation has no timelines and lasts 0.1 seconds.
                data.Animations.Add(new Spine.Animation(animation, new Spine.ExposedList<Spine.Timeline>(), 0.1f));
            }
            Spine.Unity.SkeletonDataAsset asset = ScriptableObject.CreateInstance<Spine.Unity.SkeletonDataAsset>();
            asset.SetSkeletonData(data);
            return asset;
        }

        /// <summary>An effect pool over a prefab kept out of the running scene.</summary>
        public static ObjectPool EffectPool(string name, Action<GameObject> build)
        {
            GameObject holder = new GameObject(name + "Asset");
            holder.SetActive(false);
            GameObject prefab = new GameObject(name);
            prefab.transform.parent = holder.transform;
            build(prefab);
            // Each pool holds four instances of its prefab.
            return new ObjectPool { prefab = prefab, poolSize = 4 };
        }

        /// <summary>A SavableObject with its own id, as the scene's data gives it.</summary>
        public static SavableObject Savable(GameObject go)
        {
            SavableObject savable = go.AddComponent<SavableObject>();
            savable.savableUID = new SavableUID();
            // A fresh GUID's 16 bytes give every savable built here a different id.
            Set(savable.savableUID, "uidAsByteArray", Guid.NewGuid().ToByteArray());
            return savable;
        }

        /// <summary>A character with its body and collider, as a prefab holds it.</summary>
        public static Character BuildCharacter(string name, CharacterGroup group, Vector3 position, Action<Character> setup = null)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            // Brigade characters go on layer 9 and characters of any other group on layer 10,
            // which matches the masks in BuildGameDB.
            go.layer = group == CharacterGroup.BRIGADE ? BrigadeLayer : EnemyLayer;
            go.transform.position = position;
            Rigidbody2D body = go.AddComponent<Rigidbody2D>();
            go.AddComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.0f);
            go.AddComponent<CharacterCollisionInfo>();
            Character chara = go.AddComponent<Character>();
            chara.characterId = new ObjectId(name, ObjectId.Usage.Animator);
            chara.characterGroup = group;
            chara.charaRigidBody = body;
            chara.animator = go.AddComponent<Animator>();
            // Loaded runs before comboAttackModule is read, so any null combo module or technique
            // objects are created first.
            chara.attackManager = Loaded(go.AddComponent<AttackModuleManager>());
            ComboAttack combo = chara.attackManager.comboAttackModule;
            ComboAttackTecnique[] steps = { combo.normalAttack1, combo.normalAttack2, combo.normalAttack3, combo.criticalAttack, combo.bersekerAttack };
            for (int i = 0; i < steps.Length; i++)
            {
                // The five combo steps get ids from the character name, such as "Hero0Attack0"
                // through "Hero0Attack4". They all share the character's own box as their
                // collider.
                steps[i].tecniqueId = new ObjectId(name + "Attack" + i);
                steps[i].tecniqueCollider = go.GetComponent<BoxCollider2D>();
                steps[i].maxTargetAttack = 4;
                steps[i].minDuration = 0.3f;
            }
            combo.defaultAttackTecniqueId = steps[0].tecniqueId;
            combo.enemyDetector = go.GetComponent<BoxCollider2D>();
            // The first step, which is also the default technique, deals a fixed 5 damage because
            // its minimum and maximum are equal.
            Set(steps[0].attackData, "m_damageMin", 5.0f);
            Set(steps[0].attackData, "m_damageMax", 5.0f);
            chara.terrainLayer = 1 << GroundLayer;
            chara.groundCheckerRadius = 0.1f;
            if (setup != null)
            {
                setup(chara);
            }
            // The setup callback runs before Loaded, so the values it assigns are kept and only
            // fields still null are filled; the object is activated last so the Character wakes
            // fully configured.
            Loaded(chara);
            go.SetActive(true);
            return chara;
        }
    }
}
