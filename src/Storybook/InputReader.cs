/*
 * Wraps Rewired player 0 as one persistent input reader that filters action queries through a list
 * of enabled action ids, where null means every action is enabled. Start hooks controller,
 * active-controller and game-state events, and each game-state change reconfigures the enabled map
 * categories from InputConfig. Every frame, an action modifier whose axis is positive overrides
 * the enabled list; otherwise the game state's list applies unless an exclusive list is in force.
 * It also tracks the active device behaviour and notifies subscribers when it changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

namespace Storybook
{
	
	public class InputReader : MonoBehaviour
	{
		public delegate void InputDeviceBehaviourChangeEvent(InputDeviceBehaviour inputDeviceBehaviour);

		public delegate void InputDeviceStateChangeEvent(bool inputDeviceConnected);

		private static InputReader s_instance;
		public static InputReader Instance => s_instance;


		private Rewired.Player m_player;

		private GameState m_gameState;

		private InputConfig m_inputConfig;

		private InputDevice m_inputDevice;

		private GameStateModifier m_gameStateModifier;

		private List<ActionModifier> m_modifierList;

		/// <summary>
		/// While true, SetEnabledActionMappings writes to the cache instead and the game-state
		/// fallback in UpdateModifiers leaves the current list alone.
		/// </summary>
		private bool m_exclusiveActionMappings = false;
		
		// which action mapping is enabled, all if null
		private List<int> m_enabledActionMappings;

		/// <summary>
		/// Restored by DisableActionMappingsExclusive. It starts null, so leaving exclusive mode
		/// without a cached list enables all actions.
		/// </summary>
		private List<int> m_cachedEnabledActionMappings;
		
		private InputDeviceBehaviour m_inputDeviceBehaviour;

		private event InputDeviceBehaviourChangeEvent m_inputDeviceBehaviourChangeEvent;

		private event InputDeviceStateChangeEvent m_inputDeviceStateChangeEvent;

		public void SubscribeToInputDeviceBehaviourChangeEvent(
			InputDeviceBehaviourChangeEvent inputDeviceBehaviourChangeEvent)
		{
			// Skips the add if the same delegate is already subscribed, so a handler runs at most
			// once per change even after repeated subscriptions.
			if (m_inputDeviceBehaviourChangeEvent != null &&
			    m_inputDeviceBehaviourChangeEvent.GetInvocationList().Contains(inputDeviceBehaviourChangeEvent))
				return;

			m_inputDeviceBehaviourChangeEvent += inputDeviceBehaviourChangeEvent;
		}

		public void UnsubscribeInputDeviceBehaviourChangeEvent(
			InputDeviceBehaviourChangeEvent inputDeviceBehaviourChangeEvent)
		{
			if (m_inputDeviceBehaviourChangeEvent == null)
				return;

			m_inputDeviceBehaviourChangeEvent -= inputDeviceBehaviourChangeEvent;
		}

		public void SubscribeToInputDeviceStateChangeEvent(InputDeviceStateChangeEvent inputDeviceStateChangeEvent)
		{
			if (m_inputDeviceStateChangeEvent != null &&
			    m_inputDeviceStateChangeEvent.GetInvocationList().Contains(inputDeviceStateChangeEvent))
				return;

			m_inputDeviceStateChangeEvent += inputDeviceStateChangeEvent;
		}

		public void UnsubscribeInputDeviceStateChangeEvent(InputDeviceStateChangeEvent inputDeviceStateChangeEvent)
		{
			if (m_inputDeviceStateChangeEvent == null)
				return;

			m_inputDeviceStateChangeEvent -= inputDeviceStateChangeEvent;
		}

		public InputDeviceBehaviour GetInputDeviceBehaviour()
		{
			return m_inputDeviceBehaviour;
		}

		public bool AnyDeviceConnected()
		{
			bool b = true;

			return b;
		}

		public void SetEnabledActionMappings(List<int> enabledActionMappingList)
		{
			if (m_exclusiveActionMappings)
			{
				m_cachedEnabledActionMappings = enabledActionMappingList;
			}
			else
			{
				m_enabledActionMappings = enabledActionMappingList;
			}
		}

		public void SetEnabledActionMappingsExclusive(List<int> enabledActionMappingList)
		{
			m_enabledActionMappings = enabledActionMappingList;
			m_exclusiveActionMappings = true;
		}

		public void DisableActionMappingsExclusive()
		{
			// UpdateModifiers may replace this restored list on the next frame with the game
			// state's list.
			m_enabledActionMappings = m_cachedEnabledActionMappings;
			m_exclusiveActionMappings = false;
		}

		public float GetAxis(int actionId)
		{
			// An action missing from a non-null list reads as zero here, and as false in the
			// button queries below, whatever the physical input is.
			if (m_enabledActionMappings != null && !m_enabledActionMappings.Contains(actionId))
			{
				return 0.0f;
			}
			else
			{
				return m_player.GetAxis(actionId);
			}
		}

		public bool GetButton(int actionId)
		{
			if (m_enabledActionMappings != null && !m_enabledActionMappings.Contains(actionId))
			{
				return false;
			}
			else
			{
				return m_player.GetButton(actionId);
			}
		}

		public bool GetButtonDown(int actionId)
		{
			if (m_enabledActionMappings != null && !m_enabledActionMappings.Contains(actionId))
			{
				return false;
			}
			else
			{
				return m_player.GetButtonDown(actionId);
			}
		}

		public bool GetButtonUp(int actionId)
		{
			if (m_enabledActionMappings != null && !m_enabledActionMappings.Contains(actionId))
			{
				return false;
			}
			else
			{
				return m_player.GetButtonUp(actionId);
			}
		}

		public void SetVibration(int motorIndex, float motorLevel, float duration)
		{
			m_player.SetVibration(motorIndex, motorLevel, duration);
		}

		public void StopVibration()
		{
			m_player.StopVibration();
		}

		void Awake()
		{
			// The first instance becomes the singleton and, in play mode, survives scene loads;
			// any later instance destroys its own GameObject.
			if (s_instance == null)
			{
				if (Application.isPlaying)
				{
					DontDestroyOnLoad(gameObject);
				}

				s_instance = this;
			}
			else if (s_instance != this)
			{
				Destroy(gameObject);
			}
		}

		private void Start()
		{
			ReInput.ControllerConnectedEvent += ControllerConnectedEvent;
			ReInput.ControllerDisconnectedEvent += ControllerDisconnectedEvent;
			
			m_player = ReInput.players.GetPlayer(0);
			m_player.controllers.AddLastActiveControllerChangedDelegate(ActiveControllerChanged);

			m_gameState = GameState.Instance;
			m_gameState.SubscribeToGameChangeStateEvent(GameChangeStateEvent);
			m_inputConfig = GameDB.Instance.InputConfig;
			// Starts in the eGame configuration. Configure uses m_player and m_inputConfig, so it
			// must follow their assignment above.
			Configure(GameState.EState.eGame);
			InitInputDeviceBehaviour();
		}

		void OnDestroy()
		{
			ReInput.ControllerConnectedEvent -= ControllerConnectedEvent;
			ReInput.ControllerDisconnectedEvent -= ControllerDisconnectedEvent;
			// These null checks cover destruction before Start has run.
			if (m_player != null)
			{
				m_player.controllers.RemoveLastActiveControllerChangedDelegate(ActiveControllerChanged);
			}

			if (m_gameState != null)
			{
				m_gameState.UnsubscribeFromGameChangeStateEvent(GameChangeStateEvent);
			}
		}

		void Update()
		{
			UpdateModifiers();
		}

		/// <summary>
		/// Modifiers are checked in list order. For example, if a modifier's action axis reads 1.0,
		/// its EnabledActionList replaces the enabled list for this frame and the method returns,
		/// even in exclusive mode. When that axis drops back to 0, the game state's list applies
		/// again.
		/// </summary>
		private void UpdateModifiers()
		{
			for (int i = 0; i < m_modifierList.Count; ++i)
			{
				ActionModifier it = m_modifierList[i];
				float val = m_player.GetAxis(it.Action);
				if (val > 0.0f)
				{
					m_enabledActionMappings = it.EnabledActionList;
					return;
				}
			}

			if (!m_exclusiveActionMappings)
			{
				if (m_gameStateModifier != null)
				{
					// When ConsiderEnabledActionList is false, the list becomes null, which
					// enables every action.
					m_enabledActionMappings = m_gameStateModifier.ConsiderEnabledActionList
						? m_gameStateModifier.EnabledActionList
						: null;
				}
				else
				{
					m_enabledActionMappings = null;
				}
			}
		}
		
		private void ControllerConnectedEvent(ControllerStatusChangedEventArgs obj)
		{
			if (m_gameState != null)
			{
				// Reapplies the current game state's map setup so a newly connected controller's
				// maps are enabled or disabled like the rest.
				Configure(m_gameState.State);
			}
		}

		void ControllerDisconnectedEvent(ControllerStatusChangedEventArgs obj)
		{
		}

		void ActiveControllerChanged(Rewired.Player player, Controller controller)
		{
			if (controller != null)
			{
				// Other controller types keep the previous behaviour, yet subscribers are still
				// notified below.
				switch (controller.type)
				{
					case ControllerType.Joystick:
						m_inputDeviceBehaviour = m_inputDevice.GetInputDeviceBehaviour(
							(controller as Joystick).hardwareTypeGuid);
						break;
					case ControllerType.Keyboard:
						m_inputDeviceBehaviour = InputDeviceBehaviour.KEYBOARD;
						break;
				}

				if (m_inputDeviceBehaviourChangeEvent != null)
				{
					m_inputDeviceBehaviourChangeEvent(m_inputDeviceBehaviour);
				}
			}
		}

		void GameChangeStateEvent(GameState.EState gameState)
		{
			// Pause is tested as a flag, so any state containing ePause stops vibration before the
			// maps are reconfigured.
			if ((gameState & GameState.EState.ePause) != 0)
			{
				StopVibration();
			}

			Configure(gameState);
		}

		private void Configure(GameState.EState gameState)
		{
			// With no match, maps and m_modifierList keep their previous setup.
			// m_gameStateModifier becomes null, though, so UpdateModifiers clears the enabled
			// list.
			m_gameStateModifier = m_inputConfig.GetGameStateModifier(gameState);
			if (m_gameStateModifier != null)
			{
				// Disables every map first so that only the listed categories end up enabled.
				m_player.controllers.maps.SetAllMapsEnabled(false);

				foreach (var it in m_gameStateModifier.EnabledCategoryList)
				{
					m_player.controllers.maps.SetMapsEnabled(true, it);
				}

				m_modifierList = m_gameStateModifier.ActionModifierList;
			}
			
			// Whatever the game state, joystick maps of category 3 switch between layout 1 and
			// layout 0 by the platform's enter-button setting, and IGNORE takes the cross path.
			switch (PlatformSystem.Instance.EnterButtonBehaviour)
			{
				case EnterButtonBehaviour.ENTER_BUTTON_CIRCLE:
				{
					m_player.controllers.maps.SetMapsEnabled(false,
						ControllerType.Joystick, 3, 0);
					m_player.controllers.maps.SetMapsEnabled(true,
						ControllerType.Joystick, 3, 1);
					break;
				}
				case EnterButtonBehaviour.ENTER_BUTTON_CROSS:
				case EnterButtonBehaviour.IGNORE:
				{
					m_player.controllers.maps.SetMapsEnabled(false,
						ControllerType.Joystick, 3, 1);
					m_player.controllers.maps.SetMapsEnabled(true,
						ControllerType.Joystick, 3, 0);
					break;
				}
				default:
				{
					break;
				}
			}
		}
		
		void InitInputDeviceBehaviour()
		{
			m_inputDevice = GameDB.Instance.InputDevice;

			// The first joystick, if present, picks the initial behaviour; otherwise the default
			// applies. Subscribers registered before Start are notified once here.
			var controller = m_player.controllers.GetController(ControllerType.Joystick, 0);
			if (controller != null)
			{
				m_inputDeviceBehaviour =
					m_inputDevice.GetInputDeviceBehaviour((controller as Joystick).hardwareTypeGuid);
			}
			else
			{
				m_inputDeviceBehaviour = m_inputDevice.DefaultInputDeviceBehaviour;
			}
			

			if (m_inputDeviceBehaviourChangeEvent != null)
			{
				m_inputDeviceBehaviourChangeEvent(m_inputDeviceBehaviour);
			}
		}
	}
}
