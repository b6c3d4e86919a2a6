/*
 * Plays random alternate idle animations on the camp props in Spines, with one countdown timer per
 * prop, and lets a click or gamepad press trigger one early.
 */
using UnityEngine;

public class HeroCampPropsHandler : SingletonMonoBehaviour<HeroCampPropsHandler>
{

    public SpineAnimation[] Spines;
    public Vector2 RandomIdleIntervalRange = new Vector2(5f, 15f);

    [Header("Debug")]
    public float[] Timers;

    private void Start()
    {
        // Timers must match Spines index for index, since Update and TriggerAlternative share that
        // indexing.
        Timers = new float[Spines.Length];
        for (int i = 0; i < Spines.Length; i++)
        {
            Timers[i] = GetRandomIdleInterval();
        }

        if (SingletonMonoBehaviour<GameBoot>.Instance.IsGamepadVersion())
        {
            foreach (var spine in Spines)
            {
                var interactable = spine.gameObject.AddComponent<GamepadInteractable>();
                interactable.TriggerPrimary = () => TriggerAlternative(spine);

                SingletonMonoBehaviour<HeroCampGamepadInput>.Instance.Interactables.Add(interactable);
            }
        }
    }

    private void Update()
    {
        for (int i = 0; i < Spines.Length; i++)
        {
            Timers[i] -= Time.deltaTime;
            var spine = Spines[i];

            // A due prop waits until it is idle. The next delay adds the animation's duration, so
            // with a roll of 8 s and a 2 s animation the timer restarts at 10 s.
            if (Timers[i] <= 0 && spine.IsIdle())
            {
                spine.PlayAlternativeIdle();
                Timers[i] = GetRandomIdleInterval() + spine.AlternativeIdleAnimationData.Duration;
            }
        }
    }

    private float GetRandomIdleInterval()
    {
        return Random.Range(RandomIdleIntervalRange.x, RandomIdleIntervalRange.y);
    }

    public bool IsProp(SpineAnimation spine)
    {
        for (int i = 0; i < Spines.Length; i++)
        {
            if (Spines[i] == spine)
            {
                return true;
            }
        }
        return false;
    }

    public void TriggerAlternative(SpineAnimation spine)
    {
        // A click during an alternate idle is ignored.
        if (spine.IsPlayingAlternativeIdle())
        {
            return;
        }

        spine.PlayAlternativeIdle();

        // Restarting the timer keeps an automatic play from following right after a manual one; a
        // spine not in Spines plays without a timer change.
        for (int i = 0; i < Spines.Length; i++)
        {
            if (Spines[i] == spine)
            {
                Timers[i] = GetRandomIdleInterval() + spine.AlternativeIdleAnimationData.Duration;
                return;
            }
        }
    }
}
