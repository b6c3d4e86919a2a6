/*
 * Floating text effect. Play sets the color, the text, a slightly randomized scale and a zero
 * local position. Update then drifts the text upward while fading it, and stops once
 * LengthInSeconds has run out.
 */
using TMPro;
using UnityEngine;

public class TextVisualEffectClientObject : IVisualEffect
{
    public string Text;
    public float LengthInSeconds;
    private float MaxLengthInSeconds;
    public TextMeshPro TextMeshRef;
    public Color Color = Color.white;
    public float Scale = 1;
    public float UpwardsSpeed = .7f;

    public override void Play()
    {
        MaxLengthInSeconds = LengthInSeconds;

        TextMeshRef.color = Color;
        TextMeshRef.text = Text;
        TextMeshRef.transform.localScale *= Scale * Random.Range(.9f, 1.1f);
        TextMeshRef.transform.localPosition = new Vector3(0, 0, 0);
    }

    void Update()
    {
        // Alpha is remaining time over total time; for example, 0.5 s left of 2 s gives 0.25.
        TextMeshRef.color = new Color(TextMeshRef.color.r, TextMeshRef.color.g, TextMeshRef.color.b, MaxLengthInSeconds / LengthInSeconds);
        TextMeshRef.transform.localPosition += new Vector3(0, Time.deltaTime * UpwardsSpeed, 0);

        MaxLengthInSeconds -= Time.deltaTime;

        if (MaxLengthInSeconds <= 0)
        {
            Stop();
        }
    }
}
