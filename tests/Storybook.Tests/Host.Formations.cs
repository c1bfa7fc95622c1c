/*
 * Builds a test scene for the formation tests from static helpers that share two lists: the
 * actions pressed on player 0 and the ScriptableObject assets made through Asset<T>.
 * BuildFormationBrigade makes the GameDB and its sub-assets, the level's boot systems and a ground
 * box. It then fills an inactive prefab root with a formation reference and one slot prefab per
 * formation, and an inactive brigade with its FormationManager, heroes and skills. Only after that
 * does it activate the brigade and run a frame. Press records what it sets so that
 * EndFormationWorld can zero those actions, run two frames and destroy the tracked assets at
 * teardown.
 */
using System;
using System.Collections.Generic;
using Rewired;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Storybook.Tests
{
    /// <summary>
    /// The scene's part for the formation tests: the boot systems a level holds, a brigade of real
    /// characters with its FormationManager and formation assets, ground colliders, and input set on
    /// the Rewired stand-in.
    /// </summary>
    internal static partial class Host
    {

        /// <summary>
        /// Each id is held at most once. The list is static, so it carries over between tests until
        /// EndFormationWorld clears it.
        /// </summary>
        private static readonly List<int> s_pressedActions = new List<int>();
        /// <summary>
        /// Holds only assets made through Asset&lt;T&gt;. Scene objects such as the ground, the
        /// prefab roots and the brigade are not listed here.
        /// </summary>
        private static readonly List<ScriptableObject> s_formationAssets = new List<ScriptableObject>();

        /// <summary>Sets an action's value on player 0 (read from the next frame on).</summary>
        public static void Press(int actionId, float value = 1.0f)
        {
            // A second press of the same action overwrites its value on the axis. The check below
            // keeps the id from being listed twice.
            ReInput.players.GetPlayer(InputConsts.Player.Player0).SetAxis(actionId, value);
            if (!s_pressedActions.Contains(actionId))
            {
                s_pressedActions.Add(actionId);
            }
        }

        /// <summary>Releases every action pressed and drops the formation assets: call from Dispose.</summary>
        public static void EndFormationWorld()
        {
            // Each recorded action goes back to 0 on player 0's axis before the list is emptied.
            foreach (int action in s_pressedActions)
            {
                ReInput.players.GetPlayer(InputConsts.Player.Player0).SetAxis(action, 0.0f);
            }
            s_pressedActions.Clear();
            // The frames run after the release and before the assets are destroyed, so objects
            // still updating read the zeroed input while the GameDB and configs still exist.
            EngineLoop.RunFrame();
            EngineLoop.RunFrame();
            foreach (ScriptableObject asset in s_formationAssets)
            {
                // Destroyed at once rather than at frame end, so the next test starts with none of
                // this test's assets.
                Object.DestroyImmediate(asset);
            }
            s_formationAssets.Clear();
        }

        /// <summary>
        /// Creates the asset and records it, so EndFormationWorld destroys every asset that
        /// BuildFormationBrigade makes this way.
        /// </summary>
        private static T Asset<T>() where T : ScriptableObject
        {
            T asset = ScriptableObject.CreateInstance<T>();
            s_formationAssets.Add(asset);
            return asset;
        }

        /// <summary>
        /// The box sits on GroundLayer, the layer that the FormationManager's change mask and each
        /// hero's terrainLayer are built from. It is not tracked for cleanup.
        /// </summary>
        public static BoxCollider2D BuildGround(Vector2 center, Vector2 size, string name = "Ground")
        {
            GameObject go = new GameObject(name);
            go.layer = GroundLayer;
            go.transform.position = center;
            BoxCollider2D box = go.AddComponent<BoxCollider2D>();
            box.size = size;
            return box;
        }

        /// <summary>An object kept under an inactive root, as a prefab asset is: copies come out active.</summary>
        public static GameObject Prefab(string name, Transform root = null)
        {
            // With no root given, each call makes its own inactive "Prefabs" root. Passing a root
            // groups several prefabs under one.
            if (root == null)
            {
                root = new GameObject("Prefabs").transform;
                root.gameObject.SetActive(false);
            }
            GameObject go = new GameObject(name);
            go.transform.SetParent(root, false);
            return go;
        }

        /// <summary>
        /// One slot prefab per formation, carrying that formation's animation input; for
        /// StandardAnimationInput it is named "SlotStandardAnimationInput".
        /// </summary>
        private static GameObject SlotPrefab<TInput>(Transform root) where TInput : BrigadeAnimationInput
        {
            GameObject slot = Prefab("Slot" + typeof(TInput).Name, root);
            slot.layer = BrigadeLayer;
            Rigidbody2D body = slot.AddComponent<Rigidbody2D>();
            // No contact solving in the stand-in: without gravity the slots rest where the formation puts them.
            body.gravityScale = 0.0f;
            CircleCollider2D circle = slot.AddComponent<CircleCollider2D>();
            // With radius 0.4 and the offset below of 0.4, the circle's bottom is at the slot's y
            // 0 and its top at y 0.8.
            circle.radius = 0.4f;
            // The pivot is at the feet, as the heroes' art has it.
            circle.offset = new Vector2(0.0f, 0.4f);
            slot.AddComponent<CharacterCollisionInfo>().executeCeilContactTest = true;
            slot.AddComponent<TInput>();
            return slot;
        }

        /// <summary>
        /// The boot systems of a level, then a brigade of `count` characters standing on a ground
        /// box at y 0. Standard, line, column, petrified and fail formations are configured (a
        /// character left out of the start list keeps the others to those added at start).
        /// configure runs on the FormationManager before Awake.
        /// </summary>
        public static Brigade BuildFormationBrigade(int count = 3, Action<FormationManager> configure = null)
        {
            // The GameDB and every sub-asset and config go through Asset<T>, so all of them are
            // destroyed at teardown.
            GameDB db = Asset<GameDB>();
            db.layerGroup = Asset<LayerGroupDB>();
            db.gameConstants = Asset<GameConstantsDB>();
            db.formationAudioMapping = Asset<FormationAudioMappingDB>();
            InputConfig inputConfig = Asset<InputConfig>();
            // One modifier for game state 0 with empty category, action and modifier lists. Set
            // writes it by member name, as it does for the GameDB fields that follow.
            Set(inputConfig, "GameStateModifierList", new List<GameStateModifier> { new GameStateModifier { GameState = 0, EnabledCategoryList = new List<int>(), EnabledActionList = new List<int>(), ActionModifierList = new List<ActionModifier>() } });
            Set(db, "m_inputConfig", inputConfig);
            Set(db, "m_inputDevice", Asset<InputDevice>());

            // The systems are built one after another. Those that need fields filled get them
            // through the callback passed to Build.
            Build<GameState>();
            Build<PlatformSystem>();
            Build<CoroutineSystem>();
            Build<LevelSystem>();
            Build<SaveSystem>(s => Set(s, "m_storybookSaveGameDataConfig", SaveConfig()));
            Build<SceneReferenceSystem>();
            Build<LastUpdateObserver>();
            Build<MainRespawnSystem>();
            // The camera system gets a ProCamera2D as its Camera and a ProCamera2DRails on the
            // same object.
            Build<CameraSystem.CameraSystem>(c =>
            {
                c.Camera = c.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
                c.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2DRails>();
            });
            Build<DialogSystem>();
            // A pool of size 1 holding the bomb prefab.
            Build<EffectSystem>(e => Set(e, "m_effectPools", new List<Utils.ObjectPool> { new Utils.ObjectPool { prefab = BombPrefab(), poolSize = 1 } }));
            // The ground's top is at y 0, so a start point at y 0.05 is just above it.
            Build<FormationStartPointSystem>(s => { s.transform.position = new Vector3(0.0f, 0.05f, 0.0f); s.savableObject = Savable(s.gameObject); s.firstLevelName = "Level"; });
            Build<InputReader>();
            Build<BrigadeInputManager>();
            SpecialManager specials = Build<SpecialManager>(s => s.savableObject = Savable(s.gameObject));
            // Center (0, -0.5) with size 60 by 1 spans x from -30 to 30 and y from -1 to 0.
            BuildGround(new Vector2(0.0f, -0.5f), new Vector2(60.0f, 1.0f));

            // One inactive root holds the reference, the slot prefabs and the side body.
            Transform prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            GameObject reference = Prefab("FormationReference", prefabs);
            reference.AddComponent<BoxCollider2D>().isTrigger = true;
            reference.AddComponent<FormationReference>();
            // The interpolator on the reference prefab starts disabled.
            reference.AddComponent<FormationInterpolator>().enabled = false;

            GameObject brigadeGo = new GameObject("Brigade");
            brigadeGo.layer = BrigadeLayer;
            // Kept inactive while it is configured, so that no component on it is awoken until the
            // activation near the end.
            brigadeGo.SetActive(false);
            FormationManager manager = brigadeGo.AddComponent<FormationManager>();
            Brigade brigade = brigadeGo.AddComponent<Brigade>();
            manager.brigade = brigade;
            manager.formationGameObjectPrefab = reference;
            // The only layer that the formation-change mask tests is the ground's.
            manager.layersMaskFormationChange = 1 << GroundLayer;

            // Gaps and height of 1, masses of 1, and the spring at 5 with damping 0.5.
            StandardConfiguration standard = manager.standardFormation.standardConfiguration;
            standard.baseCharaGap = 1.0f;
            standard.topCharaGap = 1.0f;
            standard.height = 1.0f;
            standard.baseCharaMass = 1.0f;
            standard.topCharaMass = 1.0f;
            standard.frequency = 5.0f;
            standard.dampingRatio = 0.5f;
            Configure(standard, "Standard", SlotPrefab<StandardAnimationInput>(prefabs), brigadeGo);
            // The petrified formation uses a StandardConfiguration too, but only its gap and
            // height are set here.
            StandardConfiguration petrified = manager.petrifiedFormation.standardConfiguration;
            petrified.baseCharaGap = 1.0f;
            petrified.height = 1.0f;
            Configure(petrified, "Petrified", SlotPrefab<BrigadeAnimationInput>(prefabs), brigadeGo);
            manager.lineFormation.lineConfiguration.charaGap = 1.0f;
            manager.lineFormation.lineConfiguration.sizeModifier = new Vector2(0.0f, 0.8f);
            Configure(manager.lineFormation.lineConfiguration, "Line", SlotPrefab<LineAnimationInput>(prefabs), brigadeGo);
            // The line and column formations are added at start; the others are not.
            manager.lineFormation.addAtStart = true;
            manager.columnFormation.columnConfiguration.charaHeightGap = 1.0f;
            manager.columnFormation.columnConfiguration.sideDistance = 1.0f;
            manager.columnFormation.columnConfiguration.sizeModifier = new Vector2(0.8f, 0.0f);
            // An inactive prefab with a body and a 0.2 circle, used by the column configuration as
            // its side body.
            GameObject sideBody = Prefab("SideBody", prefabs);
            sideBody.AddComponent<Rigidbody2D>();
            sideBody.AddComponent<CircleCollider2D>().radius = 0.2f;
            manager.columnFormation.columnConfiguration.sideBodyPrefab = sideBody;
            Configure(manager.columnFormation.columnConfiguration, "Column", SlotPrefab<ColumnAnimationInput>(prefabs), brigadeGo);
            manager.columnFormation.addAtStart = true;
            // Thresholds for the column formation: 30 degrees, 0.3 s for the angle and 0.4 s
            // before a reset.
            manager.columnFormation.angleThreshold = 30.0f;
            manager.columnFormation.angleThresholdTime = 0.3f;
            manager.columnFormation.resetAfterTime = 0.4f;
            manager.failFormation.failConfiguration.charaGap = 1.0f;
            Configure(manager.failFormation.failConfiguration, "Fail", SlotPrefab<BrigadeAnimationInput>(prefabs), brigadeGo);

            // All five formations, standard included, fall back to the standard formation's id.
            foreach (FormationWrapper formation in new FormationWrapper[] { manager.standardFormation, manager.lineFormation, manager.columnFormation, manager.petrifiedFormation, manager.failFormation })
            {
                formation.fallbackFormation = new ObjectId(StandardFormation.STANDARD_FORMATION_ID);
            }
            // One SoundComponent on the brigade, holding "Jump" and "Double jump", is shared by
            // all five audio inputs.
            SoundComponent sound = brigadeGo.AddComponent<SoundComponent>();
            sound.soundEventList = new List<SoundEventItem> { Sound("Jump"), Sound("Double jump") };
            manager.standardFormation.standardAudioInput.soundComponent = sound;
            manager.lineFormation.lineAudioInput.soundComponent = sound;
            manager.columnFormation.columnAudioInput.soundComponent = sound;
            manager.failFormation.failAudioInput.soundComponent = sound;
            manager.petrifiedFormation.petrifiedAudioInput.soundComponent = sound;
            brigade.brigadeStatistics = new BrigadeStats { initialMaxHealth = 10.0f, initialMaxStamina = 3.0f, initialMaxPower = 3.0f, initialSingleStaminaDoseRefillTime = 1.0f, staminaSingleDose = 1.0f };
            brigade.gameEventObserver = new GameEventObserver();
            // Builds count + 1 heroes. With count 3 they are Hero0 to Hero3: Hero0 to Hero2 go in
            // both lists, and Hero3, at index count, only in allCharacterList.
            for (int i = 0; i <= count; i++)
            {
                Character character = BuildCharacter("Hero" + i, brigadeGo.transform);
                brigade.allCharacterList.Add(character);
                if (i < count)
                {
                    brigade.startCharacterList.Add(character);
                }
            }
            // Runs after the heroes are listed and before activation, so changes made to the
            // manager are in place when it wakes.
            if (configure != null)
            {
                configure(manager);
            }
            // The scene's special list: one unlocked skill, of the hero left out, for every special the
            // formations' logics name.
            Dictionary<int, string> ids = new Dictionary<int, string>();
            // Fills ids with each special id found by walking the manager's fields, keyed by id
            // and naming the field it came from.
            CollectSpecialIds(manager, ids, new HashSet<object>(), 0);
            foreach (KeyValuePair<int, string> entry in ids)
            {
                int id = entry.Key;
                // Only the fields named skillGameSpecialId, hangSpecialId and pullPushSpecialId
                // make a skill that needs a special area.
                Skill skill = new Skill { startLocked = false, requireSpecialArea = entry.Value == "skillGameSpecialId" || entry.Value == "hangSpecialId" || entry.Value == "pullPushSpecialId" };
                skill.specialId = new ObjectId();
                // The skill's id is written as the raw int collected, through Set.
                Set(skill.specialId, "objectId", id);
                // Every skill belongs to the hero at index count, the one left out of the start
                // list.
                skill.charaId = new ObjectId(brigade.allCharacterList[count].characterId);
                specials.skillList.Add(skill);
            }
            // Activation wakes the brigade's components. Each hero stays inactive, because its own
            // active flag was turned off in BuildCharacter.
            brigadeGo.SetActive(true);
            EngineLoop.RunFrame();
            return brigade;
        }

        /// <summary>
        /// Walks target's instance fields, public and private, on its type and each base type below
        /// object. It stops on null, past depth 6, or on an object already in seen, which also
        /// guards against cycles.
        /// </summary>
        private static void CollectSpecialIds(object target, Dictionary<int, string> ids, HashSet<object> seen, int depth)
        {
            if (target == null || depth > 6 || !seen.Add(target))
            {
                return;
            }
            for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (System.Reflection.FieldInfo f in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    object value = f.GetValue(target);
                    if (value is ObjectId id)
                    {
                        // Matched by suffix regardless of case, so both "hangSpecialId" and
                        // "HangSpecialId" count.
                        if (f.Name.EndsWith("SpecialId", StringComparison.OrdinalIgnoreCase))
                        {
                            // An id the scene left unset gets a name of its own, as the scene's data would give.
                            if (id.Id == ObjectId.StringToId(string.Empty, ObjectId.Usage.Animator))
                            {
                                id.SetId(t.Name + "." + f.Name);
                            }
                            // Keyed by the id, so a second field with the same id replaces the
                            // stored field name.
                            ids[id.Id] = f.Name;
                        }
                    }
                    else if (value != null && !(value is Object) && !f.FieldType.IsValueType && f.FieldType.IsDefined(typeof(SerializableAttribute), false) || value is IFormation)
                    {
                        CollectSpecialIds(value, ids, seen, depth + 1);
                    }
                }
            }
        }

        /// <summary>The testudo's bomb effect, pooled by EffectSystem under its name.</summary>
        private static GameObject BombPrefab()
        {
            // Given no root, the bomb gets its own inactive root.
            GameObject bomb = Prefab("Testudo Effect ID");
            bomb.AddComponent<Animator>();
            bomb.AddComponent<BoxCollider2D>().isTrigger = true;
            // An empty child named "bbox_damage" under the bomb.
            new GameObject("bbox_damage").transform.SetParent(bomb.transform, false);
            bomb.AddComponent<BoundingBoxUpdater>();
            // The explosion waits for the animation state "End".
            bomb.AddComponent<ExplosionEffect>().waitForAnimationState = "End";
            return bomb;
        }

        /// <summary>A sound event of the brigade's SoundComponent, under the id the audio inputs play.</summary>
        private static SoundEventItem Sound(string id)
        {
            // The event path is "event:/Brigade/" plus the id, for example "event:/Brigade/Jump".
            return new SoundEventItem
            {
                id = new ObjectId(id, ObjectId.Usage.Animator),
                soundEvent = new SoundEvent { eventName = "event:/Brigade/" + id, parameterList = new List<SoundEventParameter>() },
            };
        }

        /// <summary>
        /// Gives a settings slot and file and a checkpoint file, with an empty list of gameplay
        /// slots.
        /// </summary>
        private static StorybookSaveGameDataConfig SaveConfig()
        {
            StorybookSaveGameDataConfig config = new StorybookSaveGameDataConfig();
            config.settingsSlotConfig = new StorybookSaveGameDataConfig.IdDirectory { id = new ObjectId("Settings", ObjectId.Usage.Animator), directory = "settings" };
            config.settingsSectionConfig = new StorybookSaveGameDataConfig.IdFile { id = new ObjectId("SettingsSection", ObjectId.Usage.Animator), filename = "settings.sav" };
            config.gameplaySlotConfigList = new List<StorybookSaveGameDataConfig.IdDirectory>();
            config.checkpointSectionConfig = new StorybookSaveGameDataConfig.IdFile { id = new ObjectId("Checkpoint", ObjectId.Usage.Animator), filename = "checkpoint.sav" };
            return config;
        }

        /// <summary>
        /// Fields every formation gets alike: its name, its slot prefab, the brigade object, and a
        /// 0.1 s linear interpolation with drag multiplier 1.
        /// </summary>
        private static void Configure(FormationConfigurationWrapper configuration, string name, GameObject slotPrefab, GameObject brigadeGo)
        {
            configuration.configurationName = name;
            configuration.characterPrefab = slotPrefab;
            configuration.brigadeGameObject = brigadeGo;
            configuration.interpolationTime = 0.1f;
            configuration.interpolationParameters = new FormationInterpolatorParameters { easingType = DTEasingFunctions.Functions.Linear, dragMultiplier = 1.0f };
        }

        /// <summary>
        /// The hero is made inactive and parented to the brigade without keeping world position.
        /// </summary>
        private static Character BuildCharacter(string name, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            go.transform.SetParent(parent, false);
            Character character = go.AddComponent<Character>();
            // The id comes from the name, such as "Hero3", which is how the skills at the end name
            // their hero.
            character.characterId = new ObjectId(name, ObjectId.Usage.Animator);
            character.terrainLayer = 1 << GroundLayer;
            character.groundCheckerRadius = 0.45f;
            character.animator = go.AddComponent<Animator>();
            character.entitySpeaker = go.AddComponent<EntitySpeaker>();
            // A "Berseker" child carrying an OLOGfxEffect with its own Animator.
            GameObject berseker = new GameObject("Berseker");
            berseker.transform.SetParent(go.transform, false);
            character.bersekerEffectReference = berseker.AddComponent<OLOGfxEffect>();
            character.bersekerEffectReference.animator = berseker.AddComponent<Animator>();
            AttackModuleManager attacks = go.AddComponent<AttackModuleManager>();
            // All three attack modules are turned off.
            attacks.comboAttackModuleUsable = false;
            attacks.elevatorCannonAttackModuleUsable = false;
            attacks.tapisCannonAttackModuleUsable = false;
            character.attackManager = attacks;
            return character;
        }
    }
}
