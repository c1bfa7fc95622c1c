using UnityEngine;

namespace Storybook
{
    /// <summary>
    /// Lets an FSM raise an EventWithParameters: the SendEventWithParameters action writes the
    /// values into parameters and calls Invoke, which sends them to the event's listeners.
    /// </summary>
    public class SendEventWithParametersProxy : MonoBehaviour
    {
        [Tooltip("The parameters sent; the action sets the values of the ids listed here")]
        public EventParameters parameters = new EventParameters();

        public EventWithParameters eventToSend = new EventWithParameters();

        public void Invoke()
        {
            if (eventToSend != null)
            {
                eventToSend.Invoke(parameters);
            }
        }
    }
}
