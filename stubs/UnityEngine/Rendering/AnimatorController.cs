// Stand-in for UnityEngine's animator controller assets (Unity is absent): RuntimeAnimatorController, AnimatorOverrideController, AnimationClip, AnimationEvent, StateMachineBehaviour; the host lays out the layers, states, transitions and parameters an asset would hold.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType
    {
        Float = 1,
        Int = 3,
        Bool = 4,
        Trigger = 9,
    }

    /// <summary>Host side: how a transition condition compares its parameter (Unity keeps this in the editor assembly).</summary>
    public enum AnimatorConditionMode
    {
        If = 1,
        IfNot = 2,
        Greater = 3,
        Less = 4,
        Equals = 6,
        NotEqual = 7,
    }

    public class AnimatorControllerParameter
    {
        private string m_name = "";
        private int m_nameHash = Animator.StringToHash("");

        public AnimatorControllerParameterType type = AnimatorControllerParameterType.Float;
        public float defaultFloat;
        public int defaultInt;
        public bool defaultBool;

        public string name
        {
            get { return m_name; }
            set
            {
                m_name = value ?? "";
                m_nameHash = Animator.StringToHash(m_name);
            }
        }

        public int nameHash
        {
            get { return m_nameHash; }
        }
    }

    public class AnimationEvent
    {
        public float time;
        public string functionName = "";
        public string stringParameter = "";
        public float floatParameter;
        public int intParameter;
        public Object objectReferenceParameter;
        public SendMessageOptions messageOptions = SendMessageOptions.RequireReceiver;
    }

    /// <summary>A clip of the controller: a name, a length and the events the animator sends as its time passes them; no curves.</summary>
    public class AnimationClip : Object
    {
        private readonly List<AnimationEvent> m_events = new List<AnimationEvent>();

        /// <summary>Length in seconds; set by the host, as the clip's curves would give it.</summary>
        public float length = 1.0f;
        public float frameRate = 60.0f;
        /// <summary>Whether the clip loops (Unity's loop time setting).</summary>
        public bool isLooping;

        public AnimationClip()
        {
            EngineLoop.Register(this);
        }

        /// <summary>Host side: a clip with that name and length.</summary>
        public AnimationClip(string name, float length, bool loop = false) : this()
        {
            this.name = name;
            this.length = length;
            isLooping = loop;
        }

        public AnimationEvent[] events
        {
            get { return m_events.ToArray(); }
            set
            {
                m_events.Clear();
                if (value != null)
                {
                    m_events.AddRange(value);
                }
                m_events.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }

        public void AddEvent(AnimationEvent evt)
        {
            m_events.Add(evt);
            m_events.Sort((a, b) => a.time.CompareTo(b.time));
        }

        internal List<AnimationEvent> EventList
        {
            get { return m_events; }
        }
    }

    /// <summary>The callbacks an Animator sends to the behaviours attached to a state; each Animator works on its own copies.</summary>
    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    /// <summary>
    /// The controller asset: layers of states (the first state of a layer is its entry state), transitions and parameters.
    /// It is shared by the animators that use it, as an asset is (Instantiate keeps the reference).
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        internal class Condition
        {
            public int parameter;
            public AnimatorConditionMode mode;
            public float threshold;
        }

        internal class Transition
        {
            /// <summary>0 for a transition from any state.</summary>
            public int from;
            public int to;
            public bool anyState;
            public bool hasExitTime;
            public float exitTime = 1.0f;
            public readonly List<Condition> conditions = new List<Condition>();
        }

        internal class State
        {
            public string name;
            public int hash;
            public int fullPathHash;
            public int tagHash;
            public float speed = 1.0f;
            public AnimationClip clip;
            public readonly List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
        }

        internal class Layer
        {
            public string name;
            public float defaultWeight;
            public readonly List<State> states = new List<State>();
            public readonly List<Transition> transitions = new List<Transition>();
        }

        private readonly List<Layer> m_layers = new List<Layer>();
        private readonly List<AnimatorControllerParameter> m_parameters = new List<AnimatorControllerParameter>();

        public RuntimeAnimatorController()
        {
            EngineLoop.Register(this);
        }

        /// <summary>The clips of all states, as the animator plays them.</summary>
        public AnimationClip[] animationClips
        {
            get
            {
                return Layers.SelectMany(l => l.states).Select(s => ResolveClip(s.clip)).Where(c => c != null).Distinct().ToArray();
            }
        }

        internal virtual List<Layer> Layers
        {
            get
            {
                if (m_layers.Count == 0)
                {
                    m_layers.Add(new Layer { name = "Base Layer", defaultWeight = 1.0f });
                }
                return m_layers;
            }
        }

        internal virtual List<AnimatorControllerParameter> Parameters
        {
            get { return m_parameters; }
        }

        internal virtual AnimationClip ResolveClip(AnimationClip clip)
        {
            return clip;
        }

        /// <summary>Host side: a new layer; returns its index.</summary>
        public int AddLayer(string name, float defaultWeight = 0.0f)
        {
            List<Layer> layers = Layers;
            layers.Add(new Layer { name = name, defaultWeight = defaultWeight });
            return layers.Count - 1;
        }

        /// <summary>Host side: a state playing a clip of the same name and that length; the first state of a layer is its entry state.</summary>
        public AnimationClip AddState(string name, float length = 1.0f, string tag = "", int layer = 0, bool loop = false)
        {
            AnimationClip clip = new AnimationClip(name, length, loop);
            AddState(name, clip, tag, layer);
            return clip;
        }

        /// <summary>Host side: a state playing the given clip at the given speed.</summary>
        public void AddState(string name, AnimationClip clip, string tag = "", int layer = 0, float speed = 1.0f)
        {
            Layer l = GetLayer(layer);
            l.states.Add(new State
            {
                name = name,
                hash = Animator.StringToHash(name),
                fullPathHash = Animator.StringToHash(l.name + "." + name),
                tagHash = Animator.StringToHash(tag ?? ""),
                clip = clip,
                speed = speed,
            });
        }

        /// <summary>Host side: a parameter with its default value.</summary>
        public void AddParameter(string name, AnimatorControllerParameterType type, float defaultValue = 0.0f)
        {
            AnimatorControllerParameter p = new AnimatorControllerParameter { name = name, type = type };
            p.defaultFloat = defaultValue;
            p.defaultInt = (int)defaultValue;
            p.defaultBool = defaultValue != 0.0f;
            Parameters.RemoveAll(x => x.nameHash == p.nameHash);
            Parameters.Add(p);
        }

        /// <summary>
        /// Host side: a transition taken when the trigger is set (the trigger is consumed), or at the end of the state
        /// (normalized time 1) when trigger is null. A null from means any state.
        /// </summary>
        public void AddTransition(string from, string to, string trigger = null, int layer = 0)
        {
            Transition t = NewTransition(from, to, layer);
            if (trigger == null)
            {
                t.hasExitTime = true;
            }
            else
            {
                t.conditions.Add(new Condition { parameter = Animator.StringToHash(trigger), mode = AnimatorConditionMode.If });
            }
        }

        /// <summary>Host side: a transition taken when the parameter meets the condition (If / IfNot for bools and triggers, Greater / Less for floats and ints, Equals / NotEqual for ints).</summary>
        public void AddTransition(string from, string to, string parameter, AnimatorConditionMode mode, float threshold = 0.0f, int layer = 0)
        {
            NewTransition(from, to, layer).conditions.Add(new Condition { parameter = Animator.StringToHash(parameter), mode = mode, threshold = threshold });
        }

        /// <summary>Host side: attaches a behaviour to a state; each animator using this controller calls its own copy.</summary>
        public void AddBehaviour(string state, StateMachineBehaviour behaviour, int layer = 0)
        {
            State s = FindState(GetLayer(layer), Animator.StringToHash(state));
            if (s == null)
            {
                throw new ArgumentException("No state '" + state + "' in layer " + layer);
            }
            s.behaviours.Add(behaviour);
        }

        private Transition NewTransition(string from, string to, int layer)
        {
            Transition t = new Transition
            {
                anyState = from == null,
                from = from == null ? 0 : Animator.StringToHash(from),
                to = Animator.StringToHash(to),
            };
            GetLayer(layer).transitions.Add(t);
            return t;
        }

        private Layer GetLayer(int layer)
        {
            List<Layer> layers = Layers;
            while (layers.Count <= layer)
            {
                layers.Add(new Layer { name = "Layer " + layers.Count });
            }
            return layers[layer];
        }

        internal static State FindState(Layer layer, int hash)
        {
            return layer.states.FirstOrDefault(s => s.hash == hash || s.fullPathHash == hash);
        }
    }

    /// <summary>A controller that plays another controller's states with some clips replaced, looked up by the original clip's name.</summary>
    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        private RuntimeAnimatorController m_controller;
        private readonly Dictionary<AnimationClip, AnimationClip> m_overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController()
        {
        }

        public AnimatorOverrideController(RuntimeAnimatorController controller)
        {
            m_controller = controller;
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_controller; }
            set { m_controller = value; }
        }

        public AnimationClip this[string name]
        {
            get
            {
                AnimationClip original = OriginalClip(name);
                return original == null ? null : this[original];
            }
            set
            {
                AnimationClip original = OriginalClip(name);
                if (original != null)
                {
                    this[original] = value;
                }
            }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get
            {
                AnimationClip result;
                return clip != null && m_overrides.TryGetValue(clip, out result) && result != null ? result : clip;
            }
            set
            {
                if (clip != null)
                {
                    m_overrides[clip] = value;
                }
            }
        }

        private AnimationClip OriginalClip(string name)
        {
            return m_controller == null ? null : m_controller.Layers.SelectMany(l => l.states).Select(s => m_controller.ResolveClip(s.clip)).FirstOrDefault(c => c != null && c.name == name);
        }

        internal override List<Layer> Layers
        {
            get { return m_controller == null ? base.Layers : m_controller.Layers; }
        }

        internal override List<AnimatorControllerParameter> Parameters
        {
            get { return m_controller == null ? base.Parameters : m_controller.Parameters; }
        }

        internal override AnimationClip ResolveClip(AnimationClip clip)
        {
            AnimationClip inner = m_controller == null ? clip : m_controller.ResolveClip(clip);
            return this[inner];
        }
    }
}
