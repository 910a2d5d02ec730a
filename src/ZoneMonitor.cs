/*
 * Tracks which of a list of collider-defined zones one player point is inside, and turns each
 * change of zone into Inspector-wired events plus optional side effects. Update throttles checks
 * by a frame stride and a movement threshold. Reevaluate then asks ResolveZoneIndex for the first
 * zone containing the point and, on a change, runs the exit side of the old zone before switching
 * the index and running the enter side of the new one. The shared state is _currentZoneIndex, the
 * lazily built voice-over collider cache, and two coroutine handles that let a new fade or fill
 * reset cancel the previous one. Exit effects reset a fill image and freeze an animator; enter
 * effects arm one voice-over collider, move and fade a world-space UI, and retarget a Pinnr
 * element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Calcatz.Pinnr;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

// VO Radar System — one MonoBehaviour per area monitor: drop on a scene object,
// give it Zones (a collider that defines each zone's area + where that zone's UI
// should live), wire onEntered/onExited in the Inspector, done.
//
// The inside test is decided by Collider.ClosestPoint, never by Collider.bounds.Contains
// alone — that is an AABB test: it reports a point inside a rotated/sheared zone's
// world-space bounding box even when it's actually well outside the real shape, so it
// only serves as a cheap early reject. ClosestPoint returns the point itself
// when it's inside/on, and the nearest surface point when it's outside, so
// "the point is inside iff ClosestPoint(point) == point".
public class ZoneMonitor : MonoBehaviour
{
    /// <summary>
    /// One monitored area. Add as many as needed to the zone list.
    /// </summary>
    [Serializable]
    public class Zone
    {
        [Tooltip("Optional label, shown in logs. If empty the collider's name is used. ALSO used to find this zone's voice-over collider by name under 'Voice Over Root' — so naming this exactly 'Voice Over 3' will match the child of that name.")]
        public string id;

        [Tooltip("The zone's Collider (its trigger flag is irrelevant here — the test is geometric). Box / Sphere / Capsule / CONVEX mesh only; a non-convex MeshCollider won't test correctly.")]
        public Collider area;

        [Tooltip("Optional. This zone's voice-over trigger collider — enabled ONLY while the player is inside this zone. Leave empty to resolve it by name from 'Voice Over Root' instead (by this zone's Id, then by 'Voice Over N' using its 1-based position in this list).")]
        public Collider voiceOverCollider;

        [Tooltip("World-space anchor point for this zone's UI. Used by BOTH 'Ui To Reposition' (plain world-space UI) and 'Pinnr Element' (world-to-screen UI) below.")]
        public Transform uiAnchor;

        [Tooltip("Invoked when the player arrives in THIS zone, having not been in it before.")]
        public UnityEvent onEntered;

        [Tooltip("Invoked when the player leaves THIS zone (moving to another zone or to open space). Wire your VO player's fade-out here.")]
        public UnityEvent onExited;
    }

    [Header("Player point")]
    [Tooltip("The transform whose position defines 'where the player is' for the inside test. Use the Main Camera for head-inside, or the player rig/container root for feet-inside. Falls back to this component's own transform if empty.")]
    [SerializeField] private Transform playerPoint;

    [Header("Zones (priority = list order)")]
    [Tooltip("Candidate zones, tested top-down. The FIRST zone containing the player wins, so if zones overlap, put the higher-priority / smaller nested one ABOVE the larger one.")]
    [SerializeField] private List<Zone> zones = new List<Zone>();

    [Header("Voice-over colliders")]
    [Tooltip("Optional. The parent GameObject holding all the 'Voice Over 1', 'Voice Over 2', … trigger colliders as children. Every one of them is switched OFF except the one belonging to the zone the player is currently in. Leave empty (and leave the per-zone 'Voice Over Collider' fields empty too) to disable this feature entirely.")]
    [SerializeField] private Transform voiceOverRoot;

    [Tooltip("Name prefix used when a zone has no explicit 'Voice Over Collider' assigned and its Id doesn't match a child: this prefix + the zone's 1-based position in the Zones list, e.g. 'Voice Over 3' for the third zone. Note the trailing space.")]
    [SerializeField] private string voiceOverNamePrefix = "Voice Over ";

    [Tooltip("Search the WHOLE hierarchy under 'Voice Over Root' for the named child, not just its direct children. Slightly slower, but only ever runs once (results are cached).")]
    [SerializeField] private bool voiceOverSearchRecursively;

    [Tooltip("Deactivate the whole voice-over GameObject rather than just disabling its Collider. Leave this OFF if the VO object runs its own fade-out coroutine (as ClickToPlaySoundGroup3D does) — SetActive(false) kills a running coroutine dead and would strand the fade-out and the 'Audio Player To Wait On' check below.")]
    [SerializeField] private bool deactivateVoiceOverObject;

    [Header("Optional UI repositioning (world-space canvas)")]
    [Tooltip("Optional. If set, this transform is moved to the entered zone's 'Ui Anchor' automatically. Leave empty to drive the UI purely from the per-zone onEntered events instead.")]
    [SerializeField] private Transform uiToReposition;

    [Tooltip("Also copy the anchor's rotation, not just its position, when repositioning the UI.")]
    [SerializeField] private bool matchAnchorRotation;

    [Header("Fade (Ui To Reposition)")]
    [Tooltip("Optional CanvasGroup on 'Ui To Reposition' (or its root). When set, alpha is snapped to 0 the instant the UI is moved to a new zone's anchor, then eased up — so it fades in at the new spot instead of popping into view mid-jump. Leave empty to skip fading and just snap-move.")]
    [SerializeField] private CanvasGroup uiCanvasGroup;

    [Tooltip("Alpha the UI fades up to on arrival.")]
    [Range(0f, 1f)]
    [SerializeField] private float fadeInTargetAlpha = 1f;

    [Tooltip("How long the fade-in takes, in seconds.")]
    [Min(0f)]
    [SerializeField] private float fadeInDuration = 0.35f;

    [Tooltip("Also fade the CanvasGroup out (to 0) when the player leaves all zones, instead of leaving it sitting visible at its last position.")]
    [SerializeField] private bool fadeOutWhenLeavingAllZones;

    [Tooltip("How long the fade-out above takes, in seconds.")]
    [Min(0f)]
    [SerializeField] private float fadeOutDuration = 0.25f;

    [Tooltip("Shape of both fades.")]
    [SerializeField] private AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

    [Tooltip("Fade using unscaled time, so it still works while Time.timeScale is 0 (paused menus etc).")]
    [SerializeField] private bool fadeUsesUnscaledTime = true;

    [Tooltip("While fading, also set CanvasGroup.interactable/blocksRaycasts to match the fade's target (on once fading toward visible, off once fading toward hidden) — stops an invisible UI from eating clicks, or a not-yet-visible one from being interactable too early.")]
    [SerializeField] private bool manageInteractable = true;

    [Header("Fill image reset (on zone exit)")]
    [Tooltip("Optional. A uGUI Image (Image Type = Filled, e.g. a radial 'listening' progress ring) whose fillAmount is reset whenever the player leaves ANY zone — fires at the exact same moment as that zone's onExited, so it's in sync with an audio fade-out wired there.")]
    [SerializeField] private Image fillImageToReset;

    [Tooltip("fillAmount value to reset to on zone exit (0 = empty, 1 = full).")]
    [Range(0f, 1f)]
    [SerializeField] private float fillResetAmount;

    [Tooltip("Optional. If set, the reset waits for THIS component's clip to actually stop being audible (IsClipAudible == false) before applying — which correctly covers a clip that's still mid-fade-out (Master Audio keeps it 'playing' for the whole fade) as well as an already-paused one, with no fade-duration number to keep in sync. When this is assigned it takes priority over 'Fill Reset Delay' below.")]
    [SerializeField] private ClickToPlaySoundGroup3D audioPlayerToWaitOn;

    [Tooltip("Fallback used only when 'Audio Player To Wait On' above is left empty: wait this long after zone exit before applying the reset. 0 = reset immediately.")]
    [Min(0f)]
    [SerializeField] private float fillResetDelay;

    [Tooltip("Ease the fill back to the reset amount over this many seconds instead of snapping instantly, once the delay above (if any) has elapsed. 0 = instant.")]
    [Min(0f)]
    [SerializeField] private float fillResetDuration;

    [Tooltip("After reaching the reset amount, keep forcibly re-applying it every frame for this many extra seconds. Use this as a belt-and-suspenders option if another script might still be fighting for control of fillAmount even after the delay above — this guarantees we win that tug-of-war for the whole hold window. 0 = set it once and leave it alone.")]
    [Min(0f)]
    [SerializeField] private float fillResetHoldDuration;

    [Header("Animator stop (on zone exit)")]
    [Tooltip("Optional. An Animator that is stopped (speed set to 0, freezing its current pose) whenever the player leaves ANY zone — e.g. an idle/attract animation tied to standing in a zone.")]
    [SerializeField] private Animator animatorToStopOnExit;

    [Tooltip("Also rewind to the very start (time 0) of the Animator's currently-entered state before freezing it, rather than holding whatever pose it was mid-animation. Off = freeze wherever it currently is.")]
    [SerializeField] private bool rewindAnimatorOnStop;

    [Header("Optional Pinnr integration (world-to-screen UI)")]
    [Tooltip("Optional. If set, this Pinnr element's world-space target is switched to the entered zone's 'Ui Anchor' Transform. Pinnr re-samples that transform's position itself every frame via its own Canvas.willRenderCanvases hook, so ZoneMonitor only hands off the reference ONCE per zone change — no extra per-frame cost added here.")]
    [SerializeField] private PinnrElementBase pinnrElement;

    [Tooltip("When the player leaves all zones (or enters a zone with no Ui Anchor), clear the Pinnr element's target and deactivate it rather than leaving it pointed at/showing the last zone.")]
    [SerializeField] private bool hidePinnrElementWhenNoTarget = true;

    [Header("Events")]
    [Tooltip("Invoked when a check leaves the player inside NO zone.")]
    [SerializeField] private UnityEvent onLeftAllZones;

    [Header("Timing / performance")]
    [Tooltip("Evaluate the starting zone once on Start, so a player who BEGINS inside a zone gets its onEntered (and UI move) immediately rather than waiting for the first move.")]
    [SerializeField] private bool evaluateOnStart = true;

    [Tooltip("How often (in frames) to re-test the player's position. 1 = every frame, 2 = every other frame, etc. Higher values cost less CPU but add up to that many frames of latency before a zone change is detected — 2–3 is usually unnoticeable and a good default for WebGL.")]
    [Min(1)]
    [SerializeField] private int checkEveryNFrames = 2;

    [Tooltip("Only re-test when the player point has moved at least this far (world units) since the last check. Cheap early-out for scenes where the player/camera is often stationary. Set to 0 to disable.")]
    [Min(0f)]
    [SerializeField] private float minMoveDistanceToRecheck;

    [Header("Debug")]
    [SerializeField] private bool verboseLogging;

    /// <summary>
    /// The value -1 means no zone; every lookup by this index checks that it lies within
    /// 0..zones.Count-1 before using it.
    /// </summary>
    private int _currentZoneIndex = -1; // -1 = in no zone
    private int _frameCounter;
    /// <summary>
    /// Holds the position from the last Reevaluate. Update compares against it only once
    /// _hasCheckedOnce is true, so the movement early-out can never skip the very first check.
    /// </summary>
    private Vector3 _lastCheckedPosition;
    private bool _hasCheckedOnce;
    private Coroutine _fadeRoutine;
    /// <summary>
    /// Has one entry per zone, at the same index as zones; a null entry means that zone has no
    /// voice-over collider. It is rebuilt automatically only when its length differs from
    /// zones.Count.
    /// </summary>
    private Collider[] _voiceOverCache;
    private Coroutine _fillResetRoutine;

    /// <summary>Index into <see cref="zones"/> of the zone the player is currently in, or -1 if none.</summary>
    public int CurrentZoneIndex => _currentZoneIndex;

    /// <summary>The zone the player is currently in, or null if none.</summary>
    public Zone CurrentZone => _currentZoneIndex >= 0 && _currentZoneIndex < zones.Count ? zones[_currentZoneIndex] : null;

    /// <summary>The voice-over collider of the zone the player is currently in, or null if none.</summary>
    public Collider CurrentVoiceOverCollider => ResolveVoiceOverCollider(_currentZoneIndex);

    /// <summary>
    /// Primes the frame stagger, switches every voice-over collider off, then optionally runs a
    /// forced evaluation. Masking the instance ID with int.MaxValue clears the sign bit, so the
    /// starting count is never negative.
    /// </summary>
    private void Start()
    {
        // Stagger which frame different ZoneMonitor instances evaluate on, so a scene with
        // several of these doesn't all pay the zone-check cost on the same frame.
        _frameCounter = GetInstanceID() & int.MaxValue;

        // This also builds the cache. If evaluateOnStart is off, every voice-over collider stays
        // off until the first check in Update.
        ApplyVoiceOverColliders(-1);

        if (evaluateOnStart)
        {
            // If the player starts outside all zones, this forced run still takes the no-zone
            // branch, so onLeftAllZones fires once at startup and the Pinnr element is cleared.
            Reevaluate(force: true);
        }
    }

    private void Update()
    {
        _frameCounter++;
        // With checkEveryNFrames = 3, only frames where the counter is a multiple of 3 go on. The
        // counter starts from the instance ID, so two monitors usually test on different frames.
        if (_frameCounter % checkEveryNFrames != 0)
        {
            return;
        }

        // Example: minMoveDistanceToRecheck = 0.5 gives thresholdSqr = 0.25, so a drift of 0.4
        // units (0.16 squared) is skipped and a move of 0.6 units (0.36) is re-tested. Only the
        // player's movement is measured, so a zone collider that moves onto a stationary player is
        // caught only by a direct Reevaluate call.
        if (minMoveDistanceToRecheck > 0f && _hasCheckedOnce)
        {
            Transform point = playerPoint != null ? playerPoint : transform;
            float thresholdSqr = minMoveDistanceToRecheck * minMoveDistanceToRecheck;
            if ((point.position - _lastCheckedPosition).sqrMagnitude < thresholdSqr)
            {
                return;
            }
        }

        Reevaluate();
    }

    /// <summary>
    /// Re-test which zone the player's point is in and fire exit/enter events accordingly.
    /// Safe to call manually as well as from Update.
    /// </summary>
    /// <param name="force">Re-fire handlers even if the zone is unchanged (used by Start).</param>
    public void Reevaluate(bool force = false)
    {
        // Same fallback as Update: with no playerPoint, this component's own transform is the
        // tested point.
        Transform point = playerPoint != null ? playerPoint : transform;
        Vector3 playerPosition = point.position;
        // This is stored even when nothing changes, so the movement gate in Update measures from
        // the latest check, not from the last zone change.
        _lastCheckedPosition = playerPosition;
        _hasCheckedOnce = true;

        int newIndex = ResolveZoneIndex(playerPosition);

        // With force false, finding the same index again does nothing. With force true and the
        // player still in zone 2, zone 2's onExited, fill reset and animator stop run, then its
        // enter side runs again.
        if (!force && newIndex == _currentZoneIndex)
        {
            if (verboseLogging) Debug.Log($"[ZoneMonitor] Still in {(newIndex >= 0 ? ZoneLabel(newIndex) : "no zone")} — no change.", this);
            return;
        }

        // Exit previous zone (if any)
        if (_currentZoneIndex >= 0 && _currentZoneIndex < zones.Count)
        {
            if (verboseLogging) Debug.Log($"[ZoneMonitor] Exited {ZoneLabel(_currentZoneIndex)}.", this);
            // Exit handlers run while _currentZoneIndex and CurrentZone still refer to the zone
            // being left, and before the voice-over colliders switch.
            zones[_currentZoneIndex].onExited?.Invoke();
            // The fill reset and animator stop run on every exit, including a direct move into
            // another zone, not only when leaving all zones.
            ResetFillImage();
            StopZoneAnimator();
        }

        // The index is updated before voice-over switching and onEntered, so enter handlers that
        // read CurrentZone or CurrentVoiceOverCollider see the new zone with its collider already
        // on.
        _currentZoneIndex = newIndex;
        ApplyVoiceOverColliders(newIndex);

        if (newIndex >= 0)
        {
            Zone zone = zones[newIndex];
            if (verboseLogging) Debug.Log($"[ZoneMonitor] Entered {ZoneLabel(newIndex)}.", this);

            // The UI moves only when both the UI transform and the zone's anchor exist. A zone
            // without an anchor leaves the UI where it was and starts no fade.
            if (uiToReposition != null && zone.uiAnchor != null)
            {
                uiToReposition.position = zone.uiAnchor.position;
                if (matchAnchorRotation)
                {
                    uiToReposition.rotation = zone.uiAnchor.rotation;
                }
                // Alpha is snapped to 0 after the move, so the UI never shows at its new spot with
                // its old alpha. Any fade already running is cancelled inside FadeUiTo.
                FadeUiTo(fadeInTargetAlpha, fadeInDuration, snapFromZeroFirst: true);
            }

            // A zone with no anchor passes null here, which clears the Pinnr target and, if
            // hidePinnrElementWhenNoTarget is on, hides the element even while the player is
            // inside a zone.
            ApplyPinnrTarget(zone.uiAnchor);

            zone.onEntered?.Invoke();
        }
        else
        {
            // A direct move from one zone to another never reaches this branch, so onLeftAllZones
            // and the fade-out happen only when no zone contains the point.
            ApplyPinnrTarget(null);

            if (fadeOutWhenLeavingAllZones)
            {
                FadeUiTo(0f, fadeOutDuration);
            }

            if (verboseLogging) Debug.Log("[ZoneMonitor] Left all zones.", this);
            onLeftAllZones?.Invoke();
        }
    }

    /// <summary>
    /// Rebuild the per-zone voice-over collider lookup: an explicitly assigned collider wins,
    /// otherwise a child of <see cref="voiceOverRoot"/> named after the zone's Id, then one named
    /// prefix + 1-based zone position.
    /// </summary>
    public void RefreshVoiceOverCache()
    {
        // The array is reallocated on every call. After renaming children or reassigning colliders
        // while the zone count stays the same, calling this directly is the only way to pick up
        // the change.
        _voiceOverCache = new Collider[zones.Count];
        for (int i = 0; i < zones.Count; i++)
        {
            Zone zone = zones[i];
            // A null list entry keeps its empty slot, so indices stay aligned with zones.
            if (zone == null)
            {
                continue;
            }

            // An explicitly assigned collider is used even when voiceOverRoot is empty.
            if (zone.voiceOverCollider != null)
            {
                _voiceOverCache[i] = zone.voiceOverCollider;
                continue;
            }

            if (voiceOverRoot == null)
            {
                continue;
            }

            Transform child = null;
            if (!string.IsNullOrEmpty(zone.id))
            {
                child = FindVoiceOverChild(zone.id);
            }
            if (child == null)
            {
                // Example: a third zone (i = 2) whose Id "Atrium" matches no child falls back to
                // "Voice Over 3". An empty Id goes straight to this fallback.
                child = FindVoiceOverChild(voiceOverNamePrefix + (i + 1));
            }

            if (child != null)
            {
                // Only a Collider on the found object itself counts; colliders on its children are
                // not searched.
                _voiceOverCache[i] = child.GetComponent<Collider>();
                if (_voiceOverCache[i] == null)
                {
                    Debug.LogWarning($"[ZoneMonitor] Voice-over object '{child.name}' for {ZoneLabel(i)} has no Collider component.", this);
                }
            }
            else if (verboseLogging)
            {
                // A missing object warns only with verbose logging on, while a found object that
                // lacks a Collider always warns.
                Debug.LogWarning($"[ZoneMonitor] No voice-over object found for {ZoneLabel(i)} (looked for '{zone.id}' and '{voiceOverNamePrefix}{i + 1}' under '{voiceOverRoot.name}').", this);
            }
        }
    }

    private Transform FindVoiceOverChild(string childName)
    {
        if (voiceOverRoot == null || string.IsNullOrEmpty(childName))
        {
            return null;
        }

        // Transform.Find reads the name as a path relative to the root, so a name containing '/'
        // is treated as a path. A direct match is returned without any recursive search.
        Transform direct = voiceOverRoot.Find(childName);
        if (direct != null || !voiceOverSearchRecursively)
        {
            return direct;
        }

        // Passing true includes inactive objects, so children switched off through
        // deactivateVoiceOverObject are still found. The first match in hierarchy order wins, and
        // the root is skipped because GetComponentsInChildren includes it.
        Transform[] all = voiceOverRoot.GetComponentsInChildren<Transform>(true);
        for (int i = 0; i < all.Length; i++)
        {
            if (all[i] != voiceOverRoot && all[i].name == childName)
            {
                return all[i];
            }
        }

        return null;
    }

    private Collider ResolveVoiceOverCollider(int index)
    {
        // Builds the cache on first use or after the zone count changes, so
        // CurrentVoiceOverCollider works even before Start.
        if (_voiceOverCache == null || _voiceOverCache.Length != zones.Count)
        {
            RefreshVoiceOverCache();
        }

        // The no-zone index -1, and any index out of range, both map to null.
        if (index < 0 || index >= _voiceOverCache.Length)
        {
            return null;
        }

        return _voiceOverCache[index];
    }

    private void ApplyVoiceOverColliders(int activeIndex)
    {
        if (_voiceOverCache == null || _voiceOverCache.Length != zones.Count)
        {
            RefreshVoiceOverCache();
        }

        for (int i = 0; i < _voiceOverCache.Length; i++)
        {
            Collider voiceOver = _voiceOverCache[i];
            if (voiceOver == null)
            {
                continue;
            }

            // At most one cached collider ends up active, the one at activeIndex; with -1, all of
            // them are off.
            bool active = i == activeIndex;
            if (deactivateVoiceOverObject)
            {
                // Only states that differ are written, so an object already in the right state is
                // left untouched.
                if (voiceOver.gameObject.activeSelf != active)
                {
                    voiceOver.gameObject.SetActive(active);
                }
            }
            else if (voiceOver.enabled != active)
            {
                voiceOver.enabled = active;
            }
        }

        if (verboseLogging)
        {
            Debug.Log(activeIndex >= 0
                ? $"[ZoneMonitor] Voice-over armed for {ZoneLabel(activeIndex)}; all others off."
                : "[ZoneMonitor] All voice-over colliders off.", this);
        }
    }

    /// <summary>
    /// With no CanvasGroup assigned, neither alpha nor the interactable flags are changed.
    /// </summary>
    private void FadeUiTo(float target, float duration, bool snapFromZeroFirst = false)
    {
        if (uiCanvasGroup == null)
        {
            return;
        }

        CancelFade();

        if (snapFromZeroFirst)
        {
            uiCanvasGroup.alpha = 0f;
        }
        // The start value is read after the optional snap. A fade-in therefore always starts from
        // 0, while a fade-out starts from the current alpha, even partway through a fade-in.
        float from = uiCanvasGroup.alpha;

        // A zero duration applies the target at once and starts no coroutine, so FadeRoutine never
        // divides by zero.
        if (duration <= 0f)
        {
            uiCanvasGroup.alpha = target;
            ApplyInteractable(target);
            return;
        }

        _fadeRoutine = StartCoroutine(FadeRoutine(from, target, duration));
    }

    /// <summary>
    /// Steps once per frame until the duration has passed. Because the handle is kept in
    /// _fadeRoutine, a later FadeUiTo can stop it partway, leaving alpha at its last value for the
    /// new fade to start from.
    /// </summary>
    private IEnumerator FadeRoutine(float from, float to, float duration)
    {
        // Set the destination state up front (not at the end) so a fade-OUT's UI stops being
        // interactable right away, and a fade-IN's becomes interactable right away.
        ApplyInteractable(to);

        float elapsed = 0f;
        while (elapsed < duration)
        {
            // Example: fading 0 to 1 over 0.35 s, a first step of 0.1 s gives t ≈ 0.286. The
            // default ease-in-out curve maps that below the linear 0.286, so the start is gentle.
            elapsed += fadeUsesUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);
            float eased = fadeCurve.Evaluate(t);
            uiCanvasGroup.alpha = Mathf.LerpUnclamped(from, to, eased);
            yield return null;
        }

        // The final assignment lands exactly on the target, even if the last eased step stopped
        // short of it.
        uiCanvasGroup.alpha = to;
        // Clearing the handle tells CancelFade that nothing is running.
        _fadeRoutine = null;
    }

    private void ApplyInteractable(float target)
    {
        if (!manageInteractable || uiCanvasGroup == null)
        {
            return;
        }
        // Any target above 0.0001 counts as visible, so only a fade toward 0 turns both flags off.
        bool interactable = target > 0.0001f;
        uiCanvasGroup.interactable = interactable;
        uiCanvasGroup.blocksRaycasts = interactable;
    }

    private void CancelFade()
    {
        if (_fadeRoutine != null)
        {
            StopCoroutine(_fadeRoutine);
            _fadeRoutine = null;
        }
    }

    private void ResetFillImage()
    {
        if (fillImageToReset == null)
        {
            return;
        }

        // Each exit is its own fresh deliberation — don't let an in-flight earlier reset's
        // hold loop keep fighting this new value.
        if (_fillResetRoutine != null)
        {
            StopCoroutine(_fillResetRoutine);
            _fillResetRoutine = null;
        }

        // With no audio player and all three timings at zero, the value is set at once and no
        // coroutine is started.
        if (audioPlayerToWaitOn == null && fillResetDelay <= 0f && fillResetDuration <= 0f && fillResetHoldDuration <= 0f)
        {
            fillImageToReset.fillAmount = fillResetAmount;
            return;
        }

        // The timings are passed by value, so Inspector edits during a running reset do not affect
        // it. audioPlayerToWaitOn and the image are read live inside the routine.
        _fillResetRoutine = StartCoroutine(FillResetSequenceRoutine(fillResetDelay, fillResetAmount, fillResetDuration, fillResetHoldDuration));
    }

    private IEnumerator FillResetSequenceRoutine(float delay, float target, float easeDuration, float holdDuration)
    {
        // Waiting on the audio player replaces the delay entirely; the delay applies only when no
        // player is set.
        if (audioPlayerToWaitOn != null)
        {
            // Wait until the clip has actually stopped being audible — this covers both an
            // already-paused clip and one that is still mid-fade-out, without needing to know
            // the fade duration.
            while (audioPlayerToWaitOn.IsClipAudible)
            {
                yield return null;
            }
        }
        else if (delay > 0f)
        {
            // The time source follows fadeUsesUnscaledTime, so with that setting on the delay
            // still runs out while the game is paused.
            float waited = 0f;
            while (waited < delay)
            {
                waited += fadeUsesUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                yield return null;
            }
        }

        // The ease starts from whatever the fill shows after the wait, not from its value at the
        // moment of exit.
        float from = fillImageToReset.fillAmount;
        if (easeDuration > 0f)
        {
            float elapsed = 0f;
            while (elapsed < easeDuration)
            {
                elapsed += fadeUsesUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                float t = Mathf.Clamp01(elapsed / easeDuration);
                // The fill ease is linear in time; fadeCurve is not applied here.
                fillImageToReset.fillAmount = Mathf.LerpUnclamped(from, target, t);
                yield return null;
            }
        }
        fillImageToReset.fillAmount = target;

        if (holdDuration > 0f)
        {
            float held = 0f;
            while (held < holdDuration)
            {
                held += fadeUsesUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                // The target is rewritten every frame of the hold window. For example,
                // holdDuration 0.5 at 60 fps writes it about 30 more times.
                fillImageToReset.fillAmount = target;
                yield return null;
            }
        }

        // Clearing the handle means the next ResetFillImage has no routine to stop.
        _fillResetRoutine = null;
    }

    private void StopZoneAnimator()
    {
        if (animatorToStopOnExit == null)
        {
            return;
        }

        if (rewindAnimatorOnStop)
        {
            // Only layer 0's current state is restarted at normalized time 0; other layers keep
            // their current point.
            AnimatorStateInfo state = animatorToStopOnExit.GetCurrentAnimatorStateInfo(0);
            animatorToStopOnExit.Play(state.fullPathHash, 0, 0f);

            // Play() only *queues* the rewind. Updating the animator by exactly 0 seconds
            // applies it immediately, so the freeze below holds the rewound start pose.
            animatorToStopOnExit.Update(0f);
        }

        // Speed 0 halts every layer of the Animator, holding either the current pose or the
        // rewound one.
        animatorToStopOnExit.speed = 0f;
    }

    private void ApplyPinnrTarget(Transform anchor)
    {
        if (pinnrElement == null)
        {
            return;
        }

        // The target is assigned before any activation change, so the element is never reactivated
        // while still pointing at the old anchor.
        pinnrElement.worldSpaceTargetObject = anchor;

        if (hidePinnrElementWhenNoTarget)
        {
            // With hidePinnrElementWhenNoTarget off, a null anchor clears the target but leaves
            // the element active.
            pinnrElement.gameObject.SetActive(anchor != null);
        }
    }

    /// <summary>First zone (in list order) whose collider contains the point, or -1.</summary>
    private int ResolveZoneIndex(Vector3 point)
    {
        // List order sets priority: if zones 0 and 1 both contain the point, 0 is returned and
        // zone 1 is never tested.
        for (int i = 0; i < zones.Count; i++)
        {
            Zone zone = zones[i];
            // Entries without a collider are skipped and can never become the current zone.
            if (zone == null || zone.area == null)
            {
                continue;
            }

            // Cheap AABB reject first — most zones are nowhere near a given point.
            if (!zone.area.bounds.Contains(point))
            {
                continue;
            }

            if (ContainsPoint(zone.area, point))
            {
                return i;
            }
        }

        return -1;
    }

    /// <summary>
    /// True iff <paramref name="point"/> is inside (or on the surface of) <paramref name="c"/>.
    /// Unlike Collider.bounds.Contains (which is axis-aligned and wrong for a rotated collider)
    /// this uses ClosestPoint, which is exact for every Unity Collider type a zone could use.
    /// </summary>
    private static bool ContainsPoint(Collider c, Vector3 point)
    {
        // The squared tolerance 1e-6 equals a distance of 0.001 units, which absorbs
        // floating-point error for points on the surface. A point 0.002 units outside still counts
        // as outside.
        return (c.ClosestPoint(point) - point).sqrMagnitude <= 1e-6f;
    }

    private string ZoneLabel(int i)
    {
        Zone z = zones[i];
        // The label falls back from Id, to collider name, to "zone i"; for example, an empty Id
        // with collider "Hall" at index 1 gives 'Hall' [1].
        string name = z != null && !string.IsNullOrEmpty(z.id) ? z.id : z != null && z.area != null ? z.area.name : $"zone {i}";
        return $"'{name}' [{i}]";
    }
}
