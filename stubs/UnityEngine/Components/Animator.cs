// Stand-in for UnityEngine.Animator: holds parameters and the current state, whose time advances with the stand-in engine's frames; every state lasts StateLength seconds and there are no transitions.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal string m_Name;
        internal float m_NormalizedTime;
        internal float m_Length;

        public float normalizedTime => m_NormalizedTime;
        public float length => m_Length;

        public bool IsName(string name) => m_Name != null && (name == m_Name || name == "Base Layer." + m_Name);
    }

    public struct AnimatorTransitionInfo
    {
        public float normalizedTime => 0f;
    }

    public class Animator : Behaviour
    {
        public const float StateLength = 1f;

        private readonly Dictionary<string, float> m_Floats = new Dictionary<string, float>();
        private readonly Dictionary<string, int> m_Ints = new Dictionary<string, int>();
        private readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        private string m_State;
        private float m_StateTime;

        public float speed = 1f;

        private void OnEnable()
        {
            m_State = null;
            m_StateTime = 0f;
        }

        private void Update()
        {
            m_StateTime += Time.deltaTime * speed;
        }

        public void Play(string stateName) => Play(stateName, -1, float.NegativeInfinity);
        public void Play(string stateName, int layer) => Play(stateName, layer, float.NegativeInfinity);

        /// <summary>
        /// This Play accepts any state name and ignores layer. Unity logs a warning for a state it
        /// cannot find.
        /// </summary>
        public void Play(string stateName, int layer, float normalizedTime)
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Animator is not playing an AnimatorController");
                return;
            }
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (m_State != stateName) m_StateTime = 0f;
            }
            else m_StateTime = normalizedTime * StateLength;
            m_State = stateName;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new AnimatorStateInfo
        {
            m_Name = m_State,
            m_NormalizedTime = m_StateTime / StateLength,
            m_Length = StateLength
        };

        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) => new AnimatorTransitionInfo();

        public bool IsInTransition(int layerIndex) => false;

        /// <summary>
        /// SetTrigger only records a flag that nothing reads, because this Animator has no
        /// transitions. In Unity, a trigger starts a matching transition and is reset when that
        /// transition consumes it.
        /// </summary>
        public void SetTrigger(string name) { m_Bools[name] = true; }
        public void SetInteger(string name, int value) { m_Ints[name] = value; }
        public int GetInteger(string name) => m_Ints.TryGetValue(name, out var v) ? v : 0;
        public void SetFloat(string name, float value) { m_Floats[name] = value; }
        public float GetFloat(string name) => m_Floats.TryGetValue(name, out var v) ? v : 0f;
    }
}
