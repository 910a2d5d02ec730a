/*
 * Drives the demo's engine-side components through the Host and Scene helpers. Each test builds
 * objects in code and sets serialized fields by name through Host.Add. It then advances time with
 * Host.Frame or Host.Run and asserts on active states, alpha values, console text and logged
 * messages. Most tests create a console first, because the cyclers, toggles and bridge report
 * changes through it and the assertions read its text.
 */
using System.Collections.Generic;
using AwesomeTechnologies.Demo;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class EngineCoreTests
{
    /// <summary>
    /// xUnit constructs the class once per test, so Host.Reset runs before every test and nothing
    /// built by one test leaks into the next.
    /// </summary>
    public EngineCoreTests() => Host.Reset();

    // ---------- ConsoleManager ----------

    [Fact]
    public void ConsoleLogFadesInHoldsUnscaledFadesOutAndClears()
    {
        // The console's text and its canvas group are both returned so the test can check that
        // they fade together.
        var (_, text, group) = Scene.Console();
        Host.Frame(0.1f);
        // With time scale at zero, scaled time stands still. Any alpha change below can therefore
        // only come from unscaled time.
        Time.timeScale = 0f;

        // The text appears at once, and both the group and the text are already at half alpha.
        ConsoleManager.Log("Hello", 1f);
        Assert.Equal("Hello", text.text);
        Assert.Equal(0.5f, group.alpha, 3);
        Assert.Equal(0.5f, text.alpha, 3);

        // After 0.8 s in 0.1 s steps the fade-in has finished and the message is still held.
        Host.Run(0.8f, 0.1f);
        Assert.Equal(1f, group.alpha);
        Assert.Equal("Hello", text.text);

        // One more second outlasts the hold and the fade-out, and the text is emptied rather than
        // left invisible.
        Host.Run(1f, 0.1f);
        Assert.Equal(0f, group.alpha);
        Assert.Equal("", text.text);
    }

    [Fact]
    public void NewConsoleMessageFadesTheOldOneOutFirst()
    {
        var (console, text, group) = Scene.Console();
        // Log without a second argument must still hold the message past the 0.5 s run, since
        // alpha is expected to be 1 afterwards.
        ConsoleManager.Log("First");
        Host.Run(0.5f, 0.1f);
        Assert.Equal(1f, group.alpha);

        // The new message waits for the old one to leave. One frame later the old text is still
        // shown while its alpha is part way down.
        console.ShowMessage("Second", 1f);
        Host.Frame(0.1f);
        Assert.Equal("First", text.text);
        Assert.True(group.alpha < 1f && group.alpha > 0f);

        // Half a second is enough for the old message to fade out and the new text to take its
        // place.
        Host.Run(0.5f, 0.1f);
        Assert.Equal("Second", text.text);

        // The text and alpha are checked only after a 0.6 s run, which leaves room for Clear to
        // fade out first.
        console.Clear();
        Host.Run(0.6f, 0.1f);
        Assert.Equal("", text.text);
        Assert.Equal(0f, group.alpha);
    }

    [Fact]
    public void ConsoleWithoutInstanceDropsAndSecondInstanceDestroysItself()
    {
        // No console exists yet, so the message cannot be shown and a warning quoting it is
        // expected instead.
        ConsoleManager.Log("Nobody listens");
        Assert.True(Host.Logged(LogType.Warning, "Message dropped: Nobody listens"));

        var (first, _, _) = Scene.Console();
        // A second console is created, and after one frame it must be gone while the first remains
        // the Instance.
        var (second, _, _) = Scene.Console();
        Host.Frame();
        // Unity's overloaded == reports a destroyed component as null while the C# reference
        // remains. This line checks that the component was destroyed, and the next line checks
        // that its GameObject was not.
        Assert.True(second == null);
        Assert.True(second.gameObject != null);
        Assert.Same(first, ConsoleManager.Instance);
    }

    // ---------- GameObjectToggleCycler ----------

    [Fact]
    public void ToggleCyclerAppliesStartSilentlyThenTogglesIconsAndMessages()
    {
        var (_, text, _) = Scene.Console();
        var a = new GameObject("A");
        var b = new GameObject("B");
        var icon = new GameObject("Icon").AddComponent<Image>();
        Sprite on = new Sprite(), off = new Sprite();
        // Host.Add attaches the component with these fields already set. The null in the object
        // array must be skipped without error.
        var cycler = Host.Add<GameObjectToggleCycler>(new GameObject("Cycler"),
            ("objectsToToggle", new[] { a, null, b }), ("startOn", false), ("targetIcon", icon), ("onIcon", on), ("offIcon", off));

        // The startOn state is applied at once, with the off icon shown, yet the console text
        // stays empty: the initial state produces no message.
        Assert.False(a.activeSelf || b.activeSelf);
        Assert.Same(off, icon.sprite);
        Assert.Equal("", text.text);

        cycler.ToggleObjects();
        Assert.True(a.activeSelf && b.activeSelf);
        Assert.Same(on, icon.sprite);
        Assert.Equal("Objects set to ON", text.text);

        cycler.SetState(false);
        // The 0.5 s run gives the console time to replace the ON message with the OFF one.
        Host.Run(0.5f);
        Assert.False(a.activeSelf);
        Assert.Equal("Objects set to OFF", text.text);
        Assert.False(cycler.GetCurrentState());
    }

    // ---------- GameObjectTriStateCycler ----------

    [Fact]
    public void TriStateCyclerFadesTheFirstChildGroupAndDeactivatesAfterFadeOut()
    {
        var (_, text, _) = Scene.Console();
        var a = new GameObject("A");
        // The CanvasGroup sits on a child of A, not on A itself. This is the group the cycler is
        // expected to fade.
        var fadeGroup = Scene.Child(a, "Panel").AddComponent<CanvasGroup>();
        var b = new GameObject("B");
        var icon = new GameObject("Icon").AddComponent<Image>();
        Sprite bIcon = new Sprite();
        var cycler = Host.Add<GameObjectTriStateCycler>(new GameObject("Cycler"),
            ("objectA", a), ("objectB", b), ("targetIcon", icon), ("objectBIcon", bIcon), ("fadeDuration", 0.2f));
        Assert.True(a.activeSelf);
        Assert.Equal(1f, fadeGroup.alpha);
        Assert.False(b.activeSelf);

        // Cycle shows B at once and makes A's group non-interactable while it fades.
        cycler.Cycle();
        Assert.True(b.activeSelf);
        Assert.False(fadeGroup.interactable);
        Host.Frame(0.1f);
        // With fadeDuration 0.2 s, one 0.1 s frame leaves alpha at 1 − 0.1 / 0.2 = 0.5. A stays
        // active until the fade ends.
        Assert.Equal(0.5f, fadeGroup.alpha, 3);
        Assert.True(a.activeSelf);
        // Once the fade has run out, A is deactivated, B's icon is set and the console reports the
        // change.
        Host.Run(0.2f, 0.1f);
        Assert.False(a.activeSelf);
        Assert.Same(bIcon, icon.sprite);
        Assert.Equal("Showing Object B", text.text);

        // The order is ObjectA, ObjectB, None: the next Cycle goes to None and hides B, and
        // CycleBack returns to ObjectB.
        cycler.Cycle();
        Assert.Equal(GameObjectTriStateCycler.CycleState.None, cycler.GetCurrentState());
        Assert.False(b.activeSelf);
        cycler.CycleBack();
        Assert.Equal(GameObjectTriStateCycler.CycleState.ObjectB, cycler.GetCurrentState());
    }

    [Fact]
    public void TriStateSetStateClampsTheIndex()
    {
        var cycler = Host.Add<GameObjectTriStateCycler>(new GameObject("Cycler"), ("objectA", new GameObject("A")), ("objectB", new GameObject("B")));
        // Out-of-range indices clamp: 5 becomes the last state, None, and −1 becomes the first,
        // ObjectA.
        cycler.SetState(5);
        Assert.Equal(GameObjectTriStateCycler.CycleState.None, cycler.GetCurrentState());
        cycler.SetState(-1);
        Assert.Equal(GameObjectTriStateCycler.CycleState.ObjectA, cycler.GetCurrentState());
    }

    // ---------- ToggleChildButtons ----------

    [Fact]
    public void ClickTogglesChildButtonsFadingGroupsAndKeepsPcOnlyOff()
    {
        var (_, text, _) = Scene.Console();
        var root = new GameObject("Settings");
        // The root stays inactive while fields are set. Awake and OnEnable then run only on
        // activation below, with these values in place.
        root.SetActive(false);
        var main = root.AddComponent<Button>();
        var faded = Scene.Child(root, "Faded");
        faded.AddComponent<Button>();
        var fadedGroup = faded.AddComponent<CanvasGroup>();
        var plain = Scene.Child(root, "Plain");
        plain.AddComponent<Button>();
        var pcOnly = Scene.Child(root, "PcOnly");
        pcOnly.AddComponent<Button>();
        var toggle = root.AddComponent<ToggleChildButtons>();
        toggle.pcOnlyObjectsToKeepOff = new[] { pcOnly };
        toggle.sendConsoleMessages = true;
        toggle.fadeDuration = 0.2f;
        root.SetActive(true);

        // Activation turns the PC-only child off and leaves the other children on.
        Assert.False(pcOnly.activeSelf);
        Assert.True(faded.activeSelf && plain.activeSelf);

        // The first click turns children off. The child without a CanvasGroup is deactivated at
        // once, while the one with a group stays active to fade. The message uses the root's name.
        Host.Click(main);
        Assert.False(plain.activeSelf);
        Assert.True(faded.activeSelf);
        Assert.Equal("Settings Off", text.text);
        // 0.3 s outlasts the 0.2 s fade, after which the faded child is deactivated at zero alpha.
        Host.Run(0.3f, 0.1f);
        Assert.False(faded.activeSelf);
        Assert.Equal(0f, fadedGroup.alpha);

        // A second click restores both ordinary children, but the PC-only child stays off.
        Host.Click(main);
        Assert.True(plain.activeSelf && faded.activeSelf);
        Assert.False(pcOnly.activeSelf);
    }

    [Fact]
    public void ToggleChildButtonsInteractableModeHiddenButtonsAndMissingButtonWarning()
    {
        var root = new GameObject("Root");
        root.SetActive(false);
        root.AddComponent<Button>();
        var child = Scene.Child(root, "Child").AddComponent<Button>();
        var toggle = root.AddComponent<ToggleChildButtons>();
        toggle.toggleMode = ToggleChildButtons.ToggleMode.SetButtonInteractable;
        root.SetActive(true);

        // In interactable mode, SetOff clears Button.interactable and leaves the GameObject
        // active.
        toggle.SetOff();
        Assert.False(child.interactable);
        Assert.True(child.gameObject.activeSelf);

        // Buttons this component hid are inactive, yet must come back without includeInactiveChildren.
        toggle.toggleMode = ToggleChildButtons.ToggleMode.SetGameObjectActive;
        toggle.includeInactiveChildren = false;
        toggle.SetOff();
        Assert.False(child.gameObject.activeSelf);
        toggle.SetOn();
        Assert.True(child.gameObject.activeSelf);

        // AddComponent on an active object runs Awake at once, so the missing-Button warning can
        // be checked right away.
        new GameObject("Lonely").AddComponent<ToggleChildButtons>();
        Assert.True(Host.Logged(LogType.Warning, "requires a Button component"));
    }

    // ---------- WebAppBridge ----------

    [Fact]
    public void WebAppBridgeShowsHidesPausesAndToggles()
    {
        var (_, text, _) = Scene.Console();
        // The bridge gets no reference to this object yet changes its active state, so its name is
        // what links it to the bridge.
        var browserButtons = new GameObject("BrowserButtons");
        var install = new GameObject("InstallWebApp");
        install.SetActive(false);
        var bridge = Host.Add<WebAppBridge>(new GameObject("Bridge"), ("installWebAppButton", install));

        // The two spellings are handled differently: the lower-case status deactivates the browser
        // buttons and the capitalised one activates them again.
        bridge.SetInstalledStatus("installed");
        Assert.False(browserButtons.activeSelf);
        bridge.SetInstalledStatus("Installed");
        Assert.True(browserButtons.activeSelf);

        bridge.SetInstallAvailable("true");
        Assert.True(install.activeSelf);

        // A time scale of 0.5 rather than 1 lets the test see that resuming restores the earlier
        // value.
        Time.timeScale = 0.5f;
        bridge.SetPageOrientationPaused("true");
        Assert.Equal(0f, Time.timeScale);
        Assert.True(AudioListener.pause);
        // After PauseFromPage and a single ResumeFromPage, the saved 0.5 and the audio both come
        // back, even though the orientation pause was never lifted by its own call.
        bridge.PauseFromPage();
        bridge.ResumeFromPage();
        Assert.Equal(0.5f, Time.timeScale);
        Assert.False(AudioListener.pause);

        // The P key is read on the next frame and pauses again.
        Host.PressKey(KeyCode.P);
        Host.Frame();
        Assert.Equal(0f, Time.timeScale);

        bridge.ToggleFullscreen();
        Assert.Equal("Toggle full screen", text.text);

        // A second bridge removes itself after one frame, as the console did.
        var copy = Host.Add<WebAppBridge>(new GameObject("Second Bridge"));
        Host.Frame();
        Assert.True(copy == null);
    }

    // ---------- CandleLightFlicker, TorchLightWobble ----------

    [Fact]
    public void CandleFlickersAroundItsBaseAndSwaysWithinMovementAmount()
    {
        var go = new GameObject("Candle");
        go.transform.localPosition = new Vector3(1f, 2f, 3f);
        var light = go.AddComponent<Light>();
        light.intensity = 1.2f;
        light.range = 4f;
        var candle = Host.Add<CandleLightFlicker>(go);
        var intensities = new HashSet<float>();
        // Over 120 frames of 0.05 s, intensity stays within 1.2 ± 0.4 and range within 4 ± 0.3.
        // The sway stays within 0.03 in x and 0.05 in y of the base, with 1e-4 of float slack.
        for (int i = 0; i < 120; i++)
        {
            Host.Frame(0.05f);
            intensities.Add(light.intensity);
            Assert.InRange(light.intensity, 0.8f, 1.6f);
            Assert.InRange(light.range, 3.7f, 4.3f);
            Vector3 offset = go.transform.localPosition - new Vector3(1f, 2f, 3f);
            Assert.True(Mathf.Abs(offset.x) <= 0.03f + 1e-4f && Mathf.Abs(offset.y) <= 0.05f + 1e-4f);
        }
        // More than 50 distinct values show that intensity changes nearly every frame.
        Assert.True(intensities.Count > 50);

        // With moveLight off, three seconds bring the light back to its base position.
        candle.moveLight = false;
        Host.Run(3f, 0.05f);
        Assert.True((go.transform.localPosition - new Vector3(1f, 2f, 3f)).magnitude < 1e-3f);
    }

    [Fact]
    public void TorchWobblesAroundItsStartAndKeepsIntensityInBand()
    {
        var go = new GameObject("Torch");
        go.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
        go.AddComponent<Light>().intensity = 3f;
        Host.Add<TorchLightWobble>(go);
        var light = go.GetComponent<Light>();
        bool moved = false;
        // Intensity stays within 3 ± 0.15, rotation within 4° of the 90° start, and position
        // within 0.0213 of the origin. At least one frame must show real movement.
        for (int i = 0; i < 120; i++)
        {
            Host.Frame(0.05f);
            Assert.InRange(light.intensity, 2.85f, 3.15f);
            Assert.True(Quaternion.Angle(go.transform.localRotation, Quaternion.Euler(0f, 90f, 0f)) <= 4f);
            Assert.True(go.transform.localPosition.magnitude <= 0.0213f);
            moved |= go.transform.localPosition.magnitude > 1e-4f;
        }
        Assert.True(moved);
    }

    // ---------- MipBiasApplier ----------

    [Fact]
    public void MipBiasReachesListedTexturesMaterialsAndEveryRenderer()
    {
        var listed = new Texture();
        var onMaterial = new Texture();
        var onRenderer = new Texture();
        var material = new Material(Shader.Find("Standard"));
        Host.SetTexture(material, "_MainTex", onMaterial);
        var rendererMaterial = new Material(Shader.Find("Standard"));
        Host.SetTexture(rendererMaterial, "_BumpMap", onRenderer);
        Host.SetTexture(rendererMaterial, "_MainTex", onMaterial);
        // The renderer's second shared material is null and must be skipped.
        new GameObject("Mesh").AddComponent<MeshRenderer>().sharedMaterials = new[] { rendererMaterial, null };

        var applier = Host.Add<MipBiasApplier>(new GameObject("Bias"),
            ("mipBias", -0.5f), ("textures", new List<Texture> { listed, null }), ("materials", new List<Material> { material }));
        // After the first frame, the listed texture and the one on the listed material take the
        // bias. The texture found only through a renderer stays at 0 while applyToAllRenderers is
        // off.
        Host.Frame();
        Assert.Equal(-0.5f, listed.mipMapBias);
        Assert.Equal(-0.5f, onMaterial.mipMapBias);
        Assert.Equal(0f, onRenderer.mipMapBias);

        applier.applyToAllRenderers = true;
        applier.mipBias = -1f;
        // ApplyBias can be called directly; with renderers included, every texture now gets −1.
        applier.ApplyBias();
        Assert.Equal(-1f, onRenderer.mipMapBias);
        Assert.Equal(-1f, onMaterial.mipMapBias);
    }

    // ---------- ExtendedFlycamRoam ----------

    [Fact]
    public void RoamTurnsWithMouseAndMovesFasterWithShiftSlowerWithControl()
    {
        var go = new GameObject("Roam");
        go.transform.eulerAngles = new Vector3(0f, 30f, 0f);
        var roam = Host.Add<ExtendedFlycamRoam>(go);

        Host.SetAxis("Mouse X", 1f);
        // Two seconds of full Mouse X input turn the yaw from 30° to somewhere between 40° and
        // 210°.
        Host.Run(2f);
        Host.SetAxis("Mouse X", 0f);
        Assert.InRange(go.transform.eulerAngles.y, 40f, 210f);

        // ResetRotation returns to the yaw the object started with.
        roam.ResetRotation();
        Assert.Equal(30f, go.transform.eulerAngles.y, 2);

        Host.SetAxis("Vertical", 1f);
        Host.Frame(0.1f);
        float normal = go.transform.position.magnitude;
        // 0.1 s of full Vertical input covers 1 unit, which is 10 units per second.
        Assert.Equal(1f, normal, 3);
        Host.PressKey(KeyCode.LeftShift);
        Host.Frame(0.1f);
        // With Shift the distance grows by 3 in 0.1 s (4 − 1), three times the normal step.
        Assert.Equal(4f, go.transform.position.magnitude, 3);
        Host.PressKey(KeyCode.RightControl);
        Host.Frame(0.1f);
        // With Control pressed as well, the step is only 0.25 (4.25 − 4).
        Assert.Equal(4.25f, go.transform.position.magnitude, 3);

        // The new rotation applies at once. Pitch 350° means 10° upward, and it holds through 2 s
        // because the mouse axis was zeroed earlier.
        roam.SetInitialRotation(new Vector3(350f, 180f, 0f));
        Assert.Equal(180f, go.transform.eulerAngles.y, 2);
        Host.Run(2f);
        Assert.Equal(350f, go.transform.eulerAngles.x, 2);
        Assert.Equal(180f, go.transform.eulerAngles.y, 2);
    }
}
