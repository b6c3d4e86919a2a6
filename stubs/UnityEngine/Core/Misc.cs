// Stand-in for UnityEngine.Random, LayerMask and AnimationCurve/Keyframe.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Random
    {
        private static ulong s_State = (ulong)DateTime.Now.Ticks | 1UL;

        private static uint Next()
        {
            s_State ^= s_State << 13; s_State ^= s_State >> 7; s_State ^= s_State << 17;
            return (uint)(s_State >> 16);
        }
        public static float value => (Next() & 0xFFFFFF) / 16777215f;
        public static float Range(float minInclusive, float maxInclusive) => minInclusive + (maxInclusive - minInclusive) * value;
        public static int Range(int minInclusive, int maxExclusive)
        {
            if (maxExclusive <= minInclusive) return minInclusive;
            return minInclusive + (int)(Next() % (uint)(maxExclusive - minInclusive));
        }
    }

    [Serializable]
    public struct LayerMask
    {
        private int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent, inWeight, outWeight;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; inWeight = outWeight = 1f / 3f; }
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] m_Keys;
        public AnimationCurve() { m_Keys = new Keyframe[0]; }
        public AnimationCurve(params Keyframe[] keys) { m_Keys = keys == null ? new Keyframe[0] : (Keyframe[])keys.Clone(); Sort(); }
        public Keyframe[] keys { get => (Keyframe[])m_Keys.Clone(); set { m_Keys = value == null ? new Keyframe[0] : (Keyframe[])value.Clone(); Sort(); } }
        public int length => m_Keys.Length;
        public Keyframe this[int index] => m_Keys[index];
        private void Sort() => Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time));
        public int AddKey(float time, float value) => AddKey(new Keyframe(time, value));
        /// <summary>
        /// Unlike Unity, which returns -1 and adds nothing when a key already sits at the same
        /// time, this stub always adds the key, so two keys can share one time; the returned index
        /// is the key's position after the re-sort.
        /// </summary>
        public int AddKey(Keyframe key)
        {
            var l = new List<Keyframe>(m_Keys); l.Add(key); m_Keys = l.ToArray(); Sort();
            return Array.IndexOf(m_Keys, key);
        }
        public void RemoveKey(int index) { var l = new List<Keyframe>(m_Keys); l.RemoveAt(index); m_Keys = l.ToArray(); }
        public float Evaluate(float time)
        {
            var k = m_Keys;
            if (k.Length == 0) return 0f;
            if (k.Length == 1) return k[0].value;
            float start = k[0].time, end = k[k.Length - 1].time;
            if (time <= start) return k[0].value;
            if (time >= end) return k[k.Length - 1].value;
            for (int i = 0; i < k.Length - 1; i++)
            {
                var a = k[i]; var b = k[i + 1];
                if (time < a.time || time > b.time) continue;
                float dt = b.time - a.time;
                if (dt <= 0f) return b.value;
                if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
                float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
                float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
                return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * m0 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * m1;
            }
            return k[k.Length - 1].value;
        }
        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }
    }
}
