// Stand-in for Unity's Instantiate: copies a hierarchy and its components' serialized fields, remapping inner references.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class EngineLoop
    {
        private static readonly Assembly s_StubAssembly = typeof(EngineLoop).Assembly;
        private static readonly Dictionary<Type, FieldInfo[]> s_CopyFields = new Dictionary<Type, FieldInfo[]>();

        internal static Object CloneObject(Object original, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneGameObject(go, parent, worldSpace, pos, rot);
            if (original is Component comp)
            {
                var cg = CloneGameObject(comp.m_GameObject, parent, worldSpace, pos, rot);
                int idx = comp.m_GameObject.m_Components.IndexOf(comp);
                return idx >= 0 && idx < cg.m_Components.Count ? cg.m_Components[idx] : cg.GetComponent(comp.GetType());
            }
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Construct(so.GetType(), null);
                CopyFields(so, copy, new Dictionary<Object, Object>(), 0);
                copy.name = so.name + "(Clone)";
                RegisterScriptableObject(copy);
                return copy;
            }
            var clone = original.CloneAsset();
            clone.m_InstanceID = NextInstanceId();
            clone.m_Destroyed = clone.m_DestroyRequested = false;
            clone.name = original.name + "(Clone)";
            return clone;
        }

        private static GameObject CloneGameObject(GameObject src, Transform parent, bool worldSpace, Vector3? pos, Quaternion? rot)
        {
            var map = new Dictionary<Object, Object>();
            var pairs = new List<KeyValuePair<Component, Component>>();
            int scene = parent != null ? parent.m_GameObject.m_Scene : SceneManager.CreationScene();
            var root = CloneTree(src, null, scene, map, pairs);
            foreach (var p in pairs) CopyFields(p.Key, p.Value, map, 0);
            var rt = root.m_Transform;
            if (parent != null)
            {
                s_Roots.Remove(rt);
                rt.m_Parent = parent;
                parent.m_Children.Add(rt);
                if (worldSpace && !pos.HasValue)
                {
                    rt.position = src.m_Transform.position;
                    rt.rotation = src.m_Transform.rotation;
                    var ws = src.m_Transform.lossyScale; var ps = parent.lossyScale;
                    rt.localScale = new Vector3(ps.x != 0 ? ws.x / ps.x : 0, ps.y != 0 ? ws.y / ps.y : 0, ps.z != 0 ? ws.z / ps.z : 0);
                }
            }
            if (pos.HasValue) rt.position = pos.Value;
            if (rot.HasValue) rt.rotation = rot.Value;
            root.name = src.name + "(Clone)";
            if (scene > 0)
            {
                var all = new List<GameObject>();
                CollectSubtree(rt, all);
                foreach (var g in all) if (!g.m_Destroyed && g.activeInHierarchy) ActivateObject(g);
            }
            return root;
        }

        private static GameObject CloneTree(GameObject src, Transform parent, int scene, Dictionary<Object, Object> map, List<KeyValuePair<Component, Component>> pairs)
        {
            var st = src.m_Transform;
            GameObject g;
            int previousTarget = SceneManager.s_CreationTarget;
            SceneManager.s_CreationTarget = scene;
            try { g = st is RectTransform ? new GameObject(src.name, typeof(RectTransform)) : new GameObject(src.name); }
            finally { SceneManager.s_CreationTarget = previousTarget; }
            var t = g.m_Transform;
            if (parent != null)
            {
                s_Roots.Remove(t);
                t.m_Parent = parent;
                parent.m_Children.Add(t);
            }
            g.m_ActiveSelf = src.m_ActiveSelf;
            g.tag = src.tag;
            g.layer = src.layer;
            g.isStatic = src.isStatic;
            g.hideFlags = src.hideFlags;
            map[src] = g;
            map[st] = t;
            if (st is RectTransform) CopyDeclared(st, t, typeof(RectTransform));
            t.m_LocalPosition = st.m_LocalPosition; t.m_LocalRotation = st.m_LocalRotation; t.m_LocalScale = st.m_LocalScale;
            foreach (var c in src.m_Components)
            {
                if (c is Transform || c.m_Destroyed) continue;
                var nc = (Component)Construct(c.GetType(), g);
                g.m_Components.Add(nc);
                if (nc is Behaviour nb) { nb.m_Enabled = ((Behaviour)c).m_Enabled; s_Behaviours.Add(nb); }
                map[c] = nc;
                pairs.Add(new KeyValuePair<Component, Component>(c, nc));
            }
            foreach (var ch in st.m_Children)
                if (!ch.m_GameObject.m_Destroyed) CloneTree(ch.m_GameObject, t, scene, map, pairs);
            return g;
        }

        private static void CopyDeclared(object src, object dst, Type declaring)
        {
            foreach (var f in declaring.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                f.SetValue(dst, f.GetValue(src));
        }

        private static bool IsCoreBase(Type t) => t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(ScriptableObject) || t == typeof(object) || t == typeof(ValueType);

        private static FieldInfo[] CopyableFields(Type type)
        {
            if (s_CopyFields.TryGetValue(type, out var arr)) return arr;
            var l = new List<FieldInfo>();
            for (var k = type; k != null && !IsCoreBase(k); k = k.BaseType)
            {
                bool native = k.Assembly == s_StubAssembly;
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    if (!native)
                    {
                        if (f.IsInitOnly) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        if (!IsSerializableType(f.FieldType, 0)) continue;
                    }
                    l.Add(f);
                }
            }
            arr = l.ToArray();
            s_CopyFields[type] = arr;
            return arr;
        }

        // Unity's serializer never leaves a serialized string, array, List or [Serializable] class null.
        private static void FillSerializedDefaults(object o, int depth)
        {
            foreach (var f in CopyableFields(o.GetType()))
            {
                if (f.GetValue(o) != null) continue;
                var t = f.FieldType;
                if (t == typeof(string)) f.SetValue(o, "");
                else if (t.IsArray) f.SetValue(o, Array.CreateInstance(t.GetElementType(), 0));
                else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(o, Activator.CreateInstance(t));
                else if (depth < 7 && !t.IsValueType && !typeof(Object).IsAssignableFrom(t) && (t.Attributes & TypeAttributes.Serializable) != 0
                    && t.GetConstructor(Type.EmptyTypes) != null)
                {
                    var v = Activator.CreateInstance(t);
                    FillSerializedDefaults(v, depth + 1);
                    f.SetValue(o, v);
                }
            }
        }

        private static bool IsSerializableType(Type t, int depth)
        {
            if (depth > 2) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            // Unity does not serialize jagged arrays or lists of lists, but this stub accepts them
            // up to the depth limit: int[][] passes, with the outer array at depth 0, the inner
            // array at 1 and int at 2.
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], depth + 1);
            if (t.Assembly == s_StubAssembly && t.IsValueType) return true;
            if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth)
        {
            foreach (var f in CopyableFields(src.GetType()))
                f.SetValue(dst, CopyValue(f.GetValue(src), map, depth, src.GetType().Assembly == s_StubAssembly));
        }

        private static object CopyValue(object v, Dictionary<Object, Object> map, int depth, bool native)
        {
            if (v == null) return null;
            if (v is Object uo) return map.TryGetValue(uo, out var m) ? m : uo;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || v is string) return v;
            if (depth > 10) return null;
            if (v is Array a)
            {
                var na = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1, native), i);
                return na;
            }
            if (v is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                foreach (var e in list) nl.Add(CopyValue(e, map, depth + 1, native));
                return nl;
            }
            if (v is IDictionary dict)
            {
                if (!native) return null;
                var nd = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry e in dict) nd[e.Key] = CopyValue(e.Value, map, depth + 1, native);
                return nd;
            }
            if (t.IsValueType)
            {
                if (t.Assembly == s_StubAssembly || t.IsPrimitive) return v;
                object boxed = v;
                CopyFields(v, boxed, map, depth + 1);
                return boxed;
            }
            if ((t.Attributes & TypeAttributes.Serializable) != 0 || t.Assembly == s_StubAssembly && !(v is Delegate))
            {
                if (v is Delegate) return null;
                object n;
                try { n = Construct(t, null); } catch { return v; }
                CopyFields(v, n, map, depth + 1);
                return n;
            }
            return native ? v : null;
        }
    }
}
