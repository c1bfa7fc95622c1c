// Stand-in for Rewired's ReInput (Rewired is absent): the players, the action and category names, controller connect / disconnect events.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rewired
{
    public static class ReInput
    {
        private static PlayerHelper s_players = new PlayerHelper();
        private static MappingHelper s_mapping = new MappingHelper();
        private static readonly List<Controller> s_controllers = new List<Controller>();

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        public static PlayerHelper players
        {
            get { return s_players; }
        }

        /// <summary>The input data's names: actions (with the map category each belongs to) and map categories.</summary>
        public static MappingHelper mapping
        {
            get { return s_mapping; }
        }

        /// <summary>
        /// Host side: a device is plugged in. It gets the lowest id free among connected controllers
        /// of its type, is assigned to the player given (if any), and ControllerConnectedEvent fires.
        /// </summary>
        public static void ConnectController(Controller controller, Player player = null)
        {
            if (controller == null)
            {
                throw new ArgumentNullException(nameof(controller));
            }
            if (!controller.m_connected)
            {
                int id = 0;
                while (s_controllers.Any(c => c.type == controller.type && c.m_id == id))
                {
                    id++;
                }
                controller.m_id = id;
                controller.m_connected = true;
                s_controllers.Add(controller);
            }
            if (player != null)
            {
                player.controllers.AddController(controller);
            }
            if (ControllerConnectedEvent != null)
            {
                ControllerConnectedEvent(new ControllerStatusChangedEventArgs(controller));
            }
        }

        /// <summary>
        /// Host side: a device is unplugged. It leaves every player that had it, and
        /// ControllerDisconnectedEvent fires with its last id.
        /// </summary>
        public static void DisconnectController(Controller controller)
        {
            if (controller == null || !controller.m_connected)
            {
                return;
            }
            ControllerStatusChangedEventArgs args = new ControllerStatusChangedEventArgs(controller);
            s_controllers.Remove(controller);
            controller.m_connected = false;
            controller.m_id = -1;
            foreach (Player player in s_players.AllPlayers)
            {
                player.controllers.RemoveController(controller);
            }
            if (ControllerDisconnectedEvent != null)
            {
                ControllerDisconnectedEvent(args);
            }
        }

        /// <summary>Host side: back to a fresh start (no players, names, controllers or event handlers).</summary>
        public static void Reset()
        {
            s_players = new PlayerHelper();
            s_mapping = new MappingHelper();
            foreach (Controller controller in s_controllers)
            {
                controller.m_connected = false;
                controller.m_id = -1;
            }
            s_controllers.Clear();
            ControllerConnectedEvent = null;
            ControllerDisconnectedEvent = null;
        }

        public sealed class PlayerHelper
        {
            private readonly List<Player> m_players = new List<Player>();

            /// <summary>
            /// The player with this id. The stand-in's input data hold every player the game asks
            /// for, so an unknown id (0 or above) makes a new player; a negative id gives null.
            /// </summary>
            public Player GetPlayer(int playerId)
            {
                if (playerId < 0)
                {
                    return null;
                }
                Player player = m_players.FirstOrDefault(p => p.id == playerId);
                if (player == null)
                {
                    player = new Player(playerId);
                    m_players.Add(player);
                }
                return player;
            }

            /// <summary>The players made so far.</summary>
            public IList<Player> AllPlayers
            {
                get { return m_players.AsReadOnly(); }
            }
        }

        public sealed class MappingHelper
        {
            private readonly Dictionary<int, string> m_actionNames = new Dictionary<int, string>();
            private readonly Dictionary<int, int> m_actionCategories = new Dictionary<int, int>();
            private readonly Dictionary<int, string> m_categoryNames = new Dictionary<int, string>();

            /// <summary>
            /// Host side: names an action and, when mapCategoryId is 0 or more, puts it in that map
            /// category, so it reads as released while the player's maps of that category are off.
            /// </summary>
            public void SetAction(int actionId, string name, int mapCategoryId = -1)
            {
                m_actionNames[actionId] = name;
                if (mapCategoryId >= 0)
                {
                    m_actionCategories[actionId] = mapCategoryId;
                }
                else
                {
                    m_actionCategories.Remove(actionId);
                }
            }

            /// <summary>Host side: names a map category.</summary>
            public void SetMapCategory(int categoryId, string name)
            {
                m_categoryNames[categoryId] = name;
            }

            /// <summary>The id of the action with this name, or -1.</summary>
            public int GetActionId(string actionName)
            {
                foreach (KeyValuePair<int, string> entry in m_actionNames)
                {
                    if (entry.Value == actionName)
                    {
                        return entry.Key;
                    }
                }
                return -1;
            }

            /// <summary>The name of the action with this id, or null.</summary>
            public string GetActionName(int actionId)
            {
                string name;
                return m_actionNames.TryGetValue(actionId, out name) ? name : null;
            }

            /// <summary>The id of the map category with this name, or -1.</summary>
            public int GetMapCategoryId(string categoryName)
            {
                foreach (KeyValuePair<int, string> entry in m_categoryNames)
                {
                    if (entry.Value == categoryName)
                    {
                        return entry.Key;
                    }
                }
                return -1;
            }

            /// <summary>The map category the host put the action in, or -1.</summary>
            public int GetActionMapCategoryId(int actionId)
            {
                int categoryId;
                return m_actionCategories.TryGetValue(actionId, out categoryId) ? categoryId : -1;
            }
        }
    }
}
