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
