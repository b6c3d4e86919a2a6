// Stand-in for Cinemachine (Unity.Cinemachine, legacy API): a virtual camera holding its lens and a noise component holding its gains.
using System;
using UnityEngine;

namespace Unity.Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new LensSettings { FieldOfView = 60f };

        public T GetCinemachineComponent<T>() where T : Component
        {
            return GetComponentInChildren<T>(true);
        }
    }

    public class CinemachineBasicMultiChannelPerlin : MonoBehaviour
    {
        public float AmplitudeGain = 1f;
        public float FrequencyGain = 1f;
    }
}
