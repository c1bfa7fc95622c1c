// Stand-in for Rewired's Player (Rewired is absent): buttons and axes the host sets, read a frame at a time; its controllers and maps.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public delegate void PlayerActiveControllerChangedDelegate(Player player, Controller controller);

    /// <summary>
    /// One player's input. The host sets action values (SetButton / SetAxis, by id or by the name
    /// given in ReInput.mapping); like the devices Rewired reads before Update, a value set while
    /// Time.frameCount is N is what the game reads from frame N + 1 on. GetButtonDown / GetButtonUp
    /// are true only in the frame the value changed. An action that the host put in a map
    /// category reads as released (0) while none of the player's maps of that category is on.
    /// </summary>
    public class Player
    {
        private readonly int m_id;
        private readonly ControllerHelper m_controllers;
        private readonly Dictionary<int, List<KeyValuePair<int, float>>> m_values = new Dictionary<int, List<KeyValuePair<int, float>>>();
        private readonly Dictionary<int, KeyValuePair<float, float>> m_vibration = new Dictionary<int, KeyValuePair<float, float>>();

        internal Player(int id)
        {
            m_id = id;
            m_controllers = new ControllerHelper(this);
        }

        public int id
        {
            get { return m_id; }
        }

        public ControllerHelper controllers
        {
            get { return m_controllers; }
        }

        public float GetAxis(int actionId)
        {
            return ActiveValue(actionId, Time.frameCount);
        }

        public bool GetButton(int actionId)
        {
            return ActiveValue(actionId, Time.frameCount) != 0.0f;
        }

        public bool GetButtonDown(int actionId)
        {
            int frame = Time.frameCount;
            return ActiveValue(actionId, frame) != 0.0f && ValueAt(actionId, frame - 1) == 0.0f;
        }

        public bool GetButtonUp(int actionId)
        {
            int frame = Time.frameCount;
            return IsActionActive(actionId) && ValueAt(actionId, frame) == 0.0f && ValueAt(actionId, frame - 1) != 0.0f;
        }

        /// <summary>Sets a motor of the player's joysticks; after duration seconds (when above 0) it stops by itself.</summary>
        public void SetVibration(int motorIndex, float motorLevel, float duration)
        {
            float end = duration > 0.0f ? Time.unscaledTime + duration : float.PositiveInfinity;
            m_vibration[motorIndex] = new KeyValuePair<float, float>(Mathf.Clamp01(motorLevel), end);
        }

        public void StopVibration()
        {
            m_vibration.Clear();
        }

        /// <summary>Host side: the level a motor runs at now (0 when stopped or timed out).</summary>
        public float GetVibration(int motorIndex)
        {
            KeyValuePair<float, float> entry;
            if (m_vibration.TryGetValue(motorIndex, out entry) && Time.unscaledTime < entry.Value)
            {
                return entry.Key;
            }
            return 0.0f;
        }

        /// <summary>Host side: presses (1) or releases (0) an action.</summary>
        public void SetButton(int actionId, bool pressed)
        {
            SetAxis(actionId, pressed ? 1.0f : 0.0f);
        }

        /// <summary>Host side: sets an action's value; any value other than 0 reads as a pressed button.</summary>
        public void SetAxis(int actionId, float value)
        {
            List<KeyValuePair<int, float>> history;
            if (!m_values.TryGetValue(actionId, out history))
            {
                history = new List<KeyValuePair<int, float>>();
                m_values[actionId] = history;
            }
            int applyFrame = Time.frameCount + 1;
            history.RemoveAll(e => e.Key >= applyFrame);
            history.Add(new KeyValuePair<int, float>(applyFrame, value));
            // Only the frames from the previous one on are ever read, so older entries go,
            // keeping the last one that still gives the value at that frame.
            while (history.Count > 1 && history[1].Key <= applyFrame - 2)
            {
                history.RemoveAt(0);
            }
        }

        public void SetButton(string actionName, bool pressed)
        {
            SetButton(ActionIdOf(actionName), pressed);
        }

        public void SetAxis(string actionName, float value)
        {
            SetAxis(ActionIdOf(actionName), value);
        }

        private static int ActionIdOf(string actionName)
        {
            int actionId = ReInput.mapping.GetActionId(actionName);
            if (actionId < 0)
            {
                throw new ArgumentException("No action named " + actionName + " in ReInput.mapping.", nameof(actionName));
            }
            return actionId;
        }

        private float ValueAt(int actionId, int frame)
        {
            List<KeyValuePair<int, float>> history;
            if (!m_values.TryGetValue(actionId, out history))
            {
                return 0.0f;
            }
            float value = 0.0f;
            foreach (KeyValuePair<int, float> entry in history)
            {
                if (entry.Key <= frame)
                {
                    value = entry.Value;
                }
            }
            return value;
        }

        private bool IsActionActive(int actionId)
        {
            int categoryId = ReInput.mapping.GetActionMapCategoryId(actionId);
            return categoryId < 0 || m_controllers.maps.IsCategoryActive(categoryId);
        }

        private float ActiveValue(int actionId, int frame)
        {
            return IsActionActive(actionId) ? ValueAt(actionId, frame) : 0.0f;
        }

        /// <summary>The player's controllers, which one was used last, and the maps.</summary>
        public sealed class ControllerHelper
        {
            private readonly Player m_player;
            private readonly List<Controller> m_controllers = new List<Controller>();
            private readonly MapHelper m_maps;
            private Controller m_lastActive;
            private PlayerActiveControllerChangedDelegate m_lastActiveChanged;

            internal ControllerHelper(Player player)
            {
                m_player = player;
                m_maps = new MapHelper(this);
            }

            public MapHelper maps
            {
                get { return m_maps; }
            }

            /// <summary>The player's controller of this type with this id, or null.</summary>
            public Controller GetController(ControllerType controllerType, int controllerId)
            {
                return m_controllers.FirstOrDefault(c => c.type == controllerType && c.id == controllerId);
            }

            public void AddLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
            {
                m_lastActiveChanged += callback;
            }

            public void RemoveLastActiveControllerChangedDelegate(PlayerActiveControllerChangedDelegate callback)
            {
                m_lastActiveChanged -= callback;
            }

            /// <summary>Host side: gives the player a connected controller.</summary>
            public void AddController(Controller controller)
            {
                if (controller != null && !m_controllers.Contains(controller))
                {
                    m_controllers.Add(controller);
                }
            }

            /// <summary>Host side: takes a controller from the player.</summary>
            public void RemoveController(Controller controller)
            {
                m_controllers.Remove(controller);
                if (m_lastActive == controller)
                {
                    m_lastActive = null;
                }
            }

            /// <summary>Host side: the player has just used this controller; the delegates hear of a change.</summary>
            public void SetLastActiveController(Controller controller)
            {
                if (m_lastActive == controller)
                {
                    return;
                }
                m_lastActive = controller;
                if (m_lastActiveChanged != null)
                {
                    m_lastActiveChanged(m_player, controller);
                }
            }

            public Controller GetLastActiveController()
            {
                return m_lastActive;
            }

            internal bool HasControllerOfType(ControllerType controllerType)
            {
                return m_controllers.Any(c => c.type == controllerType);
            }
        }

        /// <summary>
        /// The player's map states. A category is on or off as a whole (all categories start on);
        /// a call naming a controller type and layout sets that one map, which a later call for
        /// its whole category (or for all maps) overrides again.
        /// </summary>
        public sealed class MapHelper
        {
            private readonly ControllerHelper m_controllers;
            private readonly Dictionary<int, bool> m_categories = new Dictionary<int, bool>();
            private readonly Dictionary<Tuple<ControllerType, int, int>, bool> m_layoutMaps = new Dictionary<Tuple<ControllerType, int, int>, bool>();
            private bool m_allEnabled = true;

            internal MapHelper(ControllerHelper controllers)
            {
                m_controllers = controllers;
            }

            public void SetAllMapsEnabled(bool state)
            {
                m_allEnabled = state;
                m_categories.Clear();
                foreach (Tuple<ControllerType, int, int> key in m_layoutMaps.Keys.ToArray())
                {
                    m_layoutMaps[key] = state;
                }
            }

            public void SetMapsEnabled(bool state, int categoryId)
            {
                m_categories[categoryId] = state;
                foreach (Tuple<ControllerType, int, int> key in m_layoutMaps.Keys.Where(k => k.Item2 == categoryId).ToArray())
                {
                    m_layoutMaps[key] = state;
                }
            }

            public void SetMapsEnabled(bool state, ControllerType controllerType, int categoryId, int layoutId)
            {
                m_layoutMaps[Tuple.Create(controllerType, categoryId, layoutId)] = state;
            }

            /// <summary>Host side: whether the category as a whole is on (as last set for it or for all maps).</summary>
            public bool IsCategoryEnabled(int categoryId)
            {
                bool state;
                return m_categories.TryGetValue(categoryId, out state) ? state : m_allEnabled;
            }

            /// <summary>Host side: whether one controller type's map of this category and layout is on.</summary>
            public bool IsMapEnabled(ControllerType controllerType, int categoryId, int layoutId)
            {
                bool state;
                return m_layoutMaps.TryGetValue(Tuple.Create(controllerType, categoryId, layoutId), out state) ? state : IsCategoryEnabled(categoryId);
            }

            /// <summary>
            /// Whether the category's actions can be read: the category is on, or one of its maps
            /// is on for a controller type that the player has.
            /// </summary>
            internal bool IsCategoryActive(int categoryId)
            {
                if (IsCategoryEnabled(categoryId))
                {
                    return true;
                }
                foreach (KeyValuePair<Tuple<ControllerType, int, int>, bool> entry in m_layoutMaps)
                {
                    if (entry.Value && entry.Key.Item2 == categoryId && m_controllers.HasControllerOfType(entry.Key.Item1))
                    {
                        return true;
                    }
                }
                return false;
            }
        }
    }
}
