// Stand-in for Lanrotec Camera Shake (Lanrotec.CShake): CameraShake runs decaying shakes over the engine's time and calls back when done.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Lanrotec.CShake
{
    public class CameraShake : MonoBehaviour
    {
        public enum ShakeType { CameraMatrix, LocalPosition }

        public ShakeType shakeType = ShakeType.CameraMatrix;

        private class ShakeState
        {
            public ShakeType Type;
            public int Remaining;
            public int Done;
            public Vector3 Amount;
            public Vector3 Rotation;
            public float Distance;
            public float Speed;
            public float Decay;
            public bool ScaledTime;
            public Action Callback;
            public float Phase;
            public float Amplitude = 1f;
        }

        [NonSerialized]
        private readonly List<ShakeState> shakes = new List<ShakeState>();
        [NonSerialized]
        private Vector3 appliedLocalOffset;

        public Vector3 positionOffset { get; private set; }
        public Vector3 rotationOffset { get; private set; }

        public void Shake(ShakeType shakeType, int numberOfShakes, Vector3 shakeAmount, Vector3 rotationAmount, float distance, float speed, float decay, float uiShakeModifier, bool multiplyByTimeScale, Action callback)
        {
            shakes.Add(new ShakeState
            {
                Type = shakeType,
                Remaining = Math.Max(1, numberOfShakes),
                Amount = shakeAmount,
                Rotation = rotationAmount,
                Distance = distance,
                Speed = speed,
                Decay = Mathf.Clamp01(decay),
                ScaledTime = multiplyByTimeScale,
                Callback = callback
            });
        }

        private void Update()
        {
            transform.localPosition -= appliedLocalOffset;
            appliedLocalOffset = Vector3.zero;

            Vector3 pos = Vector3.zero;
            Vector3 rot = Vector3.zero;
            var finished = new List<ShakeState>();
            for (int i = 0; i < shakes.Count; i++)
            {
                ShakeState s = shakes[i];
                float dt = s.ScaledTime ? Time.deltaTime : Time.unscaledDeltaTime;
                s.Phase += dt * s.Speed;
                while (s.Phase >= Mathf.PI && s.Remaining > 0)
                {
                    s.Phase -= Mathf.PI;
                    s.Remaining--;
                    s.Done++;
                    s.Amplitude *= 1f - s.Decay;
                }
                if (s.Remaining <= 0)
                {
                    finished.Add(s);
                    continue;
                }
                float wave = Mathf.Sin(s.Phase) * s.Amplitude * s.Distance * (s.Done % 2 == 0 ? 1f : -1f);
                Vector3 p = s.Amount * wave;
                pos += p;
                rot += s.Rotation * wave;
                if (s.Type == ShakeType.LocalPosition) appliedLocalOffset += p;
            }

            positionOffset = pos;
            rotationOffset = rot;
            transform.localPosition += appliedLocalOffset;

            for (int i = 0; i < finished.Count; i++)
            {
                shakes.Remove(finished[i]);
                if (finished[i].Callback != null) finished[i].Callback();
            }
        }
    }
}
