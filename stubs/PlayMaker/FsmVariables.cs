// Stand-in for PlayMaker's FsmVariables (PlayMaker is absent): an FSM's named variables, added by the host and looked up by name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace HutongGames.PlayMaker
{
    [Serializable]
    public class FsmVariables
    {
        [SerializeField]
        private List<NamedVariable> variables = new List<NamedVariable>();

        /// <summary>
        /// Adds a variable (it must have a name; one of the same name is replaced) and returns it,
        /// e.g. Variables.AddVariable(new FsmFloat("speed") { Value = 2.0f }).
        /// </summary>
        public T AddVariable<T>(T variable) where T : NamedVariable
        {
            if (variable == null || string.IsNullOrEmpty(variable.Name))
            {
                throw new ArgumentException("An FSM variable needs a name.");
            }
            variable.UseVariable = true;
            variable.m_owner = this;
            int index = variables.FindIndex(v => v != null && v.Name == variable.Name);
            if (index >= 0)
            {
                variables[index].m_owner = null;
                variables[index] = variable;
            }
            else
            {
                variables.Add(variable);
            }
            return variable;
        }

        /// <summary>All variables, in the order they were added.</summary>
        public NamedVariable[] GetAllNamedVariables()
        {
            Adopt();
            return variables.ToArray();
        }

        public NamedVariable FindVariable(string name)
        {
            Adopt();
            return variables.Find(v => v != null && v.Name == name);
        }

        public FsmFloat FindFsmFloat(string name) { return Find<FsmFloat>(name); }
        public FsmInt FindFsmInt(string name) { return Find<FsmInt>(name); }
        public FsmBool FindFsmBool(string name) { return Find<FsmBool>(name); }
        public FsmString FindFsmString(string name) { return Find<FsmString>(name); }
        public FsmGameObject FindFsmGameObject(string name) { return Find<FsmGameObject>(name); }
        public FsmVector2 FindFsmVector2(string name) { return Find<FsmVector2>(name); }
        public FsmVector3 FindFsmVector3(string name) { return Find<FsmVector3>(name); }
        public FsmColor FindFsmColor(string name) { return Find<FsmColor>(name); }
        public FsmQuaternion FindFsmQuaternion(string name) { return Find<FsmQuaternion>(name); }
        public FsmEnum FindFsmEnum(string name) { return Find<FsmEnum>(name); }
        public FsmArray FindFsmArray(string name) { return Find<FsmArray>(name); }
        public FsmObject FindFsmObject(string name) { return Find<FsmObject>(name); }

        // The Get forms return a loose variable of that name when the FSM has none, as PlayMaker does.
        public FsmFloat GetFsmFloat(string name) { return Find<FsmFloat>(name) ?? new FsmFloat(name); }
        public FsmInt GetFsmInt(string name) { return Find<FsmInt>(name) ?? new FsmInt(name); }
        public FsmBool GetFsmBool(string name) { return Find<FsmBool>(name) ?? new FsmBool(name); }
        public FsmString GetFsmString(string name) { return Find<FsmString>(name) ?? new FsmString(name); }
        public FsmGameObject GetFsmGameObject(string name) { return Find<FsmGameObject>(name) ?? new FsmGameObject(name); }
        public FsmVector2 GetFsmVector2(string name) { return Find<FsmVector2>(name) ?? new FsmVector2(name); }
        public FsmVector3 GetFsmVector3(string name) { return Find<FsmVector3>(name) ?? new FsmVector3(name); }
        public FsmColor GetFsmColor(string name) { return Find<FsmColor>(name) ?? new FsmColor(name); }
        public FsmQuaternion GetFsmQuaternion(string name) { return Find<FsmQuaternion>(name) ?? new FsmQuaternion(name); }
        public FsmEnum GetFsmEnum(string name) { return Find<FsmEnum>(name) ?? new FsmEnum(name); }
        public FsmArray GetFsmArray(string name) { return Find<FsmArray>(name) ?? new FsmArray(name); }
        public FsmObject GetFsmObject(string name) { return Find<FsmObject>(name) ?? new FsmObject(name); }

        private T Find<T>(string name) where T : NamedVariable
        {
            return FindVariable(name) as T;
        }

        /// <summary>Marks the variables as this FSM's (copies made by Instantiate come without the mark).</summary>
        internal void Adopt()
        {
            foreach (NamedVariable variable in variables)
            {
                if (variable != null)
                {
                    variable.m_owner = this;
                }
            }
        }

        internal bool Owns(NamedVariable variable)
        {
            return variable != null && ReferenceEquals(variable.m_owner, this) && variables.Contains(variable);
        }
    }
}
