// Stand-in for Unity's player loop: the API the start program and tests drive (frames, reset, lifecycle messages, coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        private enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnDisable, OnDestroy, OnApplicationQuit, Count }
        private const int WaitNull = 0, WaitSeconds = 1, WaitEndOfFrame = 2, WaitFixed = 3, WaitCoroutine = 4, WaitAsync = 5;

        private static int s_NextInstanceId;
        internal static readonly List<GameObject> s_GameObjects = new List<GameObject>();
        internal static readonly List<Transform> s_Roots = new List<Transform>();
        internal static readonly List<Behaviour> s_Behaviours = new List<Behaviour>();
        internal static readonly List<ScriptableObject> s_ScriptableObjects = new List<ScriptableObject>();
        private static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> s_PendingDestroy = new List<KeyValuePair<Object, float>>();
        private static readonly Dictionary<Type, MethodInfo[]> s_Messages = new Dictionary<Type, MethodInfo[]>();
        private static bool s_NeedCompact, s_QuitNotified;

        public static float FrameStep = 1f / 60f;
        public static int ExceptionCount { get; private set; }
        public static Exception LastException { get; private set; }
        public static bool InFrame { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static readonly Dictionary<string, Action<Scene>> SceneBuilders = new Dictionary<string, Action<Scene>>();
        public static readonly List<string> BuildScenes = new List<string>();

        public static event Action EarlyUpdate;
        public static event Action PostUpdate;
        public static event Action PostLateUpdate;
        public static event Action EndOfFrame;
        public static event Action OnReset;

        internal static int NextInstanceId() => ++s_NextInstanceId;

        public static void Frame()
        {
            InFrame = true;
            try
            {
                // Each frame advances time by exactly FrameStep (1/60 s unless changed), whereas
                // Unity advances time by the measured real frame time.
                Time.Advance(FrameStep);
                Fire(EarlyUpdate);
                SceneManager.ProcessPending();
                RunStarts();
                var snap = s_Behaviours.ToArray();
                // FixedUpdate runs exactly once per frame here; Unity runs it zero or more times
                // per frame, depending on how much time has passed against the fixed timestep.
                foreach (var b in snap) if (Eligible(b)) { if (!b.m_Started) DoStart(b); if (Eligible(b)) Send(b, Msg.FixedUpdate); }
                ResumeCoroutines(WaitFixed);
                foreach (var b in snap) if (Eligible(b)) { if (!b.m_Started) DoStart(b); if (Eligible(b)) Send(b, Msg.Update); }
                ResumeCoroutines(WaitNull);
                Fire(PostUpdate);
                foreach (var b in snap) if (Eligible(b) && b.m_Started) Send(b, Msg.LateUpdate);
                Fire(PostLateUpdate);
                ProcessDestroys();
                ResumeCoroutines(WaitEndOfFrame);
                Fire(EndOfFrame);
                ProcessDestroys();
                Compact();
                if (QuitRequested && !s_QuitNotified)
                {
                    s_QuitNotified = true;
                    foreach (var b in s_Behaviours.ToArray()) if (!b.m_Destroyed && IsLive(b)) Send(b, Msg.OnApplicationQuit);
                }
            }
            finally { InFrame = false; }
        }

        public static int RunFrames(int n)
        {
            int i = 0;
            while (i < n && !QuitRequested) { Frame(); i++; }
            return i;
        }

        public static bool RunUntil(Func<bool> cond, int maxFrames)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (cond()) return true;
                if (QuitRequested) return false;
                Frame();
            }
            return cond();
        }

        public static void Reset() => Reset("Main");
        public static void Reset(string firstSceneName)
        {
            foreach (var t in s_Roots.ToArray()) if (!t.m_Destroyed) DestroyNow(t.m_GameObject);
            foreach (var so in s_ScriptableObjects.ToArray()) DestroyNow(so);
            s_GameObjects.Clear(); s_Roots.Clear(); s_Behaviours.Clear(); s_ScriptableObjects.Clear();
            s_Coroutines.Clear(); s_PendingDestroy.Clear();
            s_NeedCompact = false; s_QuitNotified = false; QuitRequested = false;
            ExceptionCount = 0; LastException = null;
            SceneBuilders.Clear(); BuildScenes.Clear();
            Time.ResetClock();
            Application.ResetState();
            Screen.ResetState();
            QualitySettings.ResetState();
            PlayerPrefs.ResetCache();
            Resources.ResetRegistry();
            SceneManager.ResetScenes(firstSceneName ?? "Main");
            Fire(OnReset);
        }

        public static GameObject CreatePrefab(string name, params Type[] components)
        {
            int previousTarget = SceneManager.s_CreationTarget;
            SceneManager.s_CreationTarget = -1;
            try { return new GameObject(name, components); }
            finally { SceneManager.s_CreationTarget = previousTarget; }
        }

        public static void MakePrefab(GameObject go)
        {
            if (go.m_Transform.m_Parent != null) go.m_Transform.SetParent(null, true);
            SetSceneRecursive(go.m_Transform, -1);
        }

        public static void ReportException(Exception e)
        {
            ExceptionCount++;
            LastException = e;
            Debug.LogException(e);
        }

        private static void Fire(Action a)
        {
            if (a == null) return;
            foreach (Action d in a.GetInvocationList()) { try { d(); } catch (Exception e) { ReportException(e); } }
        }

        internal static bool IsLive(Component c) => c.m_GameObject != null && c.m_GameObject.m_Scene > 0 && !c.m_Destroyed;
        private static bool Eligible(Behaviour b) => !b.m_Destroyed && b.m_EnableNotified && b.m_Enabled && IsLive(b);

        private static void RunStarts()
        {
            for (int pass = 0; pass < 100; pass++)
            {
                bool any = false;
                foreach (var b in s_Behaviours.ToArray()) if (!b.m_Started && Eligible(b)) { DoStart(b); any = true; }
                if (!any) break;
            }
        }

        private static void DoStart(Behaviour b) { b.m_Started = true; Send(b, Msg.Start); }

        private static MethodInfo[] MessagesOf(Type t)
        {
            if (s_Messages.TryGetValue(t, out var arr)) return arr;
            arr = new MethodInfo[(int)Msg.Count];
            for (int i = 0; i < arr.Length; i++) arr[i] = FindMethod(t, ((Msg)i).ToString(), 0);
            s_Messages[t] = arr;
            return arr;
        }

        internal static MethodInfo FindMethod(Type t, string name, int paramCount)
        {
            for (var k = t; k != null && k != typeof(object); k = k.BaseType)
            {
                foreach (var m in k.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition) return m;
            }
            return null;
        }

        private static void Send(Object target, Msg msg)
        {
            var m = MessagesOf(target.GetType())[(int)msg];
            if (m == null) return;
            Invoke(target, m, null);
        }

        private static object Invoke(Object target, MethodInfo m, object[] args)
        {
            try
            {
                var r = m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
                if (r is IEnumerator e && target is MonoBehaviour mb) StartCoroutine(mb, e);
                return r;
            }
            catch (Exception e) { ReportException(e); return null; }
        }

        internal static void CallAwake(Behaviour b) { b.m_Awoken = true; Send(b, Msg.Awake); }
        internal static void CallEnable(Behaviour b) { b.m_EnableNotified = true; Send(b, Msg.OnEnable); }
        internal static void CallDisable(Behaviour b) { b.m_EnableNotified = false; Send(b, Msg.OnDisable); }
        internal static void CallDestroy(Object o) => Send(o, Msg.OnDestroy);
        internal static void CallSOCreate(ScriptableObject so) { Send(so, Msg.Awake); Send(so, Msg.OnEnable); }
        internal static void CallSODestroy(ScriptableObject so) { Send(so, Msg.OnDisable); Send(so, Msg.OnDestroy); }

        internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            if (routine == null) { Debug.LogError("Coroutine routine is null"); return null; }
            if (Object.IsNull(mb) || mb.m_GameObject == null || !mb.m_GameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + (mb != null ? mb.name : "null") + "' is inactive!");
                return null;
            }
            var co = new Coroutine(mb, routine);
            s_Coroutines.Add(co);
            Step(co);
            return co;
        }

        private static void Step(Coroutine co)
        {
            co.m_LastStepFrame = Time.frameCount;
            while (!co.m_Done)
            {
                if (co.m_Stack.Count == 0) { co.m_Done = true; ResumeWaiters(co); return; }
                var top = co.m_Stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { ReportException(e); co.m_Done = true; return; }
                if (co.m_Done) return;
                if (!moved) { co.m_Stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { co.m_Stack.Push(nested); continue; }
                co.m_WaitObject = y;
                // Any other yielded value that is not an enumerator gets the once-per-frame wait
                // and resumes after Update. No yield is ever given the fixed-step wait here, so
                // the WaitFixed resume pass finds nothing; Unity resumes a WaitForFixedUpdate
                // after the fixed step.
                if (y == null) co.m_Wait = WaitNull;
                else if (y is WaitForSeconds ws) { co.m_Wait = WaitSeconds; co.m_Until = Time.time + ws.m_Seconds; }
                else if (y is WaitForEndOfFrame) co.m_Wait = WaitEndOfFrame;
                else if (y is Coroutine) co.m_Wait = WaitCoroutine;
                else if (y is AsyncOperation) co.m_Wait = WaitAsync;
                else co.m_Wait = WaitNull;
                return;
            }
        }

        private static void ResumeWaiters(Coroutine finished)
        {
            foreach (var w in s_Coroutines.ToArray())
                if (!w.m_Done && w.m_Wait == WaitCoroutine && w.m_WaitObject == finished && w.m_LastStepFrame != Time.frameCount) Step(w);
        }

        private static void ResumeCoroutines(int phase)
        {
            foreach (var co in s_Coroutines.ToArray())
            {
                if (co.m_Done) continue;
                var o = co.m_Owner;
                if (o.m_Destroyed || o.m_GameObject == null || !o.m_GameObject.activeInHierarchy) { co.m_Done = true; continue; }
                if (phase != WaitEndOfFrame && co.m_LastStepFrame == Time.frameCount) continue;
                bool ready;
                switch (co.m_Wait)
                {
                    case WaitNull: ready = phase == WaitNull; break;
                    case WaitSeconds: ready = phase == WaitNull && Time.time + 1E-05f >= co.m_Until; break;
                    case WaitEndOfFrame: ready = phase == WaitEndOfFrame; break;
                    case WaitFixed: ready = phase == WaitFixed; break;
                    case WaitCoroutine: ready = phase == WaitNull && ((Coroutine)co.m_WaitObject).m_Done; break;
                    case WaitAsync: ready = phase == WaitNull && ((AsyncOperation)co.m_WaitObject).isDone; break;
                    default: ready = true; break;
                }
                if (ready) Step(co);
            }
            s_Coroutines.RemoveAll(c => c.m_Done);
        }

        internal static void StopCoroutine(MonoBehaviour mb, Coroutine c) { if (c != null) c.m_Done = true; }
        internal static void StopCoroutine(MonoBehaviour mb, IEnumerator routine)
        {
            foreach (var co in s_Coroutines) if (co.m_Owner == (object)mb && co.m_Routine == routine) co.m_Done = true;
        }
        internal static void StopCoroutineByName(MonoBehaviour mb, string name)
        {
            foreach (var co in s_Coroutines) if (co.m_Owner == (object)mb && co.m_MethodName == name) co.m_Done = true;
        }
        internal static void StopAllCoroutines(MonoBehaviour mb)
        {
            foreach (var co in s_Coroutines) if (co.m_Owner == (object)mb) co.m_Done = true;
        }
        internal static void SetCoroutineName(Coroutine co, string name) { if (co != null) co.m_MethodName = name; }

    }
}
