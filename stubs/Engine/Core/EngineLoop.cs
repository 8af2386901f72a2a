// Stand-in for Unity's player loop: frames, Time, message dispatch by reflection and the component registry.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineLoop
    {
        static List<Component> s_All = new List<Component>();
        static List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();

        internal static void Register(Component c)
        {
            s_All.Add(c);
            if (c is MonoBehaviour mb) s_Behaviours.Add(mb);
        }

        public static IEnumerable<T> Active<T>() where T : Component
        {
            int n = s_All.Count;
            for (int i = 0; i < n && i < s_All.Count; i++)
                if (s_All[i] is T t && !t.cDestroyed && t.m_GameObject.cLive && (!(t is Behaviour) || t.cLive)) yield return t;
        }

        public static void Frames(int n) { for (int i = 0; i < n; i++) Frame(); }

        public static void Frame()
        {
            Compact();
            Time.BeginFrame();
            StartPass();
            while (Time.NextFixedStep())
            {
                Pass("FixedUpdate");
                Physics.Simulate(Time.fixedDeltaTime);
                Time.EndFixedStep();
            }
            StartPass();
            Pass("Update");
            Coroutines.Tick();
            DG.Tweening.DOTween.Tick(Time.deltaTime);
            Pass("LateUpdate");
            Input.EndFrame();
        }

        // The player leaves: every live script gets OnApplicationQuit.
        public static void Quit()
        {
            foreach (MonoBehaviour b in s_Behaviours.ToArray())
                if (b.cLive && !b.cDestroyed) Messages.Call(b, "OnApplicationQuit");
        }

        static void StartPass()
        {
            int n = s_Behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = s_Behaviours[i];
                if (b.cStarted || !b.cLive || b.cDestroyed) continue;
                b.cStarted = true;
                Messages.Call(b, "Start");
            }
        }

        static void Pass(string message)
        {
            int n = s_Behaviours.Count;
            for (int i = 0; i < n; i++)
            {
                MonoBehaviour b = s_Behaviours[i];
                if (b.cStarted && b.cLive && !b.cDestroyed) Messages.Call(b, message);
            }
        }

        static void Compact()
        {
            s_All.RemoveAll(c => c.cDestroyed);
            s_Behaviours.RemoveAll(c => c.cDestroyed);
        }

        public static void Reset()
        {
            foreach (Component c in s_All) { c.cDestroyed = true; c.m_GameObject.cDestroyed = true; }
            s_All.Clear();
            s_Behaviours.Clear();
            Coroutines.Clear();
            Resources.Clear();
            Time.Reset();
            Input.Clear();
            Screen.SetResolution(1080, 1920, false);
            Random.ResetState();
            DG.Tweening.DOTween.KillAll();
            PlayerPrefs.Load();
        }
    }

    static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo[]> s_Cache = new Dictionary<(Type, string), MethodInfo[]>();

        static MethodInfo[] Find(Type type, string name)
        {
            if (s_Cache.TryGetValue((type, name), out var ms)) return ms;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && !m.ContainsGenericParameters) list.Add(m);
            return s_Cache[(type, name)] = list.ToArray();
        }

        internal static void Call(Component target, string name)
        {
            // Only the first parameterless overload runs, and its return value is dropped. An
            // IEnumerator Start therefore never executes its body here, whereas Unity runs it as a
            // coroutine.
            foreach (var m in Find(target.GetType(), name))
                if (m.GetParameters().Length == 0) { Invoke(m, target, null); return; }
        }

        internal static bool Send(Component target, string name, object value)
        {
            foreach (var m in Find(target.GetType(), name))
            {
                var ps = m.GetParameters();
                if (ps.Length == 0) { Invoke(m, target, null); return true; }
                Type pt = ps[0].ParameterType;
                if (value == null ? !pt.IsValueType || Nullable.GetUnderlyingType(pt) != null : pt.IsInstanceOfType(value))
                { Invoke(m, target, new[] { value }); return true; }
            }
            return false;
        }

        static void Invoke(MethodInfo m, Component target, object[] args)
        {
            try { m.Invoke(target, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
        }
    }

    public static class Time
    {
        const float FrameLength = 1f / 60f;
        static double s_Time, s_FixedTime, s_Unscaled;
        static float s_Delta, s_UnscaledDelta;
        static bool s_InFixed;

        public static float time => (float)(s_InFixed ? s_FixedTime : s_Time);
        public static float deltaTime => s_InFixed ? fixedDeltaTime : s_Delta;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float unscaledTime => (float)s_Unscaled;
        public static float unscaledDeltaTime => s_UnscaledDelta;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void BeginFrame()
        {
            frameCount++;
            // Every frame lasts exactly 1/60 s, so deltaTime is always 1/60 times timeScale,
            // unlike Unity, which measures the real frame duration. With the default
            // fixedDeltaTime of 0.02, FixedUpdate runs on five of every six frames: none on frame
            // 1, then one on each of frames 2 to 6.
            s_Delta = FrameLength * timeScale;
            s_UnscaledDelta = FrameLength;
            s_Time += s_Delta;
            s_Unscaled += FrameLength;
        }
        internal static bool NextFixedStep()
        {
            if (s_FixedTime + fixedDeltaTime > s_Time + 1e-6) return false;
            s_FixedTime += fixedDeltaTime;
            s_InFixed = true;
            return true;
        }
        internal static void EndFixedStep() { s_InFixed = false; }
        internal static void Reset()
        {
            s_Time = s_FixedTime = s_Unscaled = 0; s_Delta = s_UnscaledDelta = 0f; s_InFixed = false;
            fixedDeltaTime = 0.02f; timeScale = 1f; frameCount = 0;
        }
    }
}
