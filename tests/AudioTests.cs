using System.Collections.Generic;
using DarkTonic.MasterAudio;
using Calcatz.Pinnr;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;

public class AudioTests
{
    /// <summary>
    /// This is the click point for every Voice scene. With Voice's camera at the origin, clicks
    /// here land on the box at z=5, as the OnClicked assert in ClickPlays… shows.
    /// </summary>
    private static readonly Vector3 ScreenCentre = new Vector3(960f, 540f, 0f);

    public AudioTests() => Host.Reset();

    // Master Audio's scene shape: one child per group, and under it one variation per clip length.
    private static Dictionary<string, MasterAudioGroup> Groups(params (string Name, float[] Clips)[] groups)
    {
        // The MasterAudio component sits on the root. BridgeWarns… relies on calling the bridge
        // before any such root exists, which gives the "No instance found" warning.
        var root = new GameObject("MasterAudio");
        root.AddComponent<MasterAudio>();
        var made = new Dictionary<string, MasterAudioGroup>();
        foreach (var (name, clips) in groups)
        {
            var group = Scene.Child(root, name);
            made[name] = group.AddComponent<MasterAudioGroup>();
            for (int i = 0; i < clips.Length; i++)
            {
                // Variations are named V1, V2, … in clip order, and the tests look them up by
                // these names ("V2", and 'V1' in the warning).
                var variation = Scene.Child(group, "V" + (i + 1));
                variation.AddComponent<SoundGroupVariation>();
                // The second argument is the clip length in seconds, so { 2f, 3f } gives V1 a 2 s
                // clip and V2 a 3 s clip.
                variation.AddComponent<AudioSource>().clip = Host.Clip(name + " clip " + (i + 1), clips[i]);
            }
        }
        return made;
    }

    /// <summary>
    /// The index follows the group's child order, which Groups makes V1, V2, …. An index past the
    /// last child throws from the child list.
    /// </summary>
    private static AudioSource Source(MasterAudioGroup group, int index = 0) => group.transform.GetChild(index).GetComponent<AudioSource>();

    // ---------- MasterAudioBridge ----------

    [Fact]
    public void BridgePlaysFadesAndStopsGroupsRestoringTheRestingVolume()
    {
        // The 30 s clip outlasts the roughly 3.8 s this test runs, so the clip never ends on its
        // own. The 0.8 resting volume makes each scaled value visible.
        var music = Groups(("Music", new[] { 30f }))["Music"];
        music.groupMasterVolume = 0.8f;
        var bridge = Host.Add<MasterAudioBridge>(new GameObject("Bridge"));

        MasterAudioBridge.PlaySound("Music");
        Assert.True(Source(music).isPlaying);
        bridge.FadeOut("Music", 1f);
        // Half of a 1 s fade from 0.8 leaves 0.4 on the group volume.
        Host.Run(0.5f);
        Assert.Equal(0.4f, music.groupMasterVolume, 2);
        Host.Run(0.6f);
        // Once the fade is done the source is silent, but the group still counts as playing. A
        // fade-out alone does not stop it.
        Assert.Equal(0f, Source(music).volume);
        Assert.True(MasterAudio.IsSoundGroupPlaying("Music"));

        // Fading back in restores the group's resting 0.8, not 1.
        bridge.FadeInOrOut("Music", true);
        Host.Run(1.1f);
        Assert.Equal(0.8f, Source(music).volume, 3);

        // The fade is cut off halfway, near 0.4. Stopping then must put groupMasterVolume back to
        // the resting 0.8, not leave the faded value.
        MasterAudioBridge.FadeOutSound("Music");
        Host.Run(0.5f);
        bridge.PlayOrStop("Music", false);
        Assert.False(Source(music).isPlaying);
        Assert.Equal(0.8f, music.groupMasterVolume);

        // A fade-in starts the source at volume 0 and climbs to the resting 0.8 in about a second.
        MasterAudioBridge.FadeInSound("Music");
        Assert.True(Source(music).isPlaying);
        Assert.Equal(0f, Source(music).volume);
        Host.Run(1.1f);
        Assert.Equal(0.8f, Source(music).volume, 3);

        // The requested volume is scaled by the group's: 0.5 × 0.8 = 0.4.
        bridge.PlayWithVolume("Music", 0.5f);
        Assert.Equal(0.4f, Source(music).volume, 3);
        MasterAudioBridge.StopSound("Music");
        Assert.False(MasterAudio.IsSoundGroupPlaying("Music"));
    }

    [Fact]
    public void BridgeWarnsOnEmptyOrUnknownGroupsAndWithoutInstance()
    {
        // No MasterAudio root exists yet, so even the static call can only warn.
        MasterAudioBridge.PlaySound("Music");
        Assert.True(Host.Logged(LogType.Warning, "No instance found"));

        Groups(("Music", new[] { 1f }));
        var bridge = Host.Add<MasterAudioBridge>(new GameObject("Bridge"));
        // A name that is only whitespace gives the empty-name warning, and an unknown name is
        // quoted in its warning.
        bridge.Play(" ");
        bridge.FadeIn("Missing");
        Assert.True(Host.Logged(LogType.Warning, "Sound Group name is empty"));
        Assert.True(Host.Logged(LogType.Warning, "Sound Group not found: Missing"));
    }

    // ---------- ClickToPlaySoundGroup3D ----------

    private class VoiceScene
    {
        public ClickToPlaySoundGroup3D Player;
        public MasterAudioGroup Group;
        public GameObject Spot, Subtitle, Other, PauseIcon;
        public PlayableDirector Director;
        public TMP_Text Label;
        public Animator Animator;
    }

    private static VoiceScene Voice()
    {
        var scene = new VoiceScene();
        Scene.MainCamera(Vector3.zero);
        scene.Group = Groups(("VO_1", new[] { 3f }))["VO_1"];
        // The clicked object's name picks the group. The trailing space still matches "VO_1", and
        // ClickOnAnObjectWithoutAGroupWarns renames this box to get a miss.
        scene.Spot = Scene.Box("VO_1 ", new Vector3(0f, 0f, 5f), Vector3.one).gameObject;
        var subtitles = new GameObject("Subtitles");
        // Under childParent, the child whose name matches the played group is shown and its
        // siblings (VO_2 here) are hidden.
        scene.Subtitle = Scene.Child(subtitles, "VO_1");
        // A 10 s director outlasts the 3 s clip, so its play and pause states follow the clicks
        // rather than its own end.
        scene.Director = Host.Add<PlayableDirector>(scene.Subtitle, ("duration", 10.0));
        scene.Other = Scene.Child(subtitles, "VO_2");
        // The icon starts hidden, is shown only while paused and is hidden again on resume.
        scene.PauseIcon = new GameObject("Paused Icon");
        scene.PauseIcon.SetActive(false);
        scene.Label = new GameObject("Label").AddComponent<TMP_Text>();
        scene.Label.text = "Listen";
        scene.Animator = new GameObject("Figure").AddComponent<Animator>();
        scene.Player = Host.Add<ClickToPlaySoundGroup3D>(new GameObject("Voice Player"),
            ("childParent", subtitles), ("pausedTextTarget", scene.Label), ("pauseToggleObjects", new[] { scene.PauseIcon }),
            ("pauseAnimator", scene.Animator));
        return scene;
    }

    [Fact]
    public void ClickPlaysPausesResumesAndReplaysTheGroupOfTheClickedObject()
    {
        var s = Voice();
        var source = Source(s.Group);
        GameObject clicked = null;
        s.Player.OnClicked.AddListener(go => clicked = go);

        // The first click reports the Spot, starts VO_1 at the Spot's position, shows its subtitle
        // and starts the director.
        Scene.Click(ScreenCentre);
        Assert.Same(s.Spot, clicked);
        Assert.True(source.isPlaying);
        Assert.Equal(s.Spot.transform.position, source.transform.position);
        Assert.True(s.Subtitle.activeSelf);
        Assert.False(s.Other.activeSelf);
        Assert.Equal(PlayState.Playing, s.Director.state);

        // Clicking after 1 s pauses. The source time is checked in a 0.9–1.1 range because the
        // clock moves in whole frames.
        Host.Run(1f);
        Scene.Click(ScreenCentre);
        Assert.False(source.isPlaying);
        float pausedAt = source.time;
        Assert.InRange(pausedAt, 0.9f, 1.1f);
        Assert.Equal("Paused", s.Label.text);
        Assert.True(s.PauseIcon.activeSelf);
        Assert.Equal(PlayState.Paused, s.Director.state);
        Assert.Equal(0f, s.Animator.speed);

        // While paused, another second leaves the source time unchanged, so the next click resumes
        // from the paused point.
        Host.Run(1f);
        Assert.Equal(pausedAt, source.time);
        Scene.Click(ScreenCentre);
        Assert.True(source.isPlaying);
        Assert.Equal("Listen", s.Label.text);
        Assert.False(s.PauseIcon.activeSelf);
        Assert.Equal(PlayState.Playing, s.Director.state);
        Assert.Equal(1f, s.Animator.speed);

        // Resumed at about 1 s, a 3 s clip ends within the next 2.5 s (1 + 2.5 > 3). A click after
        // the end replays from the start (time < 0.1) instead of resuming.
        Host.Run(2.5f);
        Assert.False(source.isPlaying);
        Scene.Click(ScreenCentre);
        Assert.True(source.isPlaying);
        Assert.True(source.time < 0.1f);
    }

    [Fact]
    public void FadeOutClosesTheChildrenAndTapsOverUiAreIgnored()
    {
        var s = Voice();
        var source = Source(s.Group);
        // An enabled EventSystem must exist for EventSystem.current to find one, so the over-UI
        // check has something to ask.
        new GameObject("EventSystem").AddComponent<EventSystem>();

        Host.PointerOverUI = true;
        Scene.Click(ScreenCentre);
        Assert.False(source.isPlaying);

        Host.PointerOverUI = false;
        // A touch that begins at the same point counts as a click once a frame has run.
        Host.Touches(Host.Touch(0, ScreenCentre, TouchPhase.Began));
        Host.Frame();
        Assert.True(source.isPlaying);

        // In the first 0.5 s of the 1 s fade the clip and its subtitle are still on. After 1.1 s
        // in all, the clip has stopped, the subtitle is hidden and IsClipAudible is false.
        s.Player.FadeOutCurrent(1f);
        Host.Run(0.5f);
        Assert.True(source.isPlaying);
        Assert.True(s.Subtitle.activeSelf);
        Host.Run(0.6f);
        Assert.False(source.isPlaying);
        Assert.False(s.Subtitle.activeSelf);
        Assert.False(s.Player.IsClipAudible);
    }

    [Fact]
    public void ClickOnAnObjectWithoutAGroupWarns()
    {
        var s = Voice();
        // No group is named "Unknown", so the click only warns and plays nothing.
        s.Spot.name = "Unknown";
        Scene.Click(ScreenCentre);
        Assert.True(Host.Logged(LogType.Warning, "Sound Group 'Unknown' didn't play"));
        Assert.False(Source(s.Group).isPlaying);
    }

    // ---------- XRPointToPlaySoundGroup3D ----------

    [Fact]
    public void TriggerPointsPlaysPausesAndDrawsTheBeam()
    {
        // This is the binding path that Host.PressBinding presses to stand in for the right-hand
        // trigger.
        const string trigger = "<XRController>{RightHand}/triggerPressed";
        var groups = Groups(("VO_1", new[] { 3f }), ("VO_2", new[] { 3f }));
        var source = Source(groups["VO_1"]);
        var second = Source(groups["VO_2"]);
        // With the controller at the origin facing +z, VO_1 is straight ahead and VO_2 lies 5
        // units to the left on −x.
        Scene.Box("VO_1", new Vector3(0f, 0f, 5f), Vector3.one);
        Scene.Box("VO_2", new Vector3(-5f, 0f, 0f), Vector3.one);
        var controller = new GameObject("Right Controller");
        var hover = new GameObject("Hover Hint");
        var fill = new GameObject("Ring").AddComponent<Image>();
        var pointer = Host.Add<XRPointToPlaySoundGroup3D>(new GameObject("Pointer"),
            ("raycastOrigin", controller.transform), ("hoverToggleObject", hover), ("resetFillOnFadeOutStart", new[] { fill }));

        // The beam stops at the near face of VO_1's unit box (5 − 0.5 = 4.5) and takes the
        // highlight colour while the hover object stays hidden.
        Host.Frame();
        var line = controller.GetComponentInChildren<LineRenderer>();
        Assert.Equal(new Vector3(0f, 0f, 4.5f), line.GetPosition(1));
        Assert.Equal(pointer.lineHighlightColor.r, line.startColor.r);
        Assert.False(hover.activeSelf);

        // Each press and frame toggles the same group: play, pause after 0.5 s, then resume after
        // another 0.5 s.
        Host.PressBinding(trigger);
        Host.Frame();
        Assert.True(source.isPlaying);
        Host.Run(0.5f);
        Host.PressBinding(trigger);
        Host.Frame();
        Assert.False(source.isPlaying);
        Host.Run(0.5f);
        Host.PressBinding(trigger);
        Host.Frame();
        Assert.True(source.isPlaying);

        // Turned 90° about y the controller faces +x, where nothing stands. The beam ends 5 units
        // out, takes the default colour's alpha, and the hover object turns on.
        controller.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Host.Frame();
        Assert.Equal(new Vector3(5f, 0f, 0f), line.GetPosition(1));
        Assert.Equal(pointer.lineDefaultColor.a, line.startColor.a);
        Assert.True(hover.activeSelf);

        // At −90° the beam hits VO_2. Pressing there starts VO_2 and stops VO_1, so only one group
        // plays at a time.
        controller.transform.rotation = Quaternion.Euler(0f, -90f, 0f);
        Host.PressBinding(trigger);
        Host.Frame();
        Assert.True(second.isPlaying);
        Assert.False(source.isPlaying);

        // Starting a fade resets each listed fill image to 0 at once. The 0.5 s fade has stopped
        // VO_2 after 0.6 s.
        fill.fillAmount = 0.7f;
        pointer.FadeOutCurrent(0.5f);
        Assert.Equal(0f, fill.fillAmount);
        Host.Run(0.6f);
        Assert.False(second.isPlaying);
    }

    // ---------- MasterAudioGetGroupClipLength, MasterAudioGetGroupClipTimeRemaining ----------

    private static PlayMakerFSM Run(FsmStateAction action)
    {
        // Each call makes a fresh owner and FSM with a single state holding the action. One frame
        // then lets the action run and write its outputs.
        var fsm = Host.Add<PlayMakerFSM>(new GameObject("Owner"));
        Host.AddState(fsm, "Read", action);
        Host.Frame();
        return fsm;
    }

    [Fact]
    public void ClipLengthReadsTheFirstOrNamedVariationPitchAdjusted()
    {
        var group = Groups(("Narration", new[] { 2f, 3f }))["Narration"];
        // V1 is a 2 s clip at pitch 0.5. Read plainly it gives 2. With accountForPitch it gives 2
        // / 0.5 = 4. Naming V2 gives its own 3 s at normal pitch.
        Source(group).pitch = 0.5f;
        var length = new FsmFloat();
        Run(Host.Action<MasterAudioGetGroupClipLength>(a => { a.soundGroupName = "Narration"; a.storeLength = length; }));
        Assert.Equal(2f, length.Value);
        Run(Host.Action<MasterAudioGetGroupClipLength>(a => { a.soundGroupName = "Narration"; a.storeLength = length; a.accountForPitch = true; }));
        Assert.Equal(4f, length.Value);
        Run(Host.Action<MasterAudioGetGroupClipLength>(a => { a.soundGroupName = "Narration"; a.variationName = "V2"; a.storeLength = length; }));
        Assert.Equal(3f, length.Value);
    }

    [Fact]
    public void ClipLengthWarnsForEachMissingPiece()
    {
        // The −1 sentinel shows that none of the failing calls below write a length.
        var length = new FsmFloat { Value = -1f };
        Run(Host.Action<MasterAudioGetGroupClipLength>(a => { a.soundGroupName = "Narration"; a.storeLength = length; }));
        Assert.True(Host.Logged(LogType.Warning, "No Master Audio prefab found"));

        // "Empty" has no variations, and Narration's V1 loses its clip. Together with an empty
        // name, an unknown group and an unknown variation, each call below triggers one distinct
        // warning.
        var group = Groups(("Narration", new[] { 2f }), ("Empty", new float[0]))["Narration"];
        Source(group).clip = null;
        Run(Host.Action<MasterAudioGetGroupClipLength>(a => { a.soundGroupName = ""; a.storeLength = length; }));
        Run(Host.Action<MasterAudioGetGroupClipLength>(a => { a.soundGroupName = "Nope"; a.storeLength = length; }));
        Run(Host.Action<MasterAudioGetGroupClipLength>(a => { a.soundGroupName = "Empty"; a.storeLength = length; }));
        Run(Host.Action<MasterAudioGetGroupClipLength>(a => { a.soundGroupName = "Narration"; a.variationName = "V9"; a.storeLength = length; }));
        Run(Host.Action<MasterAudioGetGroupClipLength>(a => { a.soundGroupName = "Narration"; a.storeLength = length; }));
        Assert.True(Host.Logged(LogType.Warning, "Sound Group name is empty"));
        Assert.True(Host.Logged(LogType.Warning, "Sound Group 'Nope' was not found"));
        Assert.True(Host.Logged(LogType.Warning, "Sound Group 'Empty' has no variations"));
        Assert.True(Host.Logged(LogType.Warning, "Variation 'V9' was not found"));
        Assert.True(Host.Logged(LogType.Warning, "Variation 'V1' has no loaded AudioClip"));
        Assert.Equal(-1f, length.Value);
    }

    [Fact]
    public void TimeRemainingReadsThePlayingThenPausedThenFirstVariation()
    {
        var group = Groups(("Narration", new[] { 4f, 6f }))["Narration"];
        var remaining = new FsmFloat();
        var position = new FsmFloat();
        var total = new FsmFloat();
        var playing = new FsmBool();
        FsmStateAction Read() => Host.Action<MasterAudioGetGroupClipTimeRemaining>(a =>
        {
            a.soundGroupName = "Narration";
            a.storeRemaining = remaining;
            a.storeCurrentPosition = position;
            a.storeTotalLength = total;
            a.storeIsPlaying = playing;
        });

        // With nothing playing, the action reads the first variation: the whole 4 s remains and
        // playing is false.
        Run(Read());
        Assert.Equal(4f, remaining.Value);
        Assert.False(playing.Value);

        // V2 is started directly, so the action has to find the playing variation rather than the
        // first. That gives 6 s total, 1.5 s in and 4.5 s remaining.
        Source(group, 1).Play();
        Host.Run(1.5f, 0.25f);
        Run(Read());
        float at = 1.5f;
        Assert.Equal(6f, total.Value);
        Assert.Equal(at, position.Value, 3);
        Assert.Equal(6f - at, remaining.Value, 3);
        Assert.True(playing.Value);

        Source(group, 1).Pause();
        Host.Run(1f, 0.25f);
        Run(Read());
        // The Host.Frame inside the previous Run moved the still-playing source on by 1/60 s
        // before Pause. The paused second that follows adds nothing.
        Assert.Equal(at + 1f / 60f, position.Value, 3);
        Assert.False(playing.Value);
    }

    // ---------- ZoneMonitor ----------

    private class ZoneScene
    {
        public ZoneMonitor Monitor;
        public Transform Player, Ui, AnchorA;
        public CanvasGroup UiGroup;
        public BoxCollider VoiceOver1, VoiceOver2;
        public Image Fill;
        public Animator Animator;
        public PinnrElementUGUI Pin;
        public List<string> Events = new List<string>();
    }

    private static ZoneScene Zones(ClickToPlaySoundGroup3D waitOn = null)
    {
        var s = new ZoneScene();
        s.Player = new GameObject("Player").transform;
        var zones = new List<ZoneMonitor.Zone>();
        // Zone A is turned 45° about y, so containment is judged in the box's own axes. Zone B is
        // an unrotated box further along z.
        var rotated = Scene.Box("Zone A", new Vector3(0f, 0f, 10f), new Vector3(2f, 2f, 8f));
        rotated.transform.rotation = Quaternion.Euler(0f, 45f, 0f);
        var areas = new Collider[] { rotated, Scene.Box("Zone B", new Vector3(0f, 0f, 30f), new Vector3(4f, 4f, 4f)) };
        for (int i = 0; i < 2; i++)
        {
            // Each zone logs "enter" or "exit" with its collider's name, so the tests can check
            // the order of events.
            var zone = new ZoneMonitor.Zone { area = areas[i], onEntered = new UnityEvent(), onExited = new UnityEvent() };
            string label = areas[i].name;
            zone.onEntered.AddListener(() => s.Events.Add("enter " + label));
            zone.onExited.AddListener(() => s.Events.Add("exit " + label));
            zones.Add(zone);
        }
        // Only Zone A has a UI anchor, so entering Zone B leaves the pin with nothing to show.
        s.AnchorA = Scene.Child(areas[0].gameObject, "Anchor").transform;
        zones[0].uiAnchor = s.AnchorA;
        var voiceOvers = new GameObject("Voice Overs");
        // The voice-over colliders pair with the zones in child order: Voice Over 1 is armed in
        // Zone A and Voice Over 2 in Zone B.
        s.VoiceOver1 = Scene.Child(voiceOvers, "Voice Over 1").AddComponent<BoxCollider>();
        s.VoiceOver2 = Scene.Child(voiceOvers, "Voice Over 2").AddComponent<BoxCollider>();
        s.Ui = new GameObject("VO UI").transform;
        s.UiGroup = s.Ui.gameObject.AddComponent<CanvasGroup>();
        s.Fill = new GameObject("Ring").AddComponent<Image>();
        s.Animator = new GameObject("Idle").AddComponent<Animator>();
        s.Pin = new GameObject("Pin").AddComponent<PinnrElementUGUI>();
        var left = new UnityEvent();
        left.AddListener(() => s.Events.Add("left all"));
        // fillResetDuration is 0 for an instant reset unless a player is given to wait on, and
        // then it is a 0.5 s ease. checkEveryNFrames 1 makes every frame test the zones.
        s.Monitor = Host.Add<ZoneMonitor>(new GameObject("Zone Monitor"),
            ("playerPoint", s.Player), ("zones", zones), ("voiceOverRoot", voiceOvers.transform), ("uiToReposition", s.Ui),
            ("uiCanvasGroup", s.UiGroup), ("fadeOutWhenLeavingAllZones", true), ("fillImageToReset", s.Fill),
            ("audioPlayerToWaitOn", waitOn), ("fillResetDuration", waitOn != null ? 0.5f : 0f), ("animatorToStopOnExit", s.Animator),
            ("pinnrElement", s.Pin), ("onLeftAllZones", left), ("checkEveryNFrames", 1));
        return s;
    }

    [Fact]
    public void ZoneMonitorFiresEnterExitArmsTheVoiceOverAndMovesTheUi()
    {
        var s = Zones();
        // The player starts at the origin, outside both zones. The first check therefore reports
        // "left all" only, disarms both voice-overs and hides the pin.
        Host.Frame();
        Assert.Equal(new[] { "left all" }, s.Events);
        Assert.False(s.VoiceOver1.enabled || s.VoiceOver2.enabled);
        Assert.False(s.Pin.gameObject.activeSelf);

        // Relative to Zone A's centre this point is (2.5, 0, −2.5). In box axes that is about 3.54
        // along the rotated x axis, past the box's side, so the player is in no zone.
        s.Player.position = new Vector3(2.5f, 0f, 7.5f);
        Host.Frame();
        Assert.Equal(-1, s.Monitor.CurrentZoneIndex);

        // This point is (1, 0, 1) from the centre, which is x 0 and z 1.41 in box axes, well
        // inside the rotated box.
        s.Player.position = new Vector3(1f, 0f, 11f);
        Host.Frame();
        Assert.Equal(0, s.Monitor.CurrentZoneIndex);
        Assert.True(s.VoiceOver1.enabled);
        Assert.False(s.VoiceOver2.enabled);
        // The UI snaps to Zone A's anchor and fades in from below 1 to 1 within 0.5 s. The pin
        // then targets the anchor and is shown.
        Assert.Equal(s.AnchorA.position, s.Ui.position);
        Assert.True(s.UiGroup.alpha < 1f);
        Host.Run(0.5f);
        Assert.Equal(1f, s.UiGroup.alpha);
        Assert.Same(s.AnchorA, s.Pin.worldSpaceTargetObject);
        Assert.True(s.Pin.gameObject.activeSelf);

        s.Animator.speed = 1f;
        s.Fill.fillAmount = 0.8f;
        // A single move from A into B fires exit A before enter B. It swaps the armed voice-over,
        // zeroes the fill at once, stops the animator and hides the pin.
        s.Player.position = new Vector3(0f, 0f, 30f);
        Host.Frame();
        Assert.Equal(new[] { "left all", "enter Zone A", "exit Zone A", "enter Zone B" }, s.Events);
        Assert.True(s.VoiceOver2.enabled);
        Assert.False(s.VoiceOver1.enabled);
        Assert.Equal(0f, s.Fill.fillAmount);
        Assert.Equal(0f, s.Animator.speed);
        Assert.False(s.Pin.gameObject.activeSelf);

        // Leaving every zone fires "left all" last, fades the UI to alpha 0 within 0.5 s and
        // disarms Voice Over 2.
        s.Player.position = new Vector3(0f, 0f, 50f);
        Host.Run(0.5f);
        Assert.Equal("left all", s.Events[s.Events.Count - 1]);
        Assert.Equal(0f, s.UiGroup.alpha);
        Assert.False(s.VoiceOver2.enabled);
    }

    [Fact]
    public void ZoneMonitorWaitsForTheAudioToFallSilentBeforeEasingTheFill()
    {
        // Voice is built first so its camera and clickable box exist. Zones then gets its player,
        // which switches on the 0.5 s fill ease.
        var voice = Voice();
        var z = Zones(voice.Player);
        Host.Frame();
        z.Player.position = new Vector3(1f, 0f, 11f);
        Scene.Click(ScreenCentre);
        Assert.True(voice.Player.IsClipAudible);

        z.Fill.fillAmount = 1f;
        // Leaving while the clip is still audible holds the fill at 1 for the whole second.
        z.Player.position = new Vector3(0f, 0f, 50f);
        Host.Run(1f);
        Assert.Equal(1f, z.Fill.fillAmount);

        // The audio is silent about 0.2 s into the fade, and the 0.5 s ease then starts. At 0.45 s
        // the fill is partway, and 0.5 s later it is 0.
        voice.Player.FadeOutCurrent(0.2f);
        Host.Run(0.45f);
        Assert.InRange(z.Fill.fillAmount, 0.01f, 0.99f);
        Host.Run(0.5f);
        Assert.Equal(0f, z.Fill.fillAmount);
    }
}
