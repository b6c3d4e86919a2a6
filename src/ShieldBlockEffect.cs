/*
 * Animates a shield sprite through a timed state machine: it fades in while growing, wobbles in
 * scale three times, then fades out, holding a slot in the turn system's active events throughout.
 * Play plays a sound, registers the effect and resets scale, alpha, timer and state. Update
 * advances Timer from 0 to 1 in each state and moves on when it reaches 1.
 */
using UnityEngine;

public class ShieldBlockEffect : IVisualEffect
{
    private enum ShieldStateEffectId
    {
        Show,
        Oscilation1,
        Oscilation2,
        Oscilation3,
        Hiding
    };
    public AudioClip[] Sfx;
    public SpriteRenderer Renderer;

    private ShieldStateEffectId myState;
    private float Timer;

    public override void Play()
    {
        AudioManager.Instance.PlaySfx(Sfx);

        CharacterTurnSystem.Instance.ActiveEvents.Add(this);
        Renderer.transform.localScale = new Vector3(.5f, .5f, .5f);
        Renderer.color = new Color(1, 1, 1, 0);
        Timer = 0;

        myState = ShieldStateEffectId.Show;
    }

    void Update()
    {
        switch (myState)
        {
            case ShieldStateEffectId.Show:
                // Timer rises at 4 per second, so this phase takes about 0.25 s while scale goes
                // from 0.5 to 1.1 and alpha from 0 to 1.
                Timer += Time.deltaTime * 4f;
                if (Timer >= 1)
                    myState = ShieldStateEffectId.Oscilation1;

                float newScale = Mathf.Lerp(.5f, 1.1f, Timer);
                Renderer.transform.localScale = new Vector3(newScale, newScale, newScale);
                Renderer.color = new Color(1, 1, 1, Timer);

                // The reset comes after the Lerp, so this frame still draws the phase's end value
                // and the next state starts from 0.
                if (Timer >= 1)
                    Timer = 0;
                break;

            case ShieldStateEffectId.Oscilation1:
                // Each wobble state runs at 5 per second, about 0.2 s, swinging scale between 1.1
                // and 0.9.
                Timer += Time.deltaTime * 5f;
                if (Timer >= 1)
                    myState = ShieldStateEffectId.Oscilation2;

                float newScale1 = Mathf.Lerp(1.1f, .9f, Timer);
                Renderer.transform.localScale = new Vector3(newScale1, newScale1, newScale1);

                if (Timer >= 1)
                    Timer = 0;
                break;

            case ShieldStateEffectId.Oscilation2:
                Timer += Time.deltaTime * 5f;
                if (Timer >= 1)
                    myState = ShieldStateEffectId.Oscilation3;

                float newScale2 = Mathf.Lerp(.9f, 1.1f, Timer);
                Renderer.transform.localScale = new Vector3(newScale2, newScale2, newScale2);

                if (Timer >= 1)
                    Timer = 0;
                break;

            case ShieldStateEffectId.Oscilation3:
                Timer += Time.deltaTime * 5f;
                if (Timer >= 1)
                    myState = ShieldStateEffectId.Hiding;

                float newScale3 = Mathf.Lerp(1.1f, .9f, Timer);
                Renderer.transform.localScale = new Vector3(newScale3, newScale3, newScale3);
                if (Timer >= 1)
                    Timer = 0;
                break;

            case ShieldStateEffectId.Hiding:
                Timer += Time.deltaTime * 4f;

                // Timer is held at 1 so alpha ends at exactly 0 on the final frame.
                if (Timer >= 1)
                {
                    Stop();
                    CharacterTurnSystem.Instance.ActiveEvents.Remove(this);
                    Timer = 1;
                }

                Renderer.color = new Color(1, 1, 1, 1 - Timer);
                break;
        }
    }
}
