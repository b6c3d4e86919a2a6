/*
 * Holds two public float modifiers that start at 1; Update and ResetToOne have empty bodies.
 */
using UnityEngine;

public class TimeController : SingletonMonoBehaviour<TimeController>
{
    public float PauseMenuModifier = 1f;
    public float SteamOverlayModifier = 1f;

    private void Update()
    {
    }

    public void ResetToOne()
    {
    }
}
