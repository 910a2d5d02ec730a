/*
 * Drives input-heavy and physics-based components through the Host and Scene helpers. Mouse,
 * touch, scroll and XR bindings are injected through Host, raycast targets are built with
 * Scene.Box, and time advances frame by frame. FlycamScene and Coverage build shared scenes,
 * adding their own fields after any the test passes, and DoubleClickMachine wraps a PlayMaker
 * action in a two-state FSM. The constructor resets the host for each test, and a few tests reset
 * again to build a second scene.
 */
using System.Collections.Generic;
using AwesomeTechnologies.Demo;
using Calcatz.Pinnr;
using DorlaVio;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using StandIn;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Xunit;

public class PhysicsInputTests
{
    /// <summary>
    /// This is half of a 1920 by 1080 screen; a click here casts straight ahead from the test
    /// cameras.
    /// </summary>
    private static readonly Vector3 ScreenCentre = new Vector3(960f, 540f, 0f);

    /// <summary>
    /// Runs before every test, so each test starts from a fresh Host.
    /// </summary>
    public PhysicsInputTests() => Host.Reset();

    // A rig with the flycam on its camera, and three hotspots (layer 6) 20 m apart straight ahead.
    private static (ExtendedFlycam Flycam, Transform Rig, Camera Camera, Transform[] Spots) FlycamScene(int start, params (string, object)[] fields)
    {
        var (rig, camera) = Scene.CameraRig("Rig");
        var parent = new GameObject("Hotspots");
        var spots = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            // These are 2 m boxes at z 0, 20 and 40 on layer 6, the layer the flycam's clicks are
            // expected to hit.
            var box = Scene.Box("H" + i, new Vector3(0f, 0f, 20f * i), new Vector3(2f, 2f, 2f), 6);
            box.transform.SetParent(parent.transform, true);
            spots[i] = box.transform;
        }
        // The start index picks the hotspot the flycam treats as its current, hidden one; it is
        // appended after the caller's fields.
        var all = new List<(string, object)>(fields) { ("StartingDisabledHotspot", spots[start].gameObject) };
        // The flycam goes on the camera object; in later tests the rig is what moves and the
        // camera is what turns.
        var flycam = Host.Add<ExtendedFlycam>(camera.gameObject, all.ToArray());
        return (flycam, rig, camera, spots);
    }

    // ---------- ExtendedFlycam ----------

    [Fact]
    public void FlycamClickGlidesAlongTheCurveTurnsToFaceAndShowsNeighbours()
    {
        var (flycam, rig, camera, spots) = FlycamScene(0);
        // The camera is expected to take on spot 1's 90° yaw on arrival.
        spots[1].rotation = Quaternion.Euler(0f, 90f, 0f);
        var curve = new GameObject("Curve").transform;
        curve.SetParent(spots[1], false);
        // A child of the target spot named Curve gives a waypoint at (5, 0, 10) that the glide is
        // expected to pass through.
        curve.position = new Vector3(5f, 0f, 10f);
        GameObject clicked = null, reached = null;
        flycam.OnHotspotClicked.AddListener(h => clicked = h);
        flycam.OnHotspotReached.AddListener(h => reached = h);

        Host.Frame();
        // After the first frame, only the spot 20 m away remains visible. The start spot and the
        // one 40 m away are hidden.
        Assert.False(spots[0].gameObject.activeSelf || spots[2].gameObject.activeSelf);
        // With spot 0 hidden, the ray from the centre first reaches spot 1.
        Scene.Click(ScreenCentre);
        Assert.Same(spots[1].gameObject, clicked);
        Assert.True(flycam.IsMovingToHotspot());

        // After 0.625 s in 0.125 s steps, the rig stands at the waypoint's x and z.
        Host.Run(0.625f, 0.125f);
        Assert.Equal(5f, rig.position.x, 2);
        Assert.Equal(10f, rig.position.z, 2);

        // By 1.375 s in total, the rig sits exactly on spot 1 and faces its 90° yaw. Both
        // neighbours are shown and the reached spot is hidden.
        Host.Run(0.75f, 0.125f);
        Assert.Same(spots[1].gameObject, reached);
        Assert.Equal(new Vector3(0f, 0f, 20f), rig.position);
        Assert.Equal(90f, camera.transform.eulerAngles.y, 1);
        Assert.True(spots[0].gameObject.activeSelf && spots[2].gameObject.activeSelf);
        Assert.False(spots[1].gameObject.activeSelf);
    }

    [Fact]
    public void FlycamOutsideAdjacentModeShowsTheHotspotJustLeftAgain()
    {
        var (flycam, _, _, spots) = FlycamScene(0, ("OnlyEnableAdjacentHotspots", false));
        Host.Frame();
        Assert.False(spots[0].gameObject.activeSelf);
        Scene.Click(ScreenCentre);
        Host.Run(1.5f);
        Assert.Same(spots[1].gameObject, flycam.GetArrivedHotspot());
        // With adjacent-only mode off, the spot just left reappears alongside spot 2 after
        // arrival.
        Assert.True(spots[0].gameObject.activeSelf && spots[2].gameObject.activeSelf);
        Assert.False(spots[1].gameObject.activeSelf);
    }

    [Fact]
    public void FlycamClickPassesThroughTriggersAndOtherLayers()
    {
        var (_, camera) = Scene.CameraRig("Rig");
        // Along the ray lie a layer-0 box at 2.5 m, a layer-6 trigger at 5 m and a solid layer-6
        // box at 10 m. Only the last may be reported.
        var far = Scene.Box("Far", new Vector3(0f, 0f, 10f), Vector3.one, 6);
        Scene.Box("Trigger", new Vector3(0f, 0f, 5f), Vector3.one, 6).isTrigger = true;
        Scene.Box("Other Layer", new Vector3(0f, 0f, 2.5f), Vector3.one, 0);
        var flycam = Host.Add<ExtendedFlycam>(camera.gameObject);
        GameObject clicked = null;
        flycam.OnHotspotClicked.AddListener(h => clicked = h);

        Host.Frame();
        Scene.Click(ScreenCentre);
        Assert.Same(far.gameObject, clicked);
    }

    [Fact]
    public void FlycamDragTurnsAndClampsPitchWithoutSelecting()
    {
        var (flycam, rig, camera, _) = FlycamScene(0);
        Host.Frame();
        Host.MousePosition = ScreenCentre;
        Host.PressMouse();
        Host.Frame();
        Host.MousePosition = ScreenCentre + new Vector3(30f, 1000f, 0f);
        Host.Frame();
        Host.MousePosition = ScreenCentre;
        // The mouse returns to the centre before release, and afterwards the rig has not moved, so
        // the drag was not taken as a click.
        Host.ReleaseMouse();
        Host.Run(2f);

        Assert.False(flycam.IsMovingToHotspot());
        Assert.Equal(Vector3.zero, rig.position);
        // A 30 px sideways drag gives 5.4° of yaw.
        Assert.Equal(5.4f, camera.transform.eulerAngles.y, 1);
        // Euler angles report −80° as 280°. The 1000 px upward drag is therefore held at 80° of
        // upward pitch.
        Assert.Equal(280f, camera.transform.eulerAngles.x, 1);
    }

    [Fact]
    public void FlycamScrollZoomsTheCameraAndPinchZoomsTheCinemachineLens()
    {
        var (flycam, _, camera, _) = FlycamScene(0);
        Host.Frame();
        Host.Scroll(1f);
        Host.Run(2f);
        // One scroll step eases the field of view from 60° to 52°, and ten more stop at 40°.
        Assert.Equal(52f, camera.fieldOfView, 1);
        Host.Scroll(10f);
        Host.Run(2f);
        Assert.Equal(40f, camera.fieldOfView, 1);

        // A second rig is built after reset, this time with a Cinemachine camera to receive the
        // zoom.
        Host.Reset();
        var vcam = new GameObject("VCam").AddComponent<CinemachineCamera>();
        (flycam, _, camera, _) = FlycamScene(0, ("CinemachineFovCamera", vcam));
        Host.Frame();
        Host.Touches(Host.Touch(0, new Vector2(900f, 540f), TouchPhase.Began), Host.Touch(1, new Vector2(1000f, 540f), TouchPhase.Began));
        Host.Frame();
        // The two touches spread from 100 px apart to 200 px apart.
        Host.Touches(Host.Touch(0, new Vector2(850f, 540f), TouchPhase.Moved), Host.Touch(1, new Vector2(1050f, 540f), TouchPhase.Moved));
        Host.Frame();
        Host.Run(2f);
        // The pinch changes the lens from 60° to 55°, while the plain camera's field of view stays
        // at 60°.
        Assert.Equal(55f, vcam.Lens.FieldOfView, 1);
        Assert.Equal(60f, camera.fieldOfView);
    }

    [Fact]
    public void FlycamNeedsADoubleTapOnTouch()
    {
        var (flycam, _, _, spots) = FlycamScene(0);
        GameObject clicked = null;
        flycam.OnHotspotClicked.AddListener(h => clicked = h);
        Host.Frame();
        for (int tap = 0; tap < 2; tap++)
        {
            Host.Touches(Host.Touch(0, ScreenCentre, TouchPhase.Began));
            Host.Frame();
            Host.Touches(Host.Touch(0, ScreenCentre, TouchPhase.Ended));
            Host.Frame();
            // One tap alone selects nothing; the second tap within these few frames selects spot
            // 1.
            if (tap == 0) Assert.Null(clicked);
        }
        Assert.Same(spots[1].gameObject, clicked);
    }

    // ---------- ExtendedFlycamHotspotChangedToPlaymaker ----------

    [Fact]
    public void ArrivingAtAnotherHotspotUpdatesTheFsm()
    {
        var (flycam, _, _, spots) = FlycamScene(0);
        var fsm = Host.Add<PlayMakerFSM>(new GameObject("Tour FSM"));
        var hotspot = new FsmGameObject { Name = "CurrentHotspot" };
        var hotspotName = new FsmString { Name = "CurrentHotspotName" };
        Host.AddVariable(fsm, hotspot);
        // The component is expected to fill variables with these names and send HOTSPOT_CHANGED,
        // which the Idle to Changed transition catches.
        Host.AddVariable(fsm, hotspotName);
        Host.AddState(fsm, "Idle");
        Host.AddState(fsm, "Changed");
        Host.AddTransition(fsm, "Idle", "HOTSPOT_CHANGED", "Changed");
        Host.Add<ExtendedFlycamHotspotChangedToPlaymaker>(flycam.gameObject, ("TargetFSM", fsm));

        Host.Frame();
        flycam.MoveToHotspot(spots[1]);
        Host.Run(0.5f);
        // Half a second into the move the FSM is still Idle, so the event fires on arrival, not on
        // departure.
        Assert.Equal("Idle", fsm.ActiveStateName);
        Host.Run(1f);
        Assert.Same(spots[1].gameObject, hotspot.Value);
        Assert.Equal("H1", hotspotName.Value);
        Assert.Equal("Changed", fsm.ActiveStateName);
    }

    // ---------- HotspotPinnrBinder ----------

    [Fact]
    public void PinnrMarkersFollowActiveHotspotsAndHideWhileMoving()
    {
        // Starting at the middle spot makes both other spots neighbours.
        var (flycam, _, _, spots) = FlycamScene(1);
        var markers = new List<PinnrElementUGUI>();
        for (int i = 0; i < 2; i++)
        {
            var marker = new GameObject("Marker " + i);
            // Each marker gets a child whose scale is checked once the marker is shown.
            Scene.Child(marker, "Graphic");
            markers.Add(marker.AddComponent<PinnrElementUGUI>());
        }
        Host.Add<HotspotPinnrBinder>(new GameObject("Binder"), ("Flycam", flycam), ("Elements", markers));
        // Markers are hidden right after the binder is added, before any frame runs.
        Assert.False(markers[0].gameObject.activeSelf);

        Host.Frame();
        // On the first frame the markers begin fading in.
        Assert.True(markers[0].GetComponent<CanvasGroup>().alpha < 1f);
        Host.Run(0.5f);
        // After 0.5 s the markers are bound in order to spots 0 and 2 at full alpha and unit
        // scale.
        Assert.Same(spots[0], markers[0].worldSpaceTargetObject);
        Assert.Same(spots[2], markers[1].worldSpaceTargetObject);
        Assert.Equal(1f, markers[1].GetComponent<CanvasGroup>().alpha);
        Assert.Equal(Vector3.one, markers[1].transform.GetChild(0).localScale);

        flycam.MoveToHotspot(spots[2]);
        Host.Run(0.4f);
        // While the flycam is still moving, every marker is hidden.
        Assert.False(markers[0].gameObject.activeSelf || markers[1].gameObject.activeSelf);

        Host.Run(1.2f);
        // From spot 2, only spot 1 is a neighbour, so the first marker takes it and the second
        // stays hidden.
        Assert.Same(spots[1], markers[0].worldSpaceTargetObject);
        Assert.True(markers[0].gameObject.activeSelf);
        Assert.False(markers[1].gameObject.activeSelf);
    }

    // ---------- HotspotCoverageManager ----------

    private static (HotspotCoverageManager Manager, Transform Player, TMP_Text Label, BoxCollider[] Zones) Coverage(params (string, object)[] fields)
    {
        var root = new GameObject("Area1");
        var zones = new BoxCollider[2];
        for (int i = 0; i < 2; i++)
        {
            zones[i] = Scene.Box("Zone" + i, new Vector3(10f * i + 10f, 0f, 0f), new Vector3(4f, 4f, 4f));
            zones[i].tag = "AudioZone";
            zones[i].transform.SetParent(root.transform, true);
        }
        // This untagged collider is not counted, so TotalZoneCount stays at 2.
        Scene.Child(root, "Untagged").AddComponent<BoxCollider>();
        var player = new GameObject("Player").transform;
        var label = new GameObject("Label").AddComponent<TMP_Text>();
        var all = new List<(string, object)>(fields)
        {
            ("zoneRoots", new List<Transform> { root.transform }), ("playerPoint", player), ("coverageLabel", label), ("checkEveryNFrames", 1),
        };
        var manager = Host.Add<HotspotCoverageManager>(new GameObject("Coverage"), all.ToArray());
        return (manager, player, label, zones);
    }

    [Fact]
    public void CoverageCountsUpPerEnteredZoneAndFiresFullyUncoveredOnce()
    {
        var (manager, player, label, _) = Coverage();
        var changes = new List<float>();
        int full = 0;
        manager.onCoverageChanged.AddListener(changes.Add);
        manager.onFullyUncovered.AddListener(() => full++);
        Host.Frame();
        Assert.Equal(2, manager.TotalZoneCount);
        Assert.Equal("0% UNCOVERED", label.text);

        player.position = new Vector3(10f, 0f, 0f);
        Host.Frame();
        // Entering one of two zones sets CurrentPercent to 50 at once. The displayed value counts
        // up toward it and sits between 20 and 30 after 0.4 s.
        Assert.Equal(50f, manager.CurrentPercent);
        Host.Run(0.4f);
        Assert.InRange(manager.DisplayedPercent, 20f, 30f);
        Host.Run(1f);
        Assert.Equal("50% UNCOVERED", label.text);

        player.position = new Vector3(20f, 0f, 0f);
        Host.Run(2f);
        player.position = new Vector3(10f, 0f, 0f);
        Host.Run(1f);
        // Re-entering a zone already credited changes nothing, so only 50 and 100 are reported and
        // full coverage fires once.
        Assert.Equal(new[] { 50f, 100f }, changes);
        Assert.Equal("100% UNCOVERED", label.text);
        Assert.Equal(1, full);

        Host.PressKey(KeyCode.C);
        Host.Run(1f);
        // After C is pressed and 1 s passes, the label reads 95%.
        Assert.Equal("95% UNCOVERED", label.text);
        // ResetCoverage sets the label straight to 0% with no frame in between.
        manager.ResetCoverage();
        Assert.Equal("0% UNCOVERED", label.text);
    }

    [Fact]
    public void CoverageDoesNotCreditTheStartingZoneUntilItIsLeftAndReentered()
    {
        var (manager, player, _, _) = Coverage(("evaluateOnStart", false));
        // The player starts inside zone 0 with evaluateOnStart off, and that zone earns no credit
        // while the player stays.
        player.position = new Vector3(10f, 0f, 0f);
        Host.Run(0.2f);
        Assert.Equal(0f, manager.CurrentPercent);
        // The origin is outside both zones, since the nearest zone spans x 8 to 12.
        player.position = new Vector3(0f, 0f, 0f);
        Host.Frame();
        // The point (11, 1, 1) lies inside zone 0 again, so re-entry credits 50%.
        player.position = new Vector3(11f, 1f, 1f);
        Host.Frame();
        Assert.Equal(50f, manager.CurrentPercent);
    }

    // ---------- VRWallClipDetector ----------

    [Fact]
    public void WallClipAmountRisesWithPenetrationAndFallsWhenClear()
    {
        var camera = Scene.MainCamera(Vector3.zero);
        // The wall is 1 m thick and centred at z 1.5, so its near face is at z 1.0.
        Scene.Box("Wall", new Vector3(0f, 0f, 1.5f), new Vector3(4f, 4f, 1f));
        var detector = Host.Add<VRWallClipDetector>(new GameObject("Detector"), ("driveBlurGlobal", true));
        Host.Frame();

        // At z 1.1 the camera is 0.1 m inside the wall. One 0.02 s frame gives 0.24, and 0.5 s
        // later the amount settles at 0.72.
        camera.transform.position = new Vector3(0f, 0f, 1.1f);
        Host.Frame(0.02f);
        Assert.Equal(0.24f, detector.CurrentAmount, 3);
        Host.Run(0.5f);
        Assert.Equal(0.72f, detector.CurrentAmount, 2);
        // With driveBlurGlobal on, the global shader float _BlurStrength mirrors the amount.
        Assert.Equal(detector.CurrentAmount, Shader.GetGlobalFloat(Shader.PropertyToID("_BlurStrength")));

        camera.transform.position = new Vector3(0f, 0f, 0.5f);
        Host.Frame(0.05f);
        // Back at z 0.5 the camera is clear of the wall, and one 0.05 s frame drops the amount by
        // 0.3, from 0.72 to 0.42.
        Assert.Equal(0.42f, detector.CurrentAmount, 2);
        Host.Run(0.5f);
        Assert.Equal(0f, detector.CurrentAmount);
    }

    [Fact]
    public void WallClipIgnoresOtherLayersAndTriggersButProximityCatchesSpawningInside()
    {
        var camera = Scene.MainCamera(Vector3.zero);
        // Glass on layer 3 and a trigger on layer 0 both overlap the camera, but the mask only
        // allows layer 0.
        Scene.Box("Glass", new Vector3(0f, 0f, 1.5f), new Vector3(4f, 4f, 1f), 3);
        Scene.Box("Trigger", new Vector3(0f, 0f, 1.5f), new Vector3(4f, 4f, 1f)).isTrigger = true;
        var detector = Host.Add<VRWallClipDetector>(new GameObject("Detector"), ("vrCamera", camera), ("environmentMask", (LayerMask)1));
        Host.Frame();
        camera.transform.position = new Vector3(0f, 0f, 1.5f);
        Host.Run(0.5f);
        Assert.Equal(0f, detector.CurrentAmount);

        Host.Reset();
        camera = Scene.MainCamera(new Vector3(0f, 0f, 1.5f));
        Scene.Box("Rock", new Vector3(0f, 0f, 1.5f), new Vector3(4f, 4f, 1f));
        // The camera spawns already inside the rock, and the proximity check alone brings the
        // amount to 0.6.
        detector = Host.Add<VRWallClipDetector>(new GameObject("Detector"), ("useProximitySafetyNet", true));
        Host.Run(0.5f);
        Assert.Equal(0.6f, detector.CurrentAmount, 3);
    }

    // ---------- VRScreenFade ----------

    [Fact]
    public void ScreenFadeOverlayAlphaFollowsTheClipAmount()
    {
        var camera = Scene.MainCamera(Vector3.zero);
        Scene.Box("Wall", new Vector3(0f, 0f, 1.5f), new Vector3(4f, 4f, 1f));
        var asset = new Material(Shader.Find("Custom/VROverlayFade"));
        var go = new GameObject("Fader");
        // The object stays inactive until overlayMaterial and maxAlpha are set.
        go.SetActive(false);
        go.AddComponent<VRWallClipDetector>().vrCamera = camera;
        var fade = go.AddComponent<VRScreenFade>();
        fade.overlayMaterial = asset;
        fade.maxAlpha = 0.5f;
        go.SetActive(true);
        Host.Frame();

        Transform quad = camera.transform.Find("VRFadeOverlay");
        Assert.NotNull(quad);
        // The overlay is a child of the camera named VRFadeOverlay, with no collider.
        Assert.Null(quad.GetComponent<Collider>());
        var material = quad.GetComponent<MeshRenderer>().sharedMaterial;
        // The renderer holds a copy of the asset, so fading never alters the asset's own colour.
        Assert.NotSame(asset, material);
        int colorId = Shader.PropertyToID("_Color");
        Assert.Equal(0f, material.GetColor(colorId).a);

        camera.transform.position = new Vector3(0f, 0f, 1.1f);
        Host.Run(0.5f);
        // The overlay alpha is maxAlpha times the clip amount: 0.5 × 0.72 = 0.36.
        Assert.Equal(0.36f, material.GetColor(colorId).a, 2);
        Assert.Equal(0f, asset.GetColor(colorId).a);
    }

    [Fact]
    public void ScreenFadeWithoutMaterialLogsAndDisablesItself()
    {
        Scene.MainCamera(Vector3.zero);
        // AddComponent on an active object runs Awake at once, which logs the error and disables
        // the component.
        var fade = new GameObject("Fader").AddComponent<VRScreenFade>();
        Assert.False(fade.enabled);
        Assert.True(Host.Logged(LogType.Error, "'overlayMaterial' is not assigned"));
    }

    // ---------- VRSnapAnchor ----------

    [Fact]
    public void SnapAnchorParksAtTheHeadAndReparksOnlyOnAJump()
    {
        var camera = Scene.MainCamera(new Vector3(1f, 1.6f, 2f));
        var anchor = new GameObject("Anchor").transform;
        anchor.position = new Vector3(0f, 0.1f, 0f);
        Host.Add<VRSnapAnchor>(new GameObject("Origin"), ("anchorObject", anchor), ("keepAnchorHeight", true));
        Host.Frame();
        // With keepAnchorHeight on, the anchor moves under the head at x 1, z 2 and keeps its own
        // y of 0.1.
        Assert.Equal(new Vector3(1f, 0.1f, 2f), anchor.position);

        camera.transform.position = new Vector3(1.5f, 1.6f, 2.5f);
        Host.Frame();
        // A 0.71 m head move leaves the anchor in place.
        Assert.Equal(new Vector3(1f, 0.1f, 2f), anchor.position);

        camera.transform.position = new Vector3(5f, 1.6f, 2.5f);
        Host.Frame();
        // A 4.03 m move makes it re-park under the new head position.
        Assert.Equal(new Vector3(5f, 0.1f, 2.5f), anchor.position);
    }

    // ---------- VRBoundsRecovery ----------

    [Fact]
    public void BoundsRecoveryPullsTheOriginBackToTheLeash()
    {
        var (origin, camera) = Scene.CameraRig("XR Origin");
        var anchor = new GameObject("Anchor").transform;
        var recovery = Host.Add<VRBoundsRecovery>(new GameObject("Recovery"), ("xrOrigin", origin), ("anchor", anchor));
        int engaged = 0, released = 0;
        recovery.onLeashEngaged.AddListener(() => engaged++);
        recovery.onLeashReleased.AddListener(() => released++);

        camera.transform.localPosition = new Vector3(1f, 1.7f, 0f);
        Host.Frame(0.02f);
        // A head offset of 1 m engages the leash on the first 0.02 s frame and shifts the origin
        // by −0.1.
        Assert.Equal(1, engaged);
        Assert.Equal(-0.1f, origin.position.x, 4);
        Host.Run(1f);
        // After 1 s the head is held at x 0.6, while the origin's height is left alone.
        Assert.Equal(0.6f, camera.transform.position.x, 3);
        Assert.Equal(0f, origin.position.y);

        // The origin now sits at −0.4 (0.6 − 1), so a local offset of 0.3 puts the head at −0.1,
        // inside the leash.
        camera.transform.localPosition = new Vector3(0.3f, 1.7f, 0f);
        Host.Frame();
        Assert.Equal(1, released);
        Assert.False(recovery.IsRecovering);

        camera.transform.localPosition = new Vector3(2f, 1.7f, 0f);
        Host.Frame();
        recovery.enabled = false;
        // Disabling the component mid-recovery counts as a second release.
        Assert.Equal(2, released);
    }

    [Fact]
    public void BoundsRecoveryHoldsThePushUntilObscured()
    {
        var (origin, camera) = Scene.CameraRig("XR Origin");
        var detector = Host.Add<VRWallClipDetector>(new GameObject("Detector"));
        Host.Add<VRBoundsRecovery>(new GameObject("Recovery"),
            ("xrOrigin", origin), ("anchor", new GameObject("Anchor").transform), ("onlyWhileObscured", true), ("detector", detector));
        camera.transform.localPosition = new Vector3(1f, 0f, 0f);
        // With no wall in the scene, the detector never reports obscuring, so the origin is never
        // pushed.
        Host.Run(0.5f);
        Assert.Equal(Vector3.zero, origin.position);
    }

    // ---------- DetectDoubleClickOrTap ----------

    private static (PlayMakerFSM Fsm, FsmBool Detected, FsmVector2 Position) DoubleClickMachine()
    {
        var detected = new FsmBool();
        var position = new FsmVector2();
        var fsm = Host.Add<PlayMakerFSM>(new GameObject("Owner"));
        Host.AddState(fsm, "Listen", Host.Action<DetectDoubleClickOrTap>(a =>
        {
            a.doubleClickOrTapEvent = new FsmEvent("DOUBLE");
            a.storeDetected = detected;
            a.storeScreenPosition = position;
        }));
        Host.AddState(fsm, "DOUBLE");
        // The FSM changes state only if the action sends DOUBLE.
        Host.AddTransition(fsm, "Listen", "DOUBLE", "DOUBLE");
        return (fsm, detected, position);
    }

    [Fact]
    public void DoubleClickWithinTimeAndDistanceSendsTheEvent()
    {
        var (fsm, detected, position) = DoubleClickMachine();
        Host.Frame();
        Scene.Click(new Vector3(100f, 100f, 0f));
        // The second press lands 10 px from the first within the same moment, and its position is
        // the one stored.
        Host.MousePosition = new Vector3(110f, 100f, 0f);
        Host.PressMouse();
        Host.Frame();

        Assert.Equal("DOUBLE", fsm.ActiveStateName);
        Assert.True(detected.Value);
        Assert.Equal(new Vector2(110f, 100f), position.Value);
    }

    [Fact]
    public void ClickThenTapOrSlowClicksDoNotPair()
    {
        var (fsm, detected, _) = DoubleClickMachine();
        Host.Frame();
        Scene.Click(new Vector3(100f, 100f, 0f));
        // A touch right after a click is not paired with it.
        Host.Touches(Host.Touch(0, new Vector2(100f, 100f), TouchPhase.Began));
        Host.Frame();
        // After 0.5 s the next click is too late to pair with either earlier input.
        Host.Run(0.5f);
        Scene.Click(new Vector3(100f, 100f, 0f));
        Host.Frame();
        Assert.Equal("Listen", fsm.ActiveStateName);
        Assert.False(detected.Value);
    }

    // ---------- XRCaptionsToggle ----------

    [Fact]
    public void XrButtonFlipsCaptionsAndShowsTheNotification()
    {
        const string path = "<XRController>{RightHand}/primaryButton";
        var reference = new InputActionReference();
        // Host.Set fills the reference's _action by name. The same reference serves as both
        // primary and secondary action.
        Host.Set(reference, "_action", new InputAction("Primary", InputActionType.Button, path));
        var captions = new GameObject("Captions");
        var notification = new GameObject("Notification");
        var group = notification.AddComponent<CanvasGroup>();
        group.alpha = 0f;
        var text = Scene.Child(notification, "Text").AddComponent<TMP_Text>();
        var toggle = Host.Add<XRCaptionsToggle>(new GameObject("Captions Toggle"),
            ("primaryButtonAction", reference), ("secondaryButtonAction", reference), ("captionsObject", captions), ("notificationObject", notification));
        int pressed = 0;
        var states = new List<bool>();
        Host.Get<UnityEvent>(toggle, "onButtonPressed").AddListener(() => pressed++);
        Host.Get<UnityEvent<bool>>(toggle, "onCaptionsToggled").AddListener(states.Add);
        // Although it was created active, the notification is hidden as soon as the component is
        // added.
        Assert.False(notification.activeSelf);

        Host.PressBinding(path);
        Host.Frame(0.1f);
        Assert.Equal(1, pressed);
        Assert.False(captions.activeSelf);
        // One press fires the press event once and turns the captions off. It also reports false
        // and shows the matching notification text.
        Assert.Equal(new[] { false }, states);
        Assert.True(notification.activeSelf);
        Assert.Equal("Captions Off.", text.text);
        Host.Run(0.3f, 0.1f);
        // The notification fades in fully within the next 0.3 s.
        Assert.Equal(1f, group.alpha);

        Host.Run(2f, 0.1f);
        // After 2 s more it fades back out and is deactivated.
        Assert.False(notification.activeSelf);
        Assert.Equal(0f, group.alpha);
    }

    // ---------- CinemachineNoiseEaser ----------

    [Fact]
    public void NoiseEaserEasesGainToZeroAndBackToTheFirstRecordedGain()
    {
        var go = new GameObject("VCam");
        go.AddComponent<CinemachineCamera>();
        var noise = go.AddComponent<CinemachineBasicMultiChannelPerlin>();
        // A gain of 2 is set before the easer is added; it is the value the easer later restores.
        noise.AmplitudeGain = 2f;
        var easer = Host.Add<CinemachineNoiseEaser>(go);

        easer.DisableNoise(1f);
        Assert.True(easer.IsNoiseDisabled);
        Host.Run(0.5f, 0.1f);
        // Easing is linear over the 1 s given: after 0.5 s the gain is 2 × (1 − 0.5) = 1.
        Assert.Equal(1f, noise.AmplitudeGain, 3);
        Host.Run(0.6f, 0.1f);
        Assert.Equal(0f, noise.AmplitudeGain);

        easer.ToggleNoise();
        Assert.False(easer.IsNoiseDisabled);
        Host.Run(1.1f, 0.1f);
        Assert.Equal(2f, noise.AmplitudeGain);

        // A gain of 3 set afterwards is overwritten. The instant enable restores 2, the gain first
        // recorded.
        noise.AmplitudeGain = 3f;
        easer.SetNoiseDisabledInstant();
        Assert.Equal(0f, noise.AmplitudeGain);
        easer.SetNoiseEnabledInstant();
        Assert.Equal(2f, noise.AmplitudeGain);
    }
}
