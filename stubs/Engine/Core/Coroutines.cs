// Stand-in for Unity's coroutine scheduler and yield instructions (Coroutine, WaitForSeconds, CustomYieldInstruction...).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
        protected internal virtual bool KeepWaiting => false;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_Until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                // Measures against Time.unscaledTime, which this stub advances by a fixed 1/60 s
                // per simulated frame. Unity's version measures Time.realtimeSinceStartup, which
                // is wall-clock time.
                if (m_Until < 0f) m_Until = Time.unscaledTime + waitTime;
                if (Time.unscaledTime < m_Until) return true;
                m_Until = -1f;
                return false;
            }
        }
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour host;
        internal readonly IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal double until;
        internal bool done;
        internal int stepped;

        internal Coroutine(MonoBehaviour _host, IEnumerator _routine) { host = _host; root = _routine; stack.Push(_routine); }
        protected internal override bool KeepWaiting => !done;
        internal void Stop() { done = true; host.cRoutines?.Remove(this); }
    }

    static class Coroutines
    {
        static List<Coroutine> s_Running = new List<Coroutine>();

        internal static void Start(Coroutine c)
        {
            Step(c);
            if (!c.done) s_Running.Add(c);
        }

        internal static void Tick()
        {
            var list = s_Running.ToArray();
            foreach (Coroutine c in list)
                if (!c.done && c.stepped != Time.frameCount && !Waiting(c)) Step(c);
            s_Running.RemoveAll(c => c.done);
        }

        internal static void Clear() { foreach (Coroutine c in s_Running) c.done = true; s_Running.Clear(); }

        static void ResumeWaiters(Coroutine c)
        {
            foreach (Coroutine w in s_Running.ToArray())
                if (w.wait == c && !w.done) Step(w);
        }

        static bool Waiting(Coroutine c)
        {
            object w = c.wait;
            if (w is WaitForSeconds) return Time.time < c.until;
            if (w is YieldInstruction y) return y.KeepWaiting;
            if (w is CustomYieldInstruction cy) return cy.keepWaiting;
            return false;
        }

        static void Step(Coroutine c)
        {
            c.wait = null;
            c.stepped = Time.frameCount;
            while (!c.done)
            {
                IEnumerator top = c.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); c.Stop(); return; }
                if (c.done) return;
                if (!more)
                {
                    c.stack.Pop();
                    if (c.stack.Count == 0) { c.Stop(); ResumeWaiters(c); return; }
                    continue;
                }
                object y = top.Current;
                if (y is CustomYieldInstruction cy && !cy.keepWaiting) continue;
                if (y is IEnumerator child && !(y is CustomYieldInstruction)) { c.stack.Push(child); continue; }
                if (y is WaitForSeconds ws) c.until = Time.time + ws.m_Seconds;
                c.wait = y;
                return;
            }
        }
    }
}
