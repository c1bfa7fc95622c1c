// Stand-in for UnityEngine.Animator (Unity is absent): parameters kept and readable, states by name with normalized time; the host lays out the states and transitions a controller asset would hold.
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_hash;
        internal int m_tagHash;
        internal float m_normalizedTime;
        internal float m_length;

        public int shortNameHash { get { return m_hash; } }
        public int fullPathHash { get { return m_hash; } }
        public float normalizedTime { get { return m_normalizedTime; } }
        public float length { get { return m_length; } }
        public bool IsName(string name) { return Animator.StringToHash(name) == m_hash; }
        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_tagHash; }
    }

    public class Animator : Behaviour, IEngineStep
    {
        private class State
        {
            public string name;
            public int hash;
            public float length;
            public int tagHash;
        }

        private class Transition
        {
            public int from;
            public int to;
            public int trigger;
        }

        private readonly List<State> m_states = new List<State>();
        private readonly List<Transition> m_transitions = new List<Transition>();
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        private State m_current;
        private float m_stateTime;

        public float speed = 1.0f;

        /// <summary>A stable hash of the name (CRC-32), the same for the code and the host.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return (int)~crc;
        }

        /// <summary>Host side: a state of the controller; the first one added is the entry state.</summary>
        public void AddState(string name, float length = 1.0f, string tag = "")
        {
            m_states.Add(new State { name = name, hash = StringToHash(name), length = length, tagHash = StringToHash(tag) });
            if (m_current == null)
            {
                m_current = m_states[0];
            }
        }

        /// <summary>Host side: a transition taken when the trigger is set, or at the end of the state when trigger is null.</summary>
        public void AddTransition(string from, string to, string trigger = null)
        {
            m_transitions.Add(new Transition { from = StringToHash(from), to = StringToHash(to), trigger = trigger == null ? 0 : StringToHash(trigger) });
        }

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        public void SetTrigger(int id) { m_triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_triggers.Remove(id); }
        public bool GetTrigger(int id) { return m_triggers.Contains(id); }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_bools.TryGetValue(id, out v) && v; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_floats.TryGetValue(id, out v) ? v : 0.0f; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_ints.TryGetValue(id, out v) ? v : 0; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            if (m_current == null)
            {
                return new AnimatorStateInfo();
            }
            return new AnimatorStateInfo
            {
                m_hash = m_current.hash,
                m_tagHash = m_current.tagHash,
                m_length = m_current.length,
                m_normalizedTime = m_current.length > 0.0f ? m_stateTime / m_current.length : 1.0f,
            };
        }

        public void Play(string stateName, int layer = -1, float normalizedTime = 0.0f)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0.0f)
        {
            State state = m_states.FirstOrDefault(s => s.hash == stateNameHash);
            if (state == null)
            {
                state = new State { name = stateNameHash.ToString(), hash = stateNameHash, length = 1.0f };
                m_states.Add(state);
            }
            m_current = state;
            m_stateTime = normalizedTime * state.length;
        }

        /// <summary>Re-enabling starts the controller over at its entry state, as Unity does.</summary>
        internal override void EngineEnable()
        {
            m_current = m_states.FirstOrDefault();
            m_stateTime = 0.0f;
        }

        void IEngineStep.EngineStep(float deltaTime)
        {
            if (m_current == null)
            {
                return;
            }
            m_stateTime += deltaTime * speed;
            foreach (Transition t in m_transitions)
            {
                if (t.from != m_current.hash)
                {
                    continue;
                }
                bool take = t.trigger == 0 ? m_stateTime >= m_current.length : m_triggers.Remove(t.trigger);
                if (take)
                {
                    Play(t.to);
                    break;
                }
            }
        }
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_ids.TryGetValue(name, out id))
            {
                id = s_ids.Count + 1;
                s_ids[name] = id;
            }
            return id;
        }
    }
}
