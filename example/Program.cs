/*
 * Builds a small scene by hand and then runs it for ten simulated seconds. A console object hands
 * its TMP_Text and CanvasGroup to a ConsoleManager, and a GameObjectToggleCycler is given the lamp
 * and the fan. A PlayMakerFSM gets one state whose two actions share the same FsmString variable.
 * After each frame the loop prints a line, with the clock and the lamp's active flag, only if the
 * console text differs from the last text printed.
 */
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using StandIn;
using TMPro;
using UnityEngine;

// The host's part: builds a small scene, wires it as a scene file would, and runs frames.
public static class Example
{
    public static int Main()
    {
        Host.Reset();

        var console = new GameObject("Console");
        var text = console.AddComponent<TMP_Text>();
        var group = console.AddComponent<CanvasGroup>();
        Host.Add<ConsoleManager>(console, ("consoleText", text), ("canvasGroup", group), ("defaultDisplayDuration", 1f));

        var lamp = new GameObject("Lamp");
        var fan = new GameObject("Fan");
        var cycler = Host.Add<GameObjectToggleCycler>(new GameObject("Toggle"), ("objectsToToggle", new[] { lamp, fan }));

        var platformName = new FsmString { Name = "Platform" };
        var fsm = Host.Add<PlayMakerFSM>(new GameObject("Platform FSM"));
        Host.AddVariable(fsm, platformName);
        Host.AddState(fsm, "Detect",
            Host.Action<DetectBuildPlatform>(a => a.storePlatformName = platformName),
            Host.Action<ConsoleManagerLog>(a => a.message = platformName));

        string shown = null;
        for (int frame = 0; frame < 600; frame++)
        {
            // At 1/60 s per frame, frame 150 falls at 2.5 s, and the 600 frames end at 10 s.
            if (frame == 150) cycler.ToggleObjects();
            Host.Frame(1f / 60f);
            if (text.text != shown)
            {
                shown = text.text;
                System.Console.WriteLine($"[{UnityEngine.Time.time:F2}s] console: \"{shown}\" (lamp {(lamp.activeSelf ? "on" : "off")})");
            }
        }
        return 0;
    }
}
