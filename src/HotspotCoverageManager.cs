using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using TMPro;

/// <summary>
/// Counts up a coverage percentage as the player enters <see cref="Collider"/> volumes
/// ("zones"), and displays it on a UI label, animated with a delayed 'clock-up' count-up.
///
/// SETUP
/// 1. Add one <c>HotspotCoverageManager</c> component to the scene and drag the area PARENT
///    objects (e.g. "Area1" containing several child zone colliders) into <see cref="zoneRoots"/> -
///    it automatically counts the tagged zone Colliders under them.
/// 2. Assign the TMP Text label to <see cref="coverageLabel"/>, and your launch-UI button to
///    <see cref="onFullyUncovered"/>.
///
/// NOTES
/// - Trigger callbacks are not used. The player point's position is tested against each zone's
///   <see cref="Collider.bounds"/> and exact shape, so the result does not depend on which object
///   carries the Rigidbody.
/// - The position is only checked every <see cref="checkEveryNFrames"/> frames (default 2),
///   which keeps the cost low on WebGL.
/// - Zones are collected when the component wakes up. Call <see cref="RefreshZoneCount"/> manually
///   if you add or remove zone children at RUNTIME.
/// </summary>
public class HotspotCoverageManager : MonoBehaviour
{
    public static HotspotCoverageManager Instance { get; private set; }

    [Header("Zone Setup")]
    [Tooltip("The parent GameObject(s) whose children are the zones to count. " +
             "Add as many roots as you like - zones under all of them contribute to the same total.")]
    [SerializeField] private List<Transform> zoneRoots = new List<Transform>();

    [Tooltip("Only children carrying this tag (and a Collider) are counted/tracked as zones. " +
             "Matches the 'AudioZone' tag already used to mark these out elsewhere in the project.")]
    [SerializeField] private string zoneTag = "AudioZone";

    [Tooltip("If true, zones nested under grandchildren are included too. If false, only direct children of each root are counted.")]
    [SerializeField] private bool searchNestedChildren = true;

    [Tooltip("Include zone GameObjects that are currently inactive in the hierarchy when counting the total.")]
    [SerializeField] private bool includeInactiveZones = true;

    [Header("Player point")]
    [Tooltip("The transform whose position defines 'where the player is' for the inside test. " +
             "Use the Main Camera for head-inside, or the player rig/container root for feet-inside. " +
             "Falls back to this component's own transform if empty.")]
    [SerializeField] private Transform playerPoint;

    [Tooltip("Lowers how many zones actually need to be entered to reach 100%, without changing which zones get counted. " +
             "E.g. if 40 zones are found and this is 5, only 35 need to be entered to hit 100% - each zone becomes worth slightly more. " +
             "Useful when some zones are unreachable, redundant, or shouldn't gate completion for other reasons. 0 = no change.")]
    [SerializeField, Min(0)] private int requiredCountReduction = 0;

    [Header("UI")]
    [Tooltip("TextMeshPro (uGUI) label that displays the coverage percentage.")]
    [SerializeField] private TMP_Text coverageLabel;
    [Tooltip("Format string used with string.Format - {0} is replaced with the number.")]
    [SerializeField] private string labelFormat = "{0}% UNCOVERED";
    [Tooltip("Decimal places to show on the percentage (0 = whole numbers only).")]
    [SerializeField] private int decimalPlaces = 0;

    [Header("Count-Up Animation")]
    [Tooltip("How fast the on-screen number counts up to a new value, in percent per second. " +
             "Higher = snappier, lower = slower clock-up.")]
    [SerializeField] private float countUpSpeed = 60f;

    [Header("Debug / Testing")]
    [Tooltip("Editor-only: tick this box in Play Mode to instantly jump coverage to 95%, then walk into one more real zone to test the 100% completion event. Auto-unticks itself.")]
    [SerializeField] private bool cheatMode;

    [Tooltip("Also lets you trigger the same 95% jump at runtime (including in a WebGL build) by pressing a key - " +
             "handy when there's no Inspector to tick. Turn off before shipping.")]
    [SerializeField] private bool enableCheatKey = true;
    [SerializeField] private KeyCode cheatKey = KeyCode.C;

    [Header("Events")]
    [Tooltip("Fires exactly once, the moment the on-screen number reaches 100%.")]
    public UnityEvent onFullyUncovered;
    [Tooltip("Fires every time a NEW zone is discovered, passing the current total percentage.")]
    public FloatUnityEvent onCoverageChanged;

    [Header("Timing / performance")]
    [Tooltip("If true, a zone the player is ALREADY standing in when the scene starts is credited immediately. " +
             "If false, that starting zone is NOT given for free - the player has to actually leave it and walk back in " +
             "(or walk into a different zone) for it to count.")]
    [SerializeField] private bool evaluateOnStart = true;

    [Tooltip("How often (in frames) to re-test the player's position. 1 = every frame, 2 = every other frame, etc. " +
             "Higher values cost less CPU but add latency before a new zone is detected - 2-3 is usually unnoticeable and a good default for WebGL.")]
    [SerializeField, Min(1)] private int checkEveryNFrames = 2;

    [Tooltip("Only re-test when the player point has moved at least this far (world units) since the last check. " +
             "Cheap early-out for when the player/camera is often stationary. 0 = disabled.")]
    [SerializeField, Min(0f)] private float minMoveDistanceToRecheck = 0f;

    [Header("Debug")]
    [SerializeField] private bool verboseLogging = false;

    // ------------------------------------------------------------------
    // State
    // ------------------------------------------------------------------
    private List<Collider> _allZones = new List<Collider>();
    private readonly HashSet<Collider> _visitedZones = new HashSet<Collider>();
    private readonly HashSet<Collider> _currentlyInside = new HashSet<Collider>();

    /// <summary>Percentage per zone, with requiredCountReduction already applied.</summary>
    private float _percentPerZone;
    private float _currentPercent;       // true value, already at its target
    private float _displayedPercent;     // what's actually shown, catches up gradually
    private bool _fullyUncoveredEventFired;

    private int _frameCounter;
    private Vector3 _lastCheckedPosition;
    private bool _hasCheckedOnce;

    /// <summary>Current coverage value, the target the on-screen number counts up to.</summary>
    public float CurrentPercent => _currentPercent;
    public float DisplayedPercent => _displayedPercent;

    /// <summary>Total number of zone colliders found under the assigned roots.</summary>
    public int TotalZoneCount => _allZones.Count;

    /// <summary>How many zones have to be entered to reach/trigger 100%. Usually equal to
    /// <see cref="TotalZoneCount"/>, but lowered by <see cref="requiredCountReduction"/>.</summary>
    public int RequiredZoneCount { get; private set; }

    /// <summary>How many distinct zones have been entered so far.</summary>
    public int VisitedZoneCount => _visitedZones.Count;

    // ------------------------------------------------------------------
    // Unity lifecycle
    // ------------------------------------------------------------------
    private void Awake()
    {
        // A duplicate destroys its whole GameObject, not just this component.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Offsets the counter per instance so check frames are staggered; masking with
        // int.MaxValue clears the sign bit so the modulo starts non-negative.
        _frameCounter = GetInstanceID() & int.MaxValue;
        RefreshZoneCount();
    }

    private void Start()
    {
        UpdateLabel();
        // When false, the first check happens in Update and only marks the starting zone as
        // occupied.
        if (evaluateOnStart) CheckZones();
    }

    private void Update()
    {
        if (enableCheatKey && Input.GetKeyDown(cheatKey))
            ActivateCheatMode();

        _frameCounter++;
        if (_frameCounter % checkEveryNFrames == 0)
        {
            bool moveConfirmed = true;
            // The first check always runs, since there is no earlier position to compare.
            if (minMoveDistanceToRecheck > 0f && _hasCheckedOnce)
            {
                Transform t = playerPoint != null ? playerPoint : transform;
                // Compares squared distances, e.g. a 0.5 unit threshold becomes 0.25.
                float threshold = minMoveDistanceToRecheck * minMoveDistanceToRecheck;
                moveConfirmed = (t.position - _lastCheckedPosition).sqrMagnitude >= threshold;
            }

            if (moveConfirmed)
                CheckZones();
        }

        if (!Mathf.Approximately(_displayedPercent, _currentPercent))
        {
            // Uses scaled time, so the count-up stops while timeScale is 0. At 60 per second, a
            // jump from 0 to 25 takes about 0.42 s.
            _displayedPercent = Mathf.MoveTowards(_displayedPercent, _currentPercent, countUpSpeed * Time.deltaTime);
            UpdateLabel();
        }

        // Both values must reach 100, so the event waits for the label's count-up. 99.999 absorbs
        // float error, e.g. three zones of 33.33333% sum just under 100. Fires once until
        // ResetCoverage or ActivateCheatMode clears the flag.
        if (!_fullyUncoveredEventFired && _displayedPercent >= 99.999f && _currentPercent >= 99.999f)
        {
            _fullyUncoveredEventFired = true;
            onFullyUncovered?.Invoke();
        }
    }

    /// <summary>Sets the coverage target to 95% (the label still counts up to it), so walking into
    /// further zones quickly tests the 100% completion event.</summary>
    public void ActivateCheatMode()
    {
        // Jump coverage to 95% immediately, then let the normal count-up animation play out to it.
        _currentPercent = 95f;
        _fullyUncoveredEventFired = false;

        Debug.Log("[HotspotCoverageManager] Cheat mode: coverage target set to 95%.");
    }

    // ------------------------------------------------------------------
    // Zone counting
    // ------------------------------------------------------------------

    /// <summary>Rescans <see cref="zoneRoots"/> for zone colliders and updates the total.
    /// Call this manually if you add/remove zone children at runtime.</summary>
    public void RefreshZoneCount()
    {
        _allZones.Clear();

        if (zoneRoots == null || zoneRoots.Count == 0)
        {
            Debug.LogWarning("[HotspotCoverageManager] No zoneRoots assigned.", this);
            _percentPerZone = 0f;
            RequiredZoneCount = 0;
            return;
        }

        // Removes duplicates when roots overlap, e.g. one root nested under another.
        var unique = new HashSet<Collider>();
        foreach (Transform root in zoneRoots)
        {
            if (root == null) continue;

            Collider[] found = root.GetComponentsInChildren<Collider>(includeInactiveZones);
            foreach (Collider c in found)
            {
                if (c == null) continue;
                // An empty zoneTag disables the tag filter, so every collider under the roots
                // counts.
                if (!string.IsNullOrEmpty(zoneTag) && !c.CompareTag(zoneTag)) continue;
                if (!searchNestedChildren && c.transform.parent != root) continue;
                unique.Add(c);
            }
        }

        _allZones = new List<Collider>(unique);

        // At least 1, so the division below never divides by zero. E.g. 40 zones with a reduction
        // of 5 need 35, each worth 100 / 35 ≈ 2.857%. A reduction at or above the zone count means
        // one zone gives 100%.
        RequiredZoneCount = Mathf.Max(1, _allZones.Count - requiredCountReduction);
        _percentPerZone = _allZones.Count > 0 ? 100f / RequiredZoneCount : 0f;
    }

    /// <summary>Checks the player point against every not-yet-visited zone's bounds/containment.
    /// No-op once every zone has been visited, so it's safe to leave this running even after completion.</summary>
    public void CheckZones()
    {
        // With a count reduction, checks continue after 100% until every zone is visited; the
        // percentage stays capped.
        if (_visitedZones.Count >= _allZones.Count) return;

        Transform t = playerPoint != null ? playerPoint : transform;
        Vector3 point = t.position;
        _lastCheckedPosition = point;
        // Read before the flag is set, so only the first call counts as the first check.
        bool firstCheck = !_hasCheckedOnce;
        _hasCheckedOnce = true;

        for (int i = 0; i < _allZones.Count; i++)
        {
            Collider c = _allZones[i];
            if (c == null || _visitedZones.Contains(c)) continue;

            // Cheap bounds test first, then an exact closest-point test against the actual collider shape.
            bool isInside = c.bounds.Contains(point) && ContainsPoint(c, point);
            bool wasInside = _currentlyInside.Contains(c);

            // Credit is given only on entering, going from outside to inside.
            if (isInside && !wasInside)
            {
                // On the very first check with evaluateOnStart disabled, a zone the player starts in
                // is only noted as occupied, not credited.
                if (firstCheck && !evaluateOnStart)
                {
                    // Because it is marked as inside, it is credited only after the player leaves
                    // (removed below) and walks back in.
                    _currentlyInside.Add(c);
                }
                else
                {
                    MarkZoneVisited(c);
                }
            }
            else if (!isInside && wasInside)
            {
                _currentlyInside.Remove(c);
            }
        }
    }

    /// <summary>Public entry point if something else (e.g. an XR trigger event or a trigger-volume path)
    /// also wants to confirm a zone has been entered. Safe to call multiple times for the same zone.</summary>
    public bool MarkZoneVisited(Collider zone)
    {
        if (zone == null) return false;
        // HashSet.Add returns false for a zone already visited, so repeated calls add no
        // percentage.
        if (!_visitedZones.Add(zone)) return false;

        // Visited zones are skipped in CheckZones, so they no longer need tracking here.
        _currentlyInside.Remove(zone);

        // Capped at 100, since with a count reduction more zones can be visited than required.
        _currentPercent = Mathf.Min(100f, _currentPercent + _percentPerZone);
        onCoverageChanged?.Invoke(_currentPercent);

        if (verboseLogging)
            Debug.Log($"[HotspotCoverageManager] Entered new zone '{zone.name}' - {VisitedZoneCount}/{RequiredZoneCount} required.", this);

        return true;
    }

    private static bool ContainsPoint(Collider c, Vector3 point)
    {
        Vector3 closest = c.ClosestPoint(point);
        // 1e-6 squared distance allows about 0.001 world units of float error.
        return (closest - point).sqrMagnitude <= 1e-6f;
    }

    // ------------------------------------------------------------------
    // UI
    // ------------------------------------------------------------------
    private void UpdateLabel()
    {
        if (coverageLabel == null) return;

        // With 0 decimals, 99.6 is shown as 100 slightly before the completion event fires.
        float shownValue = (float)Math.Round(_displayedPercent, decimalPlaces);
        string formatted = decimalPlaces > 0
            ? shownValue.ToString("F" + decimalPlaces)
            : Mathf.RoundToInt(shownValue).ToString();

        // labelFormat goes to string.Format, which throws on a malformed placeholder or a stray
        // brace.
        coverageLabel.text = string.Format(labelFormat, formatted);
    }

    /// <summary>Resets coverage back to 0% and clears visited zones, e.g. for a new play session.</summary>
    public void ResetCoverage()
    {
        // Zones are not rescanned and the first-check flag stays set, so the starting-zone rule is
        // not applied again.
        _visitedZones.Clear();
        _currentlyInside.Clear();
        _currentPercent = 0f;
        _displayedPercent = 0f;
        _fullyUncoveredEventFired = false;
        UpdateLabel();
    }
}

/// <summary>Minimal serializable UnityEvent&lt;float&gt; so it shows up in the Inspector.</summary>
[Serializable] public class FloatUnityEvent : UnityEvent<float> { }
