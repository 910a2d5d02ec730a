using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

/// <summary>
/// Watches which "zone" the player is in, driven by teleports.
///
/// Instead of relying on physics trigger Enter/Exit events (which can miss a player who starts
/// already inside), this component does its own geometric containment test of one point against
/// each zone's collider.
///
/// Flow: tell this component about ONE point that represents "where the player is" (see
/// playerPoint's tooltip). On every completed teleport, decide which zone that point is inside.
/// If it's a different zone (including "no zone at all"), fire the old zone's onExited and the
/// new zone's onEntered events, and optionally snap a UI element to the new zone's anchor transform.
///
/// Priority over overlapping zones is simply list order — put the higher-priority (usually
/// smaller, nested) zone ABOVE the larger one it overlaps.
/// </summary>
public class TeleportZoneMonitor : MonoBehaviour
{
    [Header("Teleport source")]
    [Tooltip("The TeleportationProvider whose completed teleports trigger a zone re-check. " +
             "Auto-found in the scene if left empty.")]
    [SerializeField] private TeleportationProvider teleportationProvider;

    [Header("Player point")]
    [Tooltip("The transform whose position defines 'where the player is' for the inside test. " +
             "Use the Main Camera for head-inside, or the XR Origin root for feet-inside. " +
             "Falls back to this component's own transform if empty.")]
    [SerializeField] private Transform playerPoint;

    [Header("Zones (priority = list order)")]
    [Tooltip("Candidate zones, tested top-down. The FIRST zone containing the player wins, " +
             "so if zones overlap, put the higher-priority / smaller nested one ABOVE the " +
             "larger one.")]
    [SerializeField] private List<Zone> zones = new List<Zone>();

    [Header("Optional UI repositioning")]
    [Tooltip("Optional. If set, this transform is moved to the entered zone's 'Ui Anchor' " +
             "automatically. Leave empty to drive the UI purely from the per-zone onEntered " +
             "events instead.")]
    [SerializeField] private Transform uiToReposition;

    [Tooltip("Also copy the anchor's rotation, not just its position, when repositioning the UI.")]
    [SerializeField] private bool matchAnchorRotation;

    [Header("Events")]
    [Tooltip("Invoked when a teleport leaves the player inside NO zone.")]
    [SerializeField] private UnityEvent onLeftAllZones;

    [Header("Timing")]
    [Tooltip("Evaluate the starting zone once on Start, so a player who BEGINS inside a zone " +
             "gets its onEntered (and UI move) without having to teleport first. This is the " +
             "deterministic fix for the 'start already inside a trigger' case.")]
    [SerializeField] private bool evaluateOnStart = true;

    [Tooltip("Wait one frame after a teleport before testing. Enable ONLY on XRI 3.0–3.2, where " +
             "locomotionEnded fires before the XR Origin transform is actually applied. On 3.3+ " +
             "(origin already moved by the time the event fires) leave this OFF.")]
    [SerializeField] private bool deferCheckOneFrame = false;

    [Header("Debug")]
    [SerializeField] private bool verboseLogging = false;

    /// <summary>Index into the zones list that the player is currently inside, or -1 if none.</summary>
    public int CurrentZoneIndex => _currentZoneIndex;

    /// <summary>The Zone the player is currently inside, or null if none.</summary>
    public Zone CurrentZone => _currentZoneIndex >= 0 && _currentZoneIndex < zones.Count ? zones[_currentZoneIndex] : null;

    /// <summary>
    /// Starting at -1 means the first check that finds a zone always fires that zone's onEntered. A
    /// check that finds no zone matches -1 and fires nothing, not even onLeftAllZones.
    /// </summary>
    private int _currentZoneIndex = -1;

    private void Awake()
    {
        if (teleportationProvider == null)
            teleportationProvider = FindFirstObjectByType<TeleportationProvider>();

        if (teleportationProvider == null)
            Debug.LogWarning("[TeleportZoneMonitor] No TeleportationProvider found or assigned — teleports won't be detected.", this);
    }

    private void OnEnable()
    {
        if (teleportationProvider != null)
            teleportationProvider.locomotionEnded += OnTeleportEnded;
    }

    private void OnDisable()
    {
        if (teleportationProvider != null)
            teleportationProvider.locomotionEnded -= OnTeleportEnded;
    }

    /// <summary>
    /// Start runs after OnEnable. A teleport finishing before this point can already have set the
    /// current zone.
    /// </summary>
    private void Start()
    {
        if (evaluateOnStart)
            Reevaluate();
    }

    private void OnTeleportEnded(LocomotionProvider provider)
    {
        // Each deferred teleport starts its own coroutine. When two land in the same frame, both
        // checks run next frame, and the second sees no change.
        if (deferCheckOneFrame)
        {
            StartCoroutine(DeferredReevaluate());
            return;
        }
        Reevaluate();
    }

    private IEnumerator DeferredReevaluate()
    {
        yield return null;
        Reevaluate();
    }

    /// <summary>
    /// Public so you can call it manually (e.g. from another onEntered/onExited chain) if the
    /// player moves without going through a teleport (e.g. a debug keyboard move in the Editor).
    /// </summary>
    public void Reevaluate()
    {
        Transform point = playerPoint != null ? playerPoint : transform;
        // The position is read when the test runs. With deferral, that is where the point is one
        // frame after the teleport.
        int newZone = ResolveZoneIndex(point.position);

        // Staying in the same zone, or staying outside every zone, fires no events and does not
        // move the UI again.
        if (newZone == _currentZoneIndex)
        {
            if (verboseLogging)
                Debug.Log($"[TeleportZoneMonitor] Still in {(newZone >= 0 ? ZoneLabel(newZone) : "no zone")} — no change.", this);
            return;
        }

        // Exit the old zone (only if one was actually tracked)
        if (_currentZoneIndex >= 0 && _currentZoneIndex < zones.Count)
        {
            if (verboseLogging)
                Debug.Log($"[TeleportZoneMonitor] Exited {ZoneLabel(_currentZoneIndex)}.", this);
            zones[_currentZoneIndex].onExited?.Invoke();
        }

        // The index is updated before onEntered runs, so a handler that calls Reevaluate from
        // there sees no change and returns.
        _currentZoneIndex = newZone;

        if (newZone >= 0)
        {
            // newZone came from ResolveZoneIndex over this same list, so it is in range and the
            // entry is not null.
            Zone z = zones[newZone];
            if (verboseLogging)
                Debug.Log($"[TeleportZoneMonitor] Entered {ZoneLabel(newZone)}.", this);

            // The UI is moved before onEntered, so entry handlers already find it at the anchor.
            if (uiToReposition != null && z.uiAnchor != null)
            {
                uiToReposition.position = z.uiAnchor.position;
                if (matchAnchorRotation)
                    uiToReposition.rotation = z.uiAnchor.rotation;
            }

            z.onEntered?.Invoke();
        }
        else
        {
            if (verboseLogging)
                Debug.Log("[TeleportZoneMonitor] Left all zones.", this);
            onLeftAllZones?.Invoke();
        }
    }

    /// <summary>
    /// Returns the index of the FIRST zone (in list order) whose collider contains the point,
    /// or -1 if none do.
    /// </summary>
    private int ResolveZoneIndex(Vector3 point)
    {
        // The first match wins. A null entry is skipped but keeps its index, so indexes always
        // match list positions.
        for (int i = 0; i < zones.Count; i++)
        {
            if (zones[i] != null && ContainsPoint(zones[i].area, point))
                return i;
        }
        return -1;
    }

    // ClosestPoint returns the input point unchanged (to within float precision) when the point
    // is already on/inside the shape, and a different boundary point otherwise.
    // Caveat: MeshCollider only yields a correct ClosestPoint when marked Convex.
    private static bool ContainsPoint(Collider c, Vector3 point)
    {
        // A zone without a collider never contains the point.
        if (c == null) return false;
        // Squared-distance tolerance of 1e-6 (~1mm) absorbs float imprecision.
        return (c.ClosestPoint(point) - point).sqrMagnitude <= 1e-6f;
    }

    private string ZoneLabel(int i)
    {
        Zone z = zones[i];
        // The label falls back from id, to collider name, to index. With no id and no collider,
        // entry 3 logs as 'zone 3' [3].
        string label = z != null && !string.IsNullOrEmpty(z.id) ? z.id :
                       z != null && z.area != null             ? z.area.name :
                       "zone " + i;
        return $"'{label}' [{i}]";
    }

    /// <summary>
    /// UnityEvent fields can be null on a Zone built from code rather than the inspector, so they
    /// are invoked with ?.
    /// </summary>
    [Serializable]
    public class Zone
    {
        [Tooltip("Optional label, shown in logs. If empty the collider's name is used.")]
        public string id;

        [Tooltip("The zone cube's Collider (its trigger flag is irrelevant here — the test is " +
                 "geometric). Box / Sphere / Capsule / CONVEX mesh only; a non-convex MeshCollider " +
                 "won't test correctly.")]
        public Collider area;

        [Tooltip("Optional world-space anchor. If 'Ui To Reposition' is set on the monitor, that " +
                 "UI is moved here when this zone is entered.")]
        public Transform uiAnchor;

        [Tooltip("Invoked when the player arrives in THIS zone, having not been in it before.")]
        public UnityEvent onEntered;

        [Tooltip("Invoked when the player leaves THIS zone (teleporting to another zone or to open " +
                 "space). Wire your VO player's FadeOutCurrent(float) here.")]
        public UnityEvent onExited;
    }
}
