// Stand-in for PlayMaker's Fsm (PlayMaker is absent): the state machine a PlayMakerFSM runs: states, global transitions, variables, events.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Laid out by the host (FSM assets are absent):
    ///   FsmState idle = fsm.Fsm.AddState("Idle", new SomeAction { ... });
    ///   idle.AddTransition("FINISHED", "Run");
    ///   fsm.Fsm.AddGlobalTransition("DIE", "Dead");
    ///   fsm.Fsm.StartState = "Idle";   // the first state added when not set
    ///   fsm.Fsm.Variables.AddVariable(new FsmFloat("speed") { Value = 2.0f });
    /// It enters the start state when its PlayMakerFSM starts.
    /// </summary>
    [Serializable]
    public class Fsm
    {
        /// <summary>State switches allowed in one frame before the FSM reports an endless loop.</summary>
        public const int MAX_LOOP_COUNT = 1000;

        /// <summary>When the component is disabled the active state is left, and enabling starts over in the start state; otherwise it resumes.</summary>
        public bool RestartOnEnable = true;

        [SerializeField]
        private string name = "FSM";

        [SerializeField]
        private string startState = "";

        [SerializeField]
        private List<FsmState> states = new List<FsmState>();

        [SerializeField]
        private List<FsmTransition> globalTransitions = new List<FsmTransition>();

        [SerializeField]
        private FsmVariables variables = new FsmVariables();

        private PlayMakerFSM m_owner;
        private FsmState m_activeState;
        private bool m_started;
        private bool m_prepared;
        private bool m_exiting;
        private bool m_handleFixedUpdate;
        private int m_stateChangeCount;
        private int m_loopCount;
        private int m_loopFrame = -1;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>The name of the state the FSM enters when it starts.</summary>
        public string StartState
        {
            get { return startState; }
            set { startState = value; }
        }

        public FsmVariables Variables
        {
            get { return variables; }
        }

        /// <summary>Actions that need OnFixedUpdate set this (in OnPreprocess or Awake); without it OnFixedUpdate is not called.</summary>
        public bool HandleFixedUpdate
        {
            get { return m_handleFixedUpdate; }
            set { m_handleFixedUpdate = value; }
        }

        public PlayMakerFSM Owner
        {
            get { return m_owner; }
        }

        public GameObject GameObject
        {
            get { return m_owner == null ? null : m_owner.gameObject; }
        }

        public FsmState[] States
        {
            get { return states.ToArray(); }
        }

        public FsmTransition[] GlobalTransitions
        {
            get { return globalTransitions.ToArray(); }
        }

        public FsmState ActiveState
        {
            get { return m_activeState; }
        }

        public string ActiveStateName
        {
            get { return m_activeState == null ? "" : m_activeState.Name; }
        }

        public bool Started
        {
            get { return m_started; }
        }

        internal int StateChangeCount
        {
            get { return m_stateChangeCount; }
        }

        // ---- Layout (the host's part) ----

        /// <summary>Adds a state with its actions (the first state added becomes the start state unless one is set).</summary>
        public FsmState AddState(string stateName, params FsmStateAction[] actions)
        {
            if (GetState(stateName) != null)
            {
                throw new ArgumentException("The FSM already has a state named " + stateName + ".");
            }
            FsmState state = new FsmState(this, stateName);
            states.Add(state);
            if (string.IsNullOrEmpty(startState))
            {
                startState = stateName;
            }
            state.AddActions(actions);
            return state;
        }

        public FsmState GetState(string stateName)
        {
            return states.Find(s => s.Name == stateName);
        }

        /// <summary>From any state, the event (by name) goes to the named state.</summary>
        public void AddGlobalTransition(string eventName, string toState)
        {
            globalTransitions.RemoveAll(t => t.EventName == eventName);
            globalTransitions.Add(new FsmTransition(FsmEvent.GetFsmEvent(eventName), toState));
        }

        internal void OnActionsAdded(FsmState state)
        {
            state.Claim();
            if (m_prepared)
            {
                state.Prepare();
            }
        }

        // ---- Events and states ----

        public void Event(FsmEvent fsmEvent)
        {
            if (!FsmEvent.IsNullOrEmpty(fsmEvent))
            {
                ProcessEvent(fsmEvent.Name);
            }
        }

        public void Event(string eventName)
        {
            if (!string.IsNullOrEmpty(eventName))
            {
                ProcessEvent(eventName);
            }
        }

        /// <summary>Follows the active state's transition for the event, else the global one; ignored while the FSM is not running.</summary>
        private void ProcessEvent(string eventName)
        {
            if (!IsRunning() || m_exiting)
            {
                return;
            }
            FsmTransition transition = m_activeState.FindTransition(eventName);
            if (transition == null)
            {
                transition = globalTransitions.Find(t => t.EventName == eventName);
            }
            if (transition == null)
            {
                return;
            }
            FsmState target = GetState(transition.ToState);
            if (target == null)
            {
                Debug.LogError("FSM " + name + ": the transition on " + eventName + " goes to a missing state " + transition.ToState + ".");
                return;
            }
            SwitchState(target);
        }

        /// <summary>Leaves the active state and enters the named one.</summary>
        public void SetState(string stateName)
        {
            FsmState target = GetState(stateName);
            if (target == null)
            {
                Debug.LogError("FSM " + name + ": no state named " + stateName + ".");
                return;
            }
            if (m_exiting)
            {
                return;
            }
            Prepare();
            m_started = true;
            SwitchState(target);
        }

        /// <summary>The GameObject an FsmOwnerDefault names: the FSM's own, or the given one.</summary>
        public GameObject GetOwnerDefaultTarget(FsmOwnerDefault ownerDefault)
        {
            if (ownerDefault == null)
            {
                return null;
            }
            if (ownerDefault.OwnerOption == OwnerDefaultOption.UseOwner)
            {
                return GameObject;
            }
            return ownerDefault.GameObject == null ? null : ownerDefault.GameObject.Value;
        }

        private bool IsRunning()
        {
            return m_started && m_activeState != null && m_owner != null && m_owner.isActiveAndEnabled;
        }

        private void SwitchState(FsmState target)
        {
            if (m_loopFrame != Time.frameCount)
            {
                m_loopFrame = Time.frameCount;
                m_loopCount = 0;
            }
            if (++m_loopCount > MAX_LOOP_COUNT)
            {
                if (m_loopCount == MAX_LOOP_COUNT + 1)
                {
                    Debug.LogError("FSM " + name + ": loop count exceeded maximum of " + MAX_LOOP_COUNT + " state switches in a frame (at " + target.Name + ").");
                }
                return;
            }
            ExitActiveState();
            m_activeState = target;
            m_stateChangeCount++;
            target.Enter();
        }

        private void ExitActiveState()
        {
            if (m_activeState == null)
            {
                return;
            }
            FsmState leaving = m_activeState;
            m_exiting = true;
            try
            {
                leaving.Exit();
            }
            finally
            {
                m_exiting = false;
            }
        }

        // ---- Driven by the PlayMakerFSM ----

        internal void SetOwner(PlayMakerFSM owner)
        {
            m_owner = owner;
            foreach (FsmState state in states)
            {
                state.SetFsm(this);
            }
            variables.Adopt();
        }

        private void Prepare()
        {
            m_prepared = true;
            variables.Adopt();
            foreach (FsmState state in states.ToArray())
            {
                state.SetFsm(this);
                state.Prepare();
            }
        }

        /// <summary>Prepares the actions and enters the start state (once).</summary>
        internal void Start()
        {
            if (m_started)
            {
                return;
            }
            Prepare();
            m_started = true;
            FsmState first = GetState(startState);
            if (first == null && states.Count > 0)
            {
                first = states[0];
            }
            if (first != null)
            {
                SwitchState(first);
            }
        }

        internal void Update()
        {
            if (IsRunning())
            {
                m_activeState.Update();
            }
        }

        internal void FixedUpdate()
        {
            if (m_handleFixedUpdate && IsRunning())
            {
                m_activeState.FixedUpdate();
            }
        }

        internal void LateUpdate()
        {
            if (IsRunning())
            {
                m_activeState.LateUpdate();
            }
        }

        internal void OnEnable()
        {
            if (!m_started)
            {
                return;
            }
            if (RestartOnEnable || m_activeState == null)
            {
                FsmState first = GetState(startState);
                if (first == null && states.Count > 0)
                {
                    first = states[0];
                }
                if (first != null)
                {
                    SwitchState(first);
                }
            }
        }

        internal void OnDisable()
        {
            if (m_started && RestartOnEnable)
            {
                ExitActiveState();
                m_activeState = null;
            }
        }
    }
}
