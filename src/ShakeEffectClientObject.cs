/*
 * Starts a camera shake on the shared shaker using this object's settings, then calls Stop at once
 * without waiting for the shake to end. When screen shake is turned off in the graphics options,
 * it stops without shaking.
 */
using Lanrotec.CShake;
using UnityEngine;

public class ShakeEffectClientObject : IVisualEffect
{
    public int numberOfShakes = 5;
    public Vector3 ShakePositionAmount = new Vector3(1f, 1f, 0f);
    public Vector3 EulerRotation = new Vector3(0f, 0f, 1f);
    public float distance = 0.25f;
    public float speed = 50F;
    public float decay = 0.2F;
    public float uiShakeModifier = 1;

    void Update()
    {

    }

    [ContextMenu("Play")]
    public override void Play()
    {
        if (SingletonMonoBehaviour<GameSettings>.Instance.Options.Graphics.ScreenShake == ToggleOption.Off)
        {
            Stop();
            return;
        }
        bool m_MultiShake = true;
        CameraShake shaker = ShakeSystem.Instance.Shaker;
        shaker.Shake(shaker.shakeType, numberOfShakes, ShakePositionAmount, EulerRotation, distance, speed, decay, uiShakeModifier, true, () =>
        {
            m_MultiShake = false;
        });
        Stop();
    }
}
