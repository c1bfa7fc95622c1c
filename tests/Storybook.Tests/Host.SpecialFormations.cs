/*
 * Builds a whole brigade for special-formation tests: the singleton systems it reaches, up to
 * eight characters, a FormationManager with every formation wired, and a SpecialManager skill list
 * taken from the formations themselves. The brigade object stays inactive while it is wired, then
 * is switched on and one frame is run. Walk reflects over each formation's public fields and is
 * used twice. The first pass gives every FormationAudioInput the brigade's SoundComponent. The
 * second, after the caller's setup, gives each character every ContinuousAttack technique and
 * registers a Skill for each special id the controllers name. SpecialBrigade returns the pieces
 * and a lookup by character id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using Storybook.Utils;

namespace Storybook.Tests
{
    /// <summary>
    /// A level's brigade for the special formations: the systems it reaches, its characters and the
    /// brigade object with its FormationManager, built with the real components as a scene holds them.
    /// </summary>
    internal static partial class Host
    {
        /// <summary>
        /// Holds what BuildSpecialBrigade returns: the brigade, its manager and the characters in
        /// name order.
        /// </summary>
        internal sealed class SpecialBrigade
        {
            public Brigade Brigade;
            public FormationManager Manager;
            public List<Character> Characters = new List<Character>();

            /// <summary>
            /// Active reads the manager on each access, so it shows formation changes made by later
            /// frames.
            /// </summary>
            public IFormation Active { get { return Manager.GetActiveFormation(); } }

            public Character Chara(string name)
            {
                // List.Find returns null when no character's id matches the name.
                return Characters.Find(c => c.characterId == new ObjectId(name));
            }
        }

        /// <summary>
        /// These names also set the characters' ids. count must be from 1 to 8: above 8 the name
        /// lookup runs past this array, and 0 makes the owner % count division throw once a special
        /// is found.
        /// </summary>
        public static readonly string[] SpecialCharacterNames = { "Aldo", "Bea", "Ciro", "Dora", "Ezio", "Fede", "Gino", "Ines" };

        /// <summary>
        /// setup runs after the default wiring and before skills are derived, so special ids it
        /// sets on controllers also become unlocked skills.
        /// </summary>
        public static SpecialBrigade BuildSpecialBrigade(Action<FormationManager> setup = null, int count = 8)
        {
            SpecialBrigade result = new SpecialBrigade();

            Build<SceneReferenceSystem>();
            Build<LastUpdateObserver>();
            Build<MainRespawnSystem>();
            Build<EffectSystem>(e => Set(e, "m_effectPools", new List<ObjectPool> { OloEffect("Dash effect Id"), OloEffect("Comet effect Id"), OloEffect("Spin circle effect Id"), OloEffect("Spin smoke effect Id") }));
            Build<CameraSystem.CameraSystem>(c => c.Camera = c.gameObject.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>());
            Build<SaveSystem>();
            Build<FormationStartPointSystem>(f => { f.firstLevelName = ""; f.savableObject = Savable(f.gameObject); });
            SpecialManager specials = Build<SpecialManager>(s => s.savableObject = Savable(s.gameObject));
            Build<CoroutineSystem>();
            Build<LevelSystem>();
            Build<BrigadeInputManager>(b =>
            {
                b.testudoTimedInteraction = new AxisButtonTimedInteraction();
                b.cometTimedInteraction = new AxisButtonTimedInteraction();
            });

            GameObject brigadeGO = new GameObject("Brigade");
            brigadeGO.SetActive(false);

            // prefabs: active objects kept out of the scene's play under an inactive root
            GameObject assets = new GameObject("PrefabAssets");
            assets.SetActive(false);
            GameObject slotPrefab = Prefab(assets, "CharacterSlot");
            slotPrefab.AddComponent<Rigidbody2D>();
            slotPrefab.AddComponent<BoxCollider2D>();
            slotPrefab.AddComponent<BrigadeAnimationInput>();
            slotPrefab.AddComponent<CharacterCollisionInfo>();

            GameObject referencePrefab = Prefab(assets, "FormationReferencePrefab");
            referencePrefab.AddComponent<FormationInterpolator>();
            referencePrefab.AddComponent<FormationReference>();
            referencePrefab.AddComponent<BoxCollider2D>().isTrigger = true;

            for (int i = 0; i < count; i++)
            {
                GameObject go = new GameObject(SpecialCharacterNames[i]);
                go.SetActive(false);
                go.AddComponent<Rigidbody2D>();
                go.AddComponent<BoxCollider2D>();
                go.AddComponent<Animator>();
                AttackModuleManager attacks = go.AddComponent<AttackModuleManager>();
                Character chara = go.AddComponent<Character>();
                chara.attackManager = attacks;
                attacks.simpleAttackModuleUsable = true;
                // The three combo steps get fixed technique ids; the continuous attacks are added
                // later by the second walk.
                attacks.comboAttackModule.normalAttack1.tecniqueId = new ObjectId("Normal1");
                attacks.comboAttackModule.normalAttack2.tecniqueId = new ObjectId("Normal2");
                attacks.comboAttackModule.normalAttack3.tecniqueId = new ObjectId("Normal3");
                chara.characterId = new ObjectId(SpecialCharacterNames[i]);
                result.Characters.Add(chara);
            }

            FormationManager manager = brigadeGO.AddComponent<FormationManager>();
            Brigade brigade = brigadeGO.AddComponent<Brigade>();
            // Every character is both owned and in the starting line-up.
            brigade.allCharacterList.AddRange(result.Characters);
            brigade.startCharacterList.AddRange(result.Characters);
            brigade.brigadeStatistics = new BrigadeStats { initialMaxHealth = 10.0f, initialMaxStamina = 10.0f };
            manager.brigade = brigade;
            manager.formationGameObjectPrefab = referencePrefab;
            GameObject wheelBody = Prefab(assets, "WheelBody");
            wheelBody.AddComponent<Rigidbody2D>();
            wheelBody.AddComponent<CircleCollider2D>();
            manager.wheelFormation.wheelConfiguration.wheelBodyPrefab = wheelBody;
            // the spin's blurred look of each character, as the wheel prefab links them
            List<IdAssetLink.IdAsset> blurred = new List<IdAssetLink.IdAsset>();
            foreach (Character chara in result.Characters)
            {
                // Each blurred entry is keyed by the character's id and points to an empty child
                // of the assets root, for example "AldoBlurred".
                blurred.Add(new IdAssetLink.IdAsset { id = new ObjectId(chara.characterId), asset = Prefab(assets, chara.name + "Blurred") });
            }
            manager.wheelFormation.wheelController.wheelSpinLogic.blurredCharaList = new IdAssetLink();
            Set(manager.wheelFormation.wheelController.wheelSpinLogic.blurredCharaList, "m_idAssetList", blurred);
            manager.wheelFormation.wheelController.wheelSpinLogic.spinChargingUI = Build<SpinChargingUI>();
            manager.wheelFormation.wheelController.wheelSpinLogic.spinChooseDirectionUI = Build<SpinChooseDirectionUI>();
            GameObject sideBody = Prefab(assets, "SideBody");
            sideBody.AddComponent<Rigidbody2D>();
            sideBody.AddComponent<BoxCollider2D>();
            manager.columnFormation.columnConfiguration.sideBodyPrefab = sideBody;
            SoundComponent sound = brigadeGO.AddComponent<SoundComponent>();
            // First pass: every FormationAudioInput found down to Walk's depth limit plays through
            // the brigade's one SoundComponent.
            foreach (IFormation formation in AllFormations(manager))
            {
                foreach (KeyValuePair<System.Reflection.FieldInfo, object> field in Walk(formation, 0))
                {
                    if (field.Value is FormationAudioInput)
                    {
                        ((FormationAudioInput)field.Value).soundComponent = sound;
                    }
                }
                // Every formation's configuration must be a FormationConfigurationWrapper;
                // otherwise the `as` gives null and the next line throws.
                FormationConfigurationWrapper configuration = formation.GetFormationConfiguration() as FormationConfigurationWrapper;
                configuration.characterPrefab = slotPrefab;
                configuration.brigadeGameObject = brigadeGO;
            }
            if (setup != null)
            {
                setup(manager);
            }
            // every special the controllers name, unlocked and owned in turn by the characters, and
            // every continuous attack they name in each character's simple attack module
            int owner = 0;
            foreach (IFormation formation in AllFormations(manager))
            {
                foreach (KeyValuePair<System.Reflection.FieldInfo, object> field in Walk(formation, 0))
                {
                    // Each ContinuousAttack's technique is added to every character's simple
                    // attack list, with empty attack data.
                    if (field.Value is ContinuousAttack)
                    {
                        ObjectId technique = ((ContinuousAttack)field.Value).attackTechniqueId;
                        foreach (Character chara in result.Characters)
                        {
                            AttackTecnique attack = new AttackTecnique();
                            attack.tecniqueId = technique;
                            attack.attackData = new AttackData();
                            chara.attackManager.simpleAttackModule.ListAttacks.Add(attack);
                        }
                    }
                    ObjectId id = field.Value as ObjectId;
                    // Only ObjectId values from fields whose name contains "special" in any case
                    // are kept, and an id already in the skill list is skipped. A field named
                    // specialId qualifies; a second field with an id already registered adds
                    // nothing.
                    if (id == null || field.Key.Name.IndexOf("special", StringComparison.OrdinalIgnoreCase) < 0 || specials.skillList.Exists(k => k.specialId == id))
                    {
                        continue;
                    }
                    Skill skill = new Skill();
                    skill.specialId = id;
                    // Owners rotate in the order fields are met: with eight characters the first
                    // special goes to Aldo, the eighth to Ines and the ninth back to Aldo.
                    skill.charaId = result.Characters[owner++ % count].characterId;
                    skill.startLocked = false;
                    // A special area is required only when the field is declared on one of these
                    // three activation logic types, not on subclasses or other holders.
                    skill.requireSpecialArea = field.Key.DeclaringType == typeof(SkillGameActivationLogic) || field.Key.DeclaringType == typeof(PullPushActivationLogic) || field.Key.DeclaringType == typeof(HangActivationLogic);
                    specials.skillList.Add(skill);
                }
            }
            // Activation runs the components' Awake and OnEnable with everything wired; the frame
            // below lets Start run before the caller uses the brigade.
            brigadeGO.SetActive(true);

            result.Brigade = brigade;
            result.Manager = manager;
            EngineLoop.RunFrame();
            return result;
        }

        /// <summary>A pool of one on/off effect with the given id, as the effect system's list holds it.</summary>
        private static ObjectPool OloEffect(string id)
        {
            // The effect prefab is inactive with a pool size of one, and its animator goes from
            // Hidden to Loop on the "On" trigger.
            GameObject prefab = new GameObject(id);
            prefab.SetActive(false);
            Animator animator = prefab.AddComponent<Animator>();
            animator.AddState("Hidden");
            animator.AddState("Loop");
            animator.AddTransition("Hidden", "Loop", "On");
            prefab.AddComponent<OLOGfxEffect>().animator = animator;
            return new ObjectPool { prefab = prefab, poolSize = 1 };
        }

        private static GameObject Prefab(GameObject assets, string name)
        {
            GameObject prefab = new GameObject(name);
            // Parenting with worldPositionStays false keeps each prefab under the inactive assets
            // root, so it stays out of the scene's play.
            prefab.transform.SetParent(assets.transform, false);
            return prefab;
        }

        /// <summary>Every (field, value) in a controller's tree of serializable logic objects.</summary>
        private static IEnumerable<KeyValuePair<System.Reflection.FieldInfo, object>> Walk(object logic, int depth)
        {
            // Depths 0 to 3 are walked, that is the formation and three nested levels; the limit
            // also ends any reference cycle.
            if (logic == null || depth > 3)
            {
                yield break;
            }
            foreach (System.Reflection.FieldInfo f in logic.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public))
            {
                object value = f.GetValue(logic);
                yield return new KeyValuePair<System.Reflection.FieldInfo, object>(f, value);
                // Each field is yielded before the walk goes down, so callers see the container as
                // well as its contents. Only non-null fields whose declared type is a class in the
                // Storybook namespace and marked [Serializable] are entered.
                if (value != null && f.FieldType.IsClass && f.FieldType.Namespace == "Storybook" && f.FieldType.IsDefined(typeof(SerializableAttribute), false))
                {
                    foreach (KeyValuePair<System.Reflection.FieldInfo, object> inner in Walk(value, depth + 1))
                    {
                        yield return inner;
                    }
                }
            }
        }

        public static IEnumerable<IFormation> AllFormations(FormationManager m)
        {
            // Twelve formations in a fixed order; the second pass in BuildSpecialBrigade follows
            // this order, so it decides which character owns which special.
            return new IFormation[] { m.standardFormation, m.lineFormation, m.wheelFormation, m.columnFormation, m.glideFormation,
                m.hangFormation, m.dashFormation, m.cometFormation, m.pullPushFormation, m.pyramidFormation, m.petrifiedFormation, m.failFormation };
        }
    }
}
