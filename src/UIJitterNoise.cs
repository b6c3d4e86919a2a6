/*
 * Makes a UI element drift and wobble around its starting pose using Perlin noise sampled over
 * time, easing toward each new target so the motion stays smooth.
 */
using UnityEngine;

public class UIJitterNoise : MonoBehaviour
{
    [Header("Position Noise")]
    public float positionFrequency = 1f;
    public float positionAmplitude = 5f;

    [Header("Rotation Noise")]
    public float rotationFrequency = 1f;
    public float rotationAmplitude = 5f;

    [Header("Optional Custom Seed")]
    public Vector2 offsetSeed;

    [Header("Smoothing")]
    [Range(0f, 20f)]
    public float smoothSpeed = 10f;

    private RectTransform rectTransform;
    private Vector2 initialPosition;
    private Quaternion initialRotation;

    void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        initialPosition = rectTransform.anchoredPosition;
        initialRotation = rectTransform.localRotation;

        // A zero seed is replaced by a random one in 0 to 100 per axis, so several jittering
        // elements do not move in step.
        if (offsetSeed == Vector2.zero)
        {
            offsetSeed = new Vector2(Random.Range(0f, 100f), Random.Range(0f, 100f));
        }
    }

    void Update()
    {
        float t = Time.time;

        // Position noise (2D Perlin)
        float offsetX = (Mathf.PerlinNoise(t * positionFrequency + offsetSeed.x, 0f) - 0.5f);
        float offsetY = (Mathf.PerlinNoise(0f, t * positionFrequency + offsetSeed.y) - 0.5f);
        // X and Y sample different lines of the noise field, so they move independently. Each
        // offset is about -0.5 to 0.5, so the default amplitude of 5 gives roughly ±2.5 units.
        Vector2 targetPosition = initialPosition + new Vector2(offsetX, offsetY) * positionAmplitude;

        // Rotation noise
        float rotationZ = (Mathf.PerlinNoise(t * rotationFrequency + offsetSeed.x, t * rotationFrequency + offsetSeed.y) - 0.5f) * rotationAmplitude;
        // The default amplitude of 5 keeps the tilt within about ±2.5 degrees of the initial
        // rotation.
        Quaternion targetRotation = initialRotation * Quaternion.Euler(0f, 0f, rotationZ);

        // Smooth interpolation
        rectTransform.anchoredPosition = Vector2.Lerp(rectTransform.anchoredPosition, targetPosition, Time.deltaTime * smoothSpeed);
        rectTransform.localRotation = Quaternion.Lerp(rectTransform.localRotation, targetRotation, Time.deltaTime * smoothSpeed);
    }
}
