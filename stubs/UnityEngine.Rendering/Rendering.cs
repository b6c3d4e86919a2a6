// Stand-in for UnityEngine.Rendering (core render pipeline): volumes with their profiles and parameters, SortingGroup, IndexFormat; values are held, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
    public enum IndexFormat { UInt16, UInt32 }

    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
        public string sortingLayerName = "Default";
    }

    public class VolumeParameter<T>
    {
        protected T m_Value;
        public bool overrideState;

        public VolumeParameter(T value, bool overrideState = false)
        {
            m_Value = value;
            this.overrideState = overrideState;
        }

        public virtual T value { get => m_Value; set => m_Value = value; }
    }

    public class ClampedFloatParameter : VolumeParameter<float>
    {
        public float min;
        public float max;

        public ClampedFloatParameter(float value, float min, float max, bool overrideState = false) : base(value, overrideState)
        {
            this.min = min;
            this.max = max;
        }

        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, min, max); }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (var c in components)
                if (c is T t)
                {
                    component = t;
                    return true;
                }
            component = null;
            return false;
        }
    }

    /// <summary>
    /// Only profile and weight are held here, and nothing applies or blends the profile. Unity's
    /// Volume also has isGlobal, priority and blend distance.
    /// </summary>
    public class Volume : Behaviour
    {
        public VolumeProfile profile;
        public float weight = 1f;
    }
}
