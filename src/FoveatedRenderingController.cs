using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

/// <summary>
/// Drives XR Foveated Rendering on the display subsystem.
///
/// Sets the foveation level on the first running XRDisplaySubsystem, retrying
/// until one is available, and optionally re-applies it every frame.
///
/// Prerequisites:
///  - XR Plug-in Management initialized.
///  - Project Settings > XR Plug-in Management > OpenXR > Foveated Rendering Method
///    set to SRP Foveation (not Legacy).
/// </summary>
public class FoveatedRenderingController : MonoBehaviour
{
    [Tooltip("0 = off (full shading everywhere). 1 = maximum foveation (cheapest, most peripheral detail loss). Try 0.5–0.8 on Quest 3.")]
    [Range(0f, 1f)]
    public float foveationLevel = 0.6f;

    [Tooltip("Re-apply each frame. Cheap, and guards against the level being reset by focus loss, resolution changes, or runtime hiccups.")]
    public bool reapplyEveryFrame = true;

    private readonly List<XRDisplaySubsystem> _displays = new List<XRDisplaySubsystem>();
    private XRDisplaySubsystem _display;
    /// <summary>
    /// A value outside 0..1 means nothing has been applied yet, so the first Apply(false) after a
    /// late-starting display always writes the level.
    /// </summary>
    private float _lastApplied = -1f;

    void OnEnable()
    {
        AcquireDisplay();
        Apply(true);
    }

    void Update()
    {
        if (reapplyEveryFrame)
            Apply(false);
    }

    /// <summary>Call from gameplay to tune level at runtime (e.g. settings menu).</summary>
    public void SetLevel(float level01)
    {
        foveationLevel = Mathf.Clamp01(level01);
        Apply(true);
    }

    private void AcquireDisplay()
    {
        SubsystemManager.GetSubsystems(_displays);
        // Takes the first subsystem found, running or not; Apply checks running. The list is
        // reused so the lookup does not allocate.
        _display = _displays.Count > 0 ? _displays[0] : null;
        if (_display == null)
        {
            Debug.LogWarning("FoveatedRenderingController: no running XRDisplaySubsystem. " +
                             "Check XR is initialized and Foveated Rendering Method is set to SRP Foveation (not Legacy).");
        }
    }

    private void Apply(bool force)
    {
        // Retries happen only when Apply runs. With reapplyEveryFrame off, that is only in
        // OnEnable and SetLevel.
        if (_display == null || !_display.running)
        {
            // Subsystem may start later than OnEnable; retry until it's live.
            AcquireDisplay();
            if (_display == null || !_display.running) return;
            force = true;
        }

        // Clamped again because the field can be set directly, bypassing SetLevel.
        float level = Mathf.Clamp01(foveationLevel);
        // Unforced calls skip the write when the level is unchanged. OnEnable, SetLevel and a
        // newly acquired display force it.
        if (!force && Mathf.Approximately(level, _lastApplied)) return;

        _display.foveatedRenderingLevel = level;
        // No flags: fixed foveation, not gaze-based.
        _display.foveatedRenderingFlags = XRDisplaySubsystem.FoveatedRenderingFlags.None;
        _lastApplied = level;
    }
}
