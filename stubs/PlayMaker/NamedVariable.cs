// Stand-in for PlayMaker's NamedVariable and VariableType (PlayMaker is absent): the base of the Fsm variable types, a name and a raw value.
using System;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    public enum VariableType
    {
        Unknown = -1,
        Float = 0,
        Int = 1,
        Bool = 2,
        GameObject = 3,
        String = 4,
        Vector2 = 5,
        Vector3 = 6,
        Color = 7,
        Quaternion = 11,
        Object = 12,
        Array = 13,
        Enum = 14,
    }

    /// <summary>
    /// A value an action reads or writes. With UseVariable and a Name it stands for the FSM
    /// variable of that name (the FSM binds it when it starts); with UseVariable and no name it
    /// is "None"; otherwise it holds a plain value.
    /// </summary>
    [Serializable]
    public abstract class NamedVariable
    {
        [SerializeField]
        private bool useVariable;

        [SerializeField]
        private string name = "";

        /// <summary>The FsmVariables that holds this variable, or null for an action's own value.</summary>
        [NonSerialized]
        internal FsmVariables m_owner;

        protected NamedVariable()
        {
        }

        protected NamedVariable(string name)
        {
            this.name = name ?? "";
            useVariable = !string.IsNullOrEmpty(name);
        }

        public string Name
        {
            get { return name; }
            set { name = value ?? ""; }
        }

        public bool UseVariable
        {
            get { return useVariable; }
            set { useVariable = value; }
        }

        /// <summary>True when the field is set to no variable ("None").</summary>
        public bool IsNone
        {
            get { return useVariable && string.IsNullOrEmpty(name); }
        }

        /// <summary>True for a missing field or one set to "None".</summary>
        public static bool IsNullOrNone(NamedVariable variable)
        {
            return variable == null || variable.IsNone;
        }

        public abstract VariableType VariableType { get; }

        public abstract object RawValue { get; set; }

        public string GetDisplayName()
        {
            return name;
        }

        /// <summary>A copy with the same name, flag and value that belongs to no FsmVariables.</summary>
        internal virtual NamedVariable CloneUnowned()
        {
            NamedVariable copy = (NamedVariable)MemberwiseClone();
            copy.m_owner = null;
            return copy;
        }

        public override string ToString()
        {
            object value = RawValue;
            return value == null ? "None" : value.ToString();
        }
    }
}
