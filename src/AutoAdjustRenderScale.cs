using UnityEngine;
using UnityEngine.Rendering.Universal;

/// <summary>
/// Adjusts the URP render scale at runtime based on observed frame rate.
///
/// If the average FPS over the configured interval falls below
/// <see cref="fpsThreshold"/>, render scale is stepped down by
/// <see cref="scaleStep"/> (never below <see cref="minScale"/>).
/// If FPS recovers well above the threshold, render scale is
/// stepped back up (never above <see cref="maxScale"/>).
///
/// Attach this to a single GameObject in the scene and assign the URPAsset you want to control.
/// </summary>

[AddComponentMenu("Rendering/Auto Adjust Render Scale")]
public class AutoAdjustRenderScale : MonoBehaviour
{
    public const string Version = "v1.0.1";

    public UniversalRenderPipelineAsset urpAsset;

    private float timer   = 0f;
    private int   frameCount = 0;

    private void Start()
    {
        // Auto-resolve if not assigned in the Inspector.
        if (urpAsset == null)
        {
            // A null pipeline, or one of another type, leaves urpAsset null, which
            // AdjustRenderScale checks for.
            urpAsset = UnityEngine.Rendering.GraphicsSettings.currentRenderPipeline as UniversalRenderPipelineAsset;
        }
    }

    private void Update()
    {
        // Unscaled time keeps the measurement running while Time.timeScale is 0.
        timer     += Time.unscaledDeltaTime;
        frameCount++;

        if (timer >= checkInterval)
        {
            // Example: 90 frames over 2.05 s gives about 43.9 FPS.
            float avgFPS = frameCount / timer;
            AdjustRenderScale(avgFPS);

            // Reset accumulators for the next measurement window.
            timer      = 0f;
            frameCount = 0;
        }
    }

    /// <summary>
    /// Decides whether to scale down, scale up, or leave it alone.
    /// </summary>
    /// <param name="avgFPS">Average FPS measured over the last check interval.</param>
    private void AdjustRenderScale(float avgFPS)
    {
        if (urpAsset == null) { return; }

        float currentScale = urpAsset.renderScale;

        // --- Step DOWN ---
        if (avgFPS < fpsThreshold && currentScale > minScale)
        {
            // Clamped at minScale. Example: 0.55 minus 0.1 becomes 0.5, not 0.45.
            float newScale = Mathf.Max(currentScale - scaleStep, minScale);
            // The asset is shared, so the new scale applies to every camera rendering with it.
            urpAsset.renderScale = newScale;
            Debug.Log($"[AutoAdjustRenderScale] Low FPS detected ({avgFPS:F1}). Lowering Render Scale to {newScale:F2}.");
            return;
        }

        // --- Step UP (with a 10 FPS hysteresis buffer to prevent flicker) ---
        if (avgFPS > (fpsThreshold + 10f) && currentScale < maxScale)
        {
            // With a threshold of 40, averages from 40 to 50 FPS change nothing. This dead band is
            // the hysteresis.
            float newScale = Mathf.Min(currentScale + scaleStep, maxScale);
            urpAsset.renderScale = newScale;
            Debug.Log($"[AutoAdjustRenderScale] Good FPS detected ({avgFPS:F1}). Increasing Render Scale to {newScale:F2}.");
        }
    }

    public float fpsThreshold = 40f;

    public float checkInterval = 2f;

    /// <summary>
    /// Only one step is taken per interval. At the defaults, dropping from 1.0 to 0.5 takes five
    /// low intervals, about 10 s.
    /// </summary>
    public float scaleStep = 0.1f;

    public float minScale = 0.5f;

    public float maxScale = 1.0f;
}
