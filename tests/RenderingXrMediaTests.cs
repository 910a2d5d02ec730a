/*
 * Tests render-scale tuning, background blur, object examining, XR start and foveation, teleport
 * gating and events, credits loading, intro video playback and screenshots by advancing frames
 * with Host.Run and Host.Frame. Results are read from render assets, volume overrides, XR display
 * subsystems, recorded callbacks and written files. Helpers build shared setups: GlobalBeautify
 * adds a global Volume with a Beautify override, and TeleportScene lays out a provider, a rig and
 * three destinations. Intro records every video callback in order, and TempFolder points
 * persistent data at a fresh directory. Some tests call Host.Reset part-way through to start again
 * from an empty setup.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorlaVio;
using DorlaVio.UI;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.Video;
using UnityEngine.XR;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;
using Xunit;

public class RenderingXrMediaTests
{
    /// <summary>
    /// Runs before every test; later tests rely on default host settings, such as having no headset
    /// present.
    /// </summary>
    public RenderingXrMediaTests() => Host.Reset();

    // ---------- AutoAdjustRenderScale ----------

    [Fact]
    public void RenderScaleStepsDownOnLowFpsAndBackUpAboveTheBand()
    {
        var asset = new UniversalRenderPipelineAsset();
        Host.RenderPipeline = asset;
        Host.Add<AutoAdjustRenderScale>(new GameObject("Scaler"));

        // Frames of 0.05 s mean 20 fps; after 2.1 s the scaler has made one adjustment, lowering
        // the scale by 0.1, from 1.0 to 0.9.
        Host.Run(2.1f, 0.05f);
        Assert.Equal(0.9f, asset.renderScale, 3);
        Assert.True(Host.Logged(LogType.Log, "Lowering Render Scale to"));
        // Ten more low-fps seconds would step below 0.5, so ending at exactly 0.5 shows the scale
        // stops at that floor.
        Host.Run(10f, 0.05f);
        Assert.Equal(0.5f, asset.renderScale, 3);

        // At 45 fps nothing changes for 4.2 s, so this rate lies inside the band where the scale
        // is left alone.
        Host.Run(4.2f, 1f / 45f);
        Assert.Equal(0.5f, asset.renderScale, 3);
        // At 60 fps each check roughly two seconds apart raises the scale by 0.1; ten more seconds
        // reach 1.0 and it stays there.
        Host.Run(2.1f, 1f / 60f);
        Assert.Equal(0.6f, asset.renderScale, 3);
        Host.Run(10f, 1f / 60f);
        Assert.Equal(1f, asset.renderScale, 3);
    }

    // ---------- BackgroundBlurController ----------

    private static Beautify.Universal.Beautify GlobalBeautify()
    {
        // The override sits in a profile on a global Volume, so a controller with no assigned
        // volume can still find it.
        var beautify = new Beautify.Universal.Beautify();
        var profile = new VolumeProfile();
        profile.components.Add(beautify);
        new GameObject("Global Volume").AddComponent<Volume>().profile = profile;
        return beautify;
    }

    [Fact]
    public void BlurRampsIntensityInAndOutOverTheDuration()
    {
        var beautify = GlobalBeautify();
        beautify.blurIntensity.value = 3f;
        // Adding the controller already sets the intensity to 0 and turns its override on, before
        // any ramp is requested.
        var blur = Host.Add<BackgroundBlurController>(new GameObject("Blur"));
        Assert.Equal(0f, beautify.blurIntensity.value);
        Assert.True(beautify.blurIntensity.overrideState);

        // With timeScale at 0 the ramp still advances, so it runs on unscaled time; 4 after 0.25 s
        // and 8 after 0.6 s fit a linear ramp from 0 to 8 over 0.5 s.
        Time.timeScale = 0f;
        blur.BlurIn();
        Host.Run(0.25f, 0.05f);
        Assert.Equal(4f, beautify.blurIntensity.value, 3);
        Host.Run(0.35f, 0.05f);
        Assert.Equal(8f, beautify.blurIntensity.value);

        blur.BlurOut();
        Host.Run(0.6f, 0.05f);
        Assert.Equal(0f, beautify.blurIntensity.value);
        // A zero duration applies the target value at once, with no frame needed.
        blur.Ramp(2f, 0f);
        Assert.Equal(2f, beautify.blurIntensity.value);
    }

    [Fact]
    public void BlurPrefersTheAssignedVolumeAndLogsWithoutBeautify()
    {
        var global = GlobalBeautify();
        var own = new Beautify.Universal.Beautify();
        var profile = new VolumeProfile();
        profile.components.Add(own);
        var local = new GameObject("Local Volume").AddComponent<Volume>();
        local.isGlobal = false;
        local.profile = profile;
        own.blurIntensity.value = 5f;
        global.blurIntensity.value = 5f;
        // With a volume assigned, the controller edits that local profile's Beautify and leaves
        // the global one at 5.
        var blur = Host.Add<BackgroundBlurController>(new GameObject("Blur"), ("volume", local));
        blur.Ramp(1f, 0f);
        Assert.Equal(1f, own.blurIntensity.value);
        Assert.Equal(5f, global.blurIntensity.value);

        // The second controller must find no Beautify anywhere, so the reset has to discard the
        // earlier volumes; blurring then logs an error.
        Host.Reset();
        var none = Host.Add<BackgroundBlurController>(new GameObject("Blur"));
        none.BlurIn();
        Host.Frame();
        Assert.True(Host.Logged(LogType.Error, "Beautify component not found"));
    }

    // ---------- ObjectHoldExamineSystem ----------

    [Fact]
    public void PickUpHoldsTurnsZoomsAndPutBackRestoresEverything()
    {
        var shelf = new GameObject("Shelf");
        shelf.transform.position = new Vector3(5f, 0f, 0f);
        Scene.Child(shelf, "Book");
        var vase = Scene.Child(shelf, "Vase");
        // Book, Vase and Clock put the vase at sibling index 1, which put-back must restore.
        Scene.Child(shelf, "Clock");
        vase.transform.localPosition = new Vector3(0f, 1f, 0f);
        vase.transform.localScale = new Vector3(2f, 2f, 2f);
        var body = vase.AddComponent<Rigidbody>();
        // The falling velocity checks that pick-up clears motion as well as making the body
        // kinematic.
        body.linearVelocity = new Vector3(0f, -3f, 0f);
        var holdPoint = new GameObject("Hold Point").transform;
        holdPoint.position = new Vector3(0f, 1.5f, 1f);
        var dof = new DepthOfField { active = false };
        var profile = new VolumeProfile();
        profile.components.Add(dof);
        var volume = new GameObject("Volume").AddComponent<Volume>();
        volume.profile = profile;
        var examine = Host.Add<ObjectHoldExamineSystem>(new GameObject("Examine"),
            ("objectToHold", vase), ("holdPoint", holdPoint), ("globalVolume", volume));

        // Pick-up reparents the vase to the hold point at once; the move to the hold position and
        // the depth-of-field focus of 0.1 are only complete after 0.7 s of frames.
        examine.PickUp();
        Assert.True(body.isKinematic);
        Assert.False(body.useGravity);
        Assert.Equal(Vector3.zero, body.linearVelocity);
        Assert.Same(holdPoint, vase.transform.parent);
        Host.Run(0.7f);
        Assert.Equal(holdPoint.position, vase.transform.position);
        Assert.True(dof.active);
        Assert.Equal(0.1f, dof.focusDistance.value, 3);

        // Dragging with the mouse held and Mouse X at 0.5 for half a second must turn the vase by
        // more than 10 degrees.
        Host.PressMouse();
        Host.SetAxis("Mouse X", 0.5f);
        Host.Run(0.5f);
        Host.SetAxis("Mouse X", 0f);
        Host.ReleaseMouse();
        Assert.True(Quaternion.Angle(Quaternion.identity, vase.transform.localRotation) > 10f);

        // A large scroll moves the vase along the hold point's local z, and it ends at 0.7.
        Host.Scroll(10f);
        Host.Run(1f);
        Assert.Equal(0.7f, vase.transform.localPosition.z, 2);

        // A second pick-up while holding must not take the held pose as the one to restore.
        examine.PickUp();
        Host.Run(0.7f);
        // The restored values must match the pose set up above, not the zoomed and rotated pose it
        // was held in.
        examine.PutBack();
        Host.Run(0.7f);
        Assert.Same(shelf.transform, vase.transform.parent);
        Assert.Equal(1, vase.transform.GetSiblingIndex());
        Assert.Equal(new Vector3(0f, 1f, 0f), vase.transform.localPosition);
        Assert.Equal(new Vector3(2f, 2f, 2f), vase.transform.localScale);
        Assert.True(Quaternion.Angle(Quaternion.identity, vase.transform.localRotation) < 0.01f);
        Assert.False(body.isKinematic);
        Assert.True(body.useGravity);
        Assert.False(dof.active);
        Assert.Equal(10f, dof.focusDistance.value);
    }

    // ---------- FoveatedRenderingController, RuntimeXRToggle ----------

    private static XRDisplaySubsystem Display()
    {
        // Returns the first registered XR display subsystem, or null once XR has stopped; tests
        // use null to show the subsystem is gone.
        var displays = new List<XRDisplaySubsystem>();
        SubsystemManager.GetSubsystems(displays);
        return displays.Count > 0 ? displays[0] : null;
    }

    [Fact]
    public void RuntimeXrStartsAndStopsTheHeadset()
    {
        // With a headset present, the toggle starts XR within 0.1 s and a running display appears.
        Host.HeadsetPresent = true;
        var toggle = Host.Add<RuntimeXRToggle>(new GameObject("XR"));
        Host.Run(0.1f);
        Assert.True(Host.Logged(LogType.Log, "XR started."));
        Assert.True(Display().running);

        // Stopping XR logs a message and leaves no display subsystem to find.
        toggle.ToggleXR(false);
        Assert.True(Host.Logged(LogType.Log, "XR stopped."));
        Assert.Null(Display());
    }

    [Fact]
    public void RuntimeXrWithoutHeadsetFailsToInitialize()
    {
        // HeadsetPresent keeps its default here, so initialization fails and no start message is
        // logged.
        Host.Add<RuntimeXRToggle>(new GameObject("XR"));
        Host.Run(0.1f);
        Assert.True(Host.Logged(LogType.Error, "XR failed to initialize."));
        Assert.False(Host.Logged(LogType.Log, "XR started."));
    }

    [Fact]
    public void FoveationAppliesTheClampedLevelOnceADisplayRuns()
    {
        // XR is not running yet, so the controller only warns; its stored level of 0.7 is applied
        // once the toggle starts a display.
        var foveation = Host.Add<FoveatedRenderingController>(new GameObject("Foveation"), ("foveationLevel", 0.7f));
        Assert.True(Host.Logged(LogType.Warning, "no running XRDisplaySubsystem"));

        Host.HeadsetPresent = true;
        var xr = Host.Add<RuntimeXRToggle>(new GameObject("XR"));
        Host.Run(0.1f);
        XRDisplaySubsystem display = Display();
        Assert.Equal(0.7f, display.foveatedRenderingLevel);
        // The flags are expected to be None, so the level alone sets the foveation.
        Assert.Equal(XRDisplaySubsystem.FoveatedRenderingFlags.None, display.foveatedRenderingFlags);

        // 1.5 is above the range and is clamped to 1.
        foveation.SetLevel(1.5f);
        Assert.Equal(1f, display.foveatedRenderingLevel);

        // Restarting XR creates a new display subsystem, and the controller must apply its clamped
        // level of 1 to that new instance too.
        xr.ToggleXR(false);
        xr.ToggleXR(true);
        Host.Run(0.1f);
        Assert.NotSame(display, Display());
        Assert.Equal(1f, Display().foveatedRenderingLevel);
    }

    // ---------- TeleportArrivalNotifier, TeleportZoneMonitor, XRTeleportGate, XRTeleportationToggle ----------

    private class Teleports
    {
        /// <summary>
        /// Holds the provider, the rig it moves and three destinations placed along z.
        /// </summary>
        public TeleportationProvider Provider;
        public Transform Rig;
        public BaseTeleportationInteractable A, B, Nowhere;
    }

    private static Teleports TeleportScene()
    {
        // Destinations sit at z 10, 30 and 50, and the rig starts at the origin.
        var t = new Teleports { Provider = new GameObject("Locomotion").AddComponent<TeleportationProvider>(), Rig = new GameObject("XR Origin").transform };
        BaseTeleportationInteractable Destination(string name, Vector3 at)
        {
            var go = new GameObject(name);
            go.transform.position = at;
            return go.AddComponent<BaseTeleportationInteractable>();
        }
        t.A = Destination("Anchor A", new Vector3(0f, 0f, 10f));
        t.B = Destination("Anchor B", new Vector3(0f, 0f, 30f));
        t.Nowhere = Destination("Anchor C", new Vector3(0f, 0f, 50f));
        return t;
    }

    [Fact]
    public void ArrivalFiresForWatchedDestinationsAndOptionallyForOthers()
    {
        var t = TeleportScene();
        var notifier = Host.Add<TeleportArrivalNotifier>(new GameObject("Notifier"),
            ("watchedDestinations", new List<BaseTeleportationInteractable> { t.A, t.A }));
        var arrivals = new List<BaseTeleportationInteractable>();
        Host.Get<TeleportArrivalNotifier.TeleportArrivedEvent>(notifier, "onArrived").AddListener(arrivals.Add);

        // Host.Teleport returns whether the request was accepted; B is not watched and
        // fireForUnwatchedDestinations starts false, so only A's arrival is recorded.
        Assert.True(Host.Teleport(t.Provider, t.A, t.Rig));
        Host.Teleport(t.Provider, t.B, t.Rig);
        Assert.Equal(new[] { t.A }, arrivals);

        // Once unwatched destinations fire, the arrival is reported with a null destination
        // instead of B.
        Host.Set(notifier, "fireForUnwatchedDestinations", true);
        Host.Teleport(t.Provider, t.B, t.Rig);
        Assert.Equal(new[] { t.A, null }, arrivals);

        // With nothing watched, every teleport counts.
        var any = Host.Add<TeleportArrivalNotifier>(new GameObject("Any Arrival"));
        var anyArrivals = new List<BaseTeleportationInteractable>();
        Host.Get<TeleportArrivalNotifier.TeleportArrivedEvent>(any, "onArrived").AddListener(anyArrivals.Add);
        Host.Teleport(t.Provider, t.A, t.Rig);
        // With an empty watch list, even A's arrival is reported with a null destination.
        Assert.Equal(new BaseTeleportationInteractable[] { null }, anyArrivals);
    }

    [Fact]
    public void TeleportZonesFireEnterExitAndLeftAllAfterEachTeleport()
    {
        var t = TeleportScene();
        // The rig starts inside zone A, whose 6-unit box centred at z 10 covers z 7 to 13; zone B
        // covers 27 to 33, and the anchor at 50 lies in neither.
        t.Rig.position = new Vector3(0f, 0f, 10f);
        var events = new List<string>();
        var zones = new List<TeleportZoneMonitor.Zone>();
        foreach (var (name, z) in new[] { ("A", 10f), ("B", 30f) })
        {
            var zone = new TeleportZoneMonitor.Zone
            {
                id = name,
                area = Scene.Box("Zone " + name, new Vector3(0f, 0f, z), new Vector3(6f, 6f, 6f)),
                uiAnchor = new GameObject("Anchor " + name).transform,
                onEntered = new UnityEvent(),
                onExited = new UnityEvent(),
            };
            zone.uiAnchor.position = new Vector3(1f, 2f, z);
            zone.onEntered.AddListener(() => events.Add("enter " + name));
            zone.onExited.AddListener(() => events.Add("exit " + name));
            zones.Add(zone);
        }
        var left = new UnityEvent();
        left.AddListener(() => events.Add("left all"));
        var ui = new GameObject("UI").transform;
        Host.Add<TeleportZoneMonitor>(new GameObject("Monitor"),
            ("playerPoint", t.Rig), ("zones", zones), ("uiToReposition", ui), ("onLeftAllZones", left));

        // The first frame checks where the rig already stands and fires enter A without any
        // teleport.
        Host.Frame();
        Assert.Equal(new[] { "enter A" }, events);
        // Teleporting to B fires exit A, then enter B, and moves the UI to B's anchor at (1, 2,
        // 30).
        Host.Teleport(t.Provider, t.B, t.Rig);
        Assert.Equal(new Vector3(1f, 2f, 30f), ui.position);
        // Leaving the last zone fires its exit and then onLeftAllZones.
        Host.Teleport(t.Provider, t.Nowhere, t.Rig);
        Assert.Equal(new[] { "enter A", "exit A", "enter B", "exit B", "left all" }, events);
    }

    [Fact]
    public void TeleportGateDisablesProvidersInteractorsVisualsAndLines()
    {
        var t = TeleportScene();
        // Any Behaviour can be gated; a Light serves as the interactor here, so only its enabled
        // flag matters.
        var interactor = new GameObject("Teleport Interactor").AddComponent<Light>();
        var line = interactor.gameObject.AddComponent<LineRenderer>();
        var gate = Host.Add<XRTeleportGate>(new GameObject("Gate"),
            ("teleportInteractors", new Behaviour[] { interactor }), ("teleportLineRenderers", new[] { line }));
        // The gate finds the scene's TeleportationProvider by itself, and teleportation starts
        // enabled.
        Host.Frame();
        Assert.True(gate.IsTeleportationEnabled);

        gate.DisableTeleportation();
        Assert.False(t.Provider.enabled || interactor.enabled || line.enabled);
        // With the provider disabled, the request is refused and the rig stays at the origin.
        Assert.False(Host.Teleport(t.Provider, t.A, t.Rig));
        Assert.Equal(Vector3.zero, t.Rig.position);

        // Toggling from the disabled state turns the provider, interactors and lines back on.
        gate.ToggleTeleportation();
        Assert.True(Host.Teleport(t.Provider, t.A, t.Rig));
        Assert.True(line.enabled);

        // After the reset no provider exists, so adding a gate logs a warning at once.
        Host.Reset();
        Host.Add<XRTeleportGate>(new GameObject("Gate"));
        Assert.True(Host.Logged(LogType.Warning, "No TeleportationProvider found"));
    }

    [Fact]
    public void TeleportationToggleGatesTheProviderAndRayObjects()
    {
        var t = TeleportScene();
        var ray = new GameObject("Teleport Ray");
        var toggle = Host.Add<XRTeleportationToggle>(new GameObject("Toggle"),
            ("teleportRayInteractors", new[] { ray }), ("teleportationEnabledOnStart", false));
        Host.Frame();
        Assert.False(ray.activeSelf);
        Assert.False(Host.Teleport(t.Provider, t.B, t.Rig));

        toggle.ToggleTeleportation();
        Assert.True(ray.activeSelf);
        Assert.True(Host.Teleport(t.Provider, t.B, t.Rig));
        // The teleport is accepted again and moves the rig to B's position at z 30.
        Assert.Equal(new Vector3(0f, 0f, 30f), t.Rig.position);
    }

    // ---------- CreditsLoader ----------

    [Fact]
    public void CreditsLoadFromStreamingAssetsWithLoadingText()
    {
        var text = new GameObject("Credits").AddComponent<TMP_Text>();
        Host.Add<CreditsLoader>(text.gameObject, ("creditsText", text), ("loadingText", "Loading..."));
        // The loading text shows on the first frame and the file contents on the next, so the two
        // states can be seen one frame apart.
        Host.Frame();
        Assert.Equal("Loading...", text.text);
        Host.Frame();
        // With no relativePath set, the loader reads Credits/credits.txt under StreamingAssets.
        Assert.Equal(File.ReadAllText(Path.Combine(Application.streamingAssetsPath, "Credits", "credits.txt")), text.text);
        Assert.StartsWith("Credits", text.text);
    }

    [Fact]
    public void CreditsShowErrorTextForAMissingFileAndLogWithoutTarget()
    {
        var text = new GameObject("Credits").AddComponent<TMP_Text>();
        // The file is missing, so the fallback text is shown and an error is logged.
        Host.Add<CreditsLoader>(text.gameObject, ("creditsText", text), ("relativePath", "/Credits/missing.txt"));
        Host.Run(0.1f);
        Assert.Equal("Credits unavailable.", text.text);
        Assert.True(Host.Logged(LogType.Error, "Failed to load credits"));

        // A loader added with no creditsText logs an error on its first frame.
        new GameObject("Lost").AddComponent<CreditsLoader>();
        Host.Frame();
        Assert.True(Host.Logged(LogType.Error, "No TMP_Text target assigned"));
    }

    // ---------- StreamingIntroVideoPlayer ----------

    private static (StreamingIntroVideoPlayer Intro, VideoPlayer Player, List<string> Events) Intro(params (string, object)[] fields)
    {
        var go = new GameObject("Intro");
        // The object stays inactive while the components are added, the fields set and the
        // listeners attached, so Unity runs their Awake and OnEnable only on activation and
        // playback cannot start early.
        go.SetActive(false);
        var player = go.AddComponent<VideoPlayer>();
        var intro = go.AddComponent<StreamingIntroVideoPlayer>();
        foreach (var (name, value) in fields) Host.Set(intro, name, value);
        var events = new List<string>();
        Host.Get<UnityEvent>(intro, "onVideoStarted").AddListener(() => events.Add("started"));
        Host.Get<UnityEvent>(intro, "onVideoFinished").AddListener(() => events.Add("finished"));
        // Each callback appends a short tag in order, so tests can compare the exact sequence.
        Host.Get<UnityEvent<string>>(intro, "onVideoError").AddListener(e => events.Add("error"));
        Host.Get<UnityEvent<float>>(intro, "onLoadProgress").AddListener(p => events.Add("progress " + p));
        Host.Get<UnityEvent<bool>>(intro, "onBuffering").AddListener(b => events.Add("buffering " + b));
        // The C# event is recorded too, to check that it fires after onVideoFinished.
        intro.VideoFinished += () => events.Add("VideoFinished");
        go.SetActive(true);
        return (intro, player, events);
    }

    [Fact]
    public void IntroPreparesPlaysAndFinishesAtTheEndOfTheClip()
    {
        var (_, player, events) = Intro();
        Host.Run(0.5f);
        // The default clip is 2 s long; within 0.5 s it is prepared, with buffering on, load
        // progress 0 and 1, buffering off, then started.
        Assert.Equal(2.0, player.length, 3);
        Assert.True(player.isPlaying);
        Assert.Equal(new[] { "buffering True", "progress 0", "progress 1", "buffering False", "started" }, events);

        Host.Run(2f);
        // The first five entries are the start sequence; once the clip ends, onVideoFinished fires
        // before the VideoFinished event.
        Assert.Equal(new[] { "finished", "VideoFinished" }, events.GetRange(5, events.Count - 5));
    }

    [Fact]
    public void IntroReportsAMissingFileAndNeverFinishesWhenLooping()
    {
        var (_, _, events) = Intro(("fileName", "missing.mp4"));
        // A missing file raises onVideoError and logs the read failure.
        Host.Run(0.2f);
        Assert.Contains("error", events);
        Assert.True(Host.Logged(LogType.Error, "Cannot read file"));

        Host.Reset();
        (_, _, events) = Intro(("loop", true));
        Host.Run(5f);
        Assert.Contains("started", events);
        Assert.DoesNotContain("finished", events);
    }

    [Fact]
    public void IntroPausesToRebufferWhenThePlayheadFreezes()
    {
        var (_, player, events) = Intro();
        Host.Run(0.2f);
        // VideoStalled freezes the playhead; within 2 s the player must pause itself, and the last
        // callback must be buffering True.
        Host.VideoStalled = true;
        Host.Run(2f);
        Assert.False(player.isPlaying);
        Assert.Equal("buffering True", events[events.Count - 1]);
        Host.VideoStalled = false;
        Host.Run(4.5f);
        // Skipping the first six entries leaves out the startup buffering False, so only a
        // recovery after the stall counts; by then the player is either playing or has finished.
        Assert.Contains("buffering False", events.GetRange(6, events.Count - 6));
        Assert.True(player.isPlaying || events.Contains("finished"));
    }

    // ---------- ScreenshotUtility, TakeScreenshotAction ----------

    private static (int Width, int Height) ImageSize(byte[] bytes)
    {
        // For a PNG (first byte 0x89), width and height are big-endian 32-bit values at bytes 16
        // to 23, inside the IHDR chunk.
        if (bytes[0] == 0x89) return ((bytes[16] << 24) | (bytes[17] << 16) | (bytes[18] << 8) | bytes[19], (bytes[20] << 24) | (bytes[21] << 16) | (bytes[22] << 8) | bytes[23]);
        // Otherwise the bytes are scanned for the JPEG baseline frame marker FF C0, whose header
        // stores height and then width as 16-bit big-endian values at offsets 5 and 7; the method
        // returns (0, 0) when neither format is found.
        for (int i = 2; i + 8 < bytes.Length; i++)
        {
            if (bytes[i] == 0xFF && bytes[i + 1] == 0xC0) return ((bytes[i + 7] << 8) | bytes[i + 8], (bytes[i + 5] << 8) | bytes[i + 6]);
        }
        return (0, 0);
    }

    private static string TempFolder()
    {
        // A new GUID-named folder for each call keeps file names and counts from colliding across
        // tests or runs.
        string dir = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        Host.PersistentDataPath = dir;
        return dir;
    }

    [Fact]
    public void ScreenshotWritesAPngAtTheEndOfTheFrameAndRaisesTheEvent()
    {
        string dir = TempFolder();
        Host.SetScreen(64, 32);
        var utility = Host.Add<ScreenshotUtility>(new GameObject("Screenshots"));
        int taken = 0;
        Action handler = () => taken++;
        // The event is static, so the handler is removed in finally; otherwise it would keep
        // counting shots in later tests.
        ScreenshotUtility.OnScreenshotTaken += handler;
        try
        {
            // The capture waits for the end of the frame, so no file exists until Host.Frame runs.
            utility.TakeScreenshot("shot");
            Assert.False(File.Exists(Path.Combine(dir, "shot.png")));
            Host.Frame();
            byte[] png = File.ReadAllBytes(Path.Combine(dir, "shot.png"));
            Assert.Equal((64, 32), ImageSize(png));
            Assert.Equal(1, taken);
            Assert.True(Host.Logged(LogType.Log, "Saved to: " + Path.Combine(dir, "shot.png")));

            // With no name given, the file name starts with Screenshot_, and exactly one such file
            // must appear.
            utility.TakeScreenshot();
            Host.Frame();
            Assert.Single(Directory.GetFiles(dir, "Screenshot_*.png"));
        }
        finally
        {
            ScreenshotUtility.OnScreenshotTaken -= handler;
        }
    }

    [Fact]
    public void ScreenshotActionMakesAUtilityAndWritesAClampedSuperSizedJpg()
    {
        string dir = TempFolder();
        Host.SetScreen(40, 30);
        var fsm = Host.Add<PlayMakerFSM>(new GameObject("Owner"));
        Host.AddState(fsm, "Capture", Host.Action<TakeScreenshotAction>(a =>
        {
            a.filenameOverride.Value = "capture";
            a.imageFormat = TakeScreenshotAction.ScreenshotFormat.JPG;
            // superSize 9 is clamped: a 40 by 30 screen yields 160 by 120, which is a factor of 4.
            a.superSize.Value = 9;
            a.finishedEvent = new FsmEvent("DONE");
        }));
        Host.AddState(fsm, "DONE");
        Host.AddTransition(fsm, "Capture", "DONE", "DONE");

        // No ScreenshotUtility exists beforehand; after one frame an instance exists, the file is
        // written and DONE has been sent.
        Host.Frame();
        Assert.NotNull(ScreenshotUtility.Instance);
        Assert.Equal("DONE", fsm.ActiveStateName);
        byte[] jpg = File.ReadAllBytes(Path.Combine(dir, "capture.jpg"));
        // A second byte of 0xD8 completes the JPEG start-of-image marker FF D8, showing the JPG
        // format was used.
        Assert.Equal(0xD8, jpg[1]);
        Assert.Equal((160, 120), ImageSize(jpg));
    }
}
