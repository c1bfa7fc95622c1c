// Stand-in for Unity's serializer as Instantiate and AddComponent use it (Unity is absent): public and [SerializeField] fields, references inside the copied tree remapped.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Copier
    {
        private const int MAX_DEPTH = 10;

        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsDefined(typeof(CompilerGeneratedAttribute), false))
                    {
                        continue;
                    }
                    if (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    {
                        yield return f;
                    }
                }
            }
        }

        private static bool IsSerializableClass(Type type)
        {
            return !typeof(Object).IsAssignableFrom(type) && !typeof(Delegate).IsAssignableFrom(type) && type.IsClass
                && type != typeof(string) && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsAbstract;
        }

        private static object NewInstance(Type type)
        {
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        /// <summary>Gives null serialized fields of serializable class, list and array types a value, as Unity's serializer does.</summary>
        internal static void InitFields(object target, int depth = 0)
        {
            if (depth > MAX_DEPTH)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object current = f.GetValue(target);
                if (current != null)
                {
                    // Unity fills the nested fields of a value set by a field initializer as well.
                    if (IsSerializableClass(current.GetType()) && depth < 7)
                    {
                        InitFields(current, depth + 1);
                    }
                    continue;
                }
                Type type = f.FieldType;
                if (type.IsArray)
                {
                    f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(target, Activator.CreateInstance(type));
                }
                else if (IsSerializableClass(type) && !type.IsGenericTypeDefinition && depth < 7)
                {
                    object value = NewInstance(type);
                    f.SetValue(target, value);
                    InitFields(value, depth + 1);
                }
            }
        }

        public static Object Copy(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (original is ScriptableObject)
            {
                ScriptableObject copy = ScriptableObject.CreateInstance(original.GetType());
                CopyFields(original, copy, new Dictionary<Object, Object>(), 0);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject source = original is GameObject ? (GameObject)original : ((Component)original).gameObject;
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            List<KeyValuePair<Component, Component>> pairs = new List<KeyValuePair<Component, Component>>();
            GameObject root = CopyTree(source, map, pairs);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<Component, Component> pair in pairs)
            {
                CopyFields(pair.Key, pair.Value, map, 0);
            }
            Transform rootTransform = root.transform;
            rootTransform.localPosition = source.transform.localPosition;
            rootTransform.localRotation = source.transform.localRotation;
            rootTransform.localScale = source.transform.localScale;
            if (parent != null)
            {
                rootTransform.SetParent(parent, worldSpace);
            }
            if (position.HasValue)
            {
                rootTransform.position = position.Value;
                rootTransform.rotation = rotation.Value;
            }
            if (source.activeSelf)
            {
                root.SetActive(true);
            }
            return original is GameObject ? (Object)root : map[original];
        }

        private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            Transform transform = (Transform)Activator.CreateInstance(source.transform.GetType(), true);
            GameObject copy = new GameObject(source.name, transform);
            copy.SetActive(false);
            copy.layer = source.layer;
            copy.tag = source.tag;
            map[source] = copy;
            map[source.transform] = transform;
            pairs.Add(new KeyValuePair<Component, Component>(source.transform, transform));
            foreach (Component c in source.LiveComponents())
            {
                if (c is Transform)
                {
                    continue;
                }
                Component cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = copy;
                copy.m_components.Add(cc);
                EngineLoop.Register(cc);
                if (c is Behaviour)
                {
                    ((Behaviour)cc).enabled = ((Behaviour)c).enabled;
                }
                map[c] = cc;
                pairs.Add(new KeyValuePair<Component, Component>(c, cc));
            }
            foreach (Transform child in source.transform.m_children)
            {
                GameObject childCopy = CopyTree(child.gameObject, map, pairs);
                childCopy.transform.m_parent = transform;
                transform.m_children.Add(childCopy.transform);
                childCopy.SetActive(child.gameObject.activeSelf);
            }
            return copy;
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType()))
            {
                f.SetValue(target, Clone(f.GetValue(source), map, depth + 1));
            }
        }

        private static object Clone(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value == null || depth > MAX_DEPTH)
            {
                return null;
            }
            if (value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate)
            {
                return value;
            }
            if (type.IsArray)
            {
                Array source = (Array)value;
                Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                {
                    copy.SetValue(Clone(source.GetValue(i), map, depth + 1), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(Clone(item, map, depth + 1));
                }
                return copy;
            }
            if (type.IsValueType)
            {
                object boxed = value;
                foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum)
                    {
                        f.SetValue(boxed, Clone(f.GetValue(value), map, depth + 1));
                    }
                }
                return boxed;
            }
            if (IsSerializableClass(type))
            {
                object copy = NewInstance(type);
                CopyFields(value, copy, map, depth);
                return copy;
            }
            return value;
        }
    }
}
