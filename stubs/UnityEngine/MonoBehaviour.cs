// Stand-in for the Unity engine: MonoBehaviour with its coroutines, and the yield
// instructions a coroutine may return (WaitForSeconds, WaitForEndOfFrame, a nested Coroutine,
// AsyncOperation, WWW).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        /// <summary>
        /// Only isDone is modelled; Unity's AsyncOperation also has progress, priority and
        /// allowSceneActivation, which this stub lacks.
        /// </summary>
        public bool isDone { get { return m_isDone; } }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_owner;
        internal readonly string m_methodName;
        internal readonly IEnumerator m_routine;
        readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_waitingFor;
        float m_waitUntil;
        internal int m_lastStepFrame = -1;
        internal bool m_done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            m_owner = owner;
            m_routine = routine;
            m_methodName = methodName;
            m_stack.Push(routine);
        }

        internal bool Ready()
        {
            object w = m_waitingFor;
            if (w == null) return true;
            if (w is WaitForSeconds) return Time.time + 1e-5f >= m_waitUntil;
            if (w is Coroutine) return ((Coroutine)w).m_done;
            if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
            if (w is WWW) return ((WWW)w).isDone;
            return true;
        }

        internal void Step()
        {
            m_lastStepFrame = Engine.FrameCount;
            while (m_stack.Count > 0)
            {
                IEnumerator top = m_stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    m_done = true;
                    return;
                }
                if (m_done) return;
                if (!more) { m_stack.Pop(); continue; }
                object y = top.Current;
                IEnumerator nested = y as IEnumerator;
                if (nested != null) { m_stack.Push(nested); continue; }
                m_waitingFor = y;
                WaitForSeconds ws = y as WaitForSeconds;
                if (ws != null) m_waitUntil = Time.time + ws.m_seconds;
                return;
            }
            m_done = true;
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine) { return Begin(routine, null); }

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, true);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object r = Engine.Invoke(this, m, m.GetParameters().Length == 0 ? null : new object[] { value });
            return Begin(r as IEnumerator, methodName);
        }

        Coroutine Begin(IEnumerator routine, string methodName)
        {
            if (routine == null) return null;
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine(this, routine, methodName);
            // Unity runs a new coroutine up to its first yield at once.
            co.Step();
            if (!co.m_done) Engine.s_coroutines.Add(co);
            return co;
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine co in Engine.s_coroutines) if (co.m_owner == this && co.m_methodName == methodName) co.m_done = true;
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine co in Engine.s_coroutines) if (co.m_owner == this && co.m_routine == routine) co.m_done = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine co in Engine.s_coroutines) if (co.m_owner == this) co.m_done = true;
        }
    }
}
