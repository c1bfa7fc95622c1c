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

            InputActionExclusiveLockUI lockUI = Host.Build<InputActionExclusiveLockUI>(l => Host.Set(l, "m_action", Action.MenuConfirm));
            EngineLoop.RunFrame();
            Assert.False(reader.GetButton(Action.Jump));
            Assert.Equal(0.0f, reader.GetAxis(Action.ColumnActivation));
            Assert.True(reader.GetButton(Action.MenuConfirm));
            // A list asked for during the lock waits for its end.
            reader.SetEnabledActionMappings(new List<int> { Action.Jump });
            Assert.False(reader.GetButton(Action.Jump));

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
            Host.Pad.SetButton(Action.Map, true);
            EngineLoop.RunFrame();
            Assert.Equal(0, fired);

            Host.Pad.SetButton(Action.Pause, true);
            EngineLoop.RunFrames(3);
            Assert.Equal(1, fired);
        }
    }
}
