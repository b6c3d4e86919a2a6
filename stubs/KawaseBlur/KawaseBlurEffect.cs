// Stand-in for the KawaseBlur URP renderer feature (namespace KawaseBlur): a renderer feature whose blur is switched on and off; nothing is drawn.
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace KawaseBlur
{
    public class KawaseBlurEffect : ScriptableRendererFeature
    {
        public static KawaseBlurEffect Instance;

        public static bool ActiveStatus { get; private set; }

        static KawaseBlurEffect()
        {
            EngineLoop.OnReset += () => { Instance = null; ActiveStatus = false; };
        }

        public static void SetActiveStatus(bool active)
        {
            ActiveStatus = active;
            if (Instance != null) Instance.SetActive(active);
        }
    }
}
