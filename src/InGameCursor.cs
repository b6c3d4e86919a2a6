/*
 * Animates the gamepad cursor's hand indicator. In the gamepad version the hand glides toward a
 * target position set by `SetHandElevation`; otherwise the indicator is hidden and the component
 * disabled, which stops `Update`. A looping scale tween is started in both cases. `Pulse` runs a
 * one-shot shrink-and-regrow of the pulse visuals, restarting any pulse already running.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class InGameCursor : MonoBehaviour
{
    public GameObject HandIndicatorRoot;
    public Transform Hand;
    public Transform DefaultPosition;
    public Transform ConstantScaleAnimationRoot;
    public GameObject RedDot;
    public Vector3 TargetHandLocalPos;

    public const float ConstantCursorScaleAnimationScale = 1.2f;
    public const float ConstantCursorScaleAnimationScaleLength = 0.6f;

    void Start()
    {
        RedDot.SetActive(false);
        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion() == true)
        {
            HandIndicatorRoot.SetActive(true);
        }
        else
        {
            HandIndicatorRoot.SetActive(false);
            this.enabled = false;
        }
        
        // Loops forever, scaling x and y up to 1.2 and back over 0.6 seconds each way.
        ConstantScaleAnimationRoot.transform.DOScale(new Vector3(ConstantCursorScaleAnimationScale, ConstantCursorScaleAnimationScale, 1), ConstantCursorScaleAnimationScaleLength).SetEase(Ease.Linear).SetLoops(-1, LoopType.Yoyo);
    }

    void Update()
    {
        // Moves a fixed share of the remaining distance each frame, e.g. about 22% at 60 frames
        // per second, so the hand eases in rather than snapping.
        Hand.localPosition = Vector3.Lerp(Hand.localPosition, TargetHandLocalPos, Time.deltaTime * 13f);
    }

    public void SetHandElevation(float elevation)
    {
        // The elevation is added along the local up axis to the resting position, so 0 returns the
        // hand to its default place.
        TargetHandLocalPos = DefaultPosition.localPosition + Vector3.up * elevation;
    }

    Coroutine PulseRoutine;

    public float PulseSpeed = 1.5f;
    public GameObject CursorPulseRootVisuals;
    public void Pulse()
    {
        // Stopping the previous pulse keeps two coroutines from fighting over the same scale.
        if (PulseRoutine != null)
        {
            StopCoroutine(PulseRoutine);
            PulseRoutine = null;
        }

        // The early return avoids starting a coroutine on an inactive object, which Unity does not
        // allow.
        if (!gameObject.activeSelf)
        {
            return;
        }
        
        PulseRoutine = StartCoroutine(PulseCursor());
    }



    /// <summary>
    /// Shrinks from 1.0 to 0.8, then grows back to 1.0, clamping each end exactly. With
    /// `PulseSpeed` 1.5, each half takes about 0.13 seconds.
    /// </summary>
    IEnumerator PulseCursor()
    {
        float scale = 1;
        float MINSCALE = 0.8f;
        float MAXSCALE = 1.0f;
        while (true)
        {
            scale -= Time.deltaTime * PulseSpeed;
            CursorPulseRootVisuals.transform.localScale = new Vector3(scale, scale, scale);

            if (scale <= MINSCALE)
            {
                scale = MINSCALE;
                break;
            }
            yield return null;
        }
        CursorPulseRootVisuals.transform.localScale = new Vector3(scale, scale, scale);

        while (true)
        {
            scale += Time.deltaTime * PulseSpeed;
            CursorPulseRootVisuals.transform.localScale = new Vector3(scale, scale, scale);


            if (scale >= MAXSCALE)
            {
                scale = MAXSCALE;
                break;
            }
            
            yield return null;
        }
        CursorPulseRootVisuals.transform.localScale = new Vector3(scale, scale, scale);
        
        PulseRoutine = null;
    }
}
