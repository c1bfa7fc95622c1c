/*
 * Turns 2D trigger-collider contacts into inspector-wired UnityEvents for enter, stay and exit. An
 * event fires only when the other collider's layer is in fireEventMask.
 */
using UnityEngine;
using UnityEngine.Events;

namespace Storybook
{
	public class EventTrigger : MonoBehaviour
	{
		public UnityEvent onEnterEvent;

		public UnityEvent onStayEvent;

		public UnityEvent onExitEvent;

		[Tooltip("Use this mask to select the layers that will fire events")]
		public LayerMask fireEventMask = -1;

		private void OnTriggerEnter2D(Collider2D collider)
		{
			// Shifting 1 by the layer index builds that layer's bit; for example, layer 8 gives
			// 256, which is then tested against the mask.
			if (onEnterEvent != null && (1 << collider.gameObject.layer & (int)fireEventMask) != 0)
			{
				onEnterEvent.Invoke();
			}
		}

		private void OnTriggerStay2D(Collider2D collider)
		{
			if (onStayEvent != null && (1 << collider.gameObject.layer & (int)fireEventMask) != 0)
			{
				onStayEvent.Invoke();
			}
		}

		private void OnTriggerExit2D(Collider2D collider)
		{
			if (onExitEvent != null && (1 << collider.gameObject.layer & (int)fireEventMask) != 0)
			{
				onExitEvent.Invoke();
			}
		}
	}
}
