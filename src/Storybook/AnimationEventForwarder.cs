/*
 * Queues animation event names sent during a frame and, on the next Update, hands each one to the
 * receivers configured for that name in the inspector. Awake turns the configured list into a
 * lookup map, so the list must be complete before Awake runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Storybook
{
    //////////////////////////////////////////////////////////////////////////
    [Serializable]
    public class AnimationReceiver
    {
        public ObjectId                             eventName                   = new ObjectId("Event name", ObjectId.Usage.Animator);
        public List<AnimationEventReceiver>         animationEventReceiverList;
    }

    //////////////////////////////////////////////////////////////////////////
	public class AnimationEventForwarder : MonoBehaviour
	{
        public List<AnimationReceiver> eventToForwardList;


        /// <summary>
        /// A single reusable id whose value is reset to each queued name during dispatch; receivers
        /// are handed this same object.
        /// </summary>
        private ObjectId                                    m_eventId                 = new ObjectId("Event Id", ObjectId.Usage.Animator);
        private Dictionary<ObjectId, List<AnimationEventReceiver>>    m_animationReceiverMap    = new Dictionary<ObjectId, List<AnimationEventReceiver>>();
        private List<string>                                m_EventQueue              = new List<string>();


        void Awake()
        {
            for(int i = 0; i < eventToForwardList.Count; ++i)
            {
                AnimationReceiver animationReceiver = eventToForwardList[i];
                // If two entries share an event name, the later entry's receiver list replaces the
                // earlier one.
                m_animationReceiverMap[animationReceiver.eventName] = animationReceiver.animationEventReceiverList;
            }
        }

        public void SendEvent(string eventName)
        {
            m_EventQueue.Add(eventName);
        }

        public void Update()
        {
            // Count is read on every pass, so names queued by a receiver during dispatch are
            // delivered in this same Update, before the queue is cleared.
            for(int i = 0; i < m_EventQueue.Count; ++i)
            {
                m_eventId.SetId(m_EventQueue[i]);

                List<AnimationEventReceiver> animationEventReceiverList = null;
                // Names with no configured receivers are dropped without notice.
                if(m_animationReceiverMap.TryGetValue(m_eventId, out animationEventReceiverList))
                {
                    for (int j = 0; j < animationEventReceiverList.Count; j++)
                    {
                        AnimationEventReceiver currentReceiver = animationEventReceiverList[j];
                        currentReceiver.OnAnimationEvent(m_eventId);
                    }
                }
            }

            m_EventQueue.Clear();
        }
    }
}
