// Stand-in for Rewired's controllers (Rewired is absent): Controller, Joystick, ControllerType and the status event arguments.
using System;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20,
    }

    /// <summary>
    /// A device. The host makes one (a keyboard, a mouse or a Joystick) and hands it to
    /// ReInput.ConnectController, which gives it its id and raises ControllerConnectedEvent.
    /// </summary>
    public class Controller
    {
        private readonly ControllerType m_type;
        private readonly string m_name;
        internal int m_id = -1;
        internal bool m_connected;

        public Controller(ControllerType type, string name)
        {
            m_type = type;
            m_name = name;
        }

        public ControllerType type
        {
            get { return m_type; }
        }

        /// <summary>The id among connected controllers of its type (0 for the first); -1 before it connects.</summary>
        public int id
        {
            get { return m_id; }
        }

        public string name
        {
            get { return m_name; }
        }

        public bool isConnected
        {
            get { return m_connected; }
        }
    }

    /// <summary>A gamepad or other joystick; its hardware type GUID tells which kind of pad it is.</summary>
    public class Joystick : Controller
    {
        private readonly Guid m_hardwareTypeGuid;

        public Joystick(string name, Guid hardwareTypeGuid) : base(ControllerType.Joystick, name)
        {
            m_hardwareTypeGuid = hardwareTypeGuid;
        }

        public Guid hardwareTypeGuid
        {
            get { return m_hardwareTypeGuid; }
        }
    }

    /// <summary>Sent with ControllerConnectedEvent and ControllerDisconnectedEvent.</summary>
    public class ControllerStatusChangedEventArgs : EventArgs
    {
        private readonly Controller m_controller;
        private readonly int m_controllerId;

        internal ControllerStatusChangedEventArgs(Controller controller)
        {
            m_controller = controller;
            m_controllerId = controller.id;
        }

        public Controller controller
        {
            get { return m_controller; }
        }

        public ControllerType controllerType
        {
            get { return m_controller.type; }
        }

        /// <summary>The controller's id at the time of the event (kept after a disconnect).</summary>
        public int controllerId
        {
            get { return m_controllerId; }
        }
    }
}
