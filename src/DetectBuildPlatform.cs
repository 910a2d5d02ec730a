using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;

[ActionCategory("Platform")]
public class DetectBuildPlatform : FsmStateAction
{
    public enum SimulatePlatform
    {
        CurrentPlatform,
        SimulatePC,
        SimulateWebGL
    }

    private enum PlatformKind
    {
        PC,
        WebGL,
        Other
    }

    public SimulatePlatform editorSimulateAs;

    public FsmEvent onPC;
    public FsmEvent onWebGL;
    public FsmEvent onOther;

    [UIHint(UIHint.Variable)]
    public FsmString storePlatformName;

    public bool everyFrame;

    public override void Reset()
    {
        editorSimulateAs = SimulatePlatform.CurrentPlatform;
        onPC = null;
        onWebGL = null;
        onOther = null;
        storePlatformName = null;
        everyFrame = false;
    }

    public override void OnEnter()
    {
        Detect();

        if (!everyFrame)
        {
            Finish();
        }
    }

    public override void OnUpdate()
    {
        if (everyFrame)
        {
            Detect();
        }
    }

    private void Detect()
    {
        PlatformKind platform = ResolvePlatform();

        switch (platform)
        {
            case PlatformKind.PC:
                storePlatformName.Value = "PC Standalone";
                Fsm.Event(onPC);
                break;

            case PlatformKind.WebGL:
                storePlatformName.Value = "WebGL";
                Fsm.Event(onWebGL);
                break;

            default:
                storePlatformName.Value = Application.platform.ToString();
                Fsm.Event(onOther);
                break;
        }
    }

    private PlatformKind ResolvePlatform()
    {
#if UNITY_EDITOR
        switch (editorSimulateAs)
        {
            case SimulatePlatform.SimulatePC:
                return PlatformKind.PC;

            case SimulatePlatform.SimulateWebGL:
                return PlatformKind.WebGL;
        }
#endif

        switch (Application.platform)
        {
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.LinuxPlayer:
            case RuntimePlatform.OSXPlayer:
                return PlatformKind.PC;

            case RuntimePlatform.WebGLPlayer:
                return PlatformKind.WebGL;

            default:
                return PlatformKind.Other;
        }
    }

    public override string ErrorCheck()
    {
        if (FsmEvent.IsNullOrEmpty(onPC) && FsmEvent.IsNullOrEmpty(onWebGL))
        {
            return "At least one of 'On PC' or 'On WebGL' should be assigned.";
        }

        return string.Empty;
    }
}
