using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;

/// <summary>
/// Fires an event after a teleport has completed (uses <see cref="LocomotionProvider.locomotionEnded"/>),
/// i.e. after arrival, not the instant you clicked the beam.
///
/// To react to arriving at specific places, list those destinations in
/// <see cref="watchedDestinations"/> (TeleportationAreas and/or TeleportationAnchors) and wire
/// your effect to the <see cref="onArrived"/> event. The destination is recorded from each
/// watched interactable's own "teleporting" event.
///
/// Arrival at an unwatched destination fires onArrived(null) only if
/// fireForUnwatchedDestinations is enabled, or nothing is watched at all.
/// </summary>
public class TeleportArrivalNotifier : MonoBehaviour
{
    [Header("References")]
    [Tooltip("Leave empty to auto-find the first TeleportationProvider in the scene.")]
    [SerializeField] private TeleportationProvider teleportationProvider;

    [Header("Filtering")]
    [Tooltip("Leave empty to fire for ANY teleport. Add areas/anchors here to only fire " +
             "when the user arrives at one of them.")]
    [SerializeField] private List<BaseTeleportationInteractable> watchedDestinations =
        new List<BaseTeleportationInteractable>();

    [Tooltip("If true, still fires (with a null destination) when the user teleports to a " +
             "destination that is NOT in the watched list.")]
    [SerializeField] private bool fireForUnwatchedDestinations = false;

    [Header("Events")]
    [Tooltip("Invoked after the XR Origin has moved. Passes the arrived destination " +
             "(null if it was an unwatched destination).")]
    [SerializeField] private TeleportArrivedEvent onArrived = new TeleportArrivedEvent();

    [Header("Debug")]
    [SerializeField] private bool verboseLogging = false;

    private BaseTeleportationInteractable _pendingDestination;
    /// <summary>
    /// Each lambda is stored so OnDisable can remove the exact delegate that was added. A newly
    /// built lambda would not match it and would stay attached.
    /// </summary>
    private readonly Dictionary<BaseTeleportationInteractable, UnityAction<TeleportingEventArgs>>
        _handlers = new Dictionary<BaseTeleportationInteractable, UnityAction<TeleportingEventArgs>>();

    [System.Serializable]
    public class TeleportArrivedEvent : UnityEvent<BaseTeleportationInteractable> { }

    private void Awake()
    {
        // The fallback runs once, before OnEnable subscribes. A provider created later is never
        // picked up.
        if (teleportationProvider == null)
            teleportationProvider = FindFirstObjectByType<TeleportationProvider>();

        if (teleportationProvider == null)
            Debug.LogError("[TeleportArrivalNotifier] No TeleportationProvider found or assigned.", this);
    }

    private void OnEnable()
    {
        if (teleportationProvider != null)
            teleportationProvider.locomotionEnded += OnLocomotionEnded;

        // The list is read only here, so runtime changes to watchedDestinations take effect after
        // the component is disabled and enabled again.
        foreach (BaseTeleportationInteractable dest in watchedDestinations)
        {
            // Null entries and repeats are skipped, so a destination listed twice still gets
            // exactly one listener.
            if (dest == null || _handlers.ContainsKey(dest)) continue;

            BaseTeleportationInteractable captured = dest;
            // The teleporting event only marks the destination as pending. onArrived waits for
            // locomotionEnded, so it fires after the origin has moved.
            UnityAction<TeleportingEventArgs> handler = _ => _pendingDestination = captured;
            _handlers[dest] = handler;
            dest.teleporting.AddListener(handler);
        }
    }

    private void OnDisable()
    {
        if (teleportationProvider != null)
            teleportationProvider.locomotionEnded -= OnLocomotionEnded;

        foreach (KeyValuePair<BaseTeleportationInteractable, UnityAction<TeleportingEventArgs>> kvp in _handlers)
        {
            if (kvp.Key != null)
                kvp.Key.teleporting.RemoveListener(kvp.Value);
        }
        _handlers.Clear();
        // Dropping the pending destination stops a re-enable from reporting an arrival that was
        // requested before the disable.
        _pendingDestination = null;
    }

    private void OnLocomotionEnded(LocomotionProvider provider)
    {
        // Consume the pending destination no matter what, so it can't leave stale state behind
        // for unrelated locomotion.
        BaseTeleportationInteractable arrived = _pendingDestination;
        _pendingDestination = null;

        // A teleport to an unwatched destination sets nothing pending, so arrived is null here and
        // this teleport is ignored unless the option is on or no destination is watched.
        if (arrived == null && !fireForUnwatchedDestinations && _handlers.Count > 0)
            return;

        if (verboseLogging)
            Debug.Log($"[TeleportArrivalNotifier] Arrived at {(arrived != null ? arrived.name : "an unwatched destination")}.", this);

        onArrived?.Invoke(arrived);
    }
}
