using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.Playables;
using DarkTonic.MasterAudio;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// XR / VR version of ClickToPlaySoundGroup3D. Instead of a mouse pointer + left-click,
/// it casts a ray from a controller transform and fires it when a button action is pressed.
///
/// Each time the trigger fires, a straight ray is cast from the Raycast Origin's position
/// along its local +Z (forward). If that ray hits a collider on one of the Clickable
/// Layers, the hit object's name is used to PLAY a Master Audio Sound Group. Hits that
/// are too far away simply don't register.
///
/// Play / pause / resume rules:
///   1. A different sound name (or nothing active) → start it fresh from the beginning,
///      clearing any pause state.
///   2. Same name, clip PAUSED                     → RESUME from where it paused.
///   3. Same name, clip PLAYING                    → PAUSE it (stays loaded, frozen).
///   4. Same name, clip no longer playing          → start it fresh from the beginning.
/// Same-clip pulls within Toggle Cooldown seconds of the last play/toggle are ignored.
///
/// While a clip is paused, Paused Text is shown on the Paused Text Target label and every
/// Pause Toggle Object is flipped; on unpause both are restored. Optionally, the
/// PlayableDirector on the auto-enabled child (e.g. a Timeline driving subtitles) is
/// paused and resumed with the audio, or that child is disabled while paused.
///
/// "Enable Child Matching Sound": everything directly under Child Parent is disabled,
/// then the descendant whose name matches the sound about to play is re-enabled. Turn
/// the Auto Enable Child On Play toggle off if you'd rather call it yourself.
///
/// When the Animator field is assigned, it is enabled the moment a clip starts. While the
/// clip is paused the animator is either frozen (speed 0) or disabled with its state
/// preserved, per Animator Pause Mode. When the clip is faded out the animator is
/// returned to its original enabled state.
///
/// Use FadeOutCurrent(seconds) to fade the currently playing clip out over `seconds`,
/// optionally disabling everything under Child Parent once the fade completes.
///
/// Optional pointer beam: assign a LineRenderer in Pointer Line (or leave it empty with
/// Auto Create Pointer Line on) and a straight beam is drawn from the Raycast Origin
/// every frame — highlighted when it's over an audio point, muted otherwise. Set Only
/// Show Line On Valid Target to have it appear only over a point.
///
/// Hover Toggle Object is an independent visual cue: its active state is flipped the
/// instant the beam hits a clickable point and restored once it moves off. Works even
/// when no beam is shown.
///
/// Input: requires the Input System package (Active Input Handling = "Input System
/// Package (New)" or "Both"). If Trigger Action is left empty the script builds its own
/// action from the Default Trigger Binding string, which defaults to the right-hand
/// controller trigger: &lt;XRController&gt;{RightHand}/triggerPressed.
/// </summary>
public class XRPointToPlaySoundGroup3D : MonoBehaviour
{
    [Header("Raycasting")]
    [Tooltip("The GameObject the ray is cast FROM, down its local +Z (forward). " +
             "Typically your right controller, or an empty 'Pointer' child rotated to " +
             "aim the beam. If left empty, this component's own transform is used.")]
    public Transform raycastOrigin;

    /// <summary>
    /// The default ~0 accepts every layer.
    /// </summary>
    [Tooltip("Only colliders on these layers respond to the trigger.")]
    public LayerMask clickableLayers = ~0;

    /// <summary>
    /// This distance is shared by the trigger ray, the hover and beam ray, and the gizmo.
    /// </summary>
    public float maxDistance = 1000f;

    [Tooltip("Whether the ray should hit trigger colliders too.")]
    public QueryTriggerInteraction hitTriggers = QueryTriggerInteraction.Collide;

    [Header("Input (New Input System)")]
    [Tooltip("Optional. Assign a button action that fires the ray — e.g. your XRI " +
             "'Activate'/'Select' action. If left EMPTY, the built-in action bound to " +
             "'Default Trigger Binding' below is used, so it works out of the box on " +
             "the right controller.")]
    public InputActionReference triggerAction;

    [Tooltip("Fallback binding, used ONLY when Trigger Action above is empty. Defaults " +
             "to the right-hand controller trigger. Examples: " +
             "\"<XRController>{RightHand}/triggerPressed\", " +
             "\"<XRController>{LeftHand}/triggerPressed\", \"<XRController>{RightHand}/trigger\".")]
    public string defaultTriggerBinding = "<XRController>{RightHand}/triggerPressed";

    [Header("Master Audio (Sound Groups)")]
    [Tooltip("Trim whitespace from the GameObject name before matching the Sound Group.")]
    public bool trimObjectName = true;

    [Tooltip("Follow the object as it moves. Off = plays at the object's position at trigger time (fine for static VO spots).")]
    public bool followTransform = false;

    [Tooltip("Group volume a clip is reset to when (re)played. Match this to your Sound Group's normal design volume (1 = full).")]
    [Range(0f, 1f)]
    public float fullVolume = 1f;

    [Header("Debounce")]
    [Tooltip("Ignore repeat pulls on the same clip for this long (seconds). Also stops a quick double-pull from pausing the instant a clip starts.")]
    public float toggleCooldown = 0.25f;

    [Header("Pause")]
    [Tooltip("Optional uGUI TextMeshPro label whose text is temporarily changed while paused, then restored on unpause. Leave empty if you don't want a text swap.")]
    public TMP_Text pausedTextTarget;
    [Tooltip("Text shown on the label above while paused. The original string is remembered and put back on unpause.")]
    [TextArea] public string pausedText = "Paused";
    [Tooltip("When on, the PlayableDirector on the SAME child GameObject that gets auto-enabled on play " +
             "(found under Child Parent, matched by name) is paused with the audio and resumed on unpause. " +
             "Use for subtitles / captions driven by a Timeline. No slot needed — it's discovered " +
             "dynamically from whichever child was switched on.")]
    public bool pauseChildDirector = true;
    [Tooltip("When on, pausing also DISABLES that same dynamically-selected child GameObject entirely " +
             "(not just its Timeline), and re-enables it on unpause. Use when freezing the Timeline " +
             "isn't enough and you need the whole child switched off while paused. Note: because the " +
             "GameObject is disabled, its Timeline restarts (via OnEnable) rather than resuming on unpause.")]
    public bool disableChildOnPause = false;
    [Tooltip("GameObject(s) toggled (on↔off) when pausing, and returned to their original state on unpause. " +
             "Add at least one — e.g. a 'PAUSED' overlay, pause icon, or a UI panel.")]
    public GameObject[] pauseToggleObjects;
    [Tooltip("If Master Audio has STOPPED the paused variation by the time you unpause (some Sound Group / clip setups do " +
             "this for non-looping clips whose scheduled end passes while paused), resume by replaying the clip and " +
             "seeking back to the paused position. Keeps 'unpause' working even when a true pause didn't survive. " +
             "Turn off for strict pause-only behaviour.")]
    public bool resumeByReplayIfStopped = true;

    [Header("Animator")]
    [Tooltip("Optional Animator driven with the audio. Enabled on play, paused with the clip, and returned to its original state when the clip is faded out. Use for an animation that should only run while the audio is playing. Tip: you can drag the GameObject straight onto this field and Unity grabs its Animator.")]
    public UnityEngine.Animator pauseAnimator;

    [Tooltip("Enable the Animator component when a clip starts playing. Turn this ON when the Animator starts DISABLED in the scene (so it plays nothing until pressed) — this is what makes the animation actually trigger on the first press. Its original enabled state is remembered and restored on fade-out.")]
    public bool enableAnimatorOnPlay = true;

    [Tooltip("Restart the Animator from the top on every (re)play, so the animation re-triggers cleanly each press. " +
             "Uses Animator.Rebind() + a zero-time evaluation to snap to frame 0. Turn off to just resume/continue whatever state it was in.")]
    public bool restartAnimatorOnPlay = true;

    [Tooltip("How the Animator is handled while PAUSED.\n" +
             "• Disable = switch the whole component off (its state is preserved via keepAnimatorStateOnDisable, so it resumes exactly where it left off on unpause).\n" +
             "• Freeze = keep it enabled but set speed 0 (holds the exact current pose).")]
    public AnimatorPauseMode animatorPauseMode = AnimatorPauseMode.Disable;
    public enum AnimatorPauseMode { Disable, Freeze }

    [Header("Pointer Line")]
    [Tooltip("Optional LineRenderer used as the pointer beam so the player can see where they're aiming. " +
             "It's redrawn each frame from the raycast origin and turns the Highlight colour when it's over an audio point. " +
             "Leave empty (and Auto Create off) for no beam. If you assign your own, its material is left untouched — only positions, width and colour are driven.")]
    public LineRenderer pointerLine;

    [Tooltip("If no LineRenderer is assigned above, create a simple one on the raycast origin at runtime (uses a Sprites/Default material so the colours below show).")]
    public bool autoCreatePointerLine = true;

    [Tooltip("Only show the beam when it's actually over an audio point (hides it otherwise). Off = the beam is always visible and just changes colour on a valid point.")]
    public bool onlyShowLineOnValidTarget = false;

    [Tooltip("Beam colour when it is NOT over a clickable audio point.")]
    public Color lineDefaultColor = new Color(1f, 1f, 1f, 0.35f);

    [Tooltip("Beam colour when it IS over a clickable audio point — the 'you've detected a point' feedback.")]
    public Color lineHighlightColor = new Color(0f, 0.85f, 1f, 0.9f);

    [Tooltip("How far the beam is drawn (metres) when it isn't hitting an audio point.")]
    public float lineMissLength = 5f;

    [Tooltip("Beam width in metres.")]
    public float lineWidth = 0.005f;

    [Tooltip("Optional GameObject toggled while the beam is over an audio point (the same state that shows the highlight colour). Its active state is flipped on detection and restored when the beam moves off — so an object that starts ON hides while you're aiming at a point, one that starts OFF appears. Works independently of the LineRenderer, so it still functions even without a visible beam.")]
    public GameObject hoverToggleObject;

    [Header("Events")]
    [Tooltip("Fired when a clickable object is hit by the ray. Passes the hit GameObject.")]
    public SelectEvent OnSelected;

    [Header("Child enabling")]
    [Tooltip("Parent whose child (named after the triggered sound) gets switched on. Drag your container GameObject here.")]
    public GameObject childParent;

    [Tooltip("Disable ALL of childParent's direct children first, so only the matching one is left on (exclusive).")]
    public bool disableSiblingsFirst = true;

    [Tooltip("Automatically switch on the matching child whenever a sound plays. Uses the exact name being played, so it's reliable regardless of event wiring. Leave off if you'd rather call EnableChildMatchingSound yourself.")]
    public bool autoEnableChildOnPlay = true;

    [Tooltip("When FadeOutCurrent finishes, switch OFF all of childParent's children — closes the child that was enabled on play back off again.")]
    public bool disableChildrenAfterFadeOut = true;

    [Tooltip("When a fade-out is in progress and the user pulls the trigger again (e.g. they walk back to the hotspot before the fade finishes), cancel the fade and play the clip fresh from the start, responding on the FIRST click. Turn OFF to keep the old strict behaviour where pulls are ignored until the fade completes — which can feel like several dead clicks or a stuck pause.")]
    public bool allowRetriggerDuringFade = true;

    [Header("Fade Out")]
    [Tooltip("Hand-picked GameObject(s) switched OFF the instant a fade-out STARTS — regardless of pause state, Timeline logic, or the dynamic child lookup. A guaranteed 'make sure this is gone' slot. Add one or more.")]
    public GameObject[] disableOnFadeOutStart;

    [Tooltip("uGUI Image(s) whose fillAmount is reset the instant a fade-out STARTS — e.g. a radial/linear progress ring driven while the VO plays. The target value is set by 'Fill On Fade Out Start' below (0 = empty). NOTE: the Image's Image Type must be 'Filled' for fillAmount to have any visible effect.")]
    public Image[] resetFillOnFadeOutStart;

    [Tooltip("The fillAmount applied to every Image in 'Reset Fill On Fade Out Start' when a fade-out begins. 0 = empty, 1 = full. Clamped to 0–1.")]
    [Range(0f, 1f)]
    public float fillOnFadeOutStart = 0f;

    [Header("Debug")]
    [Tooltip("Log pulls, hits and plays to the Console to diagnose 'nothing happens'. Also draws the ray in the Scene/Game view for a moment on each pull.")]
    public bool verboseLogging = false;

    [Tooltip("Detailed pause/unpause diagnostics: which GameObject was hit, which Sound Group and variation are being paused/resumed, the variation's clip name, and whether it's actually playing before/after. Turn on to see exactly what the script is picking up.")]
    public bool diagnosticLogging = true;

    private string _lastClipName;
    private Coroutine _fadeRoutine;
    private InputAction _action;
    /// <summary>
    /// True only when the action was built here, which means this component enables, disables and
    /// disposes it.
    /// </summary>
    private bool _ownsAction;

    // The currently/last active clip, so the same sound name can toggle
    // pause/resume without restarting.
    private bool _clipActive;
    private bool _isPaused;
    /// <summary>
    /// Set by FadeOutCurrent and cleared when the fade finishes or is cancelled. While it is set,
    /// pulls go through the retrigger rule.
    /// </summary>
    private bool _isFading;
    // Time of the last play/toggle, used to debounce same-clip pulls.
    private float _lastTriggerTime = -999f;

    // The SoundGroupVariation that's actually playing (not just the group
    // name), so pause/unpause drive the exact same clip instance.
    private DarkTonic.MasterAudio.SoundGroupVariation _currentVariation;
    // Remembered transform so we can replay-and-seek if Master Audio stopped
    // the paused clip instead of truly pausing it.
    private Transform _lastWhere;
    // Clip + playback position captured at the moment of pause, used by the
    // unpause fallback to replay from the same point.
    private AudioClip _pausedClip;
    /// <summary>
    /// The playback position in seconds at the moment of pause.
    /// </summary>
    private float _pausedTime;
    // The clip the active variation is playing, so a variation that has since
    // been reused for another clip no longer counts as ours.
    private AudioClip _playingClip;

    // Text handling during pause.
    private bool _pausedTextSaved;
    private string _originalText;

    // Pause-toggle object states, captured at pause so they can be restored exactly.
    private bool[] _toggleOriginalStates;

    // Hover-toggle state: remembers the object's original active state so it can
    // be restored once the beam moves off clickable geometry.
    private bool _hoverToggleActive;
    private bool _hoverToggleOriginal;

    // Animator state.
    private float _animatorOriginalSpeed;
    private float _animatorRunSpeed = 1f;        // speed to restore when the animator should run
    private bool _animatorPaused;
    /// <summary>
    /// Stays true for the component's lifetime once the first play has recorded the animator's
    /// original state.
    /// </summary>
    private bool _animatorStateCaptured;
    private bool _animatorOriginalEnabled;

    // The PlayableDirector (on the currently enabled child) being paused/resumed.
    private PlayableDirector _currentDirector;
    private bool _directorPaused;

    // The child GameObject currently switched on by EnableChildMatchingSound.
    private GameObject _currentChild;
    // True while the dynamically-selected child is switched OFF because of a
    // disableChildOnPause pause. On unpause we re-enable it (and don't try to
    // unpause its Timeline).
    private bool _childDisabledForPause;

    private void Awake()
    {
        ResolveAction();
    }

    private void OnEnable()
    {
        if (_action == null) ResolveAction();   // recover from a previous OnDestroy/Dispose, not just a first-ever Awake failure
        if (_action != null)
        {
            // The handler is removed again in OnDisable, so enable and disable cycles never stack
            // duplicate handlers.
            _action.performed += OnTriggerPerformed;
            _action.Enable();
        }

        EnsurePointerLine();
    }

    // Per-frame beam/hover work, driven from Update so the hover toggle
    // reliably detects entering and leaving clickable geometry.
    private void Update()
    {
        UpdatePointerLine();
    }

    private void OnDisable()
    {
        if (_action != null)
        {
            _action.performed -= OnTriggerPerformed;
            // Only an action this component created is disabled. A shared InputActionReference
            // stays enabled for its other users, and only the handler is removed.
            if (_ownsAction) _action.Disable();
        }
        // Never leave the hover toggle object in its flipped state when this component is switched off.
        ApplyHoverToggle(false);
    }

    private void OnDestroy()
    {
        if (_ownsAction && _action != null)
        {
            _action.Dispose();
            _action = null;
        }
    }

    private void ResolveAction()
    {
        // An assigned reference whose action is missing falls through to the built-in binding.
        if (triggerAction != null && triggerAction.action != null)
        {
            _action = triggerAction.action;
            _ownsAction = false;
            return;
        }

        // This owned action is built as a Button from the binding string and is disposed in
        // OnDestroy.
        _action = new InputAction("VO Trigger", InputActionType.Button, defaultTriggerBinding);
        _ownsAction = true;
    }

    private void OnTriggerPerformed(InputAction.CallbackContext ctx)
    {
        FireRayFromOrigin();
    }

    /// <summary>Cast a ray from the raycast origin and act on what it hits. Wire this to a
    /// different input by calling it yourself instead of assigning Trigger Action.</summary>
    public void FireRayFromOrigin()
    {
        Transform origin = raycastOrigin != null ? raycastOrigin : transform;
        if (origin == null)
        {
            Debug.LogWarning("[SoundGroup3D XR] No Raycast Origin assigned and no transform to fall back on.", this);
            return;
        }

        if (verboseLogging)
        {
            Debug.Log($"[SoundGroup3D XR] Trigger fired from '{origin.name}' along its forward axis.", this);
            Debug.DrawRay(origin.position, origin.forward * maxDistance, Color.cyan, 0.25f);
        }

        RaycastHit hit;
        if (Physics.Raycast(new Ray(origin.position, origin.forward), out hit, maxDistance, clickableLayers, hitTriggers))
        {
            GameObject hitObject = hit.collider.gameObject;
            // The hit object's name is used as the Sound Group name and as the child name to
            // enable.
            string clipName = hitObject.name;
            if (trimObjectName) clipName = clipName.Trim();

            if (verboseLogging) Debug.Log($"[SoundGroup3D XR] Ray hit '{clipName}'.", hit.collider);
            // OnSelected fires before the play, so listeners still see the previous _lastClipName.
            OnSelected?.Invoke(hitObject);
            HandleSelection(clipName, hit.collider.transform);
        }
        else if (verboseLogging)
        {
            Debug.Log("[SoundGroup3D XR] Trigger hit nothing on the clickable layers (check layer mask, colliders, and that the origin's forward axis points the right way).");
        }
    }

    // ------------------------------------------------------------------
    // Pointer line
    // ------------------------------------------------------------------

    private void EnsurePointerLine()
    {
        if (pointerLine != null || !autoCreatePointerLine) return;

        Transform origin = raycastOrigin != null ? raycastOrigin : transform;
        if (origin == null) return;

        GameObject go = new GameObject("VO Pointer Line");
        // Positions are set in world space each frame, so parenting only ties the beam's lifetime
        // to the origin.
        go.transform.SetParent(origin, false);

        pointerLine = go.AddComponent<LineRenderer>();
        pointerLine.useWorldSpace = true;
        pointerLine.positionCount = 2;
        pointerLine.numCapVertices = 2;
        pointerLine.textureMode = LineTextureMode.Stretch;
        pointerLine.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        pointerLine.receiveShadows = false;

        // Sprites/Default is the always-available unlit transparent shader, so the
        // tinted beam reads against any background without extra setup.
        Shader sh = Shader.Find("Sprites/Default");
        // If the shader is missing, the LineRenderer keeps its default material and the colours
        // may not show.
        if (sh != null) pointerLine.material = new Material(sh);
    }

    private void UpdatePointerLine()
    {
        // Nothing to drive at all without a beam and without a hover-toggle object.
        if (pointerLine == null && hoverToggleObject == null) return;

        Transform origin = raycastOrigin != null ? raycastOrigin : transform;
        if (origin == null) return;

        Vector3 start = origin.position;
        Vector3 dir = origin.forward;

        // Only the end point and hit result are needed.
        RaycastHit hit;
        // Same origin, distance, mask and trigger setting as FireRayFromOrigin, so the highlight
        // matches what a pull would hit.
        bool overPoint = Physics.Raycast(start, dir, out hit, maxDistance, clickableLayers, hitTriggers);
        // lineMissLength only shapes the drawn beam. A hit up to maxDistance still counts as over
        // a point.
        Vector3 end = overPoint ? hit.point : start + dir * lineMissLength;

        // Flip the optional hover-toggle object on enter / off on exit.
        ApplyHoverToggle(overPoint);

        if (pointerLine == null) return;  // beam-only part is skipped when there's no LineRenderer

        if (onlyShowLineOnValidTarget && !overPoint)
        {
            if (pointerLine.enabled) pointerLine.enabled = false;
            return;
        }

        if (!pointerLine.enabled) pointerLine.enabled = true;

        pointerLine.startWidth = lineWidth;
        pointerLine.endWidth = lineWidth;
        // An assigned LineRenderer may have a different point count, and only two points are
        // written.
        if (pointerLine.positionCount != 2) pointerLine.positionCount = 2;
        pointerLine.SetPosition(0, start);
        pointerLine.SetPosition(1, end);

        Color c = overPoint ? lineHighlightColor : lineDefaultColor;
        pointerLine.startColor = c;
        pointerLine.endColor = c;
    }

    /// <summary>Flip the optional Hover Toggle Object when the beam enters (on) or leaves (off)
    /// clickable geometry. Independent of the LineRenderer so it works even without a beam.</summary>
    private void ApplyHoverToggle(bool overPoint)
    {
        if (hoverToggleObject == null)
        {
            // The flag is reset when the object is removed, so a newly assigned object starts from
            // its own state.
            _hoverToggleActive = false;
            return;
        }

        if (overPoint && !_hoverToggleActive)
        {
            // The original state is read on every entry, so changes made between hovers are
            // respected.
            _hoverToggleOriginal = hoverToggleObject.activeSelf;
            hoverToggleObject.SetActive(!_hoverToggleOriginal);  // flip for the duration of the hover
            _hoverToggleActive = true;
        }
        else if (!overPoint && _hoverToggleActive)
        {
            hoverToggleObject.SetActive(_hoverToggleOriginal);
            _hoverToggleActive = false;
        }
    }

    // ------------------------------------------------------------------
    // Play / pause / resume / fade
    // ------------------------------------------------------------------

    // Decides what a hit means:
    //   A) different sound               → start it fresh
    //   B) same sound, PAUSED            → RESUME from where it paused
    //   C) same sound, PLAYING           → PAUSE it
    //   D) same sound, no longer playing → start it fresh from the beginning
    //
    // Same-clip pulls are debounced: they are ignored for Toggle Cooldown seconds after
    // the last play or toggle, so a lingering or repeated trigger can't pause a clip the
    // instant it starts. Different-clip plays always take effect immediately.
    private void HandleSelection(string clipName, Transform where)
    {
        // Objects with an empty name never trigger anything.
        if (string.IsNullOrEmpty(clipName)) return;

        // While a fade-out is running, either cancel it and play fresh, or ignore the pull.
        if (_isFading)
        {
            // A retrigger goes straight to a fresh play, with no same-clip check or cooldown.
            if (allowRetriggerDuringFade)
            {
                if (diagnosticLogging) Debug.Log("[SoundGroup3D DIAG] Pull during fade → cancelling fade and playing fresh.", this);
                PlayClipAtTransform(clipName, where);
                return;
            }
            if (verboseLogging) Debug.Log("[SoundGroup3D XR] Pull ignored — a fade-out is in progress.", this);
            return;
        }

        // A same-name pull counts as the same clip only while _clipActive is set. After a failed
        // play or a finished fade, that name goes through the fresh-play branch, so it is never
        // paused or resumed.
        bool sameClip = _clipActive && clipName == _lastClipName;

        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] Pull → sound '{clipName}' | sameClip={sameClip} isPaused={_isPaused} " +
                      $"clipActive={_clipActive} lastClip='{_lastClipName}'", this);

        // Cooldown only debounces the same-clip pause/resume toggle. Playing a
        // different (or fresh) clip stays responsive so it always takes effect.
        if (sameClip)
        {
            // Unscaled time keeps the debounce working when Time.timeScale is 0. With a 0.25 s
            // cooldown, a pull at 10.00 s followed by one at 10.20 s is dropped, and one at 10.30
            // s is accepted. A dropped pull does not restamp the time, so it cannot extend the
            // window.
            if (Time.unscaledTime - _lastTriggerTime < toggleCooldown) return;
            _lastTriggerTime = Time.unscaledTime;

            if (_isPaused)
            {
                if (diagnosticLogging) Debug.Log("[SoundGroup3D DIAG] Branch = UNPAUSE", this);
                UnpauseCurrent();     // B: resume where it left off
                return;
            }

            if (IsCurrentVariationPlaying())
            {
                if (diagnosticLogging) Debug.Log("[SoundGroup3D DIAG] Branch = PAUSE", this);
                PauseCurrent();       // C: pause
                return;
            }

            // Neither paused nor playing → treat as fresh (e.g. clip finished out).
            if (diagnosticLogging) Debug.Log("[SoundGroup3D DIAG] Branch = REPLAY (variation not playing → treated as finished)", this);
            PlayClipAtTransform(clipName, where);  // D: fresh start
            return;
        }

        // A: different sound, or nothing currently playing — start fresh, no debounce.
        if (diagnosticLogging) Debug.Log("[SoundGroup3D DIAG] Branch = PLAY (new/different clip)", this);
        PlayClipAtTransform(clipName, where);
    }

    /// <summary>Start (or restart) a Master Audio Sound Group at a world position.
    /// Stops the group (and a previous clip, paused or playing) first, then resets group volume to fullVolume.</summary>
    public void PlayClipAtTransform(string clipName, Transform where)
    {
        // A missing transform is ignored silently, because 3D playback needs a position.
        if (string.IsNullOrEmpty(clipName) || where == null) return;

        if (MasterAudio.SafeInstance == null)
        {
            Debug.LogWarning("[SoundGroup3D XR] No Master Audio prefab found in the scene. Add the MasterAudio prefab.", this);
            return;
        }

        _lastTriggerTime = Time.unscaledTime;   // debounce re-triggers in HandleSelection

        // Cancel any in-flight fade so it can't flip us back to "faded out" state,
        // and drop any paused state so this new play starts fresh.
        CancelFadeRoutine();
        // The old paused voice is stopped before its side effects are restored, so the paused
        // text, toggles and animator don't flash back over a new clip.
        if (_isPaused)
        {
            // Stop the paused clip so it can't linger under the new one.
            if (!string.IsNullOrEmpty(_lastClipName))
                MasterAudio.StopAllOfSound(_lastClipName);
            RestorePauseSideEffects();
            _isPaused = false;
        }
        else if (_clipActive && !string.IsNullOrEmpty(_lastClipName) && _lastClipName != clipName)
        {
            // Switching to a different hotspot: cut the previous clip instantly.
            MasterAudio.StopAllOfSound(_lastClipName);
        }

        // Stopping first makes a replay of the same group start from the beginning instead of
        // layering a second voice.
        MasterAudio.StopAllOfSound(clipName);                 // restart from the beginning
        // The group always starts at fullVolume, whatever happened to its volume before this play.
        MasterAudio.SetGroupVolume(clipName, fullVolume);     // safe reset to design volume

        PlaySoundResult result = followTransform
            ? MasterAudio.PlaySound3DFollowTransform(clipName, where)
            : MasterAudio.PlaySound3DAtTransform(clipName, where);

        // On failure the tracked variation is cleared, so IsCurrentVariationPlaying stays false
        // and a retry on the same name plays fresh.
        if (result == null || !result.SoundPlayed)
        {
            Debug.LogWarning($"[SoundGroup3D XR] Sound Group '{clipName}' didn't play. Check the group exists, the name matches, and it isn't at its voice limit.", where);
            _currentVariation = null;
            _clipActive = false;
            _playingClip = null;
        }
        else
        {
            _currentVariation = result.ActingVariation;
            _clipActive = true;

            // Remember where this was played and which exact clip the variation
            // holds so Unpause can replay-and-seek if Master Audio stopped the
            // paused instance.
            _lastWhere = where;
            // The clip is recorded so IsCurrentVariationPlaying can tell when Master Audio has
            // reused this variation for another clip.
            _playingClip = _currentVariation != null && _currentVariation.VarAudio != null
                ? _currentVariation.VarAudio.clip
                : null;

            PrepareAnimatorForPlay();  // enable the optional Animator for this clip

            if (verboseLogging)
                Debug.Log($"[SoundGroup3D XR] Playing '{clipName}' in 3D at '{where.name}'.", where);
        }

        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] PLAY group '{clipName}' | SoundPlayed={result != null && result.SoundPlayed} | {DescribeVariation()}", this);

        // The name is stored even when the play failed. _clipActive is false in that case, so the
        // next pull still treats the name as new.
        _lastClipName = clipName;

        // Switch on — and only — the child GameObject whose name matches the clip
        // that was just played (see EnableChildMatchingSound below).
        if (autoEnableChildOnPlay && childParent != null)
            EnableChildMatchingSound(childParent, clipName);
    }

    /// <summary>Pause the currently playing Sound Group without stopping or
    /// re-triggering anything — the clip stays loaded and frozen, ready to resume.</summary>
    private void PauseCurrent()
    {
        // Nothing is paused before any clip has been played, or without a Master Audio instance.
        if (string.IsNullOrEmpty(_lastClipName) || MasterAudio.SafeInstance == null)
            return;

        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] PAUSE group '{_lastClipName}' | before: {DescribeVariation()} | " +
                      $"disableChildOnPause={disableChildOnPause} pauseChildDirector={pauseChildDirector} " +
                      $"childCaptured={_currentChild != null} directorCaptured={_currentDirector != null}", this);

        // Remember the exact clip + position before pausing so the unpause fallback can
        // resume from the same point if Master Audio forgets the paused instance.
        _pausedClip = null;
        // These are reset first so a position left from an earlier pause is never replayed when
        // this variation has no clip.
        _pausedTime = 0f;
        if (_currentVariation != null && _currentVariation.VarAudio != null && _currentVariation.VarAudio.clip != null)
        {
            _pausedClip = _currentVariation.VarAudio.clip;
            _pausedTime = _currentVariation.VarAudio.time;
        }

        // Pause at the group level, and also pause the specific AudioSource directly
        // in case the group pause didn't reach it.
        MasterAudio.PauseSoundGroup(_lastClipName);
        // The group pause and the direct pause are both applied. The isPlaying check keeps Pause
        // from being called on a source that has already stopped.
        if (_currentVariation != null && _currentVariation.VarAudio != null && _currentVariation.VarAudio.isPlaying)
            _currentVariation.VarAudio.Pause();

        // The state goes to paused even when no variation is tracked. That way the next same-clip
        // pull takes the unpause branch rather than a fresh play.
        _isPaused = true;
        ApplyPauseSideEffects();

        if (diagnosticLogging) Debug.Log($"[SoundGroup3D DIAG] PAUSE done | after: {DescribeVariation()}", this);
        if (verboseLogging) Debug.Log($"[SoundGroup3D XR] Paused '{_lastClipName}'.", this);
    }

    /// <summary>Resume a Sound Group that was previously paused, picking up exactly
    /// where it stopped — the audio keeps its position, it doesn't restart.</summary>
    private void UnpauseCurrent()
    {
        if (string.IsNullOrEmpty(_lastClipName) || MasterAudio.SafeInstance == null)
            return;

        if (diagnosticLogging)
            Debug.Log($"[SoundGroup3D DIAG] UNPAUSE group '{_lastClipName}' | before: {DescribeVariation()}", this);

        // The group is unpaused first. The direct UnPause below covers a source that the group
        // call did not reach.
        MasterAudio.UnpauseSoundGroup(_lastClipName);

        // Also drive the specific AudioSource back to playing, for the same
        // reason as Pause — see PauseCurrent's comment.
        if (_currentVariation != null && _currentVariation.VarAudio != null && !_currentVariation.VarAudio.isPlaying && _currentVariation.VarAudio.clip != null)
            _currentVariation.VarAudio.UnPause();

        // If the paused instance was stopped rather than paused, there is nothing to
        // resume. Detect that and fall back: replay the same group and seek back to
        // where we paused it.
        bool resumed = _currentVariation != null
                       && _currentVariation.VarAudio != null
                       && _currentVariation.VarAudio.isPlaying;

        // The fallback only runs when a clip and position were captured at pause and the play
        // transform is still alive. Otherwise the unpause is reported as not resumed, and the
        // pause state is cleared anyway below.
        if (resumeByReplayIfStopped && !resumed && _pausedClip != null && _lastWhere != null)
        {
            // Re-trigger the same group (it's already stopped, so this is a fresh play)
            // and jump the new instance to where we paused it.
            PlaySoundResult result = followTransform
                ? MasterAudio.PlaySound3DFollowTransform(_lastClipName, _lastWhere)
                : MasterAudio.PlaySound3DAtTransform(_lastClipName, _lastWhere);

            // The fallback counts as resumed only when the replay produced a variation.
            if (result != null && result.SoundPlayed && result.ActingVariation != null)
            {
                _currentVariation = result.ActingVariation;
                var src = _currentVariation.VarAudio;
                if (src != null && src.clip != null)
                {
                    // Clamp so a position past the clip end stays inside the clip.
                    src.time = Mathf.Clamp(_pausedTime, 0f, Mathf.Max(0f, src.clip.length - 0.05f));
                }
                // Track the clip the new instance is playing.
                _playingClip = src != null ? src.clip : null;
                resumed = true;
                if (diagnosticLogging) Debug.Log($"[SoundGroup3D DIAG] UNPAUSE fallback — re-triggered and seeked to {_pausedTime:F2}s. {DescribeVariation()}", this);
            }
        }

        if (diagnosticLogging)
        {
            if (resumed) Debug.Log($"[SoundGroup3D DIAG] UNPAUSE done — RESUMED | after: {DescribeVariation()}", this);
            else Debug.LogWarning($"[SoundGroup3D DIAG] UNPAUSE done — DID NOT RESUME (no live paused voice and no captured position to re-seek). after: {DescribeVariation()}", this);
        }

        // The captured clip is dropped after one attempt, so a later unpause cannot seek an old
        // position into a different clip.
        _pausedClip = null;
        _isPaused = false;
        RestorePauseSideEffects();
        if (verboseLogging) Debug.Log($"[SoundGroup3D XR] Resumed '{_lastClipName}'.", this);
    }

    /// <summary>Fade out the currently playing clip over fadeSeconds (or stop it at once
    /// if paused), then clear the playing state and optionally hide Child Parent's children.</summary>
    public void FadeOutCurrent(float fadeSeconds)
    {
        // This does nothing before any clip has been played.
        if (string.IsNullOrEmpty(_lastClipName)) return;
        if (MasterAudio.SafeInstance == null) return;

        // Clear pause-time state — one way or another the clip is heading out.
        bool wasPaused = _isPaused;
        // The pause flags are cleared here without restoring the child or resuming the director.
        // The clip is leaving, so the child is switched off below or when the fade ends instead.
        if (_isPaused)
        {
            RestorePausedText();
            RestoreAnimator();
            RestorePauseToggle();
            _directorPaused = false;
            _childDisabledForPause = false;
            _isPaused = false;
        }

        // Fade-out-start hooks: disable chosen objects and reset chosen fills,
        // whether the clip was paused or playing.
        DisableFadeOutStartObjects();
        ResetFillOnFadeOutStart();

        // If the clip was paused, switch the dynamically-selected child off right away.
        if (wasPaused && _currentChild != null)
            _currentChild.SetActive(false);

        // Return the optional Animator to its pre-play state.
        StopAnimator();

        // A zero or negative fadeSeconds becomes 0.01 s, so the fade and the realtime wait always
        // have a positive length.
        float delay = Mathf.Max(0.01f, fadeSeconds);
        // The cancel also clears _isFading, so the flag has to be set after it, not before.
        CancelFadeRoutine();
        _isFading = true;

        // There is nothing audible to fade when paused, so the voice is stopped at once.
        if (wasPaused)
        {
            // A paused clip is stopped immediately instead of faded.
            MasterAudio.StopAllOfSound(_lastClipName);
        }
        else
        {
            // Fade every voice of the sound group over `delay` seconds.
            MasterAudio.FadeOutAllOfSound(_lastClipName, delay);
        }

        // childParent is passed in when the fade starts, so the routine hides the children of the
        // parent that was current at that moment.
        _fadeRoutine = StartCoroutine(FadeOutRoutine(childParent, delay, wasPaused));
    }

    private IEnumerator FadeOutRoutine(GameObject parent, float delay, bool wasPaused)
    {
        // Realtime wait, so the handoff isn't affected by Time.timeScale.
        yield return new WaitForSecondsRealtime(delay);

        // Close the child that was auto-enabled on play (same one that should no longer be playing).
        if (disableChildrenAfterFadeOut && parent != null)
        {
            Transform t = parent.transform;
            // Only direct children are switched off. Nested matches stay active in themselves but
            // are hidden under an inactive ancestor.
            for (int i = 0; i < t.childCount; i++)
                t.GetChild(i).gameObject.SetActive(false);

            if (verboseLogging)
                Debug.Log($"[SoundGroup3D XR] Fade-out complete — disabled all children of '{parent.name}'.", parent);
        }

        // Make sure a child left over from a paused clip is off.
        if (wasPaused && _currentChild != null)
            _currentChild.SetActive(false);

        // Reset fill again at completion, in case it was driven up during the fade.
        ResetFillOnFadeOutStart();

        // Nothing playing, nothing paused.
        _isFading = false;
        // _lastClipName is kept, but with _clipActive false the next pull on that name starts
        // fresh.
        _clipActive = false;
        _isPaused = false;
        _currentVariation = null;
        _currentDirector = null;
        _currentChild = null;
        _childDisabledForPause = false;
        _playingClip = null;
        _fadeRoutine = null;
    }

    private void CancelFadeRoutine()
    {
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }
        _isFading = false;
    }

    // ---- pause side-effect helpers ----

    private void ApplyPausedText()
    {
        if (pausedTextTarget == null) return;
        // The original text is saved only once, so a repeated pause cannot record pausedText as
        // the original.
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

    private void ApplyPauseToggle()
    {
        if (pauseToggleObjects == null || pauseToggleObjects.Length == 0) return;
        // A fresh array is made on each pause, with indices matching pauseToggleObjects. Null
        // slots are skipped both here and on restore.
        _toggleOriginalStates = new bool[pauseToggleObjects.Length];
        for (int i = 0; i < pauseToggleObjects.Length; i++)
        {
            GameObject go = pauseToggleObjects[i];
            if (go == null) continue;
            _toggleOriginalStates[i] = go.activeSelf;
            go.SetActive(!go.activeSelf);
        }
    }

    private void RestorePauseToggle()
    {
        if (pauseToggleObjects == null || _toggleOriginalStates == null) return;
        // Only indices present in both arrays are restored, in case the array length changed while
        // paused.
        int count = Mathf.Min(pauseToggleObjects.Length, _toggleOriginalStates.Length);
        for (int i = 0; i < count; i++)
        {
            GameObject go = pauseToggleObjects[i];
            if (go == null) continue;
            go.SetActive(_toggleOriginalStates[i]);
        }
        // The array is cleared so a second restore does nothing.
        _toggleOriginalStates = null;
    }

    private void ApplyPauseSideEffects()
    {
        ApplyPausedText();
        ApplyAnimatorPause();
        // Disabling the child and pausing its director are alternatives. RestorePauseSideEffects
        // picks the matching undo from _childDisabledForPause, not from the current setting.
        if (disableChildOnPause) DisableCurrentChildForPause();
        else ApplyDirectorPause();
        ApplyPauseToggle();
    }

    private void RestorePauseSideEffects()
    {
        RestorePausedText();
        RestoreAnimator();
        if (_childDisabledForPause) ReEnableCurrentChildAfterPause();
        else RestoreDirector();
        RestorePauseToggle();
    }

    // ---- animator helpers ----

    /// <summary>Turn the optional Animator back on (and make its state survive a disable) when a clip
    /// starts playing. This is what makes the animation actually trigger on the first press when the
    /// Animator object begins disabled — its original enabled state is remembered and restored on fade-out.</summary>
    private void PrepareAnimatorForPlay()
    {
        if (pauseAnimator == null || !enableAnimatorOnPlay) return;

        // Capture the original enabled state ONCE — re-plays shouldn't lose the
        // "was this enabled before we ever touched it" record.
        if (!_animatorStateCaptured)
        {
            _animatorOriginalEnabled = pauseAnimator.enabled;
            // A speed of 0 at capture time becomes 1, so an animator saved while frozen still runs
            // when a clip plays.
            _animatorRunSpeed = pauseAnimator.speed > 0f ? pauseAnimator.speed : 1f;
            _animatorStateCaptured = true;
        }

        // Must be set before disabling — otherwise re-enabling would reset the animation back to frame 0.
        pauseAnimator.keepAnimatorStateOnDisable = true;

        // The speed is set on every play, which also clears a Freeze left from a pause that was
        // never restored.
        pauseAnimator.enabled = true;
        pauseAnimator.speed = _animatorRunSpeed;
        _animatorPaused = false;  // a fresh play is always "running", not held paused

        if (restartAnimatorOnPlay)
        {
            // Rebind snaps the animator to its bind pose, and Update(0) evaluates it so the first
            // rendered frame shows animation frame 0.
            pauseAnimator.Rebind();   // snap back to the source pose
            pauseAnimator.Update(0f); // force-evaluate so the first frame shows animation frame 0, not a stale pose
        }
    }

    private void ApplyAnimatorPause()
    {
        // The guard stops a second pause from overwriting the saved speed with 0.
        if (pauseAnimator == null || _animatorPaused) return;

        if (animatorPauseMode == AnimatorPauseMode.Freeze)
        {
            // The speed saved here is what RestoreAnimator puts back in Freeze mode.
            _animatorOriginalSpeed = pauseAnimator.speed;
            pauseAnimator.speed = 0f;  // freeze on the exact current pose without toggling the component
        }
        else
        {
            pauseAnimator.keepAnimatorStateOnDisable = true;
            pauseAnimator.enabled = false;  // whole component off; state preserved via keepAnimatorStateOnDisable
        }
        _animatorPaused = true;
    }

    private void RestoreAnimator()
    {
        // In Disable mode, re-enabling picks up from the held state because
        // keepAnimatorStateOnDisable was set before it was switched off.
        if (pauseAnimator == null || !_animatorPaused) return;

        if (animatorPauseMode == AnimatorPauseMode.Freeze)
        {
            pauseAnimator.speed = _animatorOriginalSpeed;
        }
        else
        {
            pauseAnimator.enabled = true;
        }
        _animatorPaused = false;
    }

    /// <summary>Called from FadeOutCurrent — always returns the animator to its ORIGINAL enabled/disabled
    /// state (remembered at first play), whether the clip was paused or playing when the fade started.</summary>
    private void StopAnimator()
    {
        // An animator this component never prepared for play is left untouched.
        if (pauseAnimator == null || !_animatorStateCaptured) return;

        // The run speed is restored before enabled is set, so an animator left frozen by Freeze
        // mode is not restored at speed 0.
        pauseAnimator.speed = _animatorRunSpeed;
        pauseAnimator.enabled = _animatorOriginalEnabled;
        _animatorPaused = false;
    }

    // ---- director (subtitles / timeline) helpers ----

    private void ApplyDirectorPause()
    {
        if (!pauseChildDirector || _currentDirector == null || _directorPaused) return;
        // A director that isn't playing is left unflagged, so unpausing never starts one that was
        // stopped or finished.
        if (_currentDirector.state == PlayState.Playing)
        {
            _currentDirector.Pause();
            _directorPaused = true;
        }
    }

    private void RestoreDirector()
    {
        // Only a director that this component paused is resumed.
        if (_currentDirector == null || !_directorPaused) return;
        _currentDirector.Resume();
        _directorPaused = false;
    }

    // ---- child pause helpers ----

    // Alternative pause mode: deactivate the whole auto-enabled child GameObject
    // instead of freezing its Timeline. On unpause we bring it back.
    private void DisableCurrentChildForPause()
    {
        if (_currentChild == null || _childDisabledForPause) return;
        _currentChild.SetActive(false);
        _childDisabledForPause = true;
        // The flag is cleared so RestoreDirector won't call Resume on a director whose GameObject
        // is inactive. ActivateWithReset restarts it through OnEnable instead.
        _directorPaused = false;  // don't try to unpause the director on an inactive GameObject
    }

    private void ReEnableCurrentChildAfterPause()
    {
        // With no tracked child, only the flag is cleared.
        if (_currentChild == null) { _childDisabledForPause = false; return; }
        ActivateWithReset(_currentChild);
        _childDisabledForPause = false;
    }

    // ---- fade-out hook helpers ----

    // Disable hand-picked GameObjects the instant the fade-out starts.
    private void DisableFadeOutStartObjects()
    {
        if (disableOnFadeOutStart == null) return;
        for (int i = 0; i < disableOnFadeOutStart.Length; i++)
        {
            GameObject go = disableOnFadeOutStart[i];
            if (go != null) go.SetActive(false);
        }
    }

    // Set fillAmount on the hand-picked Images to fillOnFadeOutStart.
    private void ResetFillOnFadeOutStart()
    {
        if (resetFillOnFadeOutStart == null) return;
        // Values outside 0–1 are clamped, for example 1.4 becomes 1.
        float target = Mathf.Clamp01(fillOnFadeOutStart);
        for (int i = 0; i < resetFillOnFadeOutStart.Length; i++)
        {
            Image image = resetFillOnFadeOutStart[i];
            if (image != null) image.fillAmount = target;
        }
        if (verboseLogging && resetFillOnFadeOutStart.Length > 0)
            Debug.Log($"[SoundGroup3D XR] Fade-out start — reset {resetFillOnFadeOutStart.Length} Image fillAmount slot(s) to {target:F2}.", this);
    }

    /// <summary>
    /// True only when the variation we started is still playing our clip. If the
    /// variation has been reused for a different clip, it no longer counts as active.
    /// </summary>
    private bool IsCurrentVariationPlaying()
    {
        return _currentVariation != null
               && _currentVariation.VarAudio != null
               && _currentVariation.VarAudio.isPlaying
               && (_playingClip == null || _currentVariation.VarAudio.clip == _playingClip);
    }

    /// <summary>Compact snapshot of the tracked variation's AudioSource state, for diagnostics.</summary>
    private string DescribeVariation()
    {
        if (_currentVariation == null) return "variation=<null>";
        AudioSource s = _currentVariation.VarAudio;
        if (s == null) return $"variation='{_currentVariation.name}' VarAudio=<null>";
        string clipName = s.clip != null ? s.clip.name : "<no clip>";
        return $"variation='{_currentVariation.name}' clip='{clipName}' isPlaying={s.isPlaying} time={s.time:F2}s loop={s.loop}";
    }

    // ------------------------------------------------------------------
    // Child enabling
    // ------------------------------------------------------------------

    /// <summary>Switch on the child of Child Parent whose name matches the last played
    /// Master Audio sound (exact, per clip).</summary>
    public bool EnableChildMatchingSound() => EnableChildMatchingSound(childParent, _lastClipName);

    /// <summary>
    /// This uses the Child Parent field and the given name.
    /// </summary>
    public bool EnableChildMatchingSound(string soundName) => EnableChildMatchingSound(childParent, soundName);

    /// <summary>
    /// This uses the given parent and the last played name.
    /// </summary>
    public bool EnableChildMatchingSound(GameObject parent) => EnableChildMatchingSound(parent, _lastClipName);

    /// <summary>
    /// Optionally disable every direct child of <paramref name="parent"/>, then switch on the first
    /// descendant of <paramref name="parent"/> (at any depth) whose name matches
    /// <paramref name="soundName"/> exactly. Its ancestors below the parent are switched on along the way.
    /// </summary>
    public bool EnableChildMatchingSound(GameObject parent, string soundName)
    {
        if (parent == null)
        {
            Debug.LogWarning("[SoundGroup3D XR] EnableChildMatchingSound called with no parent. Drag a GameObject onto Child Parent, or pass one in.", this);
            return false;
        }
        if (string.IsNullOrEmpty(soundName))
        {
            Debug.LogWarning("[SoundGroup3D XR] EnableChildMatchingSound got an empty sound name. If wired to OnSelected, _lastClipName isn't set yet — use autoEnableChildOnPlay or pass the name explicitly.", this);
            return false;
        }

        // The requested name is trimmed the same way as the hit object's name.
        string matchName = trimObjectName ? soundName.Trim() : soundName;
        Transform parentTransform = parent.transform;

        // A running fade would otherwise switch off the child enabled here when it completes.
        // Cancelling it also clears _isFading.
        CancelFadeRoutine();  // a still-running fade-out coroutine must not switch these children off afterwards

        if (disableSiblingsFirst)
        {
            for (int i = 0; i < parentTransform.childCount; i++)
                parentTransform.GetChild(i).gameObject.SetActive(false);
        }

        // The search includes inactive objects and the parent itself, which is skipped below. The
        // first name match in this order wins, and later duplicates are left alone.
        Transform[] transforms = parent.GetComponentsInChildren<Transform>(true);

        // Reset the tracked child/director so nothing carries over from a previous
        // trigger if this one fails.
        _currentDirector = null;
        // The tracked child and director are cleared before the search, so a failed match leaves
        // nothing from an earlier trigger to pause.
        _currentChild = null;
        _childDisabledForPause = false;

        for (int i = 0; i < transforms.Length; i++)
        {
            Transform t = transforms[i];
            if (t == parentTransform) continue;

            // Child names get the same trim rule as the hit object's name, so both sides are
            // compared alike.
            string name = trimObjectName ? t.name.Trim() : t.name;

            if (name != matchName) continue;

            // The match can be a direct child or nested deeper: activate every
            // ancestor between it and Child Parent, then the match itself.
            for (Transform ancestor = t.parent; ancestor != null && ancestor != parentTransform; ancestor = ancestor.parent)
                ancestor.gameObject.SetActive(true);

            ActivateWithReset(t.gameObject);
            // The tracked child is what pause, unpause and fade act on later.
            _currentChild = t.gameObject;

            // Grab a PlayableDirector (subtitles driven by a Timeline) on this child,
            // or on any GameObject under it.
            if (pauseChildDirector)
            {
                _currentDirector = t.GetComponent<PlayableDirector>();
                // Inactive descendants are searched too, so a director on a child that is still
                // switched off is found.
                if (_currentDirector == null) _currentDirector = t.GetComponentInChildren<PlayableDirector>(true);
            }

            if (verboseLogging) Debug.Log($"[SoundGroup3D XR] Enabled child '{t.name}' under '{parent.name}'.", t);
            return true;
        }

        Debug.LogWarning($"[SoundGroup3D XR] No child named '{matchName}' found under '{parent.name}' to enable.", parent);
        return false;
    }

    private static void ActivateWithReset(GameObject go)
    {
        if (go.activeSelf) go.SetActive(false);  // force OnEnable to run even if re-enabling a still-active child
        go.SetActive(true);
    }

    private void OnDrawGizmosSelected()
    {
        Transform origin = raycastOrigin != null ? raycastOrigin : transform;
        if (origin == null) return;
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(origin.position, origin.position + origin.forward * maxDistance);
    }

    /// <summary>
    /// A concrete subclass is needed so Unity can serialize and show the generic UnityEvent in the
    /// Inspector.
    /// </summary>
    [System.Serializable]
    public class SelectEvent : UnityEvent<GameObject> { }
}
