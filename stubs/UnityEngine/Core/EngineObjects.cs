// Stand-in for Unity's object bookkeeping: components, activation, hierarchy, destruction and lookups.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        internal static object Construct(Type t, GameObject go)
        {
            var o = RuntimeHelpers.GetUninitializedObject(t);
            if (o is Component c) c.m_GameObject = go;
            var ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null) ctor.Invoke(o, BindingFlags.DoNotWrapExceptions, null, null, null);
            else if (o is Object uo) uo.m_InstanceID = NextInstanceId();
            if (o is Object && t.Assembly != s_StubAssembly) FillSerializedDefaults(o, 0);
            return o;
        }

        internal static void RegisterGameObject(GameObject go)
        {
            go.m_Scene = SceneManager.CreationScene();
            s_GameObjects.Add(go);
            s_Roots.Add(go.m_Transform);
        }

        internal static void RegisterScriptableObject(ScriptableObject so)
        {
            s_ScriptableObjects.Add(so);
            CallSOCreate(so);
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null) return null;
            if (Object.IsNull(go)) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (typeof(RectTransform).IsAssignableFrom(type) && !(go.m_Transform is RectTransform)) ReplaceWithRectTransform(go);
                return go.m_Transform;
            }
            if (type.IsAbstract || type.IsInterface || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent: cannot add component of type " + type.Name);
                return null;
            }
            if (type.IsDefined(typeof(DisallowMultipleComponent), true) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("Can't add component '" + type.Name + "' because it already exists on '" + go.name + "'");
                return null;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var rt in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
                    if (rt != null && !rt.IsAbstract && go.GetComponent(rt) == null) AddComponent(go, rt);
            var c = (Component)Construct(type, go);
            go.m_Components.Add(c);
            if (c is Behaviour b)
            {
                s_Behaviours.Add(b);
                if (IsLive(b) && go.activeInHierarchy)
                {
                    CallAwake(b);
                    if (b.m_Enabled && !b.m_Destroyed && !b.m_EnableNotified && go.activeInHierarchy) CallEnable(b);
                }
            }
            return c;
        }

        private static void ReplaceWithRectTransform(GameObject go)
        {
            var old = go.m_Transform;
            var rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_LocalPosition = old.m_LocalPosition; rt.m_LocalRotation = old.m_LocalRotation; rt.m_LocalScale = old.m_LocalScale;
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null) old.m_Parent.m_Children[old.m_Parent.m_Children.IndexOf(old)] = rt;
            else { int i = s_Roots.IndexOf(old); if (i >= 0) s_Roots[i] = rt; }
            foreach (var ch in old.m_Children) { ch.m_Parent = rt; rt.m_Children.Add(ch); }
            old.m_Children.Clear();
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
        }

        internal static void SetEnabled(Behaviour b, bool value)
        {
            if (b.m_Enabled == value) return;
            b.m_Enabled = value;
            if (!IsLive(b) || !b.m_Awoken || !b.m_GameObject.activeInHierarchy) return;
            if (value && !b.m_EnableNotified) CallEnable(b);
            else if (!value && b.m_EnableNotified) CallDisable(b);
        }

        private static void CollectSubtree(Transform t, List<GameObject> list)
        {
            list.Add(t.m_GameObject);
            foreach (var c in t.m_Children) CollectSubtree(c, list);
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_ActiveSelf == value) return;
            var list = new List<GameObject>();
            CollectSubtree(go.m_Transform, list);
            var before = new bool[list.Count];
            for (int i = 0; i < list.Count; i++) before[i] = list[i].activeInHierarchy;
            go.m_ActiveSelf = value;
            ApplyActivation(list, before);
        }

        private static void ApplyActivation(List<GameObject> list, bool[] before)
        {
            for (int i = 0; i < list.Count; i++)
            {
                var g = list[i];
                if (g.m_Destroyed || g.m_Scene <= 0) continue;
                bool now = g.activeInHierarchy;
                if (now == before[i]) continue;
                if (now) ActivateObject(g); else DeactivateObject(g);
            }
        }

        private static void ActivateObject(GameObject g)
        {
            foreach (var c in g.m_Components.ToArray())
            {
                if (!g.activeInHierarchy) return;
                if (!(c is Behaviour b) || b.m_Destroyed) continue;
                if (!b.m_Awoken) CallAwake(b);
                if (b.m_Enabled && !b.m_EnableNotified && !b.m_Destroyed && g.activeInHierarchy) CallEnable(b);
            }
        }

        private static void DeactivateObject(GameObject g)
        {
            foreach (var c in g.m_Components.ToArray())
            {
                if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                if (c is Behaviour b && b.m_EnableNotified) CallDisable(b);
            }
        }

        internal static void SetParent(Transform t, Transform p, bool worldPositionStays)
        {
            if (p == (object)t.m_Parent) return;
            if (!ReferenceEquals(p, null) && p.IsChildOf(t)) { Debug.LogError("Cannot set the parent of '" + t.name + "' to its own child."); return; }
            Vector3 wp = t.position, ws = t.lossyScale; Quaternion wr = t.rotation;
            var list = new List<GameObject>();
            CollectSubtree(t, list);
            var before = new bool[list.Count];
            for (int i = 0; i < list.Count; i++) before[i] = list[i].activeInHierarchy;
            if (t.m_Parent != null) t.m_Parent.m_Children.Remove(t); else s_Roots.Remove(t);
            t.m_Parent = p;
            if (p != null) { p.m_Children.Add(t); SetSceneRecursive(t, p.m_GameObject.m_Scene); }
            else s_Roots.Add(t);
            if (worldPositionStays)
            {
                t.position = wp;
                t.rotation = wr;
                // World scale is divided by the parent's lossy scale axis by axis, ignoring
                // rotation, and an axis of zero gives 0. Unity works from the full parent matrix,
                // so a rotated, non-uniformly scaled parent gives a different local scale there.
                if (p == null) t.localScale = ws;
                else { var ps = p.lossyScale; t.localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : 0, ps.y != 0 ? ws.y / ps.y : 0, ps.z != 0 ? ws.z / ps.z : 0); }
            }
            ApplyActivation(list, before);
        }

        internal static void SetSceneRecursive(Transform t, int scene)
        {
            t.m_GameObject.m_Scene = scene;
            foreach (var c in t.m_Children) SetSceneRecursive(c, scene);
        }

        private static List<Transform> SceneRoots(int scene)
        {
            var l = new List<Transform>();
            foreach (var r in s_Roots) if (r.m_GameObject.m_Scene == scene && !r.m_Destroyed) l.Add(r);
            return l;
        }

        internal static int RootSiblingIndex(Transform t) => SceneRoots(t.m_GameObject.m_Scene).IndexOf(t);

        internal static void SetRootSiblingIndex(Transform t, int index)
        {
            var l = SceneRoots(t.m_GameObject.m_Scene);
            l.Remove(t);
            s_Roots.Remove(t);
            index = Mathf.Clamp(index, 0, l.Count);
            if (index < l.Count) s_Roots.Insert(s_Roots.IndexOf(l[index]), t);
            else if (l.Count > 0) s_Roots.Insert(s_Roots.IndexOf(l[l.Count - 1]) + 1, t);
            else s_Roots.Add(t);
        }

        internal static GameObject[] RootsOf(int scene)
        {
            var l = SceneRoots(scene);
            var a = new GameObject[l.Count];
            for (int i = 0; i < a.Length; i++) a[i] = l[i].m_GameObject;
            return a;
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.m_GameObject;
            if (Object.IsNull(go)) return;
            if (go.m_Transform.m_Parent != null) { Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects."); return; }
            if (go.m_Scene <= 0) return;
            SetSceneRecursive(go.m_Transform, SceneManager.DontDestroyHandle);
        }

        internal static void MoveToScene(GameObject go, int scene)
        {
            if (go.m_Transform.m_Parent != null) throw new ArgumentException("Gameobject is not a root in a scene");
            SetSceneRecursive(go.m_Transform, scene);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            s_PendingDestroy.Add(new KeyValuePair<Object, float>(obj, t > 0f ? Time.time + t : float.NegativeInfinity));
        }

        private static void ProcessDestroys()
        {
            for (int guard = 0; guard < 1000 && s_PendingDestroy.Count > 0; guard++)
            {
                var due = new List<Object>();
                for (int i = 0; i < s_PendingDestroy.Count; i++)
                    if (s_PendingDestroy[i].Value <= Time.time) { due.Add(s_PendingDestroy[i].Key); s_PendingDestroy.RemoveAt(i); i--; }
                if (due.Count == 0) break;
                foreach (var o in due) DestroyNow(o);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed || obj.m_DestroyRequested) return;
            s_NeedCompact = true;
            if (obj is GameObject go) { DestroyGameObject(go); return; }
            if (obj is Transform t)
            {
                if (!t.m_GameObject.m_Destroyed) { Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead."); return; }
                t.m_Destroyed = true;
                return;
            }
            if (obj is Component c)
            {
                c.m_DestroyRequested = true;
                if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                if (c is Behaviour b)
                {
                    if (b.m_EnableNotified) CallDisable(b);
                    if (b.m_Awoken) CallDestroy(b);
                }
                c.m_Destroyed = true;
                c.m_GameObject?.m_Components.Remove(c);
                return;
            }
            obj.m_DestroyRequested = true;
            if (obj is ScriptableObject so) { CallSODestroy(so); s_ScriptableObjects.Remove(so); }
            obj.m_Destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            CollectSubtree(go.m_Transform, all);
            foreach (var g in all) g.m_DestroyRequested = true;
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                {
                    if (c is MonoBehaviour mb) StopAllCoroutines(mb);
                    if (c is Behaviour b && b.m_EnableNotified && !b.m_Destroyed) CallDisable(b);
                }
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is Behaviour b && b.m_Awoken && !b.m_Destroyed) CallDestroy(b);
            foreach (var g in all)
            {
                foreach (var c in g.m_Components) { c.m_Destroyed = true; if (c is MonoBehaviour mb) StopAllCoroutines(mb); }
                g.m_Destroyed = true;
            }
            var t = go.m_Transform;
            if (t.m_Parent != null) { if (!t.m_Parent.m_Destroyed) t.m_Parent.m_Children.Remove(t); }
            else s_Roots.Remove(t);
        }

        private static void Compact()
        {
            if (!s_NeedCompact) return;
            s_NeedCompact = false;
            s_GameObjects.RemoveAll(g => g.m_Destroyed);
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_Roots.RemoveAll(r => r.m_Destroyed || r.m_GameObject.m_Destroyed);
        }

        internal static bool IsLiveObject(GameObject g) => !g.m_Destroyed && g.m_Scene > 0;

        internal static Object FindFirst(Type type, bool includeInactive)
        {
            var l = FindAll(type, includeInactive, true);
            return l.Count > 0 ? l[0] : null;
        }

        internal static List<Object> FindAll(Type type, bool includeInactive) => FindAll(type, includeInactive, false);

        private static List<Object> FindAll(Type type, bool includeInactive, bool firstOnly)
        {
            var res = new List<Object>();
            bool goType = type.IsAssignableFrom(typeof(GameObject));
            bool compType = type.IsInterface || typeof(Component).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(Component));
            foreach (var g in s_GameObjects)
            {
                if (!IsLiveObject(g) || (!includeInactive && !g.activeInHierarchy)) continue;
                if (goType) { res.Add(g); if (firstOnly) return res; }
                if (compType)
                    foreach (var c in g.m_Components)
                        if (!c.m_Destroyed && type.IsInstanceOfType(c)) { res.Add(c); if (firstOnly) return res; }
            }
            foreach (var so in s_ScriptableObjects)
                if (!so.m_Destroyed && type.IsInstanceOfType(so)) { res.Add(so); if (firstOnly) return res; }
            return res;
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                var trimmed = name.TrimStart('/');
                int i = trimmed.IndexOf('/');
                string first = i < 0 ? trimmed : trimmed.Substring(0, i), rest = i < 0 ? "" : trimmed.Substring(i + 1);
                foreach (var r in s_Roots)
                {
                    if (r.m_Destroyed || r.m_GameObject.m_Scene <= 0 || r.name != first) continue;
                    var f = rest.Length == 0 ? r : r.Find(rest);
                    if (f != null && f.m_GameObject.activeInHierarchy) return f.m_GameObject;
                }
                return null;
            }
            foreach (var g in s_GameObjects) if (IsLiveObject(g) && g.name == name && g.activeInHierarchy) return g;
            return null;
        }

        internal static List<GameObject> FindWithTag(string tag)
        {
            var l = new List<GameObject>();
            foreach (var g in s_GameObjects) if (IsLiveObject(g) && g.CompareTag(tag) && g.activeInHierarchy) l.Add(g);
            return l;
        }
    }
}
