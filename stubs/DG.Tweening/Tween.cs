// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence, advanced by the stand-in engine's time.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal object id;
        internal object target;
        internal float delay;
        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal AnimationCurve easeCurve;
        internal bool isSpeedBased;
        internal bool isIndependentUpdate;
        internal TweenCallback onStart, onUpdate, onComplete;
        internal Sequence parent;

        internal bool isComplete;
        internal bool startupDone;
        internal bool onStartFired;
        internal float elapsedDelay;
        internal float position;
        internal int completedLoops;
        internal float fed;

        public bool active { get; internal set; } = true;

        internal abstract void Startup();
        internal abstract void ApplyAt(float loopPosition, int loopIndex);
        internal virtual void Rewind() { }

        internal float FullDuration()
        {
            return delay + duration * (loops < 0 ? 1 : loops);
        }

        internal float EasedProgress(float t)
        {
            if (easeCurve != null) return easeCurve.Evaluate(t);
            return EaseMath.Evaluate(easeType, t);
        }

        internal bool TargetIsGone()
        {
            UnityEngine.Object o = target as UnityEngine.Object;
            return !ReferenceEquals(o, null) && o == null;
        }

        internal bool Matches(object idOrTarget)
        {
            if (idOrTarget == null) return false;
            return Equals(idOrTarget, id) || (target != null && ReferenceEquals(idOrTarget, target));
        }

        internal void Advance(float dt)
        {
            if (!active || isComplete) return;
            if (TargetIsGone()) { DoKill(); return; }
            fed += dt;

            if (elapsedDelay < delay)
            {
                elapsedDelay += dt;
                if (elapsedDelay < delay) return;
                dt = elapsedDelay - delay;
                elapsedDelay = delay;
            }

            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (!onStartFired)
            {
                onStartFired = true;
                if (onStart != null) onStart();
                if (!active) return;
            }

            float remaining = position + dt;
            while (active)
            {
                int loopIndex = completedLoops;
                if (remaining < duration)
                {
                    position = remaining;
                    ApplyAt(position, loopIndex);
                    if (onUpdate != null) onUpdate();
                    return;
                }

                ApplyAt(duration, loopIndex);
                remaining -= duration;
                completedLoops++;
                if (loops >= 0 && completedLoops >= loops)
                {
                    position = duration;
                    isComplete = true;
                    if (onUpdate != null) onUpdate();
                    if (onComplete != null) onComplete();
                    if (parent == null) DoKill();
                    return;
                }
                if (duration <= 0f)
                {
                    position = 0f;
                    if (onUpdate != null) onUpdate();
                    return;
                }
                BeginLoop(completedLoops);
            }
        }

        internal virtual void BeginLoop(int loopIndex) { }

        internal void DoComplete()
        {
            if (!active || isComplete) return;
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (loops < 0)
            {
                return;
            }
            position = duration;
            completedLoops = loops;
            ApplyAt(duration, loops - 1);
            isComplete = true;
            if (onComplete != null) onComplete();
        }

        internal virtual void DoKill()
        {
            active = false;
        }

        internal void DoRestart(bool includeDelay, float changeDelayTo)
        {
            if (!active) return;
            if (changeDelayTo >= 0f) delay = changeDelayTo;
            if (startupDone) Rewind();
            position = 0f;
            completedLoops = 0;
            isComplete = false;
            onStartFired = false;
            fed = 0f;
            elapsedDelay = includeDelay ? 0f : delay;
            DOTween.Register(this);
        }
    }

    /// <summary>
    /// Tweener adds nothing to Tween here, while DOTween's Tweener carries methods such as
    /// ChangeStartValue and ChangeEndValue.
    /// </summary>
    public abstract class Tweener : Tween
    {
    }

    public sealed class Sequence : Tween
    {
        private struct Item
        {
            public float Time;
            public Tween Tween;
            public TweenCallback Callback;
        }

        private readonly List<Item> items = new List<Item>();
        private readonly List<bool> firedCallbacks = new List<bool>();
        private float lastAppendTime;

        internal Sequence()
        {
            easeType = Ease.Linear;
        }

        internal void Add(float time, Tween tween)
        {
            DOTween.Unregister(tween);
            tween.parent = this;
            items.Add(new Item { Time = time, Tween = tween });
            firedCallbacks.Add(false);
            duration = Math.Max(duration, time + tween.FullDuration());
        }

        internal void AddAppend(Tween tween)
        {
            lastAppendTime = duration;
            Add(duration, tween);
        }

        internal void AddJoin(Tween tween)
        {
            Add(lastAppendTime, tween);
        }

        internal void AddInterval(float interval)
        {
            lastAppendTime = duration;
            duration += interval;
        }

        internal void AddCallback(TweenCallback callback)
        {
            items.Add(new Item { Time = duration, Callback = callback });
            firedCallbacks.Add(false);
        }

        internal override void Startup()
        {
        }

        internal override void ApplyAt(float loopPosition, int loopIndex)
        {
            for (int i = 0; i < items.Count && active; i++)
            {
                Item item = items[i];
                if (item.Time > loopPosition) continue;
                if (item.Callback != null)
                {
                    if (!firedCallbacks[i])
                    {
                        firedCallbacks[i] = true;
                        item.Callback();
                    }
                }
                else
                {
                    float local = loopPosition - item.Time;
                    float step = local - item.Tween.fed;
                    if (step > 0f || !item.Tween.startupDone) item.Tween.Advance(Math.Max(0f, step));
                }
            }
        }

        internal override void BeginLoop(int loopIndex)
        {
            Rewind();
        }

        internal override void Rewind()
        {
            for (int i = items.Count - 1; i >= 0; i--)
            {
                firedCallbacks[i] = false;
                Tween t = items[i].Tween;
                if (t == null) continue;
                if (t.startupDone) t.Rewind();
                t.position = 0f;
                t.completedLoops = 0;
                t.isComplete = false;
                t.onStartFired = false;
                t.elapsedDelay = 0f;
                t.fed = 0f;
            }
        }

        internal override void DoKill()
        {
            base.DoKill();
            for (int i = 0; i < items.Count; i++)
            {
                if (items[i].Tween != null) items[i].Tween.DoKill();
            }
        }
    }
}

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T value);

    /// <summary>
    /// This stub has one type parameter, while DOTween's TweenerCore takes three (for example
    /// TweenerCore&lt;float, float, FloatOptions&gt; from DOTween.To), so code that names the full
    /// generic type will not match it.
    /// </summary>
    public sealed class TweenerCore<T> : Tweener
    {
        internal DOGetter<T> getter;
        internal DOSetter<T> setter;
        internal Func<T, T, float, T> lerp;
        internal Func<T, T, float> distance;
        internal Func<T, float, T> shape;
        internal Action<TweenerCore<T>> afterStartup;
        internal T startValue;
        internal T endValue;
        internal bool hasFrom;
        internal T fromValue;

        internal TweenerCore(DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, float> distance)
        {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = duration;
            this.lerp = lerp;
            this.distance = distance;
        }

        internal void SetFrom(T value, bool setImmediately)
        {
            hasFrom = true;
            fromValue = value;
            if (setImmediately && !TargetIsGone()) setter(value);
        }

        internal override void Startup()
        {
            startValue = hasFrom ? fromValue : getter();
            if (afterStartup != null) afterStartup(this);
            if (isSpeedBased && distance != null)
            {
                float speed = duration;
                duration = speed > 0f ? distance(startValue, endValue) / speed : 0f;
            }
        }

        internal override void ApplyAt(float loopPosition, int loopIndex)
        {
            if (TargetIsGone()) { DoKill(); return; }
            float t = duration > 0f ? Mathf.Clamp01(loopPosition / duration) : 1f;
            if (shape != null)
            {
                setter(shape(startValue, EasedProgress(t)));
                return;
            }
            switch (loopType)
            {
                case LoopType.Yoyo:
                    if (loopIndex % 2 == 1) t = 1f - t;
                    setter(lerp(startValue, endValue, EasedProgress(t)));
                    break;
                case LoopType.Incremental:
                    setter(lerp(startValue, endValue, loopIndex + EasedProgress(t)));
                    break;
                default:
                    setter(lerp(startValue, endValue, EasedProgress(t)));
                    break;
            }
        }

        internal override void Rewind()
        {
            if (!TargetIsGone()) setter(startValue);
        }
    }
}

namespace DG.Tweening.Plugins.Options
{
    /// <summary>
    /// Empty here; in DOTween this namespace holds the option structs, such as FloatOptions and
    /// VectorOptions, used as TweenerCore's third type argument.
    /// </summary>
    internal static class PluginOptionsNamespace
    {
    }
}
