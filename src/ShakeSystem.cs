/*
 * Shakes a Cinemachine virtual camera by setting the Perlin noise amplitude and frequency gains
 * for a set duration, then setting both to zero. Play and PlayTest stop any running coroutine on
 * this component first, so a new shake replaces the previous one.
 */
using Unity.Cinemachine;
using System.Collections;
using Lanrotec.CShake;
using UnityEngine;
public class ShakeSystem : SingletonMonoBehaviour<ShakeSystem>
{
    public CinemachineVirtualCamera VirtualCamera;
    public CameraShake Shaker;

    public float AmplitudeTest;
    public float FrequencyTest;
    public float DurationTest;

    void Update()
    {
    }

    public void PlayTest()
    {
        StopAllCoroutines();
        StartCoroutine(PlayShake(DurationTest, AmplitudeTest, FrequencyTest));
    }

    public void Play(float duration, float amplitude, float frequency)
    {
        StopAllCoroutines();
        StartCoroutine(PlayShake(duration, amplitude, frequency));
    }

    IEnumerator PlayShake(float duration, float amplitude, float frequency)
    {
        // The virtual camera must have a CinemachineBasicMultiChannelPerlin component, because the
        // gains are written straight to it.
        CinemachineBasicMultiChannelPerlin perlin = VirtualCamera.GetCinemachineComponent<CinemachineBasicMultiChannelPerlin>();

        perlin.AmplitudeGain = amplitude;
        perlin.FrequencyGain = frequency;

        yield return new WaitForSeconds(duration);

        // A shake that is interrupted never reaches this reset; the replacing shake resets the
        // gains when it finishes instead.
        perlin.AmplitudeGain = 0f;
        perlin.FrequencyGain = 0f;
    }
}
