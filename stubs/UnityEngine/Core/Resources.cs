// Stand-in for UnityEngine.Resources: text/byte files from a Resources folder, an in-memory registry for prefabs, blank art placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Serves Load and LoadAll from an in-memory registry first, then from files under the
    /// Resources roots, which are read into TextAssets and cached per path. For art and audio
    /// types, a missing path yields a cached blank object.
    /// </summary>
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Registry = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        private static readonly HashSet<Type> s_PlaceholderTypes = new HashSet<Type> { typeof(Sprite), typeof(Texture), typeof(Texture2D), typeof(AudioClip), typeof(Material), typeof(Shader), typeof(Font) };
        private static readonly string[] s_TextExt = { ".txt", ".json", ".bytes", ".csv", ".xml", ".tsv", ".html", ".htm", ".yaml", ".fnt", ".md" };

        /// <summary>
        /// Unity's Resources has no Register; here it is how objects become loadable, and a
        /// GameObject already in a scene is first passed to EngineLoop.MakePrefab.
        /// </summary>
        public static void Register(string path, Object asset)
        {
            path = Norm(path);
            if (asset is GameObject go && go.m_Scene > 0) EngineLoop.MakePrefab(go);
            if (asset != null && string.IsNullOrEmpty(asset.name)) asset.name = LastPart(path);
            s_Registry[path] = asset;
        }
        internal static void ResetRegistry() { s_Registry.Clear(); s_Cache.Clear(); }

        public static IEnumerable<string> Roots
        {
            get
            {
                var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
                if (!string.IsNullOrEmpty(env)) foreach (var p in env.Split(Path.PathSeparator)) if (p.Length > 0) yield return p;
                yield return Path.Combine(AppContext.BaseDirectory, "Resources");
            }
        }

        private static string Norm(string path) => (path ?? "").Replace('\\', '/').Trim().Trim('/');
        private static string LastPart(string path) { int i = path.LastIndexOf('/'); return i < 0 ? path : path.Substring(i + 1); }

        private static string FindFile(string path)
        {
            foreach (var root in Roots)
            {
                var full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
                var dir = Path.GetDirectoryName(full);
                if (!Directory.Exists(dir)) continue;
                foreach (var ext in s_TextExt) if (File.Exists(full + ext)) return full + ext;
                var name = Path.GetFileName(full);
                foreach (var f in Directory.GetFiles(dir, name + ".*"))
                    if (!f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase) && Path.GetFileNameWithoutExtension(f).Equals(name, StringComparison.OrdinalIgnoreCase)) return f;
            }
            return null;
        }

        private static TextAsset LoadText(string path)
        {
            if (s_Cache.TryGetValue("text:" + path, out var c) && c) return (TextAsset)c;
            var f = FindFile(path);
            if (f == null) return null;
            var ta = new TextAsset(File.ReadAllBytes(f)) { name = Path.GetFileNameWithoutExtension(f) };
            s_Cache["text:" + path] = ta;
            return ta;
        }

        private static bool IsPlaceholder(Type type) { foreach (var t in s_PlaceholderTypes) if (type == t || type.IsAssignableFrom(t) && type != typeof(Object)) return true; return false; }
        private static Type PlaceholderFor(Type type) { if (s_PlaceholderTypes.Contains(type)) return type; foreach (var t in s_PlaceholderTypes) if (type.IsAssignableFrom(t)) return t; return null; }

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance)
        {
            path = Norm(path);
            var type = systemTypeInstance ?? typeof(Object);
            if (s_Registry.TryGetValue(path, out var reg) && reg && type.IsInstanceOfType(reg)) return reg;
            if (type.IsAssignableFrom(typeof(TextAsset)))
            {
                var ta = LoadText(path);
                if (ta != null) return ta;
            }
            // Unity returns null for a path with no asset, but here a sprite, texture, clip,
            // material, shader or font request gets a new blank object named after the path's last
            // part.
            if (type != typeof(Object) && IsPlaceholder(type))
            {
                var key = type.FullName + ":" + path;
                if (s_Cache.TryGetValue(key, out var c) && c) return c;
                var o = (Object)EngineLoop.Construct(PlaceholderFor(type), null);
                o.name = LastPart(path);
                s_Cache[key] = o;
                return o;
            }
            return null;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var all = LoadAll(path, typeof(T));
            var r = new T[all.Length];
            for (int i = 0; i < r.Length; i++) r[i] = (T)all[i];
            return r;
        }
        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            path = Norm(path);
            var prefix = path.Length == 0 ? "" : path + "/";
            var res = new List<Object>();
            var keys = new List<string>(s_Registry.Keys);
            keys.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (var k in keys)
            {
                var o = s_Registry[k];
                if ((k.Equals(path, StringComparison.OrdinalIgnoreCase) || k.StartsWith(prefix, StringComparison.OrdinalIgnoreCase)) && o && systemTypeInstance.IsInstanceOfType(o)) res.Add(o);
            }
            if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)))
            {
                var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (var root in Roots)
                {
                    var dir = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
                    if (!Directory.Exists(dir)) continue;
                    var files = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);
                    Array.Sort(files, StringComparer.Ordinal);
                    foreach (var f in files)
                    {
                        if (f.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
                        var rel = Path.GetRelativePath(root, f).Replace('\\', '/');
                        rel = rel.Substring(0, rel.Length - Path.GetExtension(rel).Length);
                        if (!seen.Add(rel) || s_Registry.ContainsKey(rel)) continue;
                        var ta = LoadText(rel);
                        if (ta != null) res.Add(ta);
                    }
                }
            }
            return res.ToArray();
        }

        /// <summary>
        /// Completes at once without releasing anything, whereas Unity unloads unreferenced assets
        /// asynchronously.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }
}
