// Stand-in for DOTween (DG.Tweening): the shortcut tweens (DOMove, DOScale, DOFade...) on engine, UI and TMP objects.
using System;
using DG.Tweening.Core;
using TMPro;
using UnityEngine;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static readonly System.Random shakeRandom = new System.Random();

        private static float LerpFloat(float a, float b, float p) { return a + (b - a) * p; }
        private static float DistFloat(float a, float b) { return Math.Abs(b - a); }
        private static Vector2 LerpV2(Vector2 a, Vector2 b, float p) { return new Vector2(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p); }
        private static float DistV2(Vector2 a, Vector2 b) { return (b - a).magnitude; }
        private static Vector3 LerpV3(Vector3 a, Vector3 b, float p) { return new Vector3(a.x + (b.x - a.x) * p, a.y + (b.y - a.y) * p, a.z + (b.z - a.z) * p); }
        private static float DistV3(Vector3 a, Vector3 b) { return (b - a).magnitude; }
        private static Color LerpColor(Color a, Color b, float p) { return new Color(a.r + (b.r - a.r) * p, a.g + (b.g - a.g) * p, a.b + (b.b - a.b) * p, a.a + (b.a - a.a) * p); }

        private static TweenerCore<float> Float(object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
        {
            var t = new TweenerCore<float>(getter, setter, endValue, duration, LerpFloat, DistFloat);
            t.target = target;
            DOTween.Register(t);
            return t;
        }

        private static TweenerCore<Vector2> V2(object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
        {
            var t = new TweenerCore<Vector2>(getter, setter, endValue, duration, LerpV2, DistV2);
            t.target = target;
            DOTween.Register(t);
            return t;
        }

        private static TweenerCore<Vector3> V3(object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
        {
            var t = new TweenerCore<Vector3>(getter, setter, endValue, duration, LerpV3, DistV3);
            t.target = target;
            DOTween.Register(t);
            return t;
        }

        private static TweenerCore<Color> Col(object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
        {
            var t = new TweenerCore<Color>(getter, setter, endValue, duration, LerpColor, null);
            t.target = target;
            DOTween.Register(t);
            return t;
        }

        public static TweenerCore<Vector3> DOMove(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.position, v => target.position = v, endValue, duration);
        }

        public static TweenerCore<float> DOMoveZ(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.position.z, z => { Vector3 p = target.position; p.z = z; target.position = p; }, endValue, duration);
        }

        public static TweenerCore<Vector3> DOLocalMove(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.localPosition, v => target.localPosition = v, endValue, duration);
        }

        public static TweenerCore<float> DOLocalMoveY(this Transform target, float endValue, float duration)
        {
            return Float(target, () => target.localPosition.y, y => { Vector3 p = target.localPosition; p.y = y; target.localPosition = p; }, endValue, duration);
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return V3(target, () => target.localScale, v => target.localScale = v, endValue, duration);
        }

        public static TweenerCore<Vector3> DOScale(this Transform target, float endValue, float duration)
        {
            return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
        }

        public static TweenerCore<Vector3> DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            var t = V3(target, () => target.localEulerAngles, v => target.localRotation = Quaternion.Euler(v), endValue, duration);
            // Only Fast changes the path here, by taking the shortest angle on each Euler axis;
            // every other mode tweens the Euler angles straight to endValue, whereas DOTween's
            // LocalAxisAdd and WorldAxisAdd add endValue to the current rotation.
            if (mode == RotateMode.Fast)
            {
                t.afterStartup = tc =>
                {
                    Vector3 s = tc.startValue;
                    Vector3 e = tc.endValue;
                    tc.endValue = new Vector3(s.x + ShortestAngle(s.x, e.x), s.y + ShortestAngle(s.y, e.y), s.z + ShortestAngle(s.z, e.z));
                };
            }
            return t;
        }

        private static float ShortestAngle(float from, float to)
        {
            float d = (to - from) % 360f;
            if (d > 180f) d -= 360f;
            if (d < -180f) d += 360f;
            return d;
        }

        public static TweenerCore<Vector3> DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
        {
            var t = V3(target, () => target.localScale, v => target.localScale = v, Vector3.zero, duration);
            float swings = Math.Max(1, vibrato);
            float elastic = Mathf.Clamp01(elasticity);
            t.easeType = Ease.Linear;
            t.shape = (baseScale, p) =>
            {
                float wave = (float)Math.Sin(p * Math.PI * swings);
                if (wave < 0f) wave *= elastic;
                float amount = wave * (1f - p);
                return new Vector3(baseScale.x + punch.x * amount, baseScale.y + punch.y * amount, baseScale.z + punch.z * amount);
            };
            return t;
        }

        /// <summary>
        /// vibrato and randomness are ignored in this stub: each applied frame picks a fresh random
        /// direction in the XY plane, while DOTween builds a set number of shake points from
        /// vibrato and uses randomness to limit how far the direction changes.
        /// </summary>
        public static TweenerCore<Vector3> DOShakePosition(this Transform target, float duration, float strength = 1f, int vibrato = 10, float randomness = 90f, bool snapping = false, bool fadeOut = true)
        {
            var t = V3(target, () => target.localPosition, v => target.localPosition = v, Vector3.zero, duration);
            t.easeType = Ease.Linear;
            t.shape = (basePos, p) =>
            {
                if (p >= 1f) return basePos;
                float amount = strength * (fadeOut ? 1f - p : 1f);
                float angle = (float)(shakeRandom.NextDouble() * Math.PI * 2.0);
                Vector3 offset = new Vector3((float)Math.Cos(angle) * amount, (float)Math.Sin(angle) * amount, 0f);
                if (snapping) offset = new Vector3((float)Math.Round(offset.x), (float)Math.Round(offset.y), 0f);
                return basePos + offset;
            };
            return t;
        }

        public static TweenerCore<Vector2> DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return V2(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
        }

        public static TweenerCore<float> DOAnchorPosY(this RectTransform target, float endValue, float duration)
        {
            return Float(target, () => target.anchoredPosition.y, y => { Vector2 p = target.anchoredPosition; p.y = y; target.anchoredPosition = p; }, endValue, duration);
        }

        public static TweenerCore<Color> DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return Col(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static TweenerCore<float> DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        public static TweenerCore<float> DOFade(this TMP_Text target, float endValue, float duration)
        {
            return Float(target, () => target.color.a, a => { Color c = target.color; c.a = a; target.color = c; }, endValue, duration);
        }

        public static TweenerCore<float> DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return Float(target, () => target.alpha, a => target.alpha = a, endValue, duration);
        }

        public static TweenerCore<float> DOFloat(this Material target, float endValue, string property, float duration)
        {
            return Float(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration);
        }

        public static TweenerCore<float> DOFloat(this Material target, float endValue, int propertyID, float duration)
        {
            return Float(target, () => target.GetFloat(propertyID), v => target.SetFloat(propertyID, v), endValue, duration);
        }
    }
}
