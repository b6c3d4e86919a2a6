// Stand-in for URP (UnityEngine.Rendering.Universal): renderer data and features, 2D lights, camera data and post-process components; values are held, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None, FastApproximateAntialiasing, SubpixelMorphologicalAntiAliasing, TemporalAntiAliasing }

    /// <summary>
    /// In this stub the feature is concrete and has no Create or AddRenderPasses, so SetActive only
    /// flips a flag. In URP a feature is abstract and adds render passes.
    /// </summary>
    public class ScriptableRendererFeature : ScriptableObject
    {
        private bool m_Active = true;

        public bool isActive => m_Active;

        public void SetActive(bool active) { m_Active = active; }
    }

    public class ScriptableRendererData : ScriptableObject
    {
        public List<ScriptableRendererFeature> rendererFeatures = new List<ScriptableRendererFeature>();
    }

    public class Renderer2DData : ScriptableRendererData
    {
    }

    public class UniversalAdditionalCameraData : Behaviour
    {
        public AntialiasingMode antialiasing;
    }

    public static class CameraExtensions
    {
        public static UniversalAdditionalCameraData GetUniversalAdditionalCameraData(this Camera camera)
        {
            var data = camera.GetComponent<UniversalAdditionalCameraData>();
            return data != null ? data : camera.gameObject.AddComponent<UniversalAdditionalCameraData>();
        }
    }

    public class Light2D : Behaviour
    {
        public float intensity = 1f;
        public Color color = Color.white;
        public float pointLightInnerRadius;
        public float pointLightOuterRadius = 1f;
    }

    public class ChromaticAberration : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }
}
