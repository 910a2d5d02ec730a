using System.Collections;
using Beautify.Universal;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Helps manage the background blur when interacting with a UI object.
/// </summary>
public class BackgroundBlurController : MonoBehaviour
{
    [Header("Volume Reference (optional)")]
    [Tooltip("Assign the Volume that holds the Beautify override. Leave empty to use the global BeautifySettings.")]
    [SerializeField] private Volume volume;

    [Header("Blur Settings")]
    [Tooltip("Target blur intensity to ramp up to.")]
    [SerializeField] private float targetIntensity = 8f;
    [Tooltip("Seconds taken to go from the current value to the target.")]
    [SerializeField] private float duration = 0.5f;

    private Beautify.Universal.Beautify beautify;
    private Coroutine activeRamp;

    private void Awake()
    {
        // Accept either: a specific Volume assigned in the Inspector, or the global BeautifySettings
        if (volume != null && volume.profile.TryGet(out Beautify.Universal.Beautify b))
            beautify = b;
        else
            beautify = BeautifySettings.settings;

        if (beautify == null)
        {
            Debug.LogError("[BackgroundBlurController] Beautify component not found. Make sure a Volume in the scene has a Beautify override.");
            return;
        }

        // Ensure the blur override output starts cleared
        beautify.blurIntensity.Override(0f);
    }

    public void BlurIn()
    {
        Ramp(targetIntensity, duration);
    }

    public void BlurOut()
    {
        Ramp(0f, duration);
    }

    /// <summary>Smoothly ramp blur to an arbitrary value over a given number of seconds.</summary>
    public void Ramp(float to, float seconds)
    {
        // Awake leaves this null when no Beautify override was found, and ramps then do nothing.
        if (beautify == null) return;

        // Only one ramp may run, otherwise two coroutines would write the intensity in turn.
        if (activeRamp != null)
            StopCoroutine(activeRamp);

        activeRamp = StartCoroutine(RampRoutine(to, seconds));

    }

    private IEnumerator RampRoutine(float to, float seconds)
    {
        // The start value is read when the coroutine begins, so a ramp that interrupts another
        // continues from the blur reached so far.
        float from = beautify.blurIntensity.value;
        if (seconds <= 0f)
        {
            beautify.blurIntensity.Override(to);
            activeRamp = null;
            yield break;
        }

        float t = 0f;
        while (t < seconds)
        {
            // Unscaled time keeps the blur animating while Time.timeScale is 0.
            t += Time.unscaledDeltaTime;
            float a = Mathf.Clamp01(t / seconds);
            beautify.blurIntensity.Override(Mathf.Lerp(from, to, a));
            yield return null;
        }
        beautify.blurIntensity.Override(to);
        activeRamp = null;
    }
}
