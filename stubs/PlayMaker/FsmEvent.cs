// Stand-in for PlayMaker's FsmEvent (PlayMaker is absent): a named event; events are equal by name, FINISHED is the built-in one.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmEvent
    {
        private static readonly Dictionary<string, FsmEvent> s_events = new Dictionary<string, FsmEvent>();

        [SerializeField]
        private string name;

        private FsmEvent()
        {
        }

        /// <summary>A new event of that name (GetFsmEvent returns the shared one).</summary>
        public FsmEvent(string name)
        {
            this.name = name ?? "";
            if (!s_events.ContainsKey(this.name))
            {
                s_events[this.name] = this;
            }
        }

        public string Name
        {
            get { return name; }
        }

        public static FsmEvent Finished
        {
            get { return GetFsmEvent("FINISHED"); }
        }

        /// <summary>The event of that name, made on first use.</summary>
        public static FsmEvent GetFsmEvent(string eventName)
        {
            FsmEvent result;
            if (!s_events.TryGetValue(eventName ?? "", out result))
            {
                result = new FsmEvent(eventName);
            }
            return result;
        }

        public static bool IsNullOrEmpty(FsmEvent fsmEvent)
        {
            return fsmEvent == null || string.IsNullOrEmpty(fsmEvent.name);
        }

        public override string ToString()
        {
            return name;
        }
    }
}
