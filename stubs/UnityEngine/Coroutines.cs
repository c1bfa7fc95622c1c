// Stand-in for Unity's coroutines and yield instructions (Unity is absent), stepped by EngineLoop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current
        {
            get { return null; }
        }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return !m_predicate(); }
        }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        private readonly Func<bool> m_predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_predicate = predicate;
        }

        public override bool keepWaiting
        {
            get { return m_predicate(); }
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float m_until;

        public WaitForSecondsRealtime(float time)
        {
            // The end time is fixed when the instance is built, so one built early and yielded
            // later waits less, and yielding it again does not wait; Unity starts the wait at the
            // first keepWaiting check and resets once it has elapsed.
            m_until = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < m_until - 1e-6f; }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal IEnumerator m_root;
        internal object m_wait;
        internal float m_resumeTime;
        internal int m_yieldFrame;
        internal bool m_finished;
    }

    internal static class Coroutines
    {
        public enum Phase { FixedUpdate, Update, EndOfFrame }

        private static readonly List<Coroutine> s_running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine co = new Coroutine { m_owner = owner, m_root = routine };
            co.m_stack.Push(routine);
            s_running.Add(co);
            Advance(co);
            return co;
        }

        public static void Stop(Coroutine co)
        {
            if (co != null)
            {
                co.m_finished = true;
                s_running.Remove(co);
            }
        }

        public static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (Coroutine co in s_running.ToArray())
            {
                if (ReferenceEquals(co.m_owner, owner) && ReferenceEquals(co.m_root, routine))
                {
                    Stop(co);
                }
            }
        }

        public static void StopAll(MonoBehaviour owner)
        {
            foreach (Coroutine co in s_running.ToArray())
            {
                if (ReferenceEquals(co.m_owner, owner))
                {
                    Stop(co);
                }
            }
        }

        private static void Advance(Coroutine co)
        {
            while (!co.m_finished)
            {
                IEnumerator top = co.m_stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Stop(co);
                    return;
                }
                if (!moved)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0)
                    {
                        Stop(co);
                        return;
                    }
                    continue;
                }
                object yielded = top.Current;
                if (yielded is IEnumerator && !(yielded is CustomYieldInstruction))
                {
                    co.m_stack.Push((IEnumerator)yielded);
                    continue;
                }
                co.m_wait = yielded;
                co.m_yieldFrame = Time.frameCount;
                if (yielded is WaitForSeconds)
                {
                    co.m_resumeTime = Time.time + ((WaitForSeconds)yielded).m_Seconds;
                }
                return;
            }
        }

        private static bool Ready(Coroutine co, Phase phase)
        {
            object wait = co.m_wait;
            if (wait is WaitForFixedUpdate)
            {
                return phase == Phase.FixedUpdate;
            }
            if (wait is WaitForEndOfFrame)
            {
                return phase == Phase.EndOfFrame;
            }
            if (phase != Phase.Update)
            {
                return false;
            }
            if (wait is WaitForSeconds)
            {
                return Time.time >= co.m_resumeTime - 1e-6f;
            }
            if (wait is Coroutine)
            {
                return ((Coroutine)wait).m_finished;
            }
            if (wait is CustomYieldInstruction)
            {
                return !((CustomYieldInstruction)wait).keepWaiting;
            }
            if (wait is AsyncOperation)
            {
                return ((AsyncOperation)wait).isDone;
            }
            return Time.frameCount > co.m_yieldFrame;
        }

        public static void Step(Phase phase)
        {
            foreach (Coroutine co in s_running.ToArray())
            {
                if (co.m_finished || co.m_owner.m_destroyed)
                {
                    Stop(co);
                    continue;
                }
                if (Ready(co, phase))
                {
                    Advance(co);
                }
            }
        }
    }
}
