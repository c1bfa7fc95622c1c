// Stand-in for Facepunch.Steamworks' Achievements and Achievement (Steam is absent): the app's achievements and their unlocked state, kept locally; nothing reaches a server.
using System;
using System.Collections.Generic;

namespace Facepunch.Steamworks
{
    /// <summary>
    /// The app's achievements. Steam would list the ones defined for the app; here the host
    /// defines them with Add.
    /// </summary>
    public class Achievements
    {
        private readonly List<Achievement> m_all = new List<Achievement>();

        public Achievement[] All
        {
            get { return m_all.ToArray(); }
        }

        /// <summary>Defines an achievement by its API id (the host's part); an id defined twice throws.</summary>
        public Achievement Add(string id, bool state = false)
        {
            if (Find(id) != null)
            {
                throw new ArgumentException("Achievement " + id + " is already defined.");
            }
            Achievement achievement = new Achievement(id, state);
            m_all.Add(achievement);
            return achievement;
        }

        public Achievement Find(string id)
        {
            return m_all.Find(a => a.Id == id);
        }

        /// <summary>Unlocks the achievement (see Achievement.Trigger); false for an unknown id.</summary>
        public bool Trigger(string id, bool apply = true)
        {
            Achievement achievement = Find(id);
            return achievement != null && achievement.Trigger(apply);
        }

        /// <summary>Locks the achievement again; false for an unknown id.</summary>
        public bool Reset(string id)
        {
            Achievement achievement = Find(id);
            return achievement != null && achievement.Reset();
        }
    }

    public class Achievement
    {
        internal Achievement(string id, bool state)
        {
            Id = id;
            State = state;
        }

        /// <summary>The achievement's API id.</summary>
        public string Id { get; private set; }

        /// <summary>True once unlocked.</summary>
        public bool State { get; private set; }

        /// <summary>Unlocks it; apply (store on the server at once) has nothing to reach here.</summary>
        public bool Trigger(bool apply = true)
        {
            State = true;
            return true;
        }

        public bool Reset()
        {
            State = false;
            return true;
        }
    }
}
