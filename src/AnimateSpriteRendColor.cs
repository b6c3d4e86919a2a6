/*
 * Tints every listed SpriteRenderer from From to To over Duration seconds, after an optional
 * random start delay. The Start coroutine applies From at once and holds Update back through
 * StartIsDelayed until the delay ends. Update then advances TimePassed, turns it into a 0–1 phase
 * according to Mode, reshapes that phase with EasingCurve and lerps the colour.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AnimateSpriteRendColor : MonoBehaviour
{
    public enum AnimationMode
    {
        Once,
        LoopRestart,
        LoopPingPong
    };

    public SpriteRenderer[] SpriteRenderers;

    [ColorUsage(true, false)] public Color From = Color.white;
    [ColorUsage(true, false)] public Color To = Color.black;
    public float Duration = 1.0f;

    public AnimationCurve EasingCurve = AnimationCurve.Linear(0, 0, 1, 1);
    public Vector2 StartDelay = Vector2.zero;

    public AnimationMode Mode;

    [Header("Debug")]
    public float TimePassed;
    public bool StartIsDelayed = false;

    IEnumerator Start()
    {
        SetColor(From);

        StartIsDelayed = true;

        // Random.Range on floats picks a value within [x, y]. With the default zero vector there
        // is no wait, so the flag is cleared before the first Update.
        float delay = Random.Range(StartDelay.x, StartDelay.y);

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        StartIsDelayed = false;
    }

    void Update()
    {
        if(StartIsDelayed)
        {
            return;
        }

        TimePassed += Time.deltaTime;

        float value = 0;

        switch (Mode)
        {
            case AnimationMode.Once:
                value = Mathf.Clamp01(TimePassed / Duration);
                // Once stops itself near the end: with Duration 2 and TimePassed 2 the phase is 1,
                // and the component disables itself after applying the last lerped colour.
                if (value >= 0.999f)
                {
                    enabled = false;
                }
                break;
            case AnimationMode.LoopRestart:
                // LoopRestart wraps, so TimePassed 2.5 with Duration 1 gives 0.5 and each cycle
                // jumps back to From. PingPong turns 1.5 into 0.5 on the way back.
                value = Mathf.Repeat(TimePassed / Duration, 1);
                break;
            case AnimationMode.LoopPingPong:
                value = Mathf.PingPong(TimePassed / Duration, 1);
                break;
        }

        value = EasingCurve.Evaluate(value);
        SetColor(Color.Lerp(From, To, value));
    }

    void SetColor(Color color)
    {
        foreach (var iRend in SpriteRenderers)
        {
            iRend.color = color;
        }
    }
}
