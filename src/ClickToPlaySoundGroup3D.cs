using System;
using System.Collections;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.Playables;

/// <summary>
/// Taps an object to play its Master Audio Sound Group.
///
/// Built for VO hotspots, and works this flow:
///
///   • Tap while NOTHING is playing            → PLAY the clip in 3D, at that
///                                                object's spot.
///   • Tap the SAME object while it's playing  → PAUSE it where it is
///     (and optionally swap in a "Paused" label).
///   • Tap the SAME object again                → UNPAUSE and resume from there,
///     (and restore the label).
///   • Tap the SAME object after it finished    → REPLAY it.
///   • Tap a DIFFERENT object at any time       → the previous clip stops and the
///                                                new one plays immediately.
///
/// How the pause works:
///   Master Audio has no "pause this one voice" call, so we hold the actual
///   <see cref="SoundGroupVariation"/> that was acting when we triggered it. On
///   pause we pause the Sound Group and, if its Audio Source is still playing,
///   pause that source directly; on unpause we do the reverse. If the variation
///   was stopped meanwhile, the clip can be replayed and seeked back to the
///   paused position.
///
/// Setup (per hotspot GameObject):
///   1. Make sure the object has a Collider (a MeshCollider to trace the model's
///      shape, or a BoxCollider for a simple clear-bounds spot).
///   2. Set its Layer to whatever "Clickable layers" covers.
///   3. Give it a Sound Group whose name is exactly the object's GameObject name
///      (e.g. "SG_Trumpet"), and set the group's audition to 3D.
///   4. Optionally drop this onto an empty GameObject, assign the camera (or
///      leave blank to use Camera.main), and wire OnClicked / pausedTextTarget
///      from the Inspector.
/// </summary>
public class ClickToPlaySoundGroup3D : MonoBehaviour
{
    /// <summary>Fired when a clickable object is tapped. Passes the clicked GameObject.</summary>
    [Serializable] public class ClickEvent : UnityEvent<GameObject> { }

    [Tooltip("Camera used to cast the ray. Falls back to Camera.main if left empty.")]
    public Camera raycastCamera;
    [Header("Raycasting")]
    [Tooltip("Only colliders on these layers respond to taps.")]
    public LayerMask clickableLayers = ~0;
    public float maxDistance = 1000f;
    [Tooltip("Whether the ray should hit trigger colliders too.")]
    public QueryTriggerInteraction hitTriggers = QueryTriggerInteraction.Collide;

    [Header("Master Audio (Sound Groups)")]
    [Tooltip("Trim whitespace from the GameObject name before matching the Sound Group.")]
    public bool trimObjectName = true;
    [Tooltip("Group volume a clip is reset to when (re)played. Match this to your " +
             "Sound Group's normal design volume (1 = full).")]
    [Range(0f, 1f)]
    public float fullVolume = 1f;
    [Tooltip("Follow the object as it moves. Off = plays at the object's position at " +
             "click time (fine for static VO spots).")]
    public bool followTransform;

    [Header("Debounce")]
    [Tooltip("Ignore repeat taps on the same clip for this long (seconds). " +
             "Also stops a quick double-tap from pausing the instant a clip starts.")]
    public float toggleCooldown = 0.25f;
    [Header("Pause")]
    [Tooltip("Optional uGUI TextMeshPro label whose text is temporarily changed while " +
             "paused, then restored on unpause. Leave empty if you don't want a text swap.")]
    public TMP_Text pausedTextTarget;
    [Header("UI")]
    public bool ignoreTapsOverUI = true;
    [Tooltip("Text shown on the label above while paused. The original string is " +
             "remembered and put back on unpause.")]
    [TextArea] public string pausedText = "Paused";

    [Tooltip("Optional Animator that is (re)STARTED from the beginning of its current state " +
             "every time a clip plays (fresh play or replay), and FROZEN (speed set to 0, " +
             "holding the current pose) while paused / restored on unpause. Use for an " +
             "animation that should only run while the audio is playing. Tip: you can drag " +
             "the GameObject straight onto this field and Unity grabs its Animator. " +
             "Note: the field only freezes/thaws — see StartAnimator() for what actually " +
             "kicks playback off on a click.")]
    public Animator pauseAnimator;

    [Tooltip("When on, the PlayableDirector on the SAME child GameObject that gets " +
             "auto-enabled on play (found under Child Parent, matched by name) is paused " +
             "with the audio and resumed on unpause. Use for subtitles / captions driven by " +
             "a Timeline. No slot needed — it's discovered dynamically from whichever child " +
             "was switched on.")]
    public bool pauseChildDirector = true;

    [Tooltip("When on, pausing also DISABLES that same dynamically-selected child GameObject " +
             "entirely (not just its Timeline), and re-enables it on unpause. Use when freezing " +
             "the Timeline isn't enough and you need the whole child switched off while paused. " +
             "Note: because the GameObject is disabled, its Timeline restarts (via OnEnable) " +
             "rather than resuming on unpause.")]
    public bool disableChildOnPause;

    [Tooltip("If Master Audio has STOPPED the paused variation by the time you unpause (some " +
             "Sound Group / clip setups do this for non-looping clips whose scheduled end " +
             "passes while paused), resume by replaying the clip and seeking back to the " +
             "paused position. Keeps 'unpause' working even when a true pause didn't survive. " +
             "Turn off for strict pause-only behaviour.")]
    public bool resumeByReplayIfStopped = true;

    [Tooltip("GameObject(s) toggled (on↔off) when pausing, and returned to their original state " +
             "on unpause. Add at least one — e.g. a 'PAUSED' overlay, pause icon, or a UI panel.")]
    public GameObject[] pauseToggleObjects;

    [Header("Events")]
    [Tooltip("Fired when a clickable object is tapped. Passes the clicked GameObject.")]
    public ClickEvent OnClicked;

    [Header("Child enabling")]
    [Tooltip("Parent whose child (named after the triggered sound) gets switched on. " +
             "Drag your container GameObject here.")]
    public GameObject childParent;
    [Tooltip("Disable ALL of childParent's direct children first, so only the matching " +
             "one is left on (exclusive).")]
    public bool disableSiblingsFirst = true;
    [Tooltip("Automatically switch on the matching child whenever a sound plays. Uses the " +
             "exact name being played, so it's reliable regardless of event wiring. " +
             "Leave off if you'd rather call EnableChildMatchingSound yourself.")]
    public bool autoEnableChildOnPlay = true;

    [Tooltip("When FadeOutCurrent finishes, switch OFF all of childParent's children — " +
             "closes the child that was enabled on play back off again.")]
    public bool disableChildrenAfterFadeOut = true;
    [Header("Fade Out")]
    [Tooltip("Hand-picked GameObject(s) switched OFF the instant a fade-out STARTS — " +
             "regardless of pause state, Timeline logic, or the dynamic child lookup. " +
             "A guaranteed 'make sure this is gone' slot. Add one or more.")]
    public GameObject[] disableOnFadeOutStart;

    [Header("Debug")]
    [Tooltip("Log taps, hits and plays to the Console to diagnose 'nothing happens'.")]
    public bool verboseLogging;

    [Tooltip("Detailed pause/unpause diagnostics: which GameObject was hit, which Sound " +
             "Group and variation are being paused/resumed, the variation's clip name, " +
             "and whether it's actually playing before/after. Turn on to see exactly what " +
             "the script is picking up.")]
    public bool diagnosticLogging = true;

    private string _lastClipName;
    /// <summary>
    /// Far in the past, so the first same-clip tap is never debounced.
    /// </summary>
    private float _lastTriggerTime = -999f;
    private Coroutine _fadeRoutine;
    private bool _clipActive;            // a sound has been played (and not faded out)
    private bool _isPaused;              // current clip is frozen
    private bool _isFading;              // a fade-out is in progress
    private SoundGroupVariation _currentVariation; // the variation acting for the current clip
    private Transform _lastWhere;        // where we played it (used by resume fallback)
    private AudioClip _pausedClip;       // clip of the paused variation (resume fallback)
    private float _pausedTime;           // its live playback position (resume fallback)
    private bool _pausedTextSaved;
    private string _originalText;
    private bool[] _toggleOriginalStates;
    private float _animatorOriginalSpeed;
    private bool _animatorPaused;
    private PlayableDirector _currentDirector; // director auto-found under childParent for the current clip
    private GameObject _currentChild;             // the child enabled for the current clip
    private bool _directorPaused;
    private bool _childDisabledForPause;

    private void Awake()
    {
        // Resolved once; if no camera exists yet, Update logs a warning on each tap until one is
        // assigned.
        if (raycastCamera == null) raycastCamera = Camera.main;
    }

    private void Update()
    {
        if (!TryGetTap(out var screenPos, out var fingerId)) return;
        if (ignoreTapsOverUI && IsPointerOverUI(fingerId)) return;

        if (raycastCamera == null)
        {
            Debug.LogWarning("[SoundGroup3D] No camera assigned and Camera.main not found.", this);
            return;
        }

        if (verboseLogging) Debug.Log($"[SoundGroup3D] Tap detected at {screenPos}.");

        var ray = raycastCamera.ScreenPointToRay(screenPos);
        if (Physics.Raycast(ray, out var hit, maxDistance, clickableLayers.value, hitTriggers))
        {
            var go = hit.collider.gameObject;
            var clipName = go.name;
            if (trimObjectName) clipName = clipName.Trim();
            if (verboseLogging)
                Debug.Log($"[SoundGroup3D] Ray hit '{clipName}'.", hit.collider);

            // OnClicked fires before HandleTap, so listeners still see the previous _lastClipName,
            // and it fires even when the tap is then ignored by a running fade-out.
            if (OnClicked != null) OnClicked.Invoke(go);
            HandleTap(clipName, hit.collider.transform);
        }
        else if (verboseLogging)
        {
            Debug.Log("[SoundGroup3D] Tap hit nothing on the clickable layers (check layer mask / colliders).");
        }
    }

    /// <summary>
    /// Decides what a tap on this object should do: unpause, pause or replay the
    /// same clip, or play a different one.
    /// </summary>
    private void HandleTap(string clipName, Transform where)
    {
        if (string.IsNullOrEmpty(clipName)) return;
        if (_isFading)
        {
            if (verboseLogging)
                Debug.Log("[SoundGroup3D] Tap ignored — a fade-out is in progress.", this);
            return;
        }

        // _clipActive is cleared by a failed play and by a finished fade-out, so the next tap on
        // the same object after either of these takes the fresh-play path.
        bool sameClip = _clipActive && clipName == _lastClipName;
        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] Tap → sound '{clipName}' | sameClip={sameClip} " +
                      $"isPaused={_isPaused} clipActive={_clipActive} lastClip='{_lastClipName}'", this);

        if (sameClip)
        {
            // Debounce only applies to repeat taps on the same clip, and a different hotspot is
            // never delayed. It uses unscaled time so it still works with Time.timeScale at 0, and
            // PlayClipAtTransform also stamps the time, so a double-tap cannot pause a clip the
            // instant it starts.
            if (Time.unscaledTime - _lastTriggerTime < toggleCooldown) return;
            _lastTriggerTime = Time.unscaledTime;

            // Checked before IsCurrentVariationPlaying because a paused Audio Source reports
            // isPlaying as false; in the other order a paused clip would look finished and be
            // replayed from the start.
            if (_isPaused)
            {
                if (diagnosticLogging)
                    Debug.Log("[SoundGroup3D DIAG] Branch = UNPAUSE", this);
                UnpauseCurrent();
                return;
            }

            if (IsCurrentVariationPlaying())
            {
                if (diagnosticLogging)
                    Debug.Log("[SoundGroup3D DIAG] Branch = PAUSE", this);
                PauseCurrent();
                return;
            }

            if (diagnosticLogging)
                Debug.Log("[SoundGroup3D DIAG] Branch = REPLAY (variation not playing → treated as finished)", this);
            PlayClipAtTransform(clipName, where);
            return;
        }

        if (diagnosticLogging)
            Debug.Log("[SoundGroup3D DIAG] Branch = PLAY (new/different clip)", this);
        PlayClipAtTransform(clipName, where);
    }

    /// <summary>
    /// Plays a named Master Audio Sound Group as a 3D sound at the given transform
    /// (cast as an "Audio Source" during play), and switches on the matching child.
    /// Public so you can also wire this from events.
    /// </summary>
    public void PlayClipAtTransform(string clipName, Transform where)
    {
        if (string.IsNullOrEmpty(clipName) || where == null) return;
        if (MasterAudio.SafeInstance == null)
        {
            Debug.LogWarning("[SoundGroup3D] No Master Audio prefab found in the scene. Add the MasterAudio prefab.", this);
            return;
        }

        _lastTriggerTime = Time.unscaledTime;
        // Clears _isFading as well, so a play wired from an event during a fade-out cancels the
        // pending child close and the state reset.
        CancelFadeRoutine();

        // If something's paused, stop and clear it so the new sound plays fresh.
        if (_isPaused)
        {
            // A paused clip is stopped and its pause side effects are undone before the new play,
            // so StartAnimator and the child switch below begin from the unpaused state.
            if (!string.IsNullOrEmpty(_lastClipName))
                MasterAudio.StopAllOfSound(_lastClipName);
            RestorePauseSideEffects();
            _isPaused = false;
        }
        else if (_clipActive && !string.IsNullOrEmpty(_lastClipName) && _lastClipName != clipName)
        {
            // Switching to a different hotspot: cut the previous clip instantly.
            MasterAudio.StopAllOfSound(_lastClipName);
            if (verboseLogging)
                Debug.Log($"[SoundGroup3D] Switching hotspot — stopped previous clip '{_lastClipName}' instantly (no fade).", this);
        }

        // Safety net: stop any lingering instance of this same group first so
        // PlaySound always creates and tracks a fresh one. Harmless if nothing
        // is playing.
        MasterAudio.StopAllOfSound(clipName);
        // Resets the group volume on every play, so an earlier volume change does not carry into
        // this play.
        MasterAudio.SetGroupVolume(clipName, fullVolume); // hard reset to normal

        var result = followTransform
            ? MasterAudio.PlaySound3DFollowTransform(clipName, where)
            : MasterAudio.PlaySound3DAtTransform(clipName, where);

        // A null result is handled the same way as SoundPlayed being false.
        if (result == null || !result.SoundPlayed)
        {
            Debug.LogWarning($"[SoundGroup3D] Sound Group '{clipName}' didn't play. " +
                             $"Check the group exists, the name matches, and it isn't at its voice limit.", where);
            _currentVariation = null;
            _clipActive = false;
        }
        else
        {
            _currentVariation = result.ActingVariation;
            _clipActive = true;
            _lastWhere = where;   // remembered for the resume fallback
            StartAnimator(); // (re)start the animation from the beginning — play/replay
            if (verboseLogging)
                Debug.Log($"[SoundGroup3D] Playing '{clipName}' in 3D at '{where.name}'.", where);
        }

        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] PLAY group '{clipName}' | " +
                      $"SoundPlayed={result != null && result.SoundPlayed} | {DescribeVariation()}", this);

        // Set even when the sound failed to play, so FadeOutCurrent and the parameterless
        // EnableChildMatchingSound still target this name.
        _lastClipName = clipName;

        // Show this sound's own child under the parent, hide the rest.
        if (autoEnableChildOnPlay && childParent != null)
            EnableChildMatchingSound(childParent, clipName);
    }

    /// <summary>
    /// Freezes the sound at its current position: pauses its Sound Group and,
    /// if the acting variation's Audio Source is still playing, pauses that
    /// source directly.
    /// </summary>
    private void PauseCurrent()
    {
        if (string.IsNullOrEmpty(_lastClipName) || MasterAudio.SafeInstance == null) return;

        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] PAUSE group '{_lastClipName}' | before: {DescribeVariation()} | " +
                      $"disableChildOnPause={disableChildOnPause} pauseChildDirector={pauseChildDirector} " +
                      $"childCaptured={_currentChild != null} directorCaptured={_currentDirector != null}", this);

        // Capture the playback position first so resume can fall back to seek if
        // Master Audio happens to have stopped the variation by unpause time.
        _pausedClip = null;
        _pausedTime = 0f;
        if (_currentVariation != null && _currentVariation.VarAudio != null &&
            _currentVariation.VarAudio.clip != null)
        {
            _pausedClip = _currentVariation.VarAudio.clip;
            _pausedTime = _currentVariation.VarAudio.time;
        }

        MasterAudio.PauseSoundGroup(_lastClipName);

        // If the variation is still reporting isPlaying, force-pause it through
        // Unity directly so what the user hears matches the paused state.
        if (_currentVariation != null && _currentVariation.VarAudio != null &&
            _currentVariation.VarAudio.isPlaying)
        {
            _currentVariation.VarAudio.Pause();
        }

        _isPaused = true;
        ApplyPauseSideEffects();
        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] PAUSE done | after: {DescribeVariation()}", this);
        if (verboseLogging) Debug.Log($"[SoundGroup3D] Paused '{_lastClipName}'.", this);
    }

    /// <summary>
    /// Resumes the frozen sound from the exact position it was paused at, by
    /// unfreezing the same variation's Audio Source.
    /// </summary>
    private void UnpauseCurrent()
    {
        if (string.IsNullOrEmpty(_lastClipName) || MasterAudio.SafeInstance == null) return;

        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] UNPAUSE group '{_lastClipName}' | before: {DescribeVariation()}", this);

        MasterAudio.UnpauseSoundGroup(_lastClipName);

        // If the source still isn't playing, force-resume it through Unity.
        if (_currentVariation != null && _currentVariation.VarAudio != null &&
            !_currentVariation.VarAudio.isPlaying && _currentVariation.VarAudio.clip != null)
        {
            _currentVariation.VarAudio.UnPause();
        }

        bool resumed = _currentVariation != null && _currentVariation.VarAudio != null &&
                       _currentVariation.VarAudio.isPlaying;

        // Fallback: if the variation had been stopped (clip finished while paused),
        // start it again and jump back to the paused position.
        if (resumeByReplayIfStopped && !resumed && _pausedClip != null && _lastWhere != null)
        {
            var result = followTransform
                ? MasterAudio.PlaySound3DFollowTransform(_lastClipName, _lastWhere)
                : MasterAudio.PlaySound3DAtTransform(_lastClipName, _lastWhere);
            if (result != null && result.SoundPlayed && result.ActingVariation != null)
            {
                _currentVariation = result.ActingVariation;
                var src = _currentVariation.VarAudio;
                if (src != null && src.clip != null)
                    src.time = Mathf.Clamp(_pausedTime, 0f, Mathf.Max(0f, src.clip.length - 0.05f));
                resumed = true;
                if (diagnosticLogging)
                    Debug.Log($"[SoundGroup3D DIAG] UNPAUSE fallback — re-triggered and seeked to " +
                              $"{_pausedTime:F2}s. {DescribeVariation()}", this);
            }
        }

        if (diagnosticLogging)
        {
            if (resumed)
                Debug.Log($"[SoundGroup3D DIAG] UNPAUSE done — RESUMED | after: {DescribeVariation()}", this);
            else
                Debug.LogWarning($"[SoundGroup3D DIAG] UNPAUSE done — DID NOT RESUME (no live paused " +
                                 $"voice and no captured position to re-seek). after: {DescribeVariation()}", this);
        }

        // Cleared so a later unpause cannot seek to an old position.
        _pausedClip = null;
        _isPaused = false;
        RestorePauseSideEffects();
        if (verboseLogging) Debug.Log($"[SoundGroup3D] Resumed '{_lastClipName}'.", this);
    }

    /// <summary>
    /// Fades the current sound out over <paramref name="fadeSeconds"/> using
    /// Master Audio's built-in fade. Call this from e.g. a Continue
    /// button. Does nothing if nothing has been played.
    /// </summary>
    public void FadeOutCurrent(float fadeSeconds)
    {
        if (string.IsNullOrEmpty(_lastClipName)) return;
        if (MasterAudio.SafeInstance == null) return;

        // Capture whether we're fading while paused BEFORE we clear the paused
        // flag — while paused the group is frozen, so Master Audio's fade
        // wouldn't run at all; we have to stop it directly instead.
        bool wasPaused = _isPaused;
        // Text, animator and toggles are put back here. The director and the disabled child are
        // not restored; their flags are just cleared, because the current child is switched off
        // below anyway.
        if (_isPaused)
        {
            RestorePausedText();
            RestoreAnimator();
            RestorePauseToggle();
            _directorPaused = false;
            _childDisabledForPause = false;
            _isPaused = false;
        }

        // Hard-close the hand-picked objects immediately, before anything else —
        // independent of pause state / timelines / the child logic, so a Continue
        // can ALWAYS close these regardless of state.
        DisableFadeOutStartObjects();

        // When paused, close the current child right away; during a normal
        // fade-out the coroutine switches the children off after the delay.
        if (wasPaused && _currentChild != null)
            _currentChild.SetActive(false);

        // Clamps zero or negative input, so FadeOutCurrent(0) still waits 0.01 s before the
        // children are closed.
        float delay = Mathf.Max(0.01f, fadeSeconds);
        // Must run before _isFading is set, because CancelFadeRoutine clears _isFading.
        CancelFadeRoutine();
        _isFading = true;

        if (wasPaused)
        {
            // Paused → the group is frozen, so do NOT use Master Audio's fade
            // (a frozen fade never advances). Just stop the sound outright.
            MasterAudio.StopAllOfSound(_lastClipName);
        }
        else
        {
            // Normal playback → let Master Audio fade it out over the delay.
            MasterAudio.FadeOutAllOfSound(_lastClipName, delay);
        }

        // Disable childParent's children and clear state only after the delay.
        _fadeRoutine = StartCoroutine(FadeOutRoutine(childParent, delay, wasPaused));
    }

    private IEnumerator FadeOutRoutine(GameObject parent, float delay, bool wasPaused)
    {
        // Realtime wait, so the close still happens when Time.timeScale is 0.
        yield return new WaitForSecondsRealtime(delay);

        if (disableChildrenAfterFadeOut && parent != null)
        {
            var t = parent.transform;
            for (int i = 0; i < t.childCount; i++)
                t.GetChild(i).gameObject.SetActive(false);
            if (verboseLogging)
                Debug.Log($"[SoundGroup3D] Fade-out complete — disabled all children of '{parent.name}'.", parent);
        }

        // If we were paused when the fade started, make sure THIS child is
        // closed too, while the child reference is still intact.
        if (wasPaused && _currentChild != null)
            _currentChild.SetActive(false);

        // _lastClipName is kept, so a later FadeOutCurrent can still target the group. Clearing
        // _clipActive makes the next tap on the same object play fresh.
        _isFading = false;
        _clipActive = false;
        _isPaused = false;
        _currentVariation = null;
        _currentDirector = null;
        _currentChild = null;
        _childDisabledForPause = false;
        _fadeRoutine = null;
    }

    private void CancelFadeRoutine()
    {
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }
        // Cleared even when no routine was running.
        _isFading = false;
    }

    private void ApplyPausedText()
    {
        if (pausedTextTarget == null) return;
        // The original is saved only once per pause, so a second apply cannot record the "Paused"
        // string as the original.
        if (!_pausedTextSaved)
        {
            _originalText = pausedTextTarget.text;
            _pausedTextSaved = true;
        }
        pausedTextTarget.text = pausedText;
    }

    private void RestorePausedText()
    {
        if (pausedTextTarget == null) return;
        if (_pausedTextSaved)
        {
            pausedTextTarget.text = _originalText;
            _pausedTextSaved = false;
        }
    }

    /// <summary>
    /// Toggles (activates ↔ deactivates) the configured GameObjects, remembering
    /// each one's original state so they can be returned to it when unpausing.
    /// </summary>
    private void ApplyPauseToggle()
    {
        if (pauseToggleObjects == null || pauseToggleObjects.Length == 0) return;
        // A new array is made on each apply, indexed the same as pauseToggleObjects. Null entries
        // are skipped here and again on restore.
        _toggleOriginalStates = new bool[pauseToggleObjects.Length];
        for (int i = 0; i < pauseToggleObjects.Length; i++)
        {
            var go = pauseToggleObjects[i];
            if (go == null) continue;
            _toggleOriginalStates[i] = go.activeSelf;
            go.SetActive(!go.activeSelf); // inverts the current state
        }
    }

    private void RestorePauseToggle()
    {
        if (pauseToggleObjects == null || _toggleOriginalStates == null) return;
        // Uses the shorter length in case the object list was resized while paused.
        int n = Mathf.Min(pauseToggleObjects.Length, _toggleOriginalStates.Length);
        for (int i = 0; i < n; i++)
        {
            var go = pauseToggleObjects[i];
            if (go == null) continue;
            go.SetActive(_toggleOriginalStates[i]); // restore
        }
        // Cleared so a second restore without a new apply does nothing.
        _toggleOriginalStates = null;
    }

    /// <summary>All the "while paused" side effects grouped together.</summary>
    private void ApplyPauseSideEffects()
    {
        ApplyPausedText();
        ApplyAnimatorPause();
        // The two pause modes are exclusive. When the child is disabled, the director is not
        // paused separately.
        if (disableChildOnPause)
            DisableCurrentChildForPause();
        else
            ApplyDirectorPause();
        ApplyPauseToggle();
    }

    private void RestorePauseSideEffects()
    {
        RestorePausedText();
        RestoreAnimator();
        // Either re-enable the child disabled for pause, or resume the paused director.
        if (_childDisabledForPause) ReEnableCurrentChildAfterPause();
        else RestoreDirector();
        RestorePauseToggle();
    }

    /// <summary>Play/replay: (re)start the animation from its beginning, and
    /// make sure it's enabled / active / unfrozen so it actually starts.</summary>
    private void StartAnimator()
    {
        if (pauseAnimator == null) return;

        // Clear any leftover pause freeze first.
        pauseAnimator.speed = 1f;
        _animatorPaused = false;

        // A deactivated Animator can't Play().
        if (!pauseAnimator.gameObject.activeInHierarchy)
            pauseAnimator.gameObject.SetActive(true);
        if (!pauseAnimator.enabled)
            pauseAnimator.enabled = true;

        // Restart the current state from frame 0.
        var st = pauseAnimator.GetCurrentAnimatorStateInfo(0);
        pauseAnimator.Play(st.fullPathHash, 0, 0f);
        // Evaluates the first pose right away instead of waiting for the next frame.
        pauseAnimator.Update(0f); // apply the first pose immediately

        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] Animator '{pauseAnimator.name}' started " +
                      $"(speed=1, state restarted).", pauseAnimator);
    }

    /// <summary>Freeze the animation at its current pose while paused.</summary>
    private void ApplyAnimatorPause()
    {
        // The guard keeps a second apply from saving 0 as the speed to restore.
        if (pauseAnimator == null || _animatorPaused) return;
        _animatorOriginalSpeed = pauseAnimator.speed;
        pauseAnimator.speed = 0f;
        _animatorPaused = true;
    }

    /// <summary>Let the animation run again on unpause.</summary>
    private void RestoreAnimator()
    {
        if (pauseAnimator == null || !_animatorPaused) return;
        pauseAnimator.speed = _animatorOriginalSpeed;
        _animatorPaused = false;
    }

    /// <summary>Freeze the currently-found PlayableDirector alongside the audio.</summary>
    private void ApplyDirectorPause()
    {
        if (!pauseChildDirector || _currentDirector == null || _directorPaused) return;
        // A director that is not playing is left alone. _directorPaused then stays false, so
        // RestoreDirector will not Resume it.
        if (_currentDirector.state == PlayState.Playing)
        {
            _currentDirector.Pause();
            _directorPaused = true;
        }
    }

    /// <summary>Let the currently-found PlayableDirector run again on unpause.</summary>
    private void RestoreDirector()
    {
        if (_currentDirector == null || !_directorPaused) return;
        _currentDirector.Resume();
        _directorPaused = false;
    }

    /// <summary>
    /// Disables the dynamically-enabled child GameObject for the current clip
    /// entirely while paused — its whole hierarchy, Timeline included, goes
    /// inactive with it.
    /// </summary>
    private void DisableCurrentChildForPause()
    {
        if (_currentChild == null || _childDisabledForPause) return;
        _currentChild.SetActive(false);
        _childDisabledForPause = true;
        // In this mode RestoreDirector must not run, so the flag is kept false.
        _directorPaused = false; // the normal director pause doesn't apply in this mode
    }

    /// <summary>
    /// Re-enables the child disabled for pause, via ActivateWithReset so its
    /// Timeline restarts from the beginning.
    /// </summary>
    private void ReEnableCurrentChildAfterPause()
    {
        if (_currentChild == null)
        {
            _childDisabledForPause = false;
            return;
        }
        // Goes through a disabled → enabled transition, so the child's Timeline restarts instead
        // of resuming.
        ActivateWithReset(_currentChild);
        _childDisabledForPause = false;
    }

    /// <summary>
    /// Instantly deactivates the hand-picked disableOnFadeOutStart objects when a
    /// fade-out begins. Independent of pause state, timelines, and the dynamic
    /// child lookup, so a Continue can always close these regardless of state.
    /// </summary>
    private void DisableFadeOutStartObjects()
    {
        if (disableOnFadeOutStart == null) return;
        for (int i = 0; i < disableOnFadeOutStart.Length; i++)
        {
            var go = disableOnFadeOutStart[i];
            if (go != null) go.SetActive(false);
        }
    }

    private bool IsCurrentVariationPlaying()
    {
        return _currentVariation != null
            && _currentVariation.VarAudio != null
            && _currentVariation.VarAudio.isPlaying;
    }

    /// <summary>Whether the current clip's variation is actually playing right now.</summary>
    public bool IsClipAudible => IsCurrentVariationPlaying();

    /// <summary>Diagnostic one-liner about the acting variation, its Audio Source, and its clip.</summary>
    private string DescribeVariation()
    {
        if (_currentVariation == null) return "variation=<null>";
        var src = _currentVariation.VarAudio;
        if (src == null) return $"variation='{_currentVariation.name}' VarAudio=<null>";
        string clip = src.clip != null ? src.clip.name : "<no clip>";
        return $"variation='{_currentVariation.name}' clip='{clip}' isPlaying={src.isPlaying} " +
               $"time={src.time:F2}s loop={src.loop}";
    }

    /// <summary>
    /// Enables the single GameObject under <see cref="childParent"/> whose name
    /// matches the last played sound (e.g. clip "MS_VO-1" → the child named "MS_VO-1"),
    /// and (optionally) disables all the direct children first so only that one is on.
    ///
    /// Match is by exact name, searched through the parent's whole subtree
    /// (inactive objects included).
    /// </summary>
    public bool EnableChildMatchingSound()
    {
        // Uses the last played name, which stays empty until a sound has been played.
        return EnableChildMatchingSound(childParent, _lastClipName);
    }

    /// <summary>Enable the child matching the given sound name under <see cref="childParent"/>.</summary>
    public bool EnableChildMatchingSound(string soundName)
    {
        return EnableChildMatchingSound(childParent, soundName);
    }

    /// <summary>Enable the child matching the last played clip under a given parent.</summary>
    public bool EnableChildMatchingSound(GameObject parent)
    {
        return EnableChildMatchingSound(parent, _lastClipName);
    }

    /// <summary>
    /// The core: enable the child whose name matches <paramref name="soundName"/> under
    /// <paramref name="parent"/>. Returns false (with a warning) if either is missing
    /// or no match is found.
    /// </summary>
    public bool EnableChildMatchingSound(GameObject parent, string soundName)
    {
        if (parent == null)
        {
            Debug.LogWarning("[SoundGroup3D] EnableChildMatchingSound called with no parent. " +
                             "Drag a GameObject onto Child Parent, or pass one in.", this);
            return false;
        }
        if (string.IsNullOrEmpty(soundName))
        {
            Debug.LogWarning("[SoundGroup3D] EnableChildMatchingSound got an empty sound name. " +
                             "If wired to OnClicked, _lastClipName isn't set yet — use " +
                             "autoEnableChildOnPlay or pass the name explicitly.", this);
            return false;
        }

        // The sound name and each child name are trimmed the same way, so the two compare on equal
        // terms.
        string target = trimObjectName ? soundName.Trim() : soundName;
        var t = parent.transform;

        // A pending fade-out routine must not switch off the child selected here.
        CancelFadeRoutine();

        // 1) Exclusive: switch off all direct children first, so only one is ever on.
        if (disableSiblingsFirst)
        {
            for (int i = 0; i < t.childCount; i++)
                t.GetChild(i).gameObject.SetActive(false);
        }

        // 2) Switch on the child whose name matches, anywhere under the parent.
        //    transform.Find() only checks DIRECT children, so we scan the whole
        //    subtree for the first exact name match instead.
        var candidates = parent.GetComponentsInChildren<Transform>(true);
        // Cleared before searching, so when nothing matches, pause has no child to disable and no
        // director to freeze.
        _currentDirector = null;
        _currentChild = null;
        _childDisabledForPause = false;
        for (int i = 0; i < candidates.Length; i++)
        {
            var child = candidates[i];
            if (child == t) continue; // the parent itself isn't "child of parent"

            string childName = trimObjectName ? child.name.Trim() : child.name;
            if (childName != target) continue;

            // Enable the chain of ancestors up to (excluding) the parent first, or the
            // found child stays hidden regardless of its own active flag.
            for (var p = child.parent; p != null && p != t; p = p.parent)
                p.gameObject.SetActive(true);

            // Reset the child so its internal sequences restart from the beginning.
            ActivateWithReset(child.gameObject);
            _currentChild = child.gameObject;

            // Capture the PlayableDirector that's driving this child's Timeline, so it
            // can be paused/resumed alongside the audio. It can sit directly on the
            // child or nested inside it — check the child itself first, then anything
            // inside it.
            // Only needed when pauseChildDirector is on — skipped entirely otherwise,
            // since GetComponentInChildren is extra per-selection work.
            if (pauseChildDirector)
            {
                // Only the first director is captured: the one on the child if present, otherwise
                // the first one below it.
                _currentDirector = child.GetComponent<PlayableDirector>();
                if (_currentDirector == null)
                    _currentDirector = child.GetComponentInChildren<PlayableDirector>(true);
            }

            if (verboseLogging)
                Debug.Log($"[SoundGroup3D] Enabled child '{child.name}' under '{parent.name}'.", child);
            return true;
        }

        Debug.LogWarning($"[SoundGroup3D] No child named '{target}' found under '{parent.name}' to enable.", parent);
        return false;
    }

    /// <summary>
    /// Activates a GameObject, switching it off first if it's already active, so
    /// it always goes through a disabled → enabled transition and its OnEnable
    /// logic (e.g. a Timeline set to play on awake) runs again from the start.
    /// </summary>
    private static void ActivateWithReset(GameObject go)
    {
        // An active object is switched off first so its OnEnable runs again.
        if (go.activeSelf)
            go.SetActive(false);
        go.SetActive(true);
    }

    /// <summary>Gets a tap position from touch or mouse input.</summary>
    private bool TryGetTap(out Vector2 screenPos, out int fingerId)
    {
        screenPos = default;
        fingerId = -1;

        // Only the first touch counts, and only in its Began phase. While any touch is down, mouse
        // clicks are ignored.
        if (Input.touchCount > 0)
        {
            var t = Input.GetTouch(0);
            if (t.phase != TouchPhase.Began) return false;
            screenPos = t.position;
            fingerId = t.fingerId;
            return true;
        }
        if (Input.GetMouseButtonDown(0))
        {
            screenPos = Input.mousePosition;
            return true;
        }
        return false;
    }

    private bool IsPointerOverUI(int fingerId)
    {
        if (EventSystem.current == null) return false;
        // A fingerId of -1 marks mouse input and uses the no-argument overload.
        return fingerId < 0
            ? EventSystem.current.IsPointerOverGameObject()
            : EventSystem.current.IsPointerOverGameObject(fingerId);
    }
}
