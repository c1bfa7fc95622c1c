using System;
using System.Collections.Generic;
using HutongGames.PlayMaker.Actions;
using Rewired;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;
using Action = Storybook.InputConsts.Action;
using Category = Storybook.InputConsts.Category;
using EState = Storybook.GameState.EState;

namespace Storybook.Tests
{
    /// <summary>
    /// Input is reset along with the world, so pad buttons, axes and maps set by one test don't
    /// reach the next.
    /// </summary>
    public class InputTests : IDisposable
    {
        public InputTests()
        {
            Host.ResetWorld();
            Host.ResetInput();
        }

        public void Dispose()
        {
            Host.ResetWorld();
            Host.ResetInput();
        }

        [Fact]
        public void AGameStateChangeSwitchesTheMapCategories()
        {
            InputReader reader = Host.BuildInputBoot();
            Host.Pad.SetButton(Action.Jump, true);
            Host.Pad.SetButton(Action.MenuConfirm, true);
            Host.Pad.SetVibration(0, 1.0f, 0.0f);
            EngineLoop.RunFrame();
            Assert.True(reader.GetButton(Action.Jump));
            // MenuConfirm is held but reads false, because the game state's config leaves the menu
            // category off.
            Assert.False(reader.GetButton(Action.MenuConfirm));

            GameState.Instance.SetPauseMenuState();
            EngineLoop.RunFrame();
            Assert.False(reader.GetButton(Action.Jump));
            Assert.True(reader.GetButton(Action.MenuConfirm));
            Assert.True(Host.Pad.controllers.maps.IsCategoryEnabled(Category.Shared));
            Assert.Equal(0.0f, Host.Pad.GetVibration(0));
            // The Steam module keeps the cross as the enter button: the joystick's default menu layout.
            Assert.True(Host.Pad.controllers.maps.IsMapEnabled(ControllerType.Joystick, Category.Menu, InputConsts.Layout.Joystick.Default));
            Assert.False(Host.Pad.controllers.maps.IsMapEnabled(ControllerType.Joystick, Category.Menu, InputConsts.Layout.Joystick.PS4_SIEJA));

            // A state the config doesn't name keeps the maps as they were, with a warning.
            GameState.Instance.SetMenuState();
            EngineLoop.RunFrame();
            Assert.True(reader.GetButton(Action.MenuConfirm));
            Assert.Contains(Debug.Logs, l => l.message.Contains("can't find a game state modifier for the game state eMenu"));
        }

        [Fact]
        public void AHoldModifierAndAnExclusiveLockFilterActions()
        {
            // This game state enables Menu as well, so MenuConfirm is readable alongside gameplay
            // actions.
            GameStateModifier game = Host.StateInput(EState.eGame, Category.Gameplay, Category.Shared, Category.Menu);
            game.ActionModifierList.Add(new ActionModifier
            {
                Action = Action.BrigadeFormationModifier,
                EnabledActionList = new List<int> { Action.ColumnActivation },
            });
            InputReader reader = Host.BuildInputBoot(null, game);
            Host.Pad.SetButton(Action.Jump, true);
            Host.Pad.SetButton(Action.ColumnActivation, true);
            Host.Pad.SetButton(Action.MenuConfirm, true);
            Host.Pad.SetAxis(Action.BrigadeFormationModifier, 1.0f);
            EngineLoop.RunFrame();
            Assert.False(reader.GetButton(Action.Jump));
            Assert.True(reader.GetButtonDown(Action.ColumnActivation));

            // A negative modifier axis doesn't hold it.
            Host.Pad.SetAxis(Action.BrigadeFormationModifier, -1.0f);
            EngineLoop.RunFrame();
            Assert.True(reader.GetButton(Action.Jump));

            // While the lock object is active, only MenuConfirm reads. Other buttons are false and
            // other axes are 0.
            InputActionExclusiveLockUI lockUI = Host.Build<InputActionExclusiveLockUI>(l => Host.Set(l, "m_action", Action.MenuConfirm));
            EngineLoop.RunFrame();
            Assert.False(reader.GetButton(Action.Jump));
            Assert.Equal(0.0f, reader.GetAxis(Action.ColumnActivation));
            Assert.True(reader.GetButton(Action.MenuConfirm));
            // A list asked for during the lock waits for its end.
            reader.SetEnabledActionMappings(new List<int> { Action.Jump });
            Assert.False(reader.GetButton(Action.Jump));

            // Ending the lock applies the pending list right away, so Jump reads at once.
            // MenuConfirm reads again only after the next frame.
            lockUI.gameObject.SetActive(false);
            Assert.True(reader.GetButton(Action.Jump));
            Assert.False(reader.GetButton(Action.MenuConfirm));
            EngineLoop.RunFrame();
            Assert.True(reader.GetButton(Action.MenuConfirm));
        }

        [Fact]
        public void ADeviceChangeRaisesTheDeviceKindEvent()
        {
            Guid ps4 = Guid.NewGuid();
            InputDevice device = ScriptableObject.CreateInstance<InputDevice>();
            Host.Set(device, "m_defaultInputDeviceBehaviour", InputDeviceBehaviour.XBOX);
            Host.Set(device, "m_hardwareBehaviourList", new List<InputDevice.HardwareBehaviour>
            {
                new InputDevice.HardwareBehaviour { hardwareTypeGuid = ps4.ToString(), behaviour = InputDeviceBehaviour.PS4 },
            });
            Joystick pad = new Joystick("DualShock", ps4);
            ReInput.ConnectController(pad, Host.Pad);
            Controller keyboard = new Controller(ControllerType.Keyboard, "Keyboard");
            ReInput.ConnectController(keyboard, Host.Pad);
            InputReader reader = Host.BuildInputBoot(device);
            Assert.Equal(InputDeviceBehaviour.PS4, reader.GetInputDeviceBehaviour());

            List<InputDeviceBehaviour> kinds = new List<InputDeviceBehaviour>();
            InputReader.InputDeviceBehaviourChangeEvent onKind = kinds.Add;
            // The same handler is subscribed twice, yet each of the three controller changes is
            // recorded only once.
            reader.SubscribeToInputDeviceBehaviourChangeEvent(onKind);
            reader.SubscribeToInputDeviceBehaviourChangeEvent(onKind);
            Host.Pad.controllers.SetLastActiveController(keyboard);
            Host.Pad.controllers.SetLastActiveController(pad);
            Joystick other = new Joystick("Other pad", Guid.NewGuid());
            ReInput.ConnectController(other, Host.Pad);
            Host.Pad.controllers.SetLastActiveController(other);
            Assert.Equal(new[] { InputDeviceBehaviour.KEYBOARD, InputDeviceBehaviour.PS4, InputDeviceBehaviour.XBOX }, kinds);

            // A controller plugged in gets the current state's maps again.
            Host.Pad.controllers.maps.SetAllMapsEnabled(true);
            ReInput.ConnectController(new Joystick("Third pad", Guid.NewGuid()), Host.Pad);
            // All maps were enabled just before. After the plug-in, Menu is off again because the
            // game state's maps are reapplied.
            Assert.False(Host.Pad.controllers.maps.IsCategoryEnabled(Category.Menu));
            reader.UnsubscribeInputDeviceBehaviourChangeEvent(onKind);
        }

        [Fact]
        public void InputListenerUIFiresItsEventOnItsButton()
        {
            Host.BuildInputBoot();
            int fired = 0;
            Host.Build<InputListenerUI>(l =>
            {
                UnityEvent onPress = new UnityEvent();
                onPress.AddListener(() => fired++);
                Host.Set(l, "m_action", Action.Pause);
                Host.Set(l, "m_evnt", onPress);
            });
            // Only the configured action fires the listener. Map is a different action.
            Host.Pad.SetButton(Action.Map, true);
            EngineLoop.RunFrame();
            Assert.Equal(0, fired);

            Host.Pad.SetButton(Action.Pause, true);
            // Pause is held for three frames but the event fires once, on the press.
            EngineLoop.RunFrames(3);
            Assert.Equal(1, fired);
        }
    
        /// <summary>
        /// The input boot, then a level whose scene holds the brigade's input manager over a
        /// formation manager in the given formation; BrigadeInputManager.Instance once it is built.
        /// </summary>
        private static FormationManager LoadLevelWithBrigadeInput(bool wheel, float timedWindow, Func<bool> whileLoading)
        {
            Host.BuildInputBoot();
            CoreFlowTests.BuildLoadingBoot();
            FormationManager formations = null;
            SceneManager.SetSceneContent("Forest", () =>
            {
                // Built inside the loading scene's content, so the input manager exists only once
                // the scene loads.
                formations = Host.Build<FormationManager>(f => f.enabled = false);
                // The brigade stands in its formation (the formations' part of the level).
                Host.Set(formations, "m_activeFormation", wheel ? (IFormation)formations.wheelFormation : formations.standardFormation);
                Host.Build<BrigadeInputManager>(m =>
                {
                    m.formationManager = formations;
                    m.portalSelectPageThreshold = 0.5f;
                    m.testudoTimedInteraction = new AxisButtonTimedInteraction();
                    m.cometTimedInteraction = new AxisButtonTimedInteraction();
                    m.timeFreezingTimedInteraction = new AxisButtonTimedInteraction();
                    // Only dash and teleport get the timed window. The other timed interactions
                    // keep their defaults.
                    m.dashTimedInteraction = new AxisButtonTimedInteraction { interactionTime = timedWindow };
                    m.teleportTimedInteraction = new AxisButtonTimedInteraction { interactionTime = timedWindow };
                });
            });
            bool loaded = false;
            LevelSystem.OnLoadCompleteAction onLoad = () => loaded = true;
            LevelSystem.Instance.SceneToLoad = "Forest";
            LevelSystem.Instance.DoLoadAsync();
            Assert.True(Host.RunUntil(() => BrigadeInputManager.Instance != null));
            // The callback is subscribed only once the manager exists. whileLoading runs before
            // the load completes, so it sees input during loading.
            LevelSystem.Instance.SubscribeToLoadComplete(onLoad);
            Assert.True(whileLoading());
            Assert.True(Host.RunUntil(() => loaded));
            LevelSystem.Instance.UnsubscribeFromLoadComplete(onLoad);
            // The game state is set after the load, so the gameplay maps are on for the caller.
            GameState.Instance.SetGameState();
            EngineLoop.RunFrame();
            return formations;
        }

        private static void Press(params int[] actions)
        {
            foreach (int action in actions)
            {
                Host.Pad.SetButton(action, true);
            }
            EngineLoop.RunFrame();
        }

        private static void ReleaseAll()
        {
            // This relies on the action ids running without gaps from Horizontal to
            // BrigadeSkillModifier. Setting an axis to 0 also releases a button.
            for (int action = Action.Horizontal; action <= Action.BrigadeSkillModifier; action++)
            {
                Host.Pad.SetAxis(action, 0.0f);
            }
            EngineLoop.RunFrame();
        }

        [Fact]
        public void BrigadeInputStaysLockedUntilTheLevelLoadsThenSetsItsFlags()
        {
            LoadLevelWithBrigadeInput(false, 0.0f, () =>
            {
                Press(Action.Jump, Action.BasicAttack);
                // During the load, Jump reads 0 and the attack is false even though both are
                // pressed.
                return BrigadeInputManager.Instance.Jump == 0.0f && !BrigadeInputManager.Instance.NormalAttack;
            });
            BrigadeInputManager input = BrigadeInputManager.Instance;
            ReleaseAll();

            Host.Pad.SetAxis(Action.Horizontal, -0.5f);
            Press(Action.Jump, Action.LineActivation, Action.Interaction, Action.BasicAttack);
            Assert.Equal(-0.5f, input.Horizontal);
            Assert.Equal(1.0f, input.Jump);
            Assert.True(input.LineActivation && !input.ColumnActivation);
            // A single Interaction press also raises PullPushActivation.
            Assert.True(input.Interaction && input.PullPushActivation);
            Assert.True(input.NormalAttack && !input.CannonAttack);
            // One frame later both buttons are still held, yet LineActivation and Interaction are
            // cleared. They last one frame only.
            EngineLoop.RunFrame();
            Assert.False(input.LineActivation || input.Interaction);
            ReleaseAll();

            // The stick held up turns the attack into the elevator cannon's.
            Host.Pad.SetAxis(Action.Vertical, 0.9f);
            Press(Action.BasicAttack);
            Assert.True(input.CannonAttack);
            ReleaseAll();

            // Dash: the stick past its threshold and the dash button, together.
            Host.Pad.SetAxis(Action.Horizontal, 0.9f);
            Press(Action.DashActivation);
            Assert.True(input.DashActivation);
        }

        [Fact]
        public void TimedTeleportDashAndSpinNeedBothInputsWithinTheWindow()
        {
            // The wheel formation, with a 0.1 s window for dash and teleport.
            LoadLevelWithBrigadeInput(true, 0.1f, () => true);
            BrigadeInputManager input = BrigadeInputManager.Instance;

            // The stick opens the window; the teleport button inside it teleports toward the stick.
            Host.Pad.SetAxis(Action.TeleportHorizontal, -0.9f);
            // Two frames keep the teleport button inside the window opened by the stick.
            EngineLoop.RunFrames(2);
            Press(Action.TeleportButton);
            // A stick at -0.9 gives a teleport direction of exactly -1, and the vertical stays 0.
            Assert.Equal(-1.0f, input.HorizontalTeleportActivation);
            Assert.Equal(0.0f, input.VerticalTeleportActivation);
            ReleaseAll();
            Assert.Equal(0.0f, input.HorizontalTeleportActivation);

            // The dash button after the window has run out does nothing until both are released.
            Host.Pad.SetAxis(Action.Horizontal, 0.9f);
            // The test relies on eight frames outlasting the 0.1 s window.
            EngineLoop.RunFrames(8);
            Press(Action.DashActivation);
            Assert.False(input.DashActivation);
            ReleaseAll();

            // In the wheel formation the spin trigger spins and keeps only the spin's inputs on.
            Host.Pad.SetAxis(Action.SpinActivation, 1.0f);
            Press(Action.Jump);
            Assert.True(input.SpinActivation);
            // While spinning, Jump is filtered out and only the spin's inputs read.
            Assert.False(InputReader.Instance.GetButton(Action.Jump));
            Assert.Equal(1.0f, InputReader.Instance.GetAxis(Action.SpinActivation));
        }

        [Fact]
        public void FsmStatesLockAndUnlockTheBrigadeInput()
        {
            LoadLevelWithBrigadeInput(false, 0.0f, () => true);
            BrigadeInputManager input = BrigadeInputManager.Instance;
            PlayMakerFSM fsm = new GameObject("Cutscene").AddComponent<PlayMakerFSM>();
            // "Lock" both locks the actions and disables interaction. The END event moves to
            // "Unlock", which undoes both.
            fsm.Fsm.AddState("Lock", new LockBrigadeActions { lockBrigadeActions = true },
                new SetBrigadeInputManagerInteractionState { interactionDisabled = true }).AddTransition("END", "Unlock");
            fsm.Fsm.AddState("Unlock", new LockBrigadeActions { lockBrigadeActions = false },
                new SetBrigadeInputManagerInteractionState { interactionDisabled = false });
            Host.Pad.SetAxis(Action.Horizontal, 1.0f);
            EngineLoop.RunFrame();
            // The stick is fully over, but the locked input reads 0.
            Assert.Equal(0.0f, input.Horizontal);

            Press(Action.Interaction, Action.BasicAttack);
            Assert.False(input.Interaction || input.NormalAttack);

            fsm.SendEvent("END");
            // Everything is released after unlocking, so the presses below are new presses.
            ReleaseAll();
            Host.Pad.SetAxis(Action.Horizontal, 1.0f);
            Press(Action.Interaction, Action.BasicAttack);
            Assert.Equal(1.0f, input.Horizontal);
            Assert.True(input.Interaction && input.NormalAttack);
        }

        /// <summary>The input boot, the systems the pause rules listen to, and a GameStateTransition with one rule.</summary>
        private static GameStateTransition BuildRule(TransitionRule rule, EState to)
        {
            InputReader reader = Host.BuildInputBoot();
            Host.Build<SaveSystem>();
            Host.Build<MainRespawnSystem>();
            Host.Build<DialogSystem>();
            // A single rule-guarded transition, from eGame to the given state.
            GameStateTransition transition = Host.Build<GameStateTransition>(t => Host.Set(t, "TransitionList", Host.ListOf(typeof(GameStateTransition), "Transition",
                new object[] { "StartState", EState.eGame, "EndState", to, "TransitionRule", rule })));
            EngineLoop.RunFrame();
            return transition;
        }

        [Fact]
        public void ThePauseButtonOpensThePauseMenuUnlessADeathRespawnRuns()
        {
            BuildRule(ScriptableObject.CreateInstance<PauseMenuTransitionRule>(), EState.ePauseMenu);
            // A death respawn in progress keeps the pause button from leaving the game state.
            MainRespawnSystem.Instance.SignalStartRespawn(RespawnType.DEATH);
            Press(Action.Pause);
            Assert.True(GameState.Instance.IsGameState());

            // Pause is released before the respawn ends, so the next Press is a fresh press.
            Host.Pad.SetButton(Action.Pause, false);
            ReleaseAll();
            MainRespawnSystem.Instance.SignalEndRespawn(RespawnType.DEATH);
            Press(Action.Pause);
            // One more frame lets the transition take effect.
            EngineLoop.RunFrame();
            Assert.True(GameState.Instance.IsPauseMenuState());
        }

        [Fact]
        public void TheMapButtonOpensTheMap()
        {
            BuildRule(ScriptableObject.CreateInstance<PauseMapTransitionRule>(), EState.ePauseMap);
            Press(Action.Map);
            EngineLoop.RunFrame();
            Assert.True(GameState.Instance.IsPauseMapState());
        }

        [Fact]
        public void APadUnpluggedOnThePcLeavesTheGameRunning()
        {
            Joystick pad = new Joystick("Pad", Guid.NewGuid());
            ReInput.ConnectController(pad, Host.Pad);
            GameStateTransition transition = BuildRule(ScriptableObject.CreateInstance<DeviceDisconnectedTransitionRule>(), EState.ePauseDeviceDisconnected);
            ReInput.DisconnectController(pad);
            EngineLoop.RunFrames(2);
            // The keyboard stays connected on the PC, so no device is ever lost.
            Assert.True(InputReader.Instance.AnyDeviceConnected());
            Assert.True(GameState.Instance.IsGameState());
            UnityEngine.Object.DestroyImmediate(transition.gameObject);
            // Exceptions whose message mentions STEAM_APPID are let through. Any other exception
            // fails the test.
            Assert.DoesNotContain(Debug.Logs, l => l.type == LogType.Exception && !l.message.Contains("STEAM_APPID"));
        }
}
}
