/*
 * Checks the game's core flow: state changes and their rule-driven transitions, pausing, scene
 * loading with its loading screen and completion events, fade-in, exit to the main menu, game and
 * play time, state-driven views, spread coroutine work, scene references and platform focus
 * handling. BuildLoadingBoot sets up the coroutine and level systems plus a loading screen whose
 * animator states the load walks through, and several tests start from it. Tests step frames with
 * EngineLoop and wait with Host.RunUntil, registering scene content through
 * SceneManager.SetSceneContent before loading it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using EState = Storybook.GameState.EState;

namespace Storybook.Tests
{
    public class CoreFlowTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a fresh instance per test and disposes it afterwards, so the world is reset
        /// on both sides of each test.
        /// </summary>
        public CoreFlowTests()
        {
            Host.ResetWorld();
        }

        public void Dispose()
        {
            Host.ResetWorld();
        }

        /// <summary>The boot objects a first scene holds for loading: the systems and the loading screen.</summary>
        internal static LoadingProgressor BuildLoadingBoot()
        {
            // Builds the systems a first scene holds, then the loading screen.
            Host.Build<CoroutineSystem>();
            Host.Build<LevelSystem>();
            LoadingProgressor progressor = Host.Build<LoadingProgressor>(p =>
            {
                // The screen animator runs Open to Loop on its own, waits in Loop for
                // CloseTrigger, goes through Close to CloseEnd, waits there for FadeOutTrigger,
                // then goes through FadeOut to End. The 0.04 states pass quickly, the 1.0 states
                // are holding points.
                Animator screen = p.gameObject.AddComponent<Animator>();
                screen.AddState("Open", 0.04f);
                screen.AddState("Loop", 1.0f);
                screen.AddState("Close", 0.04f);
                screen.AddState("CloseEnd", 1.0f);
                screen.AddState("FadeOut", 0.04f);
                screen.AddState("End", 1.0f);
                screen.AddTransition("Open", "Loop");
                screen.AddTransition("Loop", "Close", "CloseTrigger");
                screen.AddTransition("Close", "CloseEnd");
                screen.AddTransition("CloseEnd", "FadeOut", "FadeOutTrigger");
                screen.AddTransition("FadeOut", "End");
                Host.Set(p, "loadingAnimationAnimator", screen);
                Host.Set(p, "loadingTextAnimator", new GameObject("LoadingText").AddComponent<Animator>());
            });
            // Kept across scene loads so the progressor survives the level it is loading.
            UnityEngine.Object.DontDestroyOnLoad(progressor.gameObject);
            // One frame so the boot objects start up before a test uses them.
            EngineLoop.RunFrame();
            return progressor;
        }

        [Fact]
        public void GameStateAppliesTheLastSetStateInLateUpdateAndFiresOnce()
        {
            GameState gameState = Host.Build<GameState>();
            List<EState> changes = new List<EState>();
            gameState.SubscribeToGameChangeStateEvent(changes.Add);

            // Two changes in one frame: the state stays Init until the frame runs, then only the
            // last one, Game, is applied and announced once.
            gameState.SetMenuState();
            gameState.SetGameState();
            Assert.True(gameState.IsInitState());

            EngineLoop.RunFrame();
            Assert.True(gameState.IsGameState());
            Assert.Equal(new[] { EState.eGame }, changes);

            // Pause map counts as a pause state, and a fresh GameStateProxy reads the same state.
            gameState.SetPauseMapState();
            EngineLoop.RunFrame();
            Assert.True(gameState.IsPauseState() && new GameObject().AddComponent<GameStateProxy>().IsPauseMapState());
        }

        [Fact]
        public void GameStateTransitionFollowsItsRulesInListOrder()
        {
            GameState gameState = Host.Build<GameState>();
            ChangeStateIfCurrentRule leaveInit = ScriptableObject.CreateInstance<ChangeStateIfCurrentRule>();
            // A one-time rule that fires while the current state is Init.
            Host.Set(leaveInit, "m_oneTimeCheck", true);
            Host.Set(leaveInit, "m_currentState", EState.eInit);
            TriggerTransitionRule pause = ScriptableObject.CreateInstance<TriggerTransitionRule>();
            // Two transitions, checked in list order: Init to Menu through the one-time rule, and
            // Game to PauseMenu through the trigger rule.
            Host.Build<GameStateTransition>(t => Host.Set(t, "TransitionList", Host.ListOf(typeof(GameStateTransition), "Transition",
                new object[] { "StartState", EState.eInit, "EndState", EState.eMenu, "TransitionRule", leaveInit },
                new object[] { "StartState", EState.eGame, "EndState", EState.ePauseMenu, "TransitionRule", pause })));

            EngineLoop.RunFrame();
            Assert.True(gameState.IsMenuState());

            // Three frames with the pause rule not triggered leave Game in place; the one-time
            // rule does not pull it back.
            gameState.SetGameState();
            EngineLoop.RunFrames(3);
            Assert.True(gameState.IsGameState());

            // Triggering the rule moves Game to PauseMenu on the next frame.
            pause.Trigger();
            EngineLoop.RunFrame();
            Assert.True(gameState.IsPauseMenuState());
        }

        [Fact]
        public void PauseStopsPhysicsFsmsAndPausablesAndUnpauseRestoresThem()
        {
            GameState gameState = Host.Build<GameState>();
            Host.Build<GamePauseManager>();
            PlayMakerFSM fsm = new GameObject("Enemy").AddComponent<PlayMakerFSM>();
            Animator animator = new GameObject("Door").AddComponent<Animator>();
            // A non-default speed, so restoring it after the pause can be told apart from a reset
            // to 1.
            animator.speed = 0.5f;
            Host.Build<PausableAnimator>(p => p.targetAnimator = animator);
            PausableObject pausable = new PausableObject();
            int pauseCalls = 0;
            // The pause event is counted on pause and on unpause, giving 2 at the end.
            pausable.SubscribeToGamePauseEvent(() => pauseCalls++);
            EngineLoop.RunFrame();

            // Pausing is expected to stop physics auto-simulation, disable the FSM without restart
            // on enable, zero the animator speed and pause the plain pausable object.
            gameState.SetPauseMenuState();
            EngineLoop.RunFrame();
            Assert.True(GamePauseManager.Instance.IsPaused);
            Assert.False(Physics2D.autoSimulation);
            Assert.False(fsm.enabled);
            Assert.False(fsm.Fsm.RestartOnEnable);
            Assert.Equal(0.0f, animator.speed);
            Assert.True(pausable.IsPaused);

            // Unpausing is expected to restore each of them, including the 0.5 animator speed.
            gameState.SetGameState();
            EngineLoop.RunFrame();
            Assert.False(GamePauseManager.Instance.IsPaused);
            Assert.True(Physics2D.autoSimulation);
            Assert.True(fsm.enabled);
            Assert.Equal(0.5f, animator.speed);
            Assert.False(pausable.IsPaused);
            Assert.Equal(2, pauseCalls);
        }

        [Fact]
        public void LevelLoadRunsItsStepsAndFiresTheCompletionEventsInOrder()
        {
            LoadingProgressor progressor = BuildLoadingBoot();
            SceneManager.SetSceneContent("Forest", () => new GameObject("ForestGround"));
            List<string> events = new List<string>();
            LevelSystem.OnLoadCompleteAction pre = () => events.Add("pre");
            LevelSystem.OnLoadCompleteAction load = () => events.Add("load");
            LevelSystem.OnLoadCompleteAction post = () => events.Add("post");
            LevelSystem.Instance.SubscribeToPreLoadComplete(pre);
            LevelSystem.Instance.SubscribeToLoadComplete(load);
            LevelSystem.Instance.SubscribeToPostLoadComplete(post);
            // Drops anything recorded while subscribing, so the list holds only the load's events.
            events.Clear();

            // StartContinueTest starts the load of "Forest" on its first frame.
            Host.Build<StartContinueTest>(s => { s.startLevel = true; s.firstLevelName = "Forest"; });
            EngineLoop.RunFrame();
            // The test expects DoLoadAsync to return false while that load is underway, with the
            // loading screen started.
            Assert.False(LevelSystem.Instance.DoLoadAsync());
            Assert.True(progressor.IsStarted);

            // The three completion events are expected in pre, load, post order, with Forest
            // active and its content built and the screen closed.
            Assert.True(Host.RunUntil(() => events.Count == 3));
            Assert.Equal(new[] { "pre", "load", "post" }, events);
            Assert.Equal("Forest", SceneManager.GetActiveScene().name);
            Assert.NotNull(GameObject.Find("ForestGround"));
            Assert.True(progressor.IsClosed);
            Assert.True(LevelSystem.Instance.IsLoadComplete());

            LevelSystem.Instance.UnsubscribeFromPreLoadComplete(pre);
            LevelSystem.Instance.UnsubscribeFromLoadComplete(load);
            LevelSystem.Instance.UnsubscribeFromPostLoadComplete(post);
        }

        [Fact]
        public void LevelFadeInFollowsTheLoadingScreenAndReportsTheLevelReady()
        {
            LoadingProgressor progressor = BuildLoadingBoot();
            Fader fader = Host.BuildFader("LevelFader");
            // The fader is parented under an EffectSystem that holds it as its level fader, and
            // the parent is kept across loads because DontDestroyOnLoad applies to root objects.
            fader.transform.SetParent(Host.Build<EffectSystem>(e => Host.Set(e, "m_levelFader", fader)).transform);
            UnityEngine.Object.DontDestroyOnLoad(fader.transform.parent.gameObject);
            // The Hills scene holds the LevelFadeIn that finishes the load; Menu is the in-game
            // menu scene the loader is told to load.
            SceneManager.SetSceneContent("Hills", () => new GameObject("Fade").AddComponent<LevelFadeIn>());
            SceneManager.SetSceneContent("Menu", () => new GameObject("MenuRoot"));
            bool ready = false;
            LevelSystem.OnLoadCompleteAction onReady = () => ready = true;
            LevelSystem.Instance.SubscribeToLevelReady(onReady);
            InGameMenuSceneLoader menuLoader = Host.Build<InGameMenuSceneLoader>(l => Host.Set(l, "m_inGameMenuSceneName", "Menu"));

            LevelSystem.Instance.SceneToLoad = "Hills";
            LevelSystem.Instance.DoLoadAsync();
            bool done = Host.RunUntil(() => ready);
            // Unsubscribed before the asserts so the listener is removed even when an assert
            // throws.
            LevelSystem.Instance.UnsubscribeFromLevelReady(onReady);

            Assert.True(done);
            // Once the level reports ready, the loading screen is expected to be in its fade-out,
            // the fader idle and the menu scene loaded.
            Assert.True(progressor.IsFadeOut);
            Assert.False(fader.IsFading());
            Assert.True(menuLoader.IsSceneLoaded);
            Assert.True(SceneManager.GetSceneByName("Menu").isLoaded);
        }

        [Fact]
        public void GameExitStateLoadsTheMainMenu()
        {
            BuildLoadingBoot();
            GameState gameState = Host.Build<GameState>();
            // The game state is kept across loads so it survives the switch to the main menu.
            UnityEngine.Object.DontDestroyOnLoad(gameState.gameObject);
            Host.Build<GameExitManager>();
            SceneManager.SetSceneContent("MainMenu", () => new GameObject("MainMenuRoot"));

            // Setting the exit state alone is expected to lead to the MainMenu scene with its
            // content built.
            gameState.SetGameExitState();
            Assert.True(Host.RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu"));
            Assert.NotNull(GameObject.Find("MainMenuRoot"));
        }

        [Fact]
        public void GameTimeStandsStillWhilePausedAndPlayTimeStopsOnlyInTheBackground()
        {
            GameState gameState = Host.Build<GameState>();
            Host.Build<GamePauseManager>();
            GameTimeManager timeManager = Host.Build<GameTimeManager>();
            gameState.SetGameState();
            EngineLoop.RunFrames(5);
            float time = timeManager.GetTime();
            Assert.True(time > 0.0f);

            // A non-default time scale, so pausing forcing it to 1 and unpausing restoring 0.5 can
            // both be seen.
            Time.timeScale = 0.5f;
            gameState.SetPauseMenuState();
            EngineLoop.RunFrame();
            Assert.Equal(1.0f, Time.timeScale);
            // During a menu pause game time stays still while play-session time keeps growing.
            float play = timeManager.GetPlaySessionTime();
            time = timeManager.GetTime();
            EngineLoop.RunFrames(5);
            Assert.Equal(time, timeManager.GetTime());
            Assert.True(timeManager.GetPlaySessionTime() > play);

            // In the background pause play-session time also stops.
            gameState.SetPauseBackgroundState();
            EngineLoop.RunFrame();
            play = timeManager.GetPlaySessionTime();
            EngineLoop.RunFrames(5);
            Assert.Equal(play, timeManager.GetPlaySessionTime());

            // Back in game the 0.5 time scale returns and game time moves on from its paused
            // value.
            gameState.SetGameState();
            EngineLoop.RunFrames(2);
            Assert.Equal(0.5f, Time.timeScale);
            Assert.True(timeManager.GetTime() > time);
        }

        [Fact]
        public void StateListenersShowTheirViewOnTheirState()
        {
            GameState gameState = Host.Build<GameState>();
            GameObject view = new GameObject("PauseView", typeof(Animator));
            ViewController controller = view.AddComponent<ViewController>();
            // The view starts hidden; the listener should show it only for the PauseMenu state.
            view.SetActive(false);
            Host.Build<ShowUIOnGameStateChange>(s =>
            {
                Host.Set(s, "m_state", EState.ePauseMenu);
                Host.Set(s, "m_rootViewObject", view);
                Host.Set(s, "m_view", controller);
            });
            Assert.True(new GameObject().AddComponent<GameStateCheckerUI>().IsInitState());

            // Pause map is a different state, so the view stays hidden until PauseMenu.
            gameState.SetPauseMapState();
            EngineLoop.RunFrame();
            Assert.False(view.activeSelf);
            gameState.SetPauseMenuState();
            EngineLoop.RunFrame();
            Assert.True(view.activeSelf);
        }

        /// <summary>A level object that spreads its set-up over the load, as the game's loaders do.</summary>
        private class SpreadLoader : MonoBehaviour
        {
            /// <summary>
            /// Static so the test can read what the level object recorded; cleared at the start of
            /// the test because it outlives each test.
            /// </summary>
            public static List<string> Calls = new List<string>();

            private void Awake()
            {
                // Registers work in the LOAD group with pre and post callbacks and steps 0 to 2,
                // recording each step's frame so the test can check they ran on different frames.
                CoroutineSystem.Instance.RegisterCoroutine(new ObjectId("SpreadLoader"), "Build", CoroutineSystem.CoroutineGroup.LOAD,
                    i => Calls.Add("step" + i + "@" + Time.frameCount), 0, 3, () => Calls.Add("pre"), () => Calls.Add("post"));
            }
        }

        [Fact]
        public void CoroutineSystemSpreadsLoadWorkOverFramesAndRunsAtOnceAfterwards()
        {
            BuildLoadingBoot();
            SpreadLoader.Calls.Clear();
            SceneManager.SetSceneContent("Cave", () => new GameObject("Loader").AddComponent<SpreadLoader>());
            bool loaded = false;
            LevelSystem.OnLoadCompleteAction onLoad = () => loaded = true;
            LevelSystem.Instance.SceneToLoad = "Cave";
            // ToLoadedScene starts loading the scene named in SceneToLoad.
            new GameObject("Start").AddComponent<ToLoadedScene>();
            // Subscribes only once the loader has begun, so the completion awaited belongs to this
            // load.
            Assert.True(Host.RunUntil(() => SpreadLoader.Calls.Count > 0));
            LevelSystem.Instance.SubscribeToLoadComplete(onLoad);

            Assert.True(Host.RunUntil(() => loaded));
            // Five calls: pre, three steps, post; steps 0 and 1 are expected on different frames.
            Assert.Equal(5, SpreadLoader.Calls.Count);
            Assert.Equal("pre", SpreadLoader.Calls[0]);
            Assert.Equal("post", SpreadLoader.Calls[4]);
            Assert.NotEqual(SpreadLoader.Calls[1].Split('@')[1], SpreadLoader.Calls[2].Split('@')[1]);
            LevelSystem.Instance.UnsubscribeFromLoadComplete(onLoad);

            List<int> atOnce = new List<int>();
            // Registered after the load has finished, the four steps are expected to run at once,
            // before RegisterCoroutine returns.
            CoroutineSystem.Instance.RegisterCoroutine(new ObjectId("Late"), "Build", CoroutineSystem.CoroutineGroup.LOAD, atOnce.Add, 0, 4);
            Assert.Equal(new[] { 0, 1, 2, 3 }, atOnce);
        }

        /// <summary>
        /// A minimal scene reference whose id is set by the test.
        /// </summary>
        private class Marker : MonoBehaviour, ISceneReference
        {
            public ObjectId id;
            public ObjectId GetReferenceId() { return id; }
            public GameObject GetGameObject() { return gameObject; }
        }

        [Fact]
        public void SceneReferenceSystemReturnsRegisteredObjectsAndLogsUnknownIds()
        {
            SceneReferenceSystem system = Host.Build<SceneReferenceSystem>();
            Marker marker = Host.Build<Marker>(m => m.id = new ObjectId("Bridge"));
            system.RegisterObject(marker);

            Assert.Same(marker.gameObject, system.Get(new ObjectId("Bridge")));
            // An unregistered id is expected to return null and log an error containing "not
            // found".
            Assert.Null(system.Get(new ObjectId("Tower")));
            Assert.Contains(Debug.Logs, l => l.type == LogType.Error && l.message.Contains("not found"));
        }

        [Fact]
        public void PlatformSystemAnswersFromItsSteamModuleAndDrivesBackgroundPause()
        {
            GameState gameState = Host.Build<GameState>();
            PlatformSystem platform = Host.Build<PlatformSystem>();
            // Building the platform system is expected to log an exception mentioning STEAM_APPID,
            // after which its answers fall back to ignoring the enter button, console mode and
            // English.
            Assert.Contains(Debug.Logs, l => l.type == LogType.Exception && l.message.Contains("STEAM_APPID"));
            Assert.Equal(EnterButtonBehaviour.IGNORE, platform.EnterButtonBehaviour);
            Assert.Equal(PlatformSystem.OperationMode.Console, platform.GetOperationMode());
            Assert.Equal(SystemLanguage.English, platform.GetSystemLanguage);

            RectTransform panel = new GameObject("Panel", typeof(RectTransform)).GetComponent<RectTransform>();
            // After a frame the scaler is expected to reset x and y to 1 and keep z at 2.
            panel.localScale = new Vector3(0.5f, 0.5f, 2.0f);
            panel.gameObject.AddComponent<DisplaySafeAreaScaler>();

            // Init goes to PauseBackground through the background rule, and back to Init through
            // the foreground rule.
            Host.Build<GameStateTransition>(t => Host.Set(t, "TransitionList", Host.ListOf(typeof(GameStateTransition), "Transition",
                new object[] { "StartState", EState.eInit, "EndState", EState.ePauseBackground, "TransitionRule", ScriptableObject.CreateInstance<BackgroundTransitionRule>() },
                new object[] { "StartState", EState.ePauseBackground, "EndState", EState.eInit, "TransitionRule", ScriptableObject.CreateInstance<ForegroundTransitionRule>() })));
            EngineLoop.RunFrame();
            Assert.Equal(new Vector3(1.0f, 1.0f, 2.0f), panel.localScale);
            Assert.True(gameState.IsInitState());

            // Losing focus is expected to mark background execution and move to PauseBackground;
            // regaining it returns to Init.
            Application.isFocused = false;
            EngineLoop.RunFrame();
            Assert.True(platform.IsInBackgroundExecution);
            Assert.True(gameState.IsPauseBackgroundState());

            Application.isFocused = true;
            EngineLoop.RunFrame();
            Assert.True(gameState.IsInitState());
        }
    }
}
