/*
 * Routes named events to receiver lists. SendEvent queues a name, and the next Update dispatches
 * it: each name is matched against a map built from the inspector list, and the matching receiver
 * list is invoked with its stored parameters.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Storybook {
	[System.Serializable]
	public class SpineEvent {
		public EventParameters parameters;
		public EventWithParameters spineEventReceiverList;
	}

	[System.Serializable]
	public class SpineEventReceivers {
		public ObjectId eventName = new ObjectId("Event name", ObjectId.Usage.Animator);
		public SpineEvent spineEvent;
	}

	public class SpineEventForwarder : MonoBehaviour {
		public List<SpineEventReceivers> eventToForwardList;

		private Dictionary<ObjectId, SpineEvent> m_animationReceiverMap = new Dictionary<ObjectId, SpineEvent>();
		private List<string> m_EventQueue = new List<string>();
		private ObjectId m_EventId = new ObjectId(string.Empty, ObjectId.Usage.Animator);

		private void Awake() {
			RebuildMap();
		}

		public void Add(SpineEventReceivers receiver) {
			eventToForwardList.Add(receiver);
			RebuildMap();
		}

		private void RebuildMap() {
			m_animationReceiverMap.Clear();

			for (int i = 0; i < eventToForwardList.Count; ++i) {
				SpineEventReceivers receiver = eventToForwardList[i];
				// A repeated event name keeps the last entry in the list.
				m_animationReceiverMap[receiver.eventName] = receiver.spineEvent;
			}
		}

		public void SendEvent(string eventName) {
			m_EventQueue.Add(eventName);
		}

		public void Update() {
			// Count is re-read on each pass, so events that a receiver queues during dispatch are
			// also handled before the queue is cleared. Names with no match are dropped.
			for (int i = 0; i < m_EventQueue.Count; ++i) {
				m_EventId.SetId(m_EventQueue[i]);

				SpineEvent result = null;
				if (m_animationReceiverMap.TryGetValue(m_EventId, out result)) {
					result.spineEventReceiverList.Invoke(result.parameters);
				}
			}
			m_EventQueue.Clear();
		}
	}
}
