using Unity.Cinemachine;
using UnityEngine;
using System.Collections;

/// <summary>
/// Eases the AmplitudeGain of a Perlin noise component between 0 and the gain it had the first time
/// noise was turned off. Only one ease runs at a time, and a new one cancels the old.
/// </summary>
public class CinemachineNoiseEaser : MonoBehaviour
{
    [Header("Target")]
    [Tooltip("The CinemachineCamera whose noise should be eased. Auto-found on this GameObject if left empty — so you can either put this script directly on the vcam, or leave it on a manager object and assign both fields below manually.")]
    [SerializeField] private CinemachineCamera targetCamera;

    [Tooltip("The Basic Multi Channel Perlin noise component. Auto-found on the target camera's GameObject if left empty.")]
    [SerializeField] private CinemachineBasicMultiChannelPerlin noise;

    [Header("Ease")]
    [Tooltip("Default duration (seconds) used by the no-argument DisableNoise()/EnableNoise() overloads — handy for wiring straight to a UnityEvent/UI button with no extra setup.")]
    [SerializeField, Min(0f)] private float defaultEaseDuration = 1f;

    [Tooltip("Shape of the ease. Default is a smooth in/out curve; make it linear, add overshoot, etc.")]
    [SerializeField] private AnimationCurve easeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Tooltip("Ease using unscaled time, so this still works while Time.timeScale is 0 (paused menus etc). Turn off if you want the ease itself to freeze along with the game.")]
    [SerializeField] private bool useUnscaledTime = true;

    [Header("Debug")]
    [SerializeField] private bool verboseLogging;

    // Read-only state so other systems (e.g. a camera controller) can query whether
    // noise is currently disabled instead of needing to hold their own reference.
    public bool IsNoiseDisabled { get; private set; }

    /// <summary>
    /// A value of -1 means nothing has been recorded yet. Any gain of 0 or more counts as recorded.
    /// </summary>
    private float _originalAmplitudeGain = -1f;
    private Coroutine _easeRoutine;

    void Awake()
    {
        // Fallback auto-find. On Cinemachine 3, vcams are "CinemachineCamera" (NOT the old
        // "CinemachineVirtualCamera" component Cinemachine 2.x used in tutorials) — so
        // anything that still wires up `CinemachineVirtualCamera` won't compile against v3.
        if (targetCamera == null) targetCamera = GetComponent<CinemachineCamera>();
        if (noise == null && targetCamera != null) noise = targetCamera.GetComponent<CinemachineBasicMultiChannelPerlin>();

        if (noise == null)
        {
            Debug.LogWarning("[CinemachineNoiseEaser] No CinemachineBasicMultiChannelPerlin found. " +
                             "Assign 'Noise' directly, or make sure the target camera has one " +
                             "(Add Component > Cinemachine > Procedural Motion > Basic Multi Channel Perlin " +
                             "on the same GameObject as the CinemachineCamera).", this);
        }
    }

    // ------------------------------------------------------------------
    // Public API — safe to wire directly into UnityEvents / UI buttons.
    // ------------------------------------------------------------------

    // No-arg convenience overloads (use defaultEaseDuration).
    public void DisableNoise() => DisableNoise(defaultEaseDuration);
    public void EnableNoise()  => EnableNoise(defaultEaseDuration);

    /// <summary>Smoothly ease the noise's AmplitudeGain down to 0.</summary>
    public void DisableNoise(float seconds)
    {
        if (noise == null) return;

        // Capture the original gain only once, the first time noise is disabled.
        if (_originalAmplitudeGain < 0f) _originalAmplitudeGain = noise.AmplitudeGain;
        // The ease starts from the live gain, so stopping halfway through an enable continues
        // smoothly from that point without a jump.
        EaseAmplitudeTo(0f, seconds);
        // This flag flips at once, not when the ease ends. Calling ToggleNoise mid-ease therefore
        // reverses direction.
        IsNoiseDisabled = true;
        if (verboseLogging) Debug.Log($"[CinemachineNoiseEaser] Easing noise OFF over {seconds:F2}s (was {_originalAmplitudeGain:F2}).", this);
    }

    /// <summary>Smoothly ease the noise's AmplitudeGain back to its original (or current) value.</summary>
    public void EnableNoise(float seconds)
    {
        if (noise == null) return;

        // Falls back to the current live AmplitudeGain only if nothing ever captured an original.
        float target = _originalAmplitudeGain >= 0f ? _originalAmplitudeGain : noise.AmplitudeGain;
        EaseAmplitudeTo(target, seconds);
        IsNoiseDisabled = false;
        if (verboseLogging) Debug.Log($"[CinemachineNoiseEaser] Easing noise ON over {seconds:F2}s (target={target:F2}).", this);
    }

    /// <summary>
    /// Hard-set noise off immediately, no ease. For when you specifically want a cut with no fade
    /// (snapping photo moments, scripted shove hits, anything where a slow fade would read as a
    /// wrong/lagged initial reaction rather than a smooth transition).
    /// </summary>
    public void SetNoiseDisabledInstant()
    {
        if (noise == null) return;

        // The gain is recorded before zeroing, so a later enable restores it instead of 0.
        if (_originalAmplitudeGain < 0f) _originalAmplitudeGain = noise.AmplitudeGain;
        // A running ease is cancelled first; otherwise it would overwrite the hard-set value on
        // its next frame.
        CancelEase();
        noise.AmplitudeGain = 0f;
        IsNoiseDisabled = true;
    }

    /// <summary>Hard-restore noise immediately, no ease — the counterpart to SetNoiseDisabledInstant().</summary>
    public void SetNoiseEnabledInstant()
    {
        if (noise == null) return;

        CancelEase();
        // If no gain was ever recorded, this assigns the current gain to itself and nothing
        // changes.
        noise.AmplitudeGain = _originalAmplitudeGain >= 0f ? _originalAmplitudeGain : noise.AmplitudeGain;
        IsNoiseDisabled = false;
    }

    /// <summary>Flip between enabled/disabled, easing over the default duration.</summary>
    public void ToggleNoise()
    {
        if (IsNoiseDisabled) EnableNoise();
        else DisableNoise();
    }

    // ------------------------------------------------------------------
    // Internals
    // ------------------------------------------------------------------

    private void EaseAmplitudeTo(float target, float duration)
    {
        CancelEase();

        // A zero or negative duration snaps to the target with no coroutine. This also keeps the
        // division in EaseRoutine away from zero.
        if (duration <= 0f)
        {
            noise.AmplitudeGain = target;
            return;
        }

        _easeRoutine = StartCoroutine(EaseRoutine(noise.AmplitudeGain, target, duration));
    }

    private IEnumerator EaseRoutine(float from, float to, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            // Time is added before the first evaluation, so the first frame is already partway.
            // Example: easing from 2 to 0 over 1 s with a linear curve gives 1.5 after 0.25 s.
            elapsed += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            float eased = easeCurve.Evaluate(t);
            // LerpUnclamped lets a curve that overshoots past 0 or 1 carry the gain beyond its
            // endpoints.
            noise.AmplitudeGain = Mathf.LerpUnclamped(from, to, eased);
            yield return null;
        }

        noise.AmplitudeGain = to; // snap to exact target on the last frame
        _easeRoutine = null;
    }

    private void CancelEase()
    {
        if (_easeRoutine != null)
        {
            StopCoroutine(_easeRoutine);
            _easeRoutine = null;
        }
    }
}
