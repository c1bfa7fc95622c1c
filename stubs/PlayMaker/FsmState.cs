// Stand-in for PlayMaker's FsmState and FsmTransition (PlayMaker is absent): a named state with its actions and its event-to-state transitions.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>On the event, go to the state of that name.</summary>
    [Serializable]
    public class FsmTransition
    {
        [SerializeField]
        private FsmEvent fsmEvent;

        [SerializeField]
        private string toState;

        private FsmTransition()
        {
        }

        public FsmTransition(FsmEvent fsmEvent, string toState)
        {
            this.fsmEvent = fsmEvent;
            this.toState = toState;
        }

        public FsmEvent FsmEvent
        {
            get { return fsmEvent; }
        }

        public string EventName
        {
            get { return fsmEvent == null ? "" : fsmEvent.Name; }
        }

        /// <summary>
        /// ToState is read-only in this stub, unlike PlayMaker, where it can be set to redirect a
        /// transition; here, calling AddTransition with the same event replaces the old transition.
        /// </summary>
        public string ToState
        {
            get { return toState; }
        }
    }

    [Serializable]
    public class FsmState
    {
        [SerializeField]
        private string name;

        /// <summary>Kept as the host added them; the FSM makes its own copies of actions another FSM owns.</summary>
        [SerializeField]
        private FsmStateAction[] actions = new FsmStateAction[0];

        [SerializeField]
        private List<FsmTransition> transitions = new List<FsmTransition>();

        private Fsm m_fsm;
        private bool m_finishedSent;

        private FsmState()
        {
        }

        public FsmState(Fsm fsm, string name)
        {
            m_fsm = fsm;
            this.name = name;
        }

        public string Name
        {
            get { return name; }
        }

        public Fsm Fsm
        {
            get { return m_fsm; }
        }

        /// <summary>
        /// Actions has no setter in this stub, unlike PlayMaker, where the whole array can be
        /// assigned; AddActions builds a new array and also tells the FSM about the added actions.
        /// </summary>
        public FsmStateAction[] Actions
        {
            get { return actions; }
        }

        /// <summary>
        /// Each call returns a fresh copy, so edits to the array never reach the state, and there
        /// is no setter; in PlayMaker, Transitions gives the state's own array and can be assigned.
        /// Change transitions here through AddTransition.
        /// </summary>
        public FsmTransition[] Transitions
        {
            get { return transitions.ToArray(); }
        }

        /// <summary>True while this is the FSM's active state.</summary>
        public bool Active
        {
            get { return m_fsm != null && m_fsm.ActiveState == this; }
        }

        /// <summary>Adds a transition on the event (by name) to the named state; returns the state for chaining.</summary>
        public FsmState AddTransition(string eventName, string toState)
        {
            return AddTransition(FsmEvent.GetFsmEvent(eventName), toState);
        }

        public FsmState AddTransition(FsmEvent fsmEvent, string toState)
        {
            transitions.RemoveAll(t => t.EventName == fsmEvent.Name);
            transitions.Add(new FsmTransition(fsmEvent, toState));
            return this;
        }

        /// <summary>Appends actions to the state; returns the state for chaining.</summary>
        public FsmState AddActions(params FsmStateAction[] added)
        {
            List<FsmStateAction> list = new List<FsmStateAction>(actions);
            foreach (FsmStateAction action in added)
            {
                if (action != null)
                {
                    list.Add(action);
                }
            }
            actions = list.ToArray();
            if (m_fsm != null)
            {
                m_fsm.OnActionsAdded(this);
            }
            return this;
        }

        internal FsmTransition FindTransition(string eventName)
        {
            return transitions.Find(t => t.EventName == eventName);
        }

        internal void SetFsm(Fsm fsm)
        {
            m_fsm = fsm;
        }

        /// <summary>Makes every action this FSM's own (copying those another FSM owns), fills and binds its fields, then Preprocess and Awake once.</summary>
        internal void Prepare()
        {
            for (int i = 0; i < actions.Length; i++)
            {
                FsmStateAction action = actions[i];
                if (action == null)
                {
                    continue;
                }
                if (action.m_fsm != null && action.m_fsm != m_fsm)
                {
                    action = ActionFields.CloneAction(action, action.m_fsm, m_fsm);
                    actions[i] = action;
                }
                action.m_fsm = m_fsm;
                action.m_state = this;
                if (!action.m_prepared)
                {
                    action.m_prepared = true;
                    ActionFields.FillAndBind(action, m_fsm);
                    action.OnPreprocess();
                    action.Awake();
                }
            }
        }

        /// <summary>Claims the actions for the FSM when the host adds them.</summary>
        internal void Claim()
        {
            foreach (FsmStateAction action in actions)
            {
                if (action != null && action.m_fsm == null)
                {
                    action.m_fsm = m_fsm;
                    action.m_state = this;
                }
            }
        }

        /// <summary>Runs each enabled action's OnEnter in order, stopping if one of them changes the state.</summary>
        internal void Enter()
        {
            int activation = m_fsm.StateChangeCount;
            m_finishedSent = false;
            foreach (FsmStateAction action in actions)
            {
                if (action != null)
                {
                    action.Finished = false;
                    action.m_entered = false;
                }
            }
            foreach (FsmStateAction action in actions)
            {
                if (action == null || !action.Enabled)
                {
                    continue;
                }
                action.m_entered = true;
                action.OnEnter();
                if (m_fsm.StateChangeCount != activation)
                {
                    return;
                }
            }
            CheckAllFinished(activation);
        }

        internal void Update()
        {
            Step(StepKind.Update);
        }

        internal void FixedUpdate()
        {
            Step(StepKind.FixedUpdate);
        }

        internal void LateUpdate()
        {
            Step(StepKind.LateUpdate);
        }

        private enum StepKind
        {
            Update,
            FixedUpdate,
            LateUpdate,
        }

        private void Step(StepKind kind)
        {
            int activation = m_fsm.StateChangeCount;
            foreach (FsmStateAction action in actions)
            {
                if (action == null || !action.Enabled || !action.m_entered || action.Finished)
                {
                    continue;
                }
                switch (kind)
                {
                    case StepKind.Update:
                        action.OnUpdate();
                        break;
                    case StepKind.FixedUpdate:
                        action.OnFixedUpdate();
                        break;
                    default:
                        action.OnLateUpdate();
                        break;
                }
                if (m_fsm.StateChangeCount != activation)
                {
                    return;
                }
            }
            CheckAllFinished(activation);
        }

        /// <summary>Sends FINISHED once when every enabled action of the active state has finished.</summary>
        private void CheckAllFinished(int activation)
        {
            if (m_finishedSent || m_fsm.StateChangeCount != activation)
            {
                return;
            }
            foreach (FsmStateAction action in actions)
            {
                if (action != null && action.Enabled && !action.Finished)
                {
                    return;
                }
            }
            m_finishedSent = true;
            m_fsm.Event(FsmEvent.Finished);
        }

        /// <summary>Runs OnExit of the actions that were entered.</summary>
        internal void Exit()
        {
            foreach (FsmStateAction action in actions)
            {
                if (action != null && action.m_entered)
                {
                    action.m_entered = false;
                    action.OnExit();
                }
            }
        }
    }
}
