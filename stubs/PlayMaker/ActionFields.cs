// Stand-in for PlayMaker's action data loading (PlayMaker is absent): fills an action's empty Fsm fields, binds named variables to the FSM's, and copies actions for FSMs copied by Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Object = UnityEngine.Object;

namespace HutongGames.PlayMaker
{
    internal static class ActionFields
    {
        /// <summary>
        /// Plain serializable objects nested this deep or deeper are left unfilled, and CloneValue
        /// hands them to the copy by reference instead of copying them; Unity's serializer goes
        /// down to a depth of 10.
        /// </summary>
        private const int MAX_DEPTH = 6;

        private class CloneContext
        {
            public Fsm from;
            public Fsm to;
        }

        /// <summary>The fields PlayMaker keeps for an action: public or [SerializeField], not static, readonly or [NonSerialized].</summary>
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized)
                    {
                        continue;
                    }
                    // Fields are taken whatever their type. A Dictionary field, for example, is
                    // handed to the copy by reference at the end of CloneValue, because its System
                    // namespace fails IsPlainSerializable. Unity's serializer skips such types, so
                    // the copy it loads would keep its constructor's value.
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    {
                        yield return f;
                    }
                }
            }
        }

        /// <summary>A [Serializable] class of the game's own that can hold Fsm fields (e.g. fire parameters).</summary>
        private static bool IsPlainSerializable(Type type)
        {
            return type.IsClass && !type.IsAbstract && type.IsSerializable && !type.IsArray && !type.IsGenericTypeDefinition
                && type != typeof(string) && !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type)
                && !typeof(NamedVariable).IsAssignableFrom(type) && type != typeof(FsmOwnerDefault) && type != typeof(FsmEvent)
                && !typeof(FsmStateAction).IsAssignableFrom(type)
                && (type.Namespace == null || !type.Namespace.StartsWith("System", StringComparison.Ordinal));
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool HoldsFsmFields(Type type)
        {
            return typeof(NamedVariable).IsAssignableFrom(type) || type == typeof(FsmOwnerDefault) || IsPlainSerializable(type);
        }

        // ---- Filling and binding ----

        /// <summary>
        /// Gives empty Fsm fields a value (None for UIHint.Variable fields; empty arrays and lists),
        /// also inside the [Serializable] objects the action holds, and replaces each loose variable
        /// that names a variable (UseVariable and a Name) with the FSM's variable of that name.
        /// </summary>
        public static void FillAndBind(object target, Fsm fsm)
        {
            FillObject(target, fsm, 0);
        }

        private static void FillObject(object target, Fsm fsm, int depth)
        {
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                object filled = FillValue(f.FieldType, value, f, fsm, depth);
                if (!ReferenceEquals(filled, value))
                {
                    f.SetValue(target, filled);
                }
            }
        }

        private static object FillValue(Type type, object value, FieldInfo field, Fsm fsm, int depth)
        {
            if (typeof(NamedVariable).IsAssignableFrom(type))
            {
                if (value == null)
                {
                    return type.IsAbstract ? null : NewVariable(type, field);
                }
                return Bind((NamedVariable)value, fsm, type);
            }
            if (type == typeof(FsmOwnerDefault))
            {
                FsmOwnerDefault ownerDefault = (FsmOwnerDefault)value ?? new FsmOwnerDefault();
                ownerDefault.GameObject = (FsmGameObject)FillValue(typeof(FsmGameObject), ownerDefault.GameObject, null, fsm, depth);
                return ownerDefault;
            }
            if (type.IsArray && type.GetArrayRank() == 1 && HoldsFsmFields(type.GetElementType()))
            {
                Type elementType = type.GetElementType();
                if (value == null)
                {
                    return Array.CreateInstance(elementType, 0);
                }
                Array array = (Array)value;
                for (int i = 0; i < array.Length; i++)
                {
                    array.SetValue(FillValue(elementType, array.GetValue(i), field, fsm, depth + 1), i);
                }
                return array;
            }
            if (IsList(type) && HoldsFsmFields(type.GetGenericArguments()[0]))
            {
                Type elementType = type.GetGenericArguments()[0];
                IList list = (IList)value ?? (IList)Activator.CreateInstance(type);
                for (int i = 0; i < list.Count; i++)
                {
                    list[i] = FillValue(elementType, list[i], field, fsm, depth + 1);
                }
                return list;
            }
            // A null field of such a class stays null in this stub. Unity's serializer, when it
            // loads a plain serializable class field that is null, gives it a new empty instance.
            if (IsPlainSerializable(type) && depth < MAX_DEPTH && value != null)
            {
                // An empty container (e.g. an optional parameter block) stays empty.
                FillObject(value, fsm, depth + 1);
            }
            return value;
        }

        /// <summary>The value an empty field gets: None for a UIHint.Variable field, else a plain default; typed by ArrayEditor / ObjectType.</summary>
        private static NamedVariable NewVariable(Type type, FieldInfo field)
        {
            NamedVariable variable = (NamedVariable)Activator.CreateInstance(type, true);
            if (field == null)
            {
                return variable;
            }
            UIHintAttribute hint = field.GetCustomAttribute<UIHintAttribute>();
            if (hint != null && hint.Hint == UIHint.Variable)
            {
                variable.UseVariable = true;
            }
            ArrayEditorAttribute arrayEditor = field.GetCustomAttribute<ArrayEditorAttribute>();
            if (arrayEditor != null && variable is FsmArray)
            {
                ((FsmArray)variable).ElementType = arrayEditor.VariableType;
            }
            ObjectTypeAttribute objectType = field.GetCustomAttribute<ObjectTypeAttribute>();
            if (objectType != null && variable is FsmEnum && objectType.ObjectType.IsEnum)
            {
                ((FsmEnum)variable).EnumType = objectType.ObjectType;
            }
            if (objectType != null && variable is FsmObject)
            {
                ((FsmObject)variable).ObjectType = objectType.ObjectType;
            }
            return variable;
        }

        private static NamedVariable Bind(NamedVariable variable, Fsm fsm, Type fieldType)
        {
            if (variable.m_owner != null || !variable.UseVariable || string.IsNullOrEmpty(variable.Name))
            {
                return variable;
            }
            NamedVariable found = fsm.Variables.FindVariable(variable.Name);
            if (found != null && fieldType.IsInstanceOfType(found))
            {
                return found;
            }
            Debug.LogWarning("FSM " + fsm.Name + ": no " + fieldType.Name + " variable named '" + variable.Name + "'; the action keeps its own value.");
            return variable;
        }

        // ---- Copies for FSMs copied by Instantiate ----

        /// <summary>
        /// A new action of the same type with the serialized fields of source, as Unity's
        /// serializer would load it for the copied FSM: variables of the source FSM become the
        /// copy's of the same name, references into the copied object tree point into the copy.
        /// </summary>
        public static FsmStateAction CloneAction(FsmStateAction source, Fsm from, Fsm to)
        {
            Type type = source.GetType();
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            FsmStateAction copy = ctor != null
                ? (FsmStateAction)ctor.Invoke(null)
                : (FsmStateAction)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(type);
            CloneContext context = new CloneContext { from = from, to = to };
            foreach (FieldInfo f in SerializedFields(type))
            {
                f.SetValue(copy, CloneValue(f.GetValue(source), context, 0));
            }
            return copy;
        }

        private static object CloneValue(object value, CloneContext context, int depth)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object)
            {
                return Remap((Object)value, context);
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || type.IsValueType || value is string || value is FsmEvent || value is Delegate || value is Type)
            {
                return value;
            }
            if (value is NamedVariable)
            {
                return CloneVariable((NamedVariable)value, context);
            }
            if (value is FsmOwnerDefault)
            {
                FsmOwnerDefault source = (FsmOwnerDefault)value;
                return new FsmOwnerDefault
                {
                    OwnerOption = source.OwnerOption,
                    GameObject = (FsmGameObject)CloneValue(source.GameObject, context, depth + 1),
                };
            }
            if (type.IsArray && type.GetArrayRank() == 1)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    copy.SetValue(CloneValue(source.GetValue(i), context, depth + 1), i);
                }
                return copy;
            }
            if (IsList(type))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(CloneValue(item, context, depth + 1));
                }
                return copy;
            }
            if (IsPlainSerializable(type) && depth < MAX_DEPTH)
            {
                ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
                if (ctor != null)
                {
                    object copy = ctor.Invoke(null);
                    foreach (FieldInfo f in SerializedFields(type))
                    {
                        f.SetValue(copy, CloneValue(f.GetValue(value), context, depth + 1));
                    }
                    return copy;
                }
            }
            return value;
        }

        private static NamedVariable CloneVariable(NamedVariable variable, CloneContext context)
        {
            if (context.from != null && context.from.Variables.Owns(variable))
            {
                NamedVariable mapped = context.to.Variables.FindVariable(variable.Name);
                if (mapped != null && mapped.GetType() == variable.GetType())
                {
                    return mapped;
                }
            }
            else if (variable.m_owner != null)
            {
                // Another FSM's variable, referred to on purpose: stays shared.
                return variable;
            }
            NamedVariable copy = variable.CloneUnowned();
            if (copy is FsmGameObject)
            {
                ((FsmGameObject)copy).Value = (GameObject)Remap(((FsmGameObject)copy).Value, context);
            }
            else if (copy is FsmObject)
            {
                ((FsmObject)copy).Value = Remap(((FsmObject)copy).Value, context);
            }
            else if (copy is FsmArray)
            {
                object[] values = ((FsmArray)copy).objectValues;
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] is Object)
                    {
                        values[i] = Remap((Object)values[i], context);
                    }
                }
            }
            return copy;
        }

        /// <summary>
        /// The object in the copied tree that stands where o stood in the source tree, found by
        /// the child path from the topmost ancestor the two FSM objects still share by name and
        /// sibling index; o itself when it lies outside the copied tree.
        /// </summary>
        private static Object Remap(Object o, CloneContext context)
        {
            if (o == null || context.from == null || context.to == null)
            {
                return o;
            }
            GameObject fromGo = context.from.GameObject;
            GameObject toGo = context.to.GameObject;
            GameObject target = o is GameObject ? (GameObject)o : o is Component ? ((Component)o).gameObject : null;
            if (fromGo == null || toGo == null || target == null)
            {
                return o;
            }
            Transform sourceRoot = fromGo.transform;
            Transform copyRoot = toGo.transform;
            // The climb stops at a scene root. It keeps going above the instantiated object while
            // the parents' names and sibling indices still match. References into such a matching
            // parent's other children then map into the copy's parent. Unity's Instantiate remaps
            // only references inside the copied hierarchy.
            while (sourceRoot.parent != null && copyRoot.parent != null && sourceRoot.name == copyRoot.name
                && sourceRoot.GetSiblingIndex() == copyRoot.GetSiblingIndex())
            {
                sourceRoot = sourceRoot.parent;
                copyRoot = copyRoot.parent;
            }

            List<Transform> path = new List<Transform>();
            Transform t = target.transform;
            while (t != null && t != sourceRoot)
            {
                path.Insert(0, t);
                t = t.parent;
            }
            if (t == null)
            {
                return o;
            }

            Transform mapped = copyRoot;
            foreach (Transform step in path)
            {
                int index = step.GetSiblingIndex();
                // A renamed, missing or reordered child leaves the reference on the source object.
                // Unity's Instantiate remaps references by object identity, not by name or
                // position.
                if (index >= mapped.childCount || mapped.GetChild(index).name != step.name)
                {
                    return o;
                }
                mapped = mapped.GetChild(index);
            }
            if (o is GameObject)
            {
                return mapped.gameObject;
            }
            Component[] sourceComponents = target.GetComponents(o.GetType());
            Component[] copyComponents = mapped.gameObject.GetComponents(o.GetType());
            int componentIndex = Array.IndexOf(sourceComponents, (Component)o);
            return componentIndex >= 0 && componentIndex < copyComponents.Length ? copyComponents[componentIndex] : o;
        }
    }
}
