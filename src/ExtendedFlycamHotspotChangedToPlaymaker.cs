/*
 * Watches an ExtendedFlycam each frame and, when the hotspot it reports changes, writes that
 * hotspot and its name into named variables on a PlayMaker FSM and then sends the FSM an event.
 * UseArrivedHotspot chooses which of the flycam's two hotspot getters is read. Start records the
 * first value as a baseline so that Update reports only later changes; SendEventOnStart can push
 * that first value once.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using AwesomeTechnologies.Demo; // adjust if your ExtendedFlycam is in another namespace

public class ExtendedFlycamHotspotChangedToPlaymaker : MonoBehaviour
{
    public ExtendedFlycam Flycam;

    [Header("Event")]
    public string HotspotChangedEvent = "HOTSPOT_CHANGED";

    [Header("PlayMaker Target")]
    public PlayMakerFSM TargetFSM;

    [Header("Store Variables")]
    public string StoreHotspotVariableName = "CurrentHotspot";
    public string StoreHotspotNameVariableName = "CurrentHotspotName";

    [Header("Options")]
    public bool UseArrivedHotspot = true;
    public bool SendEventOnStart = false;

    private GameObject _lastHotspot;
    private bool _hasStarted;

    void Awake()
    {
        if (Flycam == null)
        {
            // Falls back to a flycam on the same GameObject. If there is none, Update returns
            // early every frame.
            Flycam = GetComponent<ExtendedFlycam>();
        }
    }

    void Start()
    {
        GameObject hotspot = GetHotspot();

        // The baseline is set even when no event is sent, so the starting hotspot is never
        // reported as a change.
        _lastHotspot = hotspot;
        _hasStarted = true;

        if (SendEventOnStart)
        {
            UpdateFSMVariables(hotspot);
            SendChangedEvent();
        }
    }

    void Update()
    {
        if (Flycam == null || TargetFSM == null)
        {
            return;
        }

        GameObject hotspot = GetHotspot();

        // This is a reference comparison, so leaving a hotspot for none (null) also counts as a
        // change.
        if (hotspot == _lastHotspot)
        {
            return;
        }

        // The baseline moves before the started check, so a change seen early is absorbed rather
        // than reported later.
        _lastHotspot = hotspot;

        if (!_hasStarted)
        {
            return;
        }

        UpdateFSMVariables(hotspot);
        SendChangedEvent();
    }

    GameObject GetHotspot()
    {
        if (Flycam == null)
        {
            return null;
        }

        if (UseArrivedHotspot)
        {
            return Flycam.GetArrivedHotspot();
        }
        else
        {
            return Flycam.GetCurrentHotspot();
        }
    }

    void UpdateFSMVariables(GameObject hotspot)
    {
        if (TargetFSM == null)
        {
            return;
        }

        if (!string.IsNullOrEmpty(StoreHotspotVariableName))
        {
            FsmGameObject hotspotVariable =
                TargetFSM.FsmVariables.GetFsmGameObject(StoreHotspotVariableName);

            // A variable name the FSM lacks is skipped silently, and an empty name field skips
            // that variable entirely.
            if (hotspotVariable != null)
            {
                hotspotVariable.Value = hotspot;
            }
        }

        if (!string.IsNullOrEmpty(StoreHotspotNameVariableName))
        {
            FsmString hotspotNameVariable =
                TargetFSM.FsmVariables.GetFsmString(StoreHotspotNameVariableName);

            if (hotspotNameVariable != null)
            {
                // A null hotspot stores an empty name rather than null.
                hotspotNameVariable.Value =
                    hotspot != null ? hotspot.name : "";
            }
        }
    }

    void SendChangedEvent()
    {
        if (TargetFSM == null)
        {
            return;
        }

        if (string.IsNullOrEmpty(HotspotChangedEvent))
        {
            return;
        }

        // Callers write the variables before this, so FSM states reacting to the event read the
        // new values.
        TargetFSM.SendEvent(HotspotChangedEvent);
    }
}
