// Stand-in for UnityEngine.Animator (Unity is absent): parameters kept and readable, states per layer by name with normalized time, transitions, StateMachineBehaviours and animation events; nothing is posed.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_hash;
        internal int m_fullPathHash;
        internal int m_tagHash;
        internal float m_normalizedTime;
        internal float m_length;
        internal float m_speed;
        internal bool m_loop;

        public int shortNameHash { get { return m_hash; } }
        public int fullPathHash { get { return m_fullPathHash; } }
        public int nameHash { get { return m_fullPathHash; } }
        public int tagHash { get { return m_tagHash; } }
        /// <summary>Time in the state over its length: the integer part counts the loops.</summary>
        public float normalizedTime { get { return m_normalizedTime; } }
        /// <summary>Length of the state in seconds (the clip's length over the state's speed).</summary>
        public float length { get { return m_length; } }
        public float speed { get { return m_speed; } }
        public bool loop { get { return m_loop; } }

        /// <summary>True for the state's name or its "Layer.State" path.</summary>
        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == m_hash || hash == m_fullPathHash;
        }

        public bool IsTag(string tag)
        {
            return Animator.StringToHash(tag) == m_tagHash;
        }
    }

    /// <summary>
    /// Plays a RuntimeAnimatorController: per layer one current state whose time advances with the frame (times speed),
    /// transitions taken on triggers, conditions or exit time, StateMachineBehaviours called on enter, update and exit,
    /// and the clip's AnimationEvents sent to the object's scripts as the time passes them.
    /// Play is applied at the animator's next step, as in Unity; the host may also enter a state at once (EnterState).
    /// </summary>
    public class Animator : Behaviour, IEngineStep
    {
        private class LayerRuntime
        {
            public RuntimeAnimatorController.State current;
            public float time;
            public bool entered;
            /// <summary>The next step sends events at the state's start time too.</summary>
            public bool eventsFromStart;
            public bool pending;
            public int pendingHash;
            public float pendingNormalizedTime;
            public float weight;
        }

        [SerializeField]
        private RuntimeAnimatorController m_Controller;
        [SerializeField]
        private bool m_KeepAnimatorControllerStateOnDisable;
        [SerializeField]
        private bool m_FireEvents = true;

        private readonly List<LayerRuntime> m_layers = new List<LayerRuntime>();
        private readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();
        private readonly Dictionary<int, int> m_ints = new Dictionary<int, int>();
        private readonly Dictionary<int, bool> m_bools = new Dictionary<int, bool>();
        private readonly HashSet<int> m_triggers = new HashSet<int>();
        private readonly Dictionary<StateMachineBehaviour, StateMachineBehaviour> m_behaviours = new Dictionary<StateMachineBehaviour, StateMachineBehaviour>();
        private float m_speed = 1.0f;
        private bool m_initialized;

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

        public float speed
        {
            get { return m_speed; }
            set { m_speed = value; }
        }

        public bool keepAnimatorControllerStateOnDisable
        {
            get { return m_KeepAnimatorControllerStateOnDisable; }
            set { m_KeepAnimatorControllerStateOnDisable = value; }
        }

        /// <summary>Whether the clips' AnimationEvents are sent.</summary>
        public bool fireEvents
        {
            get { return m_FireEvents; }
            set { m_FireEvents = value; }
        }

        /// <summary>True while the animator is enabled in an active hierarchy with a controller.</summary>
        public bool isInitialized
        {
            get { return m_initialized && m_Controller != null; }
        }

        /// <summary>Setting another controller starts it over at its entry states with default parameters.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                if (ReferenceEquals(m_Controller, value))
                {
                    return;
                }
                m_Controller = value;
                m_behaviours.Clear();
                ResetRuntime(true);
            }
        }

        public AnimatorControllerParameter[] parameters
        {
            get { return m_Controller == null ? new AnimatorControllerParameter[0] : m_Controller.Parameters.ToArray(); }
        }

        public int parameterCount
        {
            get { return m_Controller == null ? 0 : m_Controller.Parameters.Count; }
        }

        public int layerCount
        {
            get { return m_Controller == null ? 0 : m_Controller.Layers.Count; }
        }

        // ---- host side ----

        /// <summary>The controller the host lays out through this animator; made on first use.</summary>
        private RuntimeAnimatorController Controller()
        {
            if (m_Controller == null)
            {
                m_Controller = new RuntimeAnimatorController { name = name };
            }
            return m_Controller;
        }

        /// <summary>Host side: a state of the controller (layer 0); the first one added is the entry state.</summary>
        public void AddState(string name, float length = 1.0f, string tag = "")
        {
            Controller().AddState(name, length, tag);
        }

        /// <summary>Host side: a state in the given layer, playing a clip of that name and length (returned, for events).</summary>
        public AnimationClip AddState(int layer, string name, float length = 1.0f, string tag = "", bool loop = false)
        {
            return Controller().AddState(name, length, tag, layer, loop);
        }

        /// <summary>Host side: a transition taken when the trigger is set, or at the end of the state when trigger is null; a null from means any state.</summary>
        public void AddTransition(string from, string to, string trigger = null)
        {
            Controller().AddTransition(from, to, trigger);
        }

        /// <summary>Host side: the same in the given layer.</summary>
        public void AddTransition(int layer, string from, string to, string trigger = null)
        {
            Controller().AddTransition(from, to, trigger, layer);
        }

        /// <summary>Host side: a transition in the given layer taken when the parameter meets the condition.</summary>
        public void AddTransition(string from, string to, string parameter, AnimatorConditionMode mode, float threshold = 0.0f, int layer = 0)
        {
            Controller().AddTransition(from, to, parameter, mode, threshold, layer);
        }

        /// <summary>Host side: attaches a new behaviour of type T to a state and returns the copy this animator calls.</summary>
        public T AddBehaviour<T>(string state, int layer = 0) where T : StateMachineBehaviour
        {
            T behaviour = ScriptableObject.CreateInstance<T>();
            AddBehaviour(state, behaviour, layer);
            return behaviour;
        }

        /// <summary>Host side: attaches the behaviour to a state; this animator calls that very object, other animators sharing the controller their own copies.</summary>
        public void AddBehaviour(string state, StateMachineBehaviour behaviour, int layer = 0)
        {
            Controller().AddBehaviour(state, behaviour, layer);
            m_behaviours[behaviour] = behaviour;
        }

        /// <summary>Host side: enters the state at once (behaviours called: the new state's enter, then the old state's exit).</summary>
        public void EnterState(string stateName, int layer = 0, float normalizedTime = 0.0f)
        {
            Sync();
            if (layer < 0 || layer >= m_layers.Count)
            {
                return;
            }
            RuntimeAnimatorController.State state = RuntimeAnimatorController.FindState(m_Controller.Layers[layer], StringToHash(stateName));
            if (state == null)
            {
                Debug.LogWarning("Animator.EnterState: state could not be found: " + stateName);
                return;
            }
            m_layers[layer].pending = false;
            SwitchState(layer, state, normalizedTime);
        }

        // ---- parameters ----

        public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
        /// <summary>
        /// These setters store any id, even one the controller does not declare, with no check of
        /// its type, and the getters below silently give the declared default, or zero and false,
        /// for an unknown id; Unity logs a warning that the parameter does not exist.
        /// </summary>
        public void SetTrigger(int id) { m_triggers.Add(id); }
        public void ResetTrigger(string name) { ResetTrigger(StringToHash(name)); }
        public void ResetTrigger(int id) { m_triggers.Remove(id); }
        public bool GetTrigger(int id) { return m_triggers.Contains(id); }
        public void SetBool(string name, bool value) { SetBool(StringToHash(name), value); }
        public void SetBool(int id, bool value) { m_bools[id] = value; }
        public bool GetBool(string name) { return GetBool(StringToHash(name)); }
        public bool GetBool(int id) { bool v; return m_bools.TryGetValue(id, out v) ? v : DefaultOf(id).defaultBool; }
        public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
        public void SetFloat(int id, float value) { m_floats[id] = value; }
        public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
        public float GetFloat(int id) { float v; return m_floats.TryGetValue(id, out v) ? v : DefaultOf(id).defaultFloat; }
        public void SetInteger(string name, int value) { SetInteger(StringToHash(name), value); }
        public void SetInteger(int id, int value) { m_ints[id] = value; }
        public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
        public int GetInteger(int id) { int v; return m_ints.TryGetValue(id, out v) ? v : DefaultOf(id).defaultInt; }

        private AnimatorControllerParameter DefaultOf(int id)
        {
            AnimatorControllerParameter p = m_Controller == null ? null : m_Controller.Parameters.FirstOrDefault(x => x.nameHash == id);
            return p ?? new AnimatorControllerParameter();
        }

        private AnimatorControllerParameterType? TypeOf(int id)
        {
            AnimatorControllerParameter p = m_Controller == null ? null : m_Controller.Parameters.FirstOrDefault(x => x.nameHash == id);
            return p == null ? (AnimatorControllerParameterType?)null : p.type;
        }

        // ---- layers ----

        public string GetLayerName(int layerIndex)
        {
            return m_Controller == null || layerIndex < 0 || layerIndex >= m_Controller.Layers.Count ? null : m_Controller.Layers[layerIndex].name;
        }

        public int GetLayerIndex(string layerName)
        {
            return m_Controller == null ? -1 : m_Controller.Layers.FindIndex(l => l.name == layerName);
        }

        /// <summary>The base layer's weight is always 1, as in Unity.</summary>
        public float GetLayerWeight(int layerIndex)
        {
            Sync();
            if (layerIndex == 0)
            {
                return 1.0f;
            }
            return layerIndex > 0 && layerIndex < m_layers.Count ? m_layers[layerIndex].weight : 0.0f;
        }

        public void SetLayerWeight(int layerIndex, float weight)
        {
            Sync();
            if (layerIndex > 0 && layerIndex < m_layers.Count)
            {
                m_layers[layerIndex].weight = weight;
            }
        }

        // ---- states ----

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            Sync();
            if (layerIndex < 0 || layerIndex >= m_layers.Count || m_layers[layerIndex].current == null)
            {
                return new AnimatorStateInfo();
            }
            return StateInfo(m_layers[layerIndex]);
        }

        public bool HasState(int layerIndex, int stateID)
        {
            return m_Controller != null && layerIndex >= 0 && layerIndex < m_Controller.Layers.Count
                && RuntimeAnimatorController.FindState(m_Controller.Layers[layerIndex], stateID) != null;
        }

        /// <summary>Plays the state at the next animator step; negative infinity keeps the time when it is already the current state.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Sync();
            if (layer < 0)
            {
                layer = m_Controller == null ? -1 : m_Controller.Layers.FindIndex(l => RuntimeAnimatorController.FindState(l, stateNameHash) != null);
            }
            if (layer < 0 || layer >= m_layers.Count || RuntimeAnimatorController.FindState(m_Controller.Layers[layer], stateNameHash) == null)
            {
                Debug.LogWarning("Animator.Play: State could not be found");
                return;
            }
            LayerRuntime rt = m_layers[layer];
            rt.pending = true;
            rt.pendingHash = stateNameHash;
            rt.pendingNormalizedTime = normalizedTime;
        }

        public T GetBehaviour<T>() where T : StateMachineBehaviour
        {
            return GetBehaviours<T>().FirstOrDefault();
        }

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour
        {
            if (m_Controller == null)
            {
                return new T[0];
            }
            return m_Controller.Layers.SelectMany(l => l.states).SelectMany(s => s.behaviours).Select(Instance).OfType<T>().ToArray();
        }

        /// <summary>Back to the entry states with the parameters' default values.</summary>
        public void Rebind()
        {
            // Unity's Rebind also binds the animated properties to the object again; here only the
            // states and parameters go back to their start.
            ResetRuntime(true);
        }

        /// <summary>Steps the animator by deltaTime now, as the engine does each frame.</summary>
        public void Update(float deltaTime)
        {
            Step(deltaTime);
        }

        // ---- engine ----

        internal override void EngineEnable()
        {
            m_initialized = true;
            Sync();
        }

        /// <summary>Disabling forgets the states and parameters unless keepAnimatorControllerStateOnDisable, as in Unity.</summary>
        internal override void EngineDisable()
        {
            m_initialized = false;
            if (!m_KeepAnimatorControllerStateOnDisable)
            {
                ResetRuntime(true);
            }
        }

        void IEngineStep.EngineStep(float deltaTime)
        {
            Step(deltaTime);
        }

        private void ResetRuntime(bool parameters)
        {
            m_layers.Clear();
            if (parameters)
            {
                m_floats.Clear();
                m_ints.Clear();
                m_bools.Clear();
                m_triggers.Clear();
            }
            Sync();
        }

        /// <summary>Keeps one runtime entry per controller layer, each at its entry state until a state is entered.</summary>
        private void Sync()
        {
            if (m_Controller == null)
            {
                m_layers.Clear();
                return;
            }
            List<RuntimeAnimatorController.Layer> layers = m_Controller.Layers;
            while (m_layers.Count < layers.Count)
            {
                m_layers.Add(new LayerRuntime { weight = layers[m_layers.Count].defaultWeight });
            }
            for (int i = 0; i < m_layers.Count && i < layers.Count; i++)
            {
                if (m_layers[i].current == null && layers[i].states.Count > 0)
                {
                    m_layers[i].current = layers[i].states[0];
                    m_layers[i].time = 0.0f;
                    m_layers[i].entered = false;
                    m_layers[i].eventsFromStart = true;
                }
            }
        }

        private void Step(float deltaTime)
        {
            Sync();
            for (int i = 0; i < m_layers.Count; i++)
            {
                if (m_Controller == null || m_destroyed)
                {
                    return;
                }
                StepLayer(i, deltaTime);
            }
        }

        private void StepLayer(int index, float deltaTime)
        {
            LayerRuntime rt = m_layers[index];
            RuntimeAnimatorController.Layer layer = m_Controller.Layers[index];
            if (rt.current == null)
            {
                return;
            }
            bool justEntered = false;
            if (rt.pending)
            {
                rt.pending = false;
                RuntimeAnimatorController.State target = RuntimeAnimatorController.FindState(layer, rt.pendingHash);
                if (target != null)
                {
                    if (target == rt.current && rt.entered)
                    {
                        if (!float.IsNegativeInfinity(rt.pendingNormalizedTime))
                        {
                            rt.time = rt.pendingNormalizedTime * ClipLength(target);
                        }
                    }
                    else
                    {
                        SwitchState(index, target, float.IsNegativeInfinity(rt.pendingNormalizedTime) ? 0.0f : rt.pendingNormalizedTime);
                        justEntered = true;
                    }
                }
            }
            if (!rt.entered)
            {
                rt.entered = true;
                CallBehaviours(rt.current, index, StateInfo(rt), 0);
                justEntered = true;
            }
            if (rt.current == null || m_layers.Count <= index || !ReferenceEquals(m_layers[index], rt))
            {
                return;
            }

            float before = rt.time;
            rt.time += deltaTime * m_speed * rt.current.speed;
            bool fromStart = rt.eventsFromStart;
            rt.eventsFromStart = false;
            FireEvents(rt.current, before, rt.time, fromStart);
            // An event that disabled the animator has reset it: nothing of the old state goes on.
            if (m_layers.Count <= index || !ReferenceEquals(m_layers[index], rt))
            {
                return;
            }

            RuntimeAnimatorController.Transition transition = FindTransition(layer, rt);
            if (transition != null)
            {
                foreach (RuntimeAnimatorController.Condition c in transition.conditions)
                {
                    if (m_triggers.Contains(c.parameter) && TypeOf(c.parameter) != AnimatorControllerParameterType.Bool)
                    {
                        m_triggers.Remove(c.parameter);
                    }
                }
                // The state changes at once, with no blend over the transition's duration. In
                // Unity, GetCurrentAnimatorStateInfo keeps reporting the source state until the
                // blend ends, but here it reports the target from this step on.
                SwitchState(index, RuntimeAnimatorController.FindState(layer, transition.to), 0.0f);
                return;
            }
            if (!justEntered)
            {
                CallBehaviours(rt.current, index, StateInfo(rt), 1);
            }
        }

        /// <summary>Leaves the current state for the given one: the new state's OnStateEnter, then the old state's OnStateExit, as Unity orders them.</summary>
        private void SwitchState(int index, RuntimeAnimatorController.State state, float normalizedTime)
        {
            LayerRuntime rt = m_layers[index];
            RuntimeAnimatorController.State old = rt.current;
            bool oldEntered = rt.entered;
            AnimatorStateInfo oldInfo = StateInfo(rt);
            rt.current = state;
            rt.time = normalizedTime * ClipLength(state);
            rt.entered = true;
            rt.eventsFromStart = true;
            CallBehaviours(state, index, StateInfo(rt), 0);
            if (old != null && oldEntered)
            {
                CallBehaviours(old, index, oldInfo, 2);
            }
        }

        private RuntimeAnimatorController.Transition FindTransition(RuntimeAnimatorController.Layer layer, LayerRuntime rt)
        {
            foreach (RuntimeAnimatorController.Transition t in layer.transitions.Where(t => t.anyState).Concat(layer.transitions.Where(t => !t.anyState && t.from == rt.current.hash)))
            {
                // An any-state transition into the current state is always skipped here, while
                // Unity takes it when the transition allows a transition to itself.
                if (t.anyState && t.to == rt.current.hash)
                {
                    continue;
                }
                if (RuntimeAnimatorController.FindState(layer, t.to) == null)
                {
                    continue;
                }
                if (t.hasExitTime && NormalizedTime(rt) < t.exitTime)
                {
                    continue;
                }
                if (t.conditions.All(Holds))
                {
                    return t;
                }
            }
            return null;
        }

        private bool Holds(RuntimeAnimatorController.Condition c)
        {
            switch (c.mode)
            {
                case AnimatorConditionMode.If:
                    return m_triggers.Contains(c.parameter) || GetBool(c.parameter);
                case AnimatorConditionMode.IfNot:
                    return !m_triggers.Contains(c.parameter) && !GetBool(c.parameter);
                case AnimatorConditionMode.Greater:
                    return TypeOf(c.parameter) == AnimatorControllerParameterType.Int || m_ints.ContainsKey(c.parameter) ? GetInteger(c.parameter) > c.threshold : GetFloat(c.parameter) > c.threshold;
                case AnimatorConditionMode.Less:
                    return TypeOf(c.parameter) == AnimatorControllerParameterType.Int || m_ints.ContainsKey(c.parameter) ? GetInteger(c.parameter) < c.threshold : GetFloat(c.parameter) < c.threshold;
                case AnimatorConditionMode.Equals:
                    return GetInteger(c.parameter) == (int)c.threshold;
                case AnimatorConditionMode.NotEqual:
                    return GetInteger(c.parameter) != (int)c.threshold;
            }
            return false;
        }

        private float ClipLength(RuntimeAnimatorController.State state)
        {
            AnimationClip clip = m_Controller.ResolveClip(state.clip);
            return clip != null ? clip.length : 0.0f;
        }

        private float NormalizedTime(LayerRuntime rt)
        {
            float length = ClipLength(rt.current);
            return length > 0.0f ? rt.time / length : 1.0f;
        }

        private AnimatorStateInfo StateInfo(LayerRuntime rt)
        {
            if (rt.current == null)
            {
                return new AnimatorStateInfo();
            }
            AnimationClip clip = m_Controller.ResolveClip(rt.current.clip);
            float length = ClipLength(rt.current);
            float stateSpeed = Mathf.Abs(rt.current.speed);
            return new AnimatorStateInfo
            {
                m_hash = rt.current.hash,
                m_fullPathHash = rt.current.fullPathHash,
                m_tagHash = rt.current.tagHash,
                m_length = stateSpeed > 0.0f ? length / stateSpeed : length,
                m_normalizedTime = NormalizedTime(rt),
                m_speed = rt.current.speed,
                m_loop = clip != null && clip.isLooping,
            };
        }

        /// <summary>This animator's copy of a behaviour of the controller (made on first use).</summary>
        private StateMachineBehaviour Instance(StateMachineBehaviour prototype)
        {
            StateMachineBehaviour instance;
            if (!m_behaviours.TryGetValue(prototype, out instance) || instance == null)
            {
                instance = Instantiate(prototype);
                m_behaviours[prototype] = instance;
            }
            return instance;
        }

        /// <summary>kind: 0 enter, 1 update, 2 exit.</summary>
        private void CallBehaviours(RuntimeAnimatorController.State state, int layerIndex, AnimatorStateInfo info, int kind)
        {
            foreach (StateMachineBehaviour prototype in state.behaviours.ToArray())
            {
                StateMachineBehaviour b = Instance(prototype);
                if (kind == 0)
                {
                    EngineLoop.Guard(() => b.OnStateEnter(this, info, layerIndex));
                }
                else if (kind == 1)
                {
                    EngineLoop.Guard(() => b.OnStateUpdate(this, info, layerIndex));
                }
                else
                {
                    EngineLoop.Guard(() => b.OnStateExit(this, info, layerIndex));
                }
            }
        }

        /// <summary>Sends the clip's events whose time lies in (from, to], or [from, to] on the state's first step; looping clips wrap.</summary>
        private void FireEvents(RuntimeAnimatorController.State state, float from, float to, bool includeStart)
        {
            AnimationClip clip = m_Controller.ResolveClip(state.clip);
            if (!m_FireEvents || clip == null || clip.EventList.Count == 0 || to <= from && !includeStart)
            {
                return;
            }
            float length = clip.length;
            List<AnimationEvent> due = new List<AnimationEvent>();
            if (!clip.isLooping || length <= 0.0f)
            {
                due.AddRange(clip.EventList.Where(e => (includeStart ? e.time >= from : e.time > from) && e.time <= to));
            }
            else
            {
                int firstLoop = (int)Math.Floor(from / length);
                int lastLoop = (int)Math.Floor(to / length);
                for (int loop = firstLoop; loop <= lastLoop && loop - firstLoop < 100; loop++)
                {
                    foreach (AnimationEvent e in clip.EventList)
                    {
                        float t = loop * length + e.time;
                        if ((includeStart ? t >= from : t > from) && t <= to)
                        {
                            due.Add(e);
                        }
                    }
                }
            }
            foreach (AnimationEvent e in due)
            {
                SendEvent(e);
            }
        }

        /// <summary>The event's value for a receiver taking one parameter of type p, as Unity picks it.</summary>
        private static object EventArgument(AnimationEvent e, Type p)
        {
            if (p == typeof(AnimationEvent))
            {
                return e;
            }
            if (p == typeof(string))
            {
                return e.stringParameter;
            }
            if (p == typeof(float))
            {
                return e.floatParameter;
            }
            if (p == typeof(int))
            {
                return e.intParameter;
            }
            if (p.IsEnum)
            {
                return Enum.ToObject(p, e.intParameter);
            }
            return p.IsInstanceOfType(e.objectReferenceParameter) ? e.objectReferenceParameter : null;
        }

        private void SendEvent(AnimationEvent e)
        {
            if (gameObject == null)
            {
                return;
            }
            bool received = false;
            foreach (MonoBehaviour mb in gameObject.GetComponents<MonoBehaviour>())
            {
                MethodInfo method = Messages.Find(mb.GetType(), e.functionName, 1);
                object argument = method == null ? null : EventArgument(e, method.GetParameters()[0].ParameterType);
                if (Messages.Send(mb, e.functionName, argument))
                {
                    received = true;
                }
            }
            if (!received && e.messageOptions == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("AnimationEvent '" + e.functionName + "' on animated object '" + name + "' has no receiver! Are you missing a component?");
            }
        }
    }
}
