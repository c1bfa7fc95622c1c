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
            GameObject go = new GameObject(name);
            go.SetActive(false);
            Rigidbody2D body = go.AddComponent<Rigidbody2D>();
            Animator animator = go.AddComponent<Animator>();
            PlayMakerFSM fsm = go.AddComponent<PlayMakerFSM>();
            fsm.Fsm.AddState("Idle");
            fsm.Fsm.AddState("Chase");
            fsm.Fsm.Variables.AddVariable(new FsmGameObject("Searching Area"));
            fsm.Fsm.Variables.AddVariable(new FsmGameObject("AttackGameObject"));
            fsm.Fsm.Variables.AddVariable(new FsmGameObject("PatrolGameObject"));
            Character character = go.AddComponent<Character>();
            character.charaRigidBody = body;
            character.animator = animator;
            character.deathEvent.deathEvent = new EventWithParameters();
            character.attackManager = go.AddComponent<AttackModuleManager>();
            EnemyAnimationInput input = go.AddComponent<EnemyAnimationInput>();
            input.character = character;
            input.stunEffectList = new List<ObjectId>();
            EnemyCharacterResetController reset = go.AddComponent<EnemyCharacterResetController>();
            reset.mEnemyAnimationInput = input;
            reset.characterDeactivatedOnRestore = new UnityEngine.Events.UnityEvent();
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
            GameObject systems = new GameObject("LevelSystems");
            UnityEngine.Object.DontDestroyOnLoad(systems);
            systems.AddComponent<LastUpdateObserver>();
            systems.AddComponent<MainRespawnSystem>();
            systems.AddComponent<CameraSystem.CameraSystem>().Camera = systems.AddComponent<Com.LuisPedroFonseca.ProCamera2D.ProCamera2D>();
            bool built = false;
            SceneManager.SetSceneContent(scene, () => { build(); built = true; });
            LevelSystem.Instance.SceneToLoad = scene;
            LevelSystem.Instance.DoLoadAsync();
            if (!RunUntil(() => built && LevelSystem.Instance.IsLoadComplete()))
            {
                throw new InvalidOperationException("The level " + scene + " did not load.");
            }
        }

        /// <summary>Activates the checkpoint of that name in the checkpoint system, as a RespawnPoint does.</summary>
        public static void ActivateCheckpoint(string name)
        {
            GameObject point = new GameObject(name);
            point.SetActive(false);
            MainRespawnSystem.Instance.CheckpointSystem.PublishRespawnPoint(point.AddComponent<RespawnPoint>());
            MainRespawnSystem.Instance.CheckpointSystem.TryActivate(new ObjectId(name));
        }

        /// <summary>The brigade respawns at the active checkpoint.</summary>
        public static void RespawnAtCheckpoint()
        {
            MainRespawnSystem.Instance.CheckpointSystem.SignalRespawn(RespawnType.QUICK);
        }
    }
}
