/*
 * Runs PlayMaker actions inside small state machines and checks the values they write into FSM
 * variables and the state each machine ends in. Each test builds an owner GameObject and wraps the
 * action under test with Machine. It then advances frames and asserts on variables, scene objects,
 * logs or ActiveStateName. A sent event shows up only when a transition matches it, so Machine
 * adds one state and one transition for each event the test expects.
 */
using HighlightPlus;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using StandIn;
using UnityEngine;
using UnityEngine.Playables;
using Xunit;

public class PlayMakerTests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so this reset runs before each test and clears
    /// host state left by the one before.
    /// </summary>
    public PlayMakerTests() => Host.Reset();

    // An FSM on the owner whose first state holds the actions; each named event leads to a state of that name.
    private static PlayMakerFSM Machine(GameObject owner, FsmStateAction[] actions, params string[] events)
    {
        var fsm = Host.Add<PlayMakerFSM>(owner);
        Host.AddState(fsm, "Start", actions);
        foreach (string e in events)
        {
            // Each event name is also its target state's name, so when ActiveStateName equals an
            // event name, that exact event was sent from Start.
            Host.AddState(fsm, e);
            Host.AddTransition(fsm, "Start", e, e);
        }
        return fsm;
    }

    // ---------- DetectBuildPlatform ----------

    [Fact]
    public void DetectBuildPlatformStoresPcStandaloneAndSendsOnPc()
    {
        var platform = new FsmString { Name = "Platform" };
        var fsm = Machine(new GameObject("Owner"), new FsmStateAction[]
        {
            Host.Action<DetectBuildPlatform>(a => { a.storePlatformName = platform; a.onPC = new FsmEvent("PC"); }),
        }, "PC");

        // The test expects a single frame both to store the name and to follow the PC transition.
        Host.Frame();
        Assert.Equal("PC Standalone", platform.Value);
        Assert.Equal("PC", fsm.ActiveStateName);
    }

    [Fact]
    public void DetectBuildPlatformRepeatsEveryFrameAndChecksItsEvents()
    {
        var platform = new FsmString();
        // everyFrame keeps the action running after its first frame; only a repeating action
        // overwrites the injected "stale" value on the second frame.
        var detect = Host.Action<DetectBuildPlatform>(a => { a.storePlatformName = platform; a.everyFrame = true; });
        Machine(new GameObject("Owner"), new FsmStateAction[] { detect });
        Host.Frame();
        platform.Value = "stale";
        Host.Frame();
        Assert.Equal("PC Standalone", platform.Value);

        // With no platform event assigned, ErrorCheck reports a problem; assigning just onWebGL,
        // with onPC still unset, is enough to make it return an empty string.
        Assert.Contains("should be assigned", detect.ErrorCheck());
        detect.onWebGL = new FsmEvent("WEBGL");
        Assert.Equal("", detect.ErrorCheck());
    }

    // ---------- ConsoleManagerLog ----------

    [Fact]
    public void ConsoleManagerLogShowsTheMessageAndFinishes()
    {
        var (_, text, _) = Scene.Console();
        var fsm = Machine(new GameObject("Owner"), new FsmStateAction[]
        {
            Host.Action<ConsoleManagerLog>(a => a.message = "Welcome"),
        }, "FINISHED");

        Host.Frame();
        Assert.Equal("Welcome", text.text);
        Assert.Equal("FINISHED", fsm.ActiveStateName);
    }

    // ---------- DeactivateChildren ----------

    [Fact]
    public void DeactivateChildrenTakesDirectChildrenOfTheOwnerOrEveryDescendant()
    {
        var owner = new GameObject("Owner");
        var child = Scene.Child(owner, "Child");
        var grandchild = Scene.Child(child, "Grandchild");
        // With no gameObject set, the action works on the FSM's owner and switches off direct
        // children only: the grandchild keeps activeSelf true even though its parent now hides it.
        Machine(owner, new FsmStateAction[] { Host.Action<DeactivateChildren>() });
        Host.Frame();
        Assert.False(child.activeSelf);
        Assert.True(grandchild.activeSelf);
        Assert.True(owner.activeSelf);

        var other = new GameObject("Other");
        var deep = Scene.Child(Scene.Child(other, "A"), "B");
        // Aimed at another object with directChildrenOnly off, the action reaches the second-level
        // descendant B, while the target itself stays active.
        Machine(new GameObject("Second"), new FsmStateAction[]
        {
            Host.Action<DeactivateChildren>(a => { a.gameObject = Host.Target(other); a.directChildrenOnly = false; }),
        });
        Host.Frame();
        Assert.False(deep.activeSelf);
        Assert.True(other.activeSelf);
    }

    // ---------- DisableMeshCollidersInChildren ----------

    [Fact]
    public void DisableMeshCollidersCountsTheEnabledOnesUnderTheTarget()
    {
        var target = new GameObject("Target");
        var own = target.AddComponent<MeshCollider>();
        var child = Scene.Child(target, "Child").AddComponent<MeshCollider>();
        var hidden = Scene.Child(target, "Hidden");
        var hiddenCollider = hidden.AddComponent<MeshCollider>();
        hidden.SetActive(false);
        // This collider is already disabled, so it must not add to the count.
        Scene.Child(target, "Off").AddComponent<MeshCollider>().enabled = false;
        var box = Scene.Child(target, "Box").AddComponent<BoxCollider>();
        var count = new FsmInt { Name = "Count" };

        var fsm = Machine(new GameObject("Owner"), new FsmStateAction[]
        {
            Host.Action<DisableMeshCollidersInChildren>(a => { a.gameObject = Host.Target(target); a.disabledCount = count; }),
        }, "FINISHED");
        Host.Frame();

        // The count is 2: the active child's collider and the one on the inactive Hidden child.
        // The target's own MeshCollider and the BoxCollider stay enabled, so inactive children are
        // included but the target itself is not.
        Assert.Equal(2, count.Value);
        Assert.True(own.enabled && box.enabled);
        Assert.False(child.enabled || hiddenCollider.enabled);
        Assert.Equal("FINISHED", fsm.ActiveStateName);
    }

    [Fact]
    public void DisableMeshCollidersWithoutTargetLogsAnError()
    {
        Machine(new GameObject("Owner"), new FsmStateAction[]
        {
            Host.Action<DisableMeshCollidersInChildren>(a => a.gameObject = Host.Target(null)),
        });
        // No transition is registered here, so the test only checks that a null target logs an
        // error.
        Host.Frame();
        Assert.True(Host.Logged(LogType.Error, "No GameObject specified"));
    }

    // ---------- PlayableDirectorPauseWatcher ----------

    [Fact]
    public void PauseWatcherSendsPausedAndUnpausedOnDirectorChanges()
    {
        var owner = new GameObject("Timeline");
        var director = owner.AddComponent<PlayableDirector>();
        Host.Set(director, "duration", 10.0);
        director.Play();
        var paused = new FsmBool();
        var fsm = Host.Add<PlayMakerFSM>(owner);
        // Both states have a watcher with opposite events, so pausing moves the machine to Paused
        // and resuming moves it back. The Paused watcher has no storeIsPaused, so the final false
        // must come from the Playing watcher when the machine re-enters that state.
        Host.AddState(fsm, "Playing", Host.Action<PlayableDirectorPauseWatcher>(a => { a.pausedEvent = new FsmEvent("PAUSED"); a.storeIsPaused = paused; }));
        Host.AddState(fsm, "Paused", Host.Action<PlayableDirectorPauseWatcher>(a => a.unpausedEvent = new FsmEvent("UNPAUSED")));
        Host.AddTransition(fsm, "Playing", "PAUSED", "Paused");
        Host.AddTransition(fsm, "Paused", "UNPAUSED", "Playing");

        Host.Frame();
        Assert.Equal("Playing", fsm.ActiveStateName);
        director.Pause();
        Host.Frame();
        Assert.Equal("Paused", fsm.ActiveStateName);
        Assert.True(paused.Value);
        director.Resume();
        Host.Frame();
        Assert.Equal("Playing", fsm.ActiveStateName);
        Assert.False(paused.Value);
    }

    [Fact]
    public void PauseWatcherFiresOnEnterAndCanIgnoreTheEndOfTheTimeline()
    {
        var owner = new GameObject("Timeline");
        // With playOnAwake off, the director never starts, and fireOnEnter makes the watcher
        // report it as paused on the first frame.
        var director = Host.Add<PlayableDirector>(owner, ("playOnAwake", false), ("duration", 1.0));
        var fsm = Machine(owner, new FsmStateAction[]
        {
            Host.Action<PlayableDirectorPauseWatcher>(a => { a.pausedEvent = new FsmEvent("PAUSED"); a.fireOnEnter = true; }),
        }, "PAUSED");
        Host.Frame();
        Assert.Equal("PAUSED", fsm.ActiveStateName);

        var ending = new GameObject("Ending");
        var endingDirector = ending.AddComponent<PlayableDirector>();
        Host.Set(endingDirector, "duration", 0.5);
        endingDirector.Play();
        var endingFsm = Machine(ending, new FsmStateAction[]
        {
            Host.Action<PlayableDirectorPauseWatcher>(a => { a.pausedEvent = new FsmEvent("PAUSED"); a.ignoreEndOfTimeline = true; }),
        }, "PAUSED");
        // A 0.5 s timeline run for 1 s reaches its end and the director ends paused;
        // ignoreEndOfTimeline suppresses that pause, so the machine stays in Start.
        Host.Run(1f);
        Assert.Equal(PlayState.Paused, endingDirector.state);
        Assert.Equal("Start", endingFsm.ActiveStateName);
    }

    // ---------- SetWebGLPerformance ----------

    [Fact]
    public void SetWebGLPerformanceAppliesFrameRateAndClampedVSync()
    {
        var fsm = Machine(new GameObject("Owner"), new FsmStateAction[]
        {
            Host.Action<SetWebGLPerformance>(a => { a.targetFrameRate = 30; a.vSyncCount = 5; a.logResult = true; a.successEvent = new FsmEvent("OK"); }),
        }, "OK");
        Host.Frame();

        Assert.Equal(30, Application.targetFrameRate);
        // The requested vSyncCount of 5 is clamped to 2, and the log shows the applied values
        // rather than the requested ones.
        Assert.Equal(2, QualitySettings.vSyncCount);
        Assert.True(Host.Logged(LogType.Log, "targetFrameRate=30, vSync=2"));
        Assert.Equal("OK", fsm.ActiveStateName);
        Assert.False(Input.simulateMouseWithTouches);
    }

    // ---------- SetHighlightEffectHighlighted, SetHighlightTriggerActive ----------

    [Fact]
    public void HighlightActionsSetTheComponentAndSendFound()
    {
        var target = new GameObject("Statue");
        var effect = target.AddComponent<HighlightEffect>();
        var trigger = target.AddComponent<HighlightTrigger>();
        var found = new FsmBool();
        // Both actions share one state and target the same object. The effect action only stores
        // found, so the FOUND transition must come from the trigger action, which disables
        // HighlightTrigger because active is false.
        var fsm = Machine(new GameObject("Owner"), new FsmStateAction[]
        {
            Host.Action<SetHighlightEffectHighlighted>(a => { a.gameObject = Host.Target(target); a.storeFound = found; }),
            Host.Action<SetHighlightTriggerActive>(a => { a.gameObject = Host.Target(target); a.active = false; a.foundEvent = new FsmEvent("FOUND"); }),
        }, "FOUND");
        Host.Frame();

        Assert.True(effect.highlighted);
        Assert.True(found.Value);
        Assert.False(trigger.enabled);
        Assert.Equal("FOUND", fsm.ActiveStateName);
    }

    [Fact]
    public void HighlightActionsSendNotFoundWithoutTheComponent()
    {
        // found starts as true, so the later false proves the effect action writes it when the
        // component is missing.
        var found = new FsmBool { Value = true };
        var effectFsm = Machine(new GameObject("Plain"), new FsmStateAction[]
        {
            Host.Action<SetHighlightEffectHighlighted>(a => { a.storeFound = found; a.notFoundEvent = new FsmEvent("MISSING"); }),
        }, "MISSING");
        var triggerFsm = Machine(new GameObject("Plain Too"), new FsmStateAction[]
        {
            Host.Action<SetHighlightTriggerActive>(a => a.notFoundEvent = new FsmEvent("MISSING")),
        }, "MISSING");
        // With no gameObject set, both actions look at their owners, and neither owner has a
        // highlight component, so each machine takes its MISSING transition.
        Host.Frame();

        Assert.False(found.Value);
        Assert.Equal("MISSING", effectFsm.ActiveStateName);
        Assert.Equal("MISSING", triggerFsm.ActiveStateName);
    }
}
