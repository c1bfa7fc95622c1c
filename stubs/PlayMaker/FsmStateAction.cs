// Stand-in for PlayMaker's FsmStateAction (PlayMaker is absent): the base of an action a state runs (OnEnter, per-frame updates until Finish, OnExit).
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public abstract class FsmStateAction
    {
        [SerializeField]
        private string name;

        [SerializeField]
        private bool enabled = true;

        [NonSerialized]
        private bool m_finished;

        [NonSerialized]
        internal Fsm m_fsm;

        [NonSerialized]
        internal FsmState m_state;

        [NonSerialized]
        internal bool m_prepared;

        [NonSerialized]
        internal bool m_entered;

        public string Name
        {
            get { return string.IsNullOrEmpty(name) ? GetType().Name : name; }
            set { name = value; }
        }

        /// <summary>A disabled action is skipped and counts as finished.</summary>
        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        /// <summary>True once the action called Finish in the current visit of its state.</summary>
        public bool Finished
        {
            get { return m_finished; }
            set { m_finished = value; }
        }

        public Fsm Fsm
        {
            get { return m_fsm; }
        }

        public FsmState State
        {
            get { return m_state; }
        }

        /// <summary>The GameObject of the FSM that runs the action.</summary>
        public GameObject Owner
        {
            get { return m_fsm == null ? null : m_fsm.GameObject; }
        }

        /// <summary>Stops the action's updates; the state sends FINISHED when all its actions finished.</summary>
        public void Finish()
        {
            m_finished = true;
        }

        /// <summary>Called by the editor when the action is added or reset (the host may call it to get the defaults).</summary>
        public virtual void Reset()
        {
        }

        /// <summary>Called once when the FSM prepares the action, before Awake.</summary>
        public virtual void OnPreprocess()
        {
        }

        /// <summary>Called once when the FSM prepares the action (as it starts).</summary>
        public virtual void Awake()
        {
        }

        public virtual void OnEnter()
        {
        }

        public virtual void OnUpdate()
        {
        }

        /// <summary>Called each fixed step while Fsm.HandleFixedUpdate is set.</summary>
        public virtual void OnFixedUpdate()
        {
        }

        public virtual void OnLateUpdate()
        {
        }

        public virtual void OnExit()
        {
        }

        /// <summary>Logs a warning naming the FSM, state and action.</summary>
        public void LogWarning(string text)
        {
            Debug.LogWarning(Where() + text);
        }

        private string Where()
        {
            string fsmName = m_fsm == null ? "" : m_fsm.Name;
            string stateName = m_state == null ? "" : m_state.Name;
            return fsmName + " : " + stateName + " : " + Name + " : ";
        }

        /// <summary>The editor's check of the action's settings: an error text, or null when fine.</summary>
        public virtual string ErrorCheck()
        {
            return null;
        }
    }
}
