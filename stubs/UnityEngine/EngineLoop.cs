// Stand-in for Unity's player loop (Unity is absent): the host runs a frame with EngineLoop.RunFrame; callbacks are found by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>A built-in component that the engine steps each frame (animators, skeletons, particles).</summary>
    internal interface IEngineStep
    {
        void EngineStep(float deltaTime);
    }

    public static class EngineLoop
    {
        private static readonly List<Object> s_objects = new List<Object>();
        private static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> s_destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();

        /// <summary>
        /// The project's Script Execution Order settings (absent, so the host fills them): a type's
        /// order number; lower runs first, unlisted types run at 0, each group in creation order.
        /// </summary>
        public static readonly Dictionary<Type, int> ExecutionOrder = new Dictionary<Type, int>();

        /// <summary>Runs inside each fixed step after FixedUpdate, where physics moves bodies.</summary>
        internal static event Action PhysicsStep;

        private class InvokeEntry
        {
            public MonoBehaviour target;
            public string method;
            public float time;
            public float repeat;
        }

        internal static void Register(Object obj)
        {
            s_objects.Add(obj);
        }

        internal static IEnumerable<Object> AllObjects()
        {
            return s_objects.Where(o => !o.m_destroyed).ToArray();
        }

        /// <summary>Runs one frame: fixed steps, Update, coroutines, engine components, LateUpdate, end of frame, destruction.</summary>
        public static void RunFrame(float deltaTime = 0.02f)
        {
            Time.BeginFrame(deltaTime);
            SceneManagement.SceneManager.StepOperations();
            RunStarts();

            Time.s_fixedAccumulator += deltaTime * Time.timeScale;
            while (Time.timeScale > 0.0f && Time.s_fixedAccumulator >= Time.fixedDeltaTime - 1e-6f)
            {
                Time.s_fixedAccumulator -= Time.fixedDeltaTime;
                Time.BeginFixedStep();
                CallAll("FixedUpdate");
                if (PhysicsStep != null)
                {
                    PhysicsStep();
                }
                Coroutines.Step(Coroutines.Phase.FixedUpdate);
                Time.EndFixedStep();
            }

            RunStarts();
            CallAll("Update");
            RunInvokes();
            Coroutines.Step(Coroutines.Phase.Update);
            foreach (Component c in LiveBehaviours<Component>().Where(c => c is IEngineStep).ToArray())
            {
                if ((!(c is Behaviour) || ((Behaviour)c).isActiveAndEnabled) && !c.m_destroyed)
                {
                    Guard(() => ((IEngineStep)c).EngineStep(Time.deltaTime));
                }
            }
            // No OnGUI or rendering callbacks run in this stub's frame, unlike Unity, which calls
            // OnGUI and the camera and render callbacks after LateUpdate.
            CallAll("LateUpdate");
            Coroutines.Step(Coroutines.Phase.EndOfFrame);
            ProcessDestroyQueue();
        }

        /// <summary>Runs count frames of the given length.</summary>
        public static void RunFrames(int count, float deltaTime = 0.02f)
        {
            for (int i = 0; i < count; i++)
            {
                RunFrame(deltaTime);
            }
        }

        private static IEnumerable<T> LiveBehaviours<T>()
        {
            return s_objects.Where(o => !o.m_destroyed).OfType<T>();
        }

        private static void CallAll(string method)
        {
            foreach (MonoBehaviour mb in LiveBehaviours<MonoBehaviour>().OrderBy(OrderOf).ToArray())
            {
                if (mb.m_started && mb.isActiveAndEnabled)
                {
                    MethodInfo info = Messages.Find(mb.GetType(), method, 0);
                    if (info != null)
                    {
                        Guard(() => info.Invoke(mb, null));
                    }
                }
            }
        }

        private static int OrderOf(MonoBehaviour mb)
        {
            int order;
            return ExecutionOrder.TryGetValue(mb.GetType(), out order) ? order : 0;
        }

        private static void RunStarts()
        {
            while (true)
            {
                // Start calls run in the order components became pending, not sorted by
                // ExecutionOrder, unlike Unity, where Script Execution Order also orders Start.
                MonoBehaviour next = s_pendingStart.FirstOrDefault(mb => mb.m_destroyed || mb.isActiveAndEnabled);
                if (ReferenceEquals(next, null))
                {
                    return;
                }
                s_pendingStart.Remove(next);
                if (next.m_destroyed)
                {
                    continue;
                }
                next.m_started = true;
                MethodInfo start = Messages.Find(next.GetType(), "Start", 0);
                if (start != null)
                {
                    Guard(() =>
                    {
                        object result = start.Invoke(next, null);
                        if (result is IEnumerator)
                        {
                            next.StartCoroutine((IEnumerator)result);
                        }
                    });
                }
            }
        }

        /// <summary>Calls action; an exception is logged and the frame goes on, as in Unity.</summary>
        internal static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        internal static void CallMessage(Object target, string method)
        {
            MethodInfo info = Messages.Find(target.GetType(), method, 0);
            if (info != null)
            {
                Guard(() => info.Invoke(target, null));
            }
        }

        /// <summary>Awake (once), then OnEnable when enabled, as a component comes alive in an active hierarchy.</summary>
        internal static void Activate(Component component)
        {
            if (component.m_destroyed || !component.gameObject.activeInHierarchy)
            {
                return;
            }
            // Awake and OnEnable run as each component comes alive, not sorted by ExecutionOrder,
            // unlike Unity, where Script Execution Order also orders them among objects loaded
            // together.
            if (!component.m_awoken)
            {
                component.m_awoken = true;
                Guard(component.EngineAwake);
                if (component is MonoBehaviour)
                {
                    CallMessage(component, "Awake");
                }
            }
            if (component.m_destroyed || !component.gameObject.activeInHierarchy)
            {
                return;
            }
            if (!(component is Behaviour) || ((Behaviour)component).enabled)
            {
                Enable(component);
            }
        }

        private static void Enable(Component component)
        {
            Guard(component.EngineEnable);
            if (component is MonoBehaviour)
            {
                CallMessage(component, "OnEnable");
                MonoBehaviour mb = (MonoBehaviour)component;
                if (!mb.m_started && !s_pendingStart.Contains(mb))
                {
                    s_pendingStart.Add(mb);
                }
            }
        }

        private static void Disable(Component component)
        {
            Guard(component.EngineDisable);
            if (component is MonoBehaviour)
            {
                CallMessage(component, "OnDisable");
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour behaviour, bool enabled)
        {
            if (enabled)
            {
                if (!behaviour.m_awoken)
                {
                    Activate(behaviour);
                }
                else
                {
                    Enable(behaviour);
                }
            }
            else if (behaviour.m_awoken)
            {
                Disable(behaviour);
            }
        }

        /// <summary>The object and its descendants; with onlyActiveSelf, not below a child that is switched off itself.</summary>
        private static void CollectSubtree(GameObject go, bool onlyActiveSelf, List<GameObject> result)
        {
            result.Add(go);
            foreach (Transform child in go.transform.m_children.ToArray())
            {
                if (!onlyActiveSelf || child.gameObject.activeSelf)
                {
                    CollectSubtree(child.gameObject, onlyActiveSelf, result);
                }
            }
        }

        internal static void OnHierarchyActiveChanged(GameObject go, bool active)
        {
            List<GameObject> objects = new List<GameObject>();
            CollectSubtree(go, true, objects);
            foreach (GameObject obj in objects)
            {
                foreach (Component c in obj.m_components.ToArray())
                {
                    if (active)
                    {
                        Activate(c);
                    }
                    else if (c.m_awoken && !c.m_destroyed && (!(c is Behaviour) || ((Behaviour)c).enabled))
                    {
                        Disable(c);
                    }
                    if (!active && c is MonoBehaviour)
                    {
                        Coroutines.StopAll((MonoBehaviour)c);
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        private static void ProcessDestroyQueue()
        {
            foreach (KeyValuePair<Object, float> entry in s_destroyQueue.ToArray())
            {
                if (entry.Value <= Time.time + 1e-6f)
                {
                    s_destroyQueue.Remove(entry);
                    if (!entry.Key.m_destroyed)
                    {
                        DestroyNow(entry.Key);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is GameObject)
            {
                GameObject go = (GameObject)obj;
                List<GameObject> objects = new List<GameObject>();
                CollectSubtree(go, false, objects);
                foreach (GameObject o in objects)
                {
                    bool active = o.activeInHierarchy;
                    foreach (Component c in o.m_components.ToArray())
                    {
                        EndComponent(c, active);
                    }
                }
                Transform parent = go.transform.m_parent;
                if (parent != null)
                {
                    parent.m_children.Remove(go.transform);
                }
                foreach (GameObject o in objects)
                {
                    o.m_destroyed = true;
                }
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted.");
            }
            else if (obj is Component)
            {
                Component c = (Component)obj;
                EndComponent(c, c.gameObject.activeInHierarchy);
                c.gameObject.m_components.Remove(c);
            }
            else
            {
                CallMessage(obj, "OnDisable");
                CallMessage(obj, "OnDestroy");
                obj.m_destroyed = true;
            }
            obj.OnDestroyedByEngine();
        }

        private static void EndComponent(Component c, bool active)
        {
            if (c.m_destroyed)
            {
                return;
            }
            if (active && c.m_awoken && (!(c is Behaviour) || ((Behaviour)c).enabled))
            {
                Disable(c);
            }
            if (c is MonoBehaviour)
            {
                Coroutines.StopAll((MonoBehaviour)c);
                if (c.m_awoken)
                {
                    CallMessage(c, "OnDestroy");
                }
            }
            c.m_destroyed = true;
        }

        internal static void AddInvoke(MonoBehaviour target, string method, float time, float repeat)
        {
            s_invokes.Add(new InvokeEntry { target = target, method = method, time = Time.time + time, repeat = repeat });
        }

        internal static void CancelInvoke(MonoBehaviour target, string method)
        {
            s_invokes.RemoveAll(e => ReferenceEquals(e.target, target) && (method == null || e.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour target, string method)
        {
            return s_invokes.Any(e => ReferenceEquals(e.target, target) && e.method == method);
        }

        private static void RunInvokes()
        {
            foreach (InvokeEntry entry in s_invokes.ToArray())
            {
                if (entry.target.m_destroyed)
                {
                    s_invokes.Remove(entry);
                    continue;
                }
                if (entry.time <= Time.time + 1e-6f && entry.target.gameObject.activeInHierarchy)
                {
                    if (entry.repeat > 0.0f)
                    {
                        entry.time += entry.repeat;
                    }
                    else
                    {
                        s_invokes.Remove(entry);
                    }
                    CallMessage(entry.target, entry.method);
                }
            }
        }
    }

    /// <summary>Finds callbacks and messages by name, private ones and those of base classes too.</summary>
    internal static class Messages
    {
        private static readonly Dictionary<string, MethodInfo> s_cache = new Dictionary<string, MethodInfo>();

        public static MethodInfo Find(Type type, string name, int parameterCount)
        {
            string key = type.FullName + ":" + name + ":" + parameterCount;
            MethodInfo result;
            if (s_cache.TryGetValue(key, out result))
            {
                return result;
            }
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                result = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameterCount && !m.IsGenericMethodDefinition);
                if (result != null)
                {
                    break;
                }
            }
            s_cache[key] = result;
            return result;
        }

        /// <summary>Calls the method with the argument (or none); true when the target has it.</summary>
        public static bool Send(MonoBehaviour target, string name, object argument)
        {
            MethodInfo method = Find(target.GetType(), name, 1);
            if (method != null && (argument == null || method.GetParameters()[0].ParameterType.IsInstanceOfType(argument)))
            {
                EngineLoop.Guard(() => method.Invoke(target, new[] { argument }));
                return true;
            }
            method = Find(target.GetType(), name, 0);
            if (method != null)
            {
                EngineLoop.Guard(() => method.Invoke(target, null));
                return true;
            }
            return false;
        }
    }
}
