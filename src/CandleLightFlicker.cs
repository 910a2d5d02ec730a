/*
 * Makes a Light flicker by driving its intensity and range from blended Perlin noise, and can also
 * make the light drift around the local position it had at Awake. Each frame, Update runs the
 * flicker step and then the movement step. Both steps compute a noise-based target and ease toward
 * it with a frame-scaled Lerp instead of jumping straight to it. The random offsets chosen in
 * Awake keep several candles out of step with each other. With randomizeStart off, both offsets
 * stay at 0.
 */
using UnityEngine;

[RequireComponent(typeof(Light))]
public class CandleLightFlicker : MonoBehaviour
{
    public float baseIntensity = 1.2f;
    public float intensityVariation = 0.35f;
    public float baseRange = 4f;
    public float rangeVariation = 0.25f;
    public float flickerSpeed = 8f;
    public float smoothing = 8f;

    public bool moveLight = true;
    public Vector3 movementAmount = new Vector3(0.03f, 0.05f, 0.03f);
    public float movementSpeed = 2f;
    public float movementSmoothing = 6f;

    public bool randomizeStart = true;

    private Light candleLight;

    private float noiseOffset;
    private float movementNoiseOffset;

    private float targetIntensity;
    private float targetRange;

    /// <summary>
    /// The anchor for all movement is captured once in Awake, and each offset is measured from it.
    /// </summary>
    private Vector3 centreLocalPosition;
    private Vector3 targetLocalPosition;

    private void Awake()
    {
        candleLight = GetComponent<Light>();

        centreLocalPosition = transform.localPosition;
        targetLocalPosition = centreLocalPosition;

        if (randomizeStart)
        {
            noiseOffset = Random.Range(0f, 1000f);
            movementNoiseOffset = Random.Range(0f, 1000f);
        }

        targetIntensity = baseIntensity;
        targetRange = baseRange;
    }

    private void Update()
    {
        UpdateLightFlicker();
        UpdateLightMovement();
    }

    private void UpdateLightFlicker()
    {
        // The offset is added to the time coordinate as well as used as the second noise
        // coordinate, so a given instance samples its own strip of noise.
        float time = Time.time * flickerSpeed + noiseOffset;

        float slowNoise = Mathf.PerlinNoise(time * 0.35f, noiseOffset);
        float fastNoise = Mathf.PerlinNoise(time, noiseOffset + 50f);

        // The 65/35 blend is shifted and doubled to centre it on zero. If both samples are 1, the
        // result is (0.65+0.35-0.5)*2 = 1. If both are 0, it is -1. If both are 0.5, it is 0.
        // Intensity therefore stays nominally within baseIntensity ± intensityVariation, which is
        // 0.85 to 1.55 with the defaults.
        float combinedNoise = (slowNoise * 0.65f + fastNoise * 0.35f - 0.5f) * 2f;

        targetIntensity = baseIntensity + combinedNoise * intensityVariation;
        targetRange = baseRange + combinedNoise * rangeVariation;

        // The Lerp factor depends on the frame rate. At 60 fps with a smoothing of 8, t is about
        // 0.133, so the value covers about 13% of the gap each frame. Lerp clamps t at 1, so very
        // slow frames snap straight to the target.
        candleLight.intensity = Mathf.Lerp(candleLight.intensity, targetIntensity, Time.deltaTime * smoothing);
        candleLight.range = Mathf.Lerp(candleLight.range, targetRange, Time.deltaTime * smoothing);
    }

    private void UpdateLightMovement()
    {
        if (!moveLight)
        {
            // With movement off, the light glides back to the centre rather than freezing wherever
            // the noise left it.
            transform.localPosition = Vector3.Lerp(
                transform.localPosition,
                centreLocalPosition,
                Time.deltaTime * movementSmoothing
            );

            return;
        }

        float time = Time.time * movementSpeed + movementNoiseOffset;

        float xNoise = Mathf.PerlinNoise(time, movementNoiseOffset);
        // The +30 and +60 shifts make each axis read a different region of noise, so the three
        // axes move independently.
        float yNoise = Mathf.PerlinNoise(time + 30f, movementNoiseOffset + 30f);
        float zNoise = Mathf.PerlinNoise(time + 60f, movementNoiseOffset + 60f);

        // Each noise sample is mapped to -1..1 and scaled per axis. With the default y of 0.05,
        // the vertical drift stays within about ±0.05 of the centre.
        Vector3 offset = new Vector3(
            (xNoise - 0.5f) * 2f * movementAmount.x,
            (yNoise - 0.5f) * 2f * movementAmount.y,
            (zNoise - 0.5f) * 2f * movementAmount.z
        );

        targetLocalPosition = centreLocalPosition + offset;

        transform.localPosition = Vector3.Lerp(
            transform.localPosition,
            targetLocalPosition,
            Time.deltaTime * movementSmoothing
        );
    }
}
