// Stand-in for DOTween (DG.Tweening): the DOTween static class and the hidden runner that advances tweens each frame.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening
{
    public static class DOTween
    {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static DOTweenComponent runner;

        static DOTween()
        {
            EngineLoop.OnReset += () =>
            {
                KillAll();
                runner = null;
            };
        }

        internal static void Register(Tween t)
        {
            if (t.parent != null || tweens.Contains(t)) return;
            tweens.Add(t);
            EnsureRunner();
        }

        internal static void Unregister(Tween t)
        {
            tweens.Remove(t);
        }

        private static void EnsureRunner()
        {
            if (runner != null) return;
            GameObject go = new GameObject("[DOTween]");
            go.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(go);
            runner = go.AddComponent<DOTweenComponent>();
        }

        internal static void Step()
        {
            if (tweens.Count == 0) return;
            Tween[] snapshot = tweens.ToArray();
            float scaled = Time.deltaTime;
            float unscaled = Time.unscaledDeltaTime;
            for (int i = 0; i < snapshot.Length; i++)
            {
                Tween t = snapshot[i];
                if (t.active) t.Advance(t.isIndependentUpdate ? unscaled : scaled);
            }
            tweens.RemoveAll(t => !t.active);
        }

        internal static void RunnerDestroyed(DOTweenComponent component)
        {
            if (!ReferenceEquals(runner, component)) return;
            runner = null;
            for (int i = 0; i < tweens.Count; i++) tweens[i].active = false;
            tweens.Clear();
        }

        public static TweenerCore<float> To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var t = new TweenerCore<float>(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p, (a, b) => Math.Abs(b - a));
            Register(t);
            return t;
        }

        public static Sequence Sequence()
        {
            var s = new Sequence();
            Register(s);
            return s;
        }

        /// <summary>
        /// DOTween's IsTweening also takes an alsoCheckIfIsPlaying argument; this stub has only the
        /// one-argument form and counts any registered active tween that matches.
        /// </summary>
        public static bool IsTweening(object targetOrId)
        {
            for (int i = 0; i < tweens.Count; i++)
            {
                Tween t = tweens[i];
                if (t.active && t.Matches(targetOrId)) return true;
            }
            return false;
        }

        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            Tween[] snapshot = tweens.ToArray();
            for (int i = 0; i < snapshot.Length; i++)
            {
                Tween t = snapshot[i];
                if (!t.active || !t.Matches(targetOrId)) continue;
                if (complete) t.DoComplete();
                t.DoKill();
                count++;
            }
            tweens.RemoveAll(t => !t.active);
            return count;
        }

        public static int KillAll(bool complete = false)
        {
            Tween[] snapshot = tweens.ToArray();
            int count = 0;
            for (int i = 0; i < snapshot.Length; i++)
            {
                if (!snapshot[i].active) continue;
                if (complete) snapshot[i].DoComplete();
                snapshot[i].DoKill();
                count++;
            }
            tweens.Clear();
            return count;
        }
    }

    public sealed class DOTweenComponent : MonoBehaviour
    {
        private void Update()
        {
            DOTween.Step();
        }

        private void OnDestroy()
        {
            DOTween.RunnerDestroyed(this);
        }
    }
}
