// Stand-in for UnityEngine.SceneManagement: scenes without content that own their objects.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Tracks scenes as records holding a handle, name, build index and loaded flag. Loads and
    /// unloads are queued and applied only in ProcessPending. A Single load first unloads every
    /// scene, then runs any builder registered in EngineLoop.SceneBuilders for that name, with
    /// CreationScene pointing at the new scene while the builder runs. Unloaded records stay
    /// reachable by handle, so a Scene value still reports its name after unloading.
    /// </summary>
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        public int handle;
        public string name;
        public int buildIndex;
        public bool isLoaded;
    }

    public struct Scene : IEquatable<Scene>
    {
        private readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }
        public int handle => m_Handle;
        private SceneData Data => SceneManager.GetData(m_Handle);
        public string name { get { var d = Data; return d != null ? d.name : null; } set { var d = Data; if (d != null) d.name = value; } }
        /// <summary>
        /// Scenes have no asset file here, so this is always a made-up
        /// Assets/Scenes/&lt;name&gt;.unity path rather than a real asset path as in Unity; a dead
        /// handle gives an empty string.
        /// </summary>
        public string path { get { var d = Data; return d != null ? "Assets/Scenes/" + d.name + ".unity" : ""; } }
        public int buildIndex { get { var d = Data; return d != null ? d.buildIndex : -1; } }
        public bool isLoaded { get { var d = Data; return d != null && d.isLoaded; } }
        public bool IsValid() { var d = Data; return d != null && d.isLoaded; }
        public GameObject[] GetRootGameObjects() => IsValid() ? EngineLoop.RootsOf(m_Handle) : new GameObject[0];
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(GetRootGameObjects()); }
        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene o) => m_Handle == o.m_Handle;
        public override bool Equals(object o) => o is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
    }

    public static class SceneManager
    {
        private sealed class Pending { public bool load; public string name; public LoadSceneMode mode; public SceneData unload; public AsyncOperation op; }

        private static readonly List<SceneData> s_Scenes = new List<SceneData>();
        private static readonly List<Pending> s_Pending = new List<Pending>();
        private static readonly Dictionary<int, SceneData> s_Unloaded = new Dictionary<int, SceneData>();
        private static SceneData s_DontDestroy, s_Active;
        private static int s_NextHandle;
        internal static int s_CreationTarget;
        internal static int DontDestroyHandle => s_DontDestroy.handle;

        static SceneManager() { if (s_DontDestroy == null) ResetScenes("Main"); }

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => s_Scenes.Count;

        internal static void ResetScenes(string first)
        {
            sceneLoaded = null; sceneUnloaded = null; activeSceneChanged = null;
            s_Scenes.Clear(); s_Pending.Clear(); s_Unloaded.Clear(); s_CreationTarget = 0;
            s_DontDestroy = new SceneData { handle = ++s_NextHandle, name = "DontDestroyOnLoad", buildIndex = -1, isLoaded = true };
            s_Active = NewScene(first);
        }

        private static SceneData NewScene(string name)
        {
            int bi = EngineLoop.BuildScenes.IndexOf(name);
            // Unity refuses to load a scene that is not in the build settings, but here an unknown
            // name is appended to the build list and loaded as an empty scene unless a builder
            // exists for it.
            if (bi < 0) { EngineLoop.BuildScenes.Add(name); bi = EngineLoop.BuildScenes.Count - 1; }
            var d = new SceneData { handle = ++s_NextHandle, name = name, buildIndex = bi, isLoaded = true };
            s_Scenes.Add(d);
            return d;
        }

        internal static SceneData GetData(int handle)
        {
            if (s_DontDestroy != null && s_DontDestroy.handle == handle) return s_DontDestroy;
            foreach (var s in s_Scenes) if (s.handle == handle) return s;
            return s_Unloaded.TryGetValue(handle, out var u) ? u : null;
        }

        internal static int CreationScene()
        {
            if (s_CreationTarget != 0) return s_CreationTarget;
            return s_Active != null ? s_Active.handle : -1;
        }

        public static Scene GetActiveScene() => new Scene(s_Active != null ? s_Active.handle : 0);
        public static bool SetActiveScene(Scene scene)
        {
            var d = GetData(scene.handle);
            if (d == null || !d.isLoaded || d == s_DontDestroy) throw new ArgumentException("SceneManager.SetActiveScene failed; scene is not loaded and therefore cannot be set active");
            if (d == s_Active) return true;
            var old = GetActiveScene();
            s_Active = d;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= s_Scenes.Count) throw new ArgumentException("Index out of range");
            return new Scene(s_Scenes[index].handle);
        }
        public static Scene GetSceneByName(string name)
        {
            foreach (var s in s_Scenes) if (s.name == name || s.name == System.IO.Path.GetFileNameWithoutExtension(name ?? "")) return new Scene(s.handle);
            return new Scene(0);
        }
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            foreach (var s in s_Scenes) if (s.buildIndex == buildIndex) return new Scene(s.handle);
            return new Scene(0);
        }

        private static string NameOf(int buildIndex)
        {
            if (buildIndex < 0 || buildIndex >= EngineLoop.BuildScenes.Count) throw new ArgumentException("Scene with build index " + buildIndex + " couldn't be loaded because it is not in the build settings");
            return EngineLoop.BuildScenes[buildIndex];
        }
        private static string Clean(string name) => System.IO.Path.GetFileNameWithoutExtension(name ?? "");

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => s_Pending.Add(new Pending { load = true, name = Clean(sceneName), mode = mode });
        public static void LoadScene(int sceneBuildIndex) => LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) => LoadScene(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            s_Pending.Add(new Pending { load = true, name = Clean(sceneName), mode = mode, op = op });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) => LoadSceneAsync(NameOf(sceneBuildIndex), mode);

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            var d = GetData(scene.handle);
            if (d == null || !d.isLoaded || d == s_DontDestroy) throw new ArgumentException("Scene to unload is invalid");
            int loaded = 0;
            foreach (var s in s_Scenes) if (s.isLoaded) loaded++;
            if (loaded <= 1) { Debug.LogWarning("Unloading the last loaded scene " + d.name + " is not supported"); return null; }
            var op = new AsyncOperation();
            s_Pending.Add(new Pending { load = false, unload = d, op = op });
            return op;
        }

        internal static void ProcessPending()
        {
            while (s_Pending.Count > 0)
            {
                var p = s_Pending[0];
                if (p.load && p.op != null && !p.op.allowSceneActivation)
                {
                    foreach (var q in s_Pending) if (q.load && q.op != null) q.op.m_Progress = 0.9f;
                    return;
                }
                s_Pending.RemoveAt(0);
                if (p.load) DoLoad(p.name, p.mode);
                else if (p.unload.isLoaded) DoUnload(p.unload);
                p.op?.Complete();
            }
        }

        private static void DoLoad(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single) foreach (var s in s_Scenes.ToArray()) DoUnload(s);
            var d = NewScene(name);
            var scene = new Scene(d.handle);
            if (mode == LoadSceneMode.Single || s_Active == null || !s_Active.isLoaded)
            {
                var old = GetActiveScene();
                s_Active = d;
                activeSceneChanged?.Invoke(old, scene);
            }
            if (mode == LoadSceneMode.Single) Time.s_LevelLoadTime = Time.s_Time;
            if (EngineLoop.SceneBuilders.TryGetValue(name, out var builder) && builder != null)
            {
                int prev = s_CreationTarget;
                s_CreationTarget = d.handle;
                try { builder(scene); }
                catch (Exception e) { EngineLoop.ReportException(e); }
                finally { s_CreationTarget = prev; }
            }
            try { sceneLoaded?.Invoke(scene, mode); } catch (Exception e) { EngineLoop.ReportException(e); }
        }

        private static void DoUnload(SceneData d)
        {
            foreach (var g in EngineLoop.RootsOf(d.handle)) EngineLoop.DestroyNow(g);
            d.isLoaded = false;
            s_Scenes.Remove(d);
            s_Unloaded[d.handle] = d;
            if (s_Active == d) s_Active = s_Scenes.Count > 0 ? s_Scenes[0] : null;
            try { sceneUnloaded?.Invoke(new Scene(d.handle)); } catch (Exception e) { EngineLoop.ReportException(e); }
        }
    }
}
