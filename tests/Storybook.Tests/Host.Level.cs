/*
 * Builds level content the way a scene holds it: inactive enemy and shield prefabs, a minimal
 * standing brigade seen through its formation trigger, and checkpoint activation and respawn
 * through MainRespawnSystem. LoadLevel boots the loading systems and BootLevelSystems. It hands
 * the scene's content to the scene manager, starts an async load on LevelSystem and runs frames
 * until the load-complete callback fires. BootLevelSystems builds the last-update, respawn and
 * camera systems once and skips them if they already exist. Child and Couple are small builders
 * that the shield uses.
 */
using System;
using System.Collections.Generic;
using HutongGames.PlayMaker;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Storybook.Tests
{
    /// <summary>Level objects as a scene holds them: enemies and the level load they wait for.</summary>
    internal static partial class Host
    {
        /// <summary>
        /// An enemy as its prefab holds it, left inactive as an asset is: body, animator, the main
        /// FSM (a start state, the spawner's config variables), Character, EnemyAnimationInput and
        /// EnemyCharacterResetController.
        /// </summary>
        public static GameObject EnemyPrefab(string name, Action<GameObject> extra = null)
        {
            // Made inactive first, so none of the components added below wakes before the object
            // is copied or activated.
            GameObject go = new GameObject(name);
            go.SetActive(false);
            Rigidbody2D body = go.AddComponent<Rigidbody2D>();
            Animator animator = go.AddComponent<Animator>();
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            // The FSM has two states, Idle and Chase.
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddState("Chase");
            // Three GameObject variables, named as the FSM reads them.
            fsm.Fsm.Variables.AddVariable(new FsmGameObject("Searching Area"));
            fsm.Fsm.Variables.AddVariable(new FsmGameObject("AttackGameObject"));
            fsm.Fsm.Variables.AddVariable(new FsmGameObject("PatrolGameObject"));
            Character character = go.AddComponent<Character>();
            character.charaRigidBody = body;
            character.animator = animator;
            // The death event is given an object so it is not left null.
            character.deathEvent.deathEvent = new EventWithParameters();
            // Unlike the heroes, the enemy's attack manager sits on an "Attacks" child rather than
            // on the root.
            GameObject attacks = new GameObject("Attacks");
            attacks.transform.SetParent(go.transform, false);
            character.attackManager = attacks.AddComponent<AttackModuleManager>();
            character.attackManager.comboAttackModuleUsable = false;
            character.attackManager.elevatorCannonAttackModuleUsable = false;
            character.attackManager.tapisCannonAttackModuleUsable = false;
            EnemyAnimationInput input = go.AddComponent<EnemyAnimationInput>();
            input.character = character;
            input.stunEffectList = new List<ObjectId>();
            // The reset controller is linked to the same EnemyAnimationInput and gets an empty
            // deactivation event.
            EnemyCharacterResetController reset = go.AddComponent<EnemyCharacterResetController>();
            reset.mEnemyAnimationInput = input;
            reset.characterDeactivatedOnRestore = new UnityEngine.Events.UnityEvent();
            // extra runs last, on the finished and still inactive object.
            if (extra != null)
            {
                extra(go);
            }
            return go;
        }

        /// <summary>Boots the systems, loads a level whose content build makes, and runs until it has loaded.</summary>
        public static void LoadLevel(string scene, Action build)
        {
            CoreFlowTests.BuildLoadingBoot();
            BootLevelSystems();
            bool loaded = false;
            // Kept in a variable so that the same delegate that was subscribed is unsubscribed
            // below.
            LevelSystem.OnLoadCompleteAction onLoad = () => loaded = true;
            // The subscription happens inside the scene content, once build has made the level's
            // objects during the load.
            SceneManager.SetSceneContent(scene, () => { build(); LevelSystem.Instance.SubscribeToLoadComplete(onLoad); });
            LevelSystem.Instance.SceneToLoad = scene;
            LevelSystem.Instance.DoLoadAsync();
            // done is false when loaded never became true within RunUntil. The handler is removed
            // either way, before the throw.
            bool done = RunUntil(() => loaded);
            LevelSystem.Instance.UnsubscribeFromLoadComplete(onLoad);
            if (!done)
            {
                throw new InvalidOperationException("The level " + scene + " did not load.");
            }
        }

        /// <summary>The systems level objects register with: last update, respawn, camera.</summary>
        public static void BootLevelSystems()
        {
            // Only LastUpdateObserver is checked. If it exists, none of the three systems is
            // built, even if the other two are absent.
            if (LastUpdateObserver.Instance != null)
            {
                return;
            }
            GameObject systems = new GameObject("LevelSystems");
            // Marked to survive scene loads, so the systems outlast the level load that follows.
            UnityEngine.Object.DontDestroyOnLoad(systems);
            systems.AddComponent<LastUpdateObserver>();
            systems.AddComponent<MainRespawnSystem>();
            systems.AddComponent<CameraSystem.CameraSystem>().Camera = systems.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
        }

        /// <summary>
        /// Parents without keeping world position, then sets the local position.
        /// </summary>
        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            go.transform.localPosition = localPosition;
            return go;
        }

        /// <summary>
        /// An enemy shield as its prefab holds it, inactive: two side bodies each holding one
        /// generator position, two generators on springs that swap places, damage and refill FSMs,
        /// ShieldCoordinator and ShieldCharacterResetController.
        /// </summary>
        public static ShieldCoordinator ShieldPrefab(GameObject protectedEnemy, GameObject parent = null)
        {
            // Starts inactive, as a prefab asset does.
            GameObject root = new GameObject("Shield");
            root.SetActive(false);
            if (parent != null)
            {
                root.transform.SetParent(parent.transform, false);
            }
            ShieldCoordinator shield = root.AddComponent<ShieldCoordinator>();
            shield.protectedEnemy = protectedEnemy;
            shield.positionList = new List<Transform>();
            // Side -1 builds LeftBody at x -1 and side 1 builds RightBody at x 1. Each body gets a
            // Position child at local (0, 1), so positionList holds the left position at index 0
            // and the right one at index 1.
            foreach (float side in new[] { -1f, 1f })
            {
                GameObject body = Child(root, side < 0 ? "LeftBody" : "RightBody", new Vector3(side, 0, 0));
                body.AddComponent<CapsuleCollider2D>();
                body.AddComponent<Rigidbody2D>();
                ShieldBody shieldBody = body.AddComponent<ShieldBody>();
                shieldBody.enabled = true;
                if (side < 0) shield.leftBody = shieldBody; else shield.rightBody = shieldBody;
                shield.positionList.Add(Child(body, "Position", new Vector3(0, 1, 0)).transform);
            }
            // Two generators at the shield's origin, each without gravity and with a SpringJoint2D
            // and a Character.
            GameObject[] generators = new GameObject[2];
            for (int i = 0; i < 2; i++)
            {
                generators[i] = Child(root, "Generator" + i, Vector3.zero);
                generators[i].AddComponent<Rigidbody2D>().gravityScale = 0;
                generators[i].AddComponent<SpringJoint2D>();
                generators[i].AddComponent<Character>().deathEvent.deathEvent = new EventWithParameters();
            }
            shield.firstGenerator = generators[0];
            shield.secondGenerator = generators[1];
            // In the first couple the first generator moves from position 0 to 1 and the second
            // from 1 to 0; the second couple moves them back.
            shield.permutationList = new List<ShieldCoordinator.PermutationCouple>
            {
                Couple(0, 1, 1, 0),
                Couple(1, 0, 0, 1),
            };
            shield.damage = Child(root, "Damage", Vector3.zero);
            // The damage FSM has Ready with a "HIT" transition to Hit; the Hit state is added on
            // the next line.
            shield.damage.AddComponent<PlayMakerFSM>().Fsm.AddState("Ready").AddTransition("HIT", "Hit");
            shield.damage.GetComponent<PlayMakerFSM>().Fsm.AddState("Hit");
            shield.refill = Child(root, "Refill", Vector3.zero);
            // The refill FSM has only Ready.
            shield.refill.AddComponent<PlayMakerFSM>().Fsm.AddState("Ready");
            ShieldCharacterResetController reset = root.AddComponent<ShieldCharacterResetController>();
            reset.particleController = root.AddComponent<ParticleController>();
            return shield;
        }

        /// <summary>
        /// Maps the four indices to start and end positions for the first and second generator.
        /// </summary>
        private static ShieldCoordinator.PermutationCouple Couple(int firstStart, int firstEnd, int secondStart, int secondEnd)
        {
            return new ShieldCoordinator.PermutationCouple
            {
                firstGenerator = new ShieldCoordinator.Permutation { startPositionIndex = firstStart, endPositionIndex = firstEnd },
                secondGenerator = new ShieldCoordinator.Permutation { startPositionIndex = secondStart, endPositionIndex = secondEnd },
            };
        }

        /// <summary>
        /// A brigade held in the standard formation by the given characters, as far as level
        /// objects read it (its formation trigger with a FormationReference); the brigade's own
        /// callbacks are left out, so its objects stay inactive.
        /// Also the brigade input manager, locked, whose flags the caller sets.
        /// </summary>
        public static Collider2D StandingBrigade(params Character[] characters)
        {
            // Inactive, and with FormationManager and Brigade set through Set, so that no callback
            // of theirs runs.
            GameObject brigadeGO = new GameObject("Brigade");
            brigadeGO.SetActive(false);
            // A standard formation whose slots are the given characters, set as the manager's
            // active formation.
            StandardFormation formation = new StandardFormation();
            Set(formation, "m_slotList", new List<Character>(characters));
            FormationManager formationManager = brigadeGO.AddComponent<FormationManager>();
            Set(formationManager, "m_activeFormation", formation);
            Brigade brigade = brigadeGO.AddComponent<Brigade>();
            Set(brigade, "m_formationManager", formationManager);
            // The trigger is a separate active object that is not under the brigade; its
            // FormationReference points back to the brigade.
            BoxCollider2D trigger = new GameObject("FormationTrigger").AddComponent<BoxCollider2D>();
            trigger.isTrigger = true;
            trigger.gameObject.AddComponent<FormationReference>().SetBrigade(brigade);
            // Built only when none exists, with five AxisButtonTimedInteraction instances, then
            // fully locked.
            if (BrigadeInputManager.Instance == null)
            {
                BrigadeInputManager input = Build<BrigadeInputManager>(b =>
                {
                    b.testudoTimedInteraction = new AxisButtonTimedInteraction();
                    b.cometTimedInteraction = new AxisButtonTimedInteraction();
                    b.timeFreezingTimedInteraction = new AxisButtonTimedInteraction();
                    b.dashTimedInteraction = new AxisButtonTimedInteraction();
                    b.teleportTimedInteraction = new AxisButtonTimedInteraction();
                });
                input.SetFullLock(true);
            }
            return trigger;
        }

        /// <summary>Activates the checkpoint of that name in the checkpoint system, as a RespawnPoint does.</summary>
        public static void ActivateCheckpoint(string name)
        {
            // An inactive point whose RespawnPoint is published, after which the checkpoint is
            // activated by an id made from the same name.
            GameObject point = new GameObject(name);
            point.SetActive(false);
            MainRespawnSystem.Instance.CheckpointSystem.PublishRespawnPoint(point.AddComponent<RespawnPoint>());
            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(new ObjectId(name));
        }

        /// <summary>The brigade respawns at the active checkpoint.</summary>
        public static void RespawnAtCheckpoint()
        {
            // Signals a respawn of type QUICK.
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);
        }
    }
}
