// Stand-in for UnityEngine.EventSystems' event data (Unity UI is absent): the data handed to the UI handlers.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left = 0,
            Right = 1,
            Middle = 2,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
            button = InputButton.Left;
        }

        /// <summary>The mouse button of the event; Left unless the host says otherwise.</summary>
        public InputButton button { get; set; }
    }
}
