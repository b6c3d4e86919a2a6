// Stand-in for UnityEngine.JsonUtility: System.Text.Json over public and [SerializeField] fields, Unity's rules.
#pragma warning disable SYSLIB0050
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Only ToJson and FromJson are offered; Unity's JsonUtility also has FromJsonOverwrite, which
    /// fills an existing object from JSON, and this stub has no such method.
    /// </summary>
    public static class JsonUtility
    {
        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var t = obj.GetType();
            if (t.IsPrimitive || obj is string || t.IsEnum || t.IsArray || obj is IList) return "{}";
            using (var ms = new MemoryStream())
            {
                using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    WriteObject(w, obj, 0);
                return Encoding.UTF8.GetString(ms.ToArray());
            }
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(MonoBehaviour).IsAssignableFrom(type) || typeof(ScriptableObject).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            object o = type.IsValueType ? Activator.CreateInstance(type) : EngineLoop.Construct(type, null);
            using (var doc = Parse(json)) o = ReadObject(doc.RootElement, o, type, 0);
            return o;
        }

        private static JsonDocument Parse(string json)
        {
            try { return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
            catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message, e); }
        }

        private static FieldInfo[] Fields(Type type)
        {
            if (s_Fields.TryGetValue(type, out var arr)) return arr;
            var chain = new List<Type>();
            for (var k = type; k != null && k != typeof(object) && k != typeof(ValueType) && k != typeof(Object) && k != typeof(Component) && k != typeof(Behaviour) && k != typeof(MonoBehaviour) && k != typeof(ScriptableObject); k = k.BaseType) chain.Insert(0, k);
            var l = new List<FieldInfo>();
            foreach (var k in chain)
                foreach (var f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly) continue;
                    if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                    if (!Serializable(f.FieldType, 0)) continue;
                    l.Add(f);
                }
            arr = l.ToArray();
            s_Fields[type] = arr;
            return arr;
        }

        private static bool Serializable(Type t, int depth)
        {
            if (depth > 1) return false;
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return t.GetArrayRank() == 1 && Serializable(t.GetElementType(), depth + 1);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0], depth + 1);
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsGenericType && typeof(IDictionary).IsAssignableFrom(t)) return false;
            return (t.Attributes & TypeAttributes.Serializable) != 0 || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
        {
            w.WriteStartObject();
            foreach (var f in Fields(obj.GetType()))
            {
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter w, object v, Type t, int depth)
        {
            if (typeof(Object).IsAssignableFrom(t)) { w.WriteStartObject(); w.WriteNumber("instanceID", v is Object o && o ? o.GetInstanceID() : 0); w.WriteEndObject(); return; }
            if (t == typeof(string)) { w.WriteStringValue((string)v ?? ""); return; }
            if (t.IsEnum) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (t == typeof(bool)) { w.WriteBooleanValue((bool)v); return; }
            if (t == typeof(float) || t == typeof(double))
            {
                double d = Convert.ToDouble(v);
                if (double.IsNaN(d) || double.IsInfinity(d)) d = 0;
                if (t == typeof(float)) w.WriteNumberValue((float)d); else w.WriteNumberValue(d);
                return;
            }
            if (t == typeof(ulong)) { w.WriteNumberValue((ulong)v); return; }
            if (t == typeof(char)) { w.WriteNumberValue((char)v); return; }
            if (t.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(v)); return; }
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                w.WriteStartArray();
                if (v != null) foreach (var e in (IEnumerable)v) WriteValue(w, e, et, depth + 1);
                w.WriteEndArray();
                return;
            }
            if (v == null)
            {
                if (depth > 7) { w.WriteStartObject(); w.WriteEndObject(); return; }
                try { v = t.IsValueType ? Activator.CreateInstance(t) : EngineLoop.Construct(t, null); } catch (Exception) { w.WriteStartObject(); w.WriteEndObject(); return; }
            }
            if (depth > 10) { w.WriteStartObject(); w.WriteEndObject(); return; }
            WriteObject(w, v, depth);
        }

        private static object ReadObject(JsonElement e, object target, Type type, int depth)
        {
            if (e.ValueKind != JsonValueKind.Object) return target;
            if (target == null) target = type.IsValueType ? Activator.CreateInstance(type) : EngineLoop.Construct(type, null);
            foreach (var f in Fields(type))
            {
                if (!e.TryGetProperty(f.Name, out var pe)) continue;
                var cur = f.GetValue(target);
                var nv = ReadValue(pe, f.FieldType, cur, depth + 1, out bool ok);
                if (ok) f.SetValue(target, nv);
            }
            return target;
        }

        private static object ReadValue(JsonElement e, Type t, object current, int depth, out bool ok)
        {
            ok = true;
            try
            {
                if (typeof(Object).IsAssignableFrom(t)) { ok = false; return null; }
                if (t == typeof(string)) { if (e.ValueKind == JsonValueKind.String) return e.GetString(); if (e.ValueKind == JsonValueKind.Null) return null; return e.GetRawText(); }
                if (t == typeof(bool)) { if (e.ValueKind == JsonValueKind.True) return true; if (e.ValueKind == JsonValueKind.False) return false; ok = false; return null; }
                if (t.IsEnum)
                {
                    if (e.ValueKind == JsonValueKind.Number) return Enum.ToObject(t, e.GetInt64());
                    if (e.ValueKind == JsonValueKind.String && Enum.TryParse(t, e.GetString(), out var ev)) return ev;
                    ok = false; return null;
                }
                if (t.IsPrimitive)
                {
                    if (e.ValueKind != JsonValueKind.Number) { ok = false; return null; }
                    if (t == typeof(float)) return e.GetSingle();
                    if (t == typeof(double)) return e.GetDouble();
                    if (t == typeof(ulong)) return e.GetUInt64();
                    if (t == typeof(char)) return (char)e.GetInt32();
                    return Convert.ChangeType(e.TryGetInt64(out var iv) ? iv : (long)Math.Round(e.GetDouble()), t);
                }
                if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
                {
                    if (e.ValueKind != JsonValueKind.Array) { ok = false; return null; }
                    var et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                    var items = new List<object>();
                    foreach (var it in e.EnumerateArray()) { var x = ReadValue(it, et, null, depth + 1, out bool iok); items.Add(iok ? x : (et.IsValueType ? Activator.CreateInstance(et) : null)); }
                    if (t.IsArray) { var a = Array.CreateInstance(et, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
                    var l = (IList)Activator.CreateInstance(t);
                    foreach (var x in items) l.Add(x);
                    return l;
                }
                if (e.ValueKind != JsonValueKind.Object || depth > 10) { ok = false; return null; }
                return ReadObject(e, current, t, depth);
            }
            catch (Exception) { ok = false; return null; }
        }
    }
}
