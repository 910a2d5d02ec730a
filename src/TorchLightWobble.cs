/*
 * Adds rotational and positional wobble and intensity flicker to a torch light, driven by Perlin
 * noise with seeds chosen per instance in Awake. Rotation and position ease toward noise-based
 * offsets around the local pose captured at Awake. Intensity is set directly each frame. Awake
 * replaces the inspector's baseIntensity with the light's current intensity whenever a light is
 * found.
 */
using UnityEngine;

public class TorchLightWobble : MonoBehaviour
{
    public Light targetLight;

    [Header("Rotation Wobble")]
    public float rotationAmount = 2.5f;
    public float rotationSpeed = 1.2f;

    [Header("Position Wobble")]
    public bool wobblePosition = true;
    public float positionAmount = 0.015f;
    public float positionSpeed = 1.5f;

    [Header("Light Flicker")]
    public bool flickerIntensity = true;
    public float baseIntensity = 2f;
    public float intensityVariation = 0.15f;
    public float intensitySpeed = 2f;

    [Header("Smoothing")]
    public float smoothing = 8f;

    Quaternion startRotation;
    Vector3 startPosition;

    float seedX;
    float seedY;
    float seedZ;
    float seedIntensity;

    void Awake()
    {
        startRotation = transform.localRotation;
        startPosition = transform.localPosition;

        // If no light is assigned, a Light on this GameObject is used. When none is found, flicker
        // is skipped but the wobble still runs.
        if (targetLight == null)
        {
            targetLight = GetComponent<Light>();
        }

        if (targetLight != null)
        {
            baseIntensity = targetLight.intensity;
        }

        seedX = Random.Range(0f, 1000f);
        seedY = Random.Range(0f, 1000f);
        seedZ = Random.Range(0f, 1000f);
        seedIntensity = Random.Range(0f, 1000f);
    }

    /// <summary>
    /// This runs in LateUpdate, after every Update call of the frame has finished.
    /// </summary>
    void LateUpdate()
    {
        float time = Time.time;

        // The seed is the fixed first noise coordinate and time is the second, so each instance
        // scrolls through its own line of noise. The result is mapped to roughly -1..1.
        float xNoise = Mathf.PerlinNoise(seedX, time * rotationSpeed) * 2f - 1f;
        float yNoise = Mathf.PerlinNoise(seedY, time * rotationSpeed) * 2f - 1f;
        float zNoise = Mathf.PerlinNoise(seedZ, time * rotationSpeed * 0.7f) * 2f - 1f;

        // With a rotationAmount of 2.5, pitch and yaw wobble by up to ±2.5 degrees and roll by up
        // to ±1 degree (2.5 × 0.4), on top of the starting rotation.
        Quaternion targetRotation = startRotation * Quaternion.Euler(
            xNoise * rotationAmount,
            yNoise * rotationAmount,
            zNoise * rotationAmount * 0.4f
        );

        // At 60 fps with a smoothing of 8, the rotation moves about 13% of the way toward the
        // target each frame. Very slow frames snap to it.
        transform.localRotation = Quaternion.Slerp(
            transform.localRotation,
            targetRotation,
            Time.deltaTime * smoothing
        );

        if (wobblePosition)
        {
            // Adding 20 to the seeds gives position noise that does not mirror the rotation noise.
            float xPos = Mathf.PerlinNoise(seedX + 20f, time * positionSpeed) * 2f - 1f;
            float yPos = Mathf.PerlinNoise(seedY + 20f, time * positionSpeed) * 2f - 1f;

            // Only x and y move, so the light never shifts along its local z.
            Vector3 targetPosition = startPosition + new Vector3(
                xPos * positionAmount,
                yPos * positionAmount,
                0f
            );

            transform.localPosition = Vector3.Lerp(
                transform.localPosition,
                targetPosition,
                Time.deltaTime * smoothing
            );
        }

        if (flickerIntensity && targetLight != null)
        {
            float flicker = Mathf.PerlinNoise(seedIntensity, time * intensitySpeed) * 2f - 1f;
            // Intensity is not smoothed. With a base of 2 and a variation of 0.15, it ranges over
            // about 1.85 to 2.15.
            targetLight.intensity = baseIntensity + flicker * intensityVariation;
        }
    }
}
