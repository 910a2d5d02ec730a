/*
 * Applies a target frame rate and a vSync count when its state is entered, optionally logs the
 * resulting settings together with the DPI options, then sends successEvent and finishes. Awake
 * turns off touch-to-mouse simulation, so touches stop producing simulated mouse input from the
 * time the FSM wakes this action.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    public class SetWebGLPerformance : FsmStateAction
    {
        public FsmInt targetFrameRate;
        public FsmInt vSyncCount;

        public FsmBool setDpiCap;
        public FsmFloat dpiCap;
        public FsmBool dynamicDpi;
        public FsmFloat dynamicBaseWidth;

        public FsmBool logResult;
        public FsmEvent successEvent;
        public FsmEvent failureEvent;

        public override void Awake()
        {
            Input.simulateMouseWithTouches = false;
        }
        
        public override void Reset()
        {
            targetFrameRate = 60;
            vSyncCount = 1;
            setDpiCap = true;

            dpiCap = 1.5f;

            dynamicDpi = false;
            dynamicBaseWidth = 1200f;

            logResult = false;

            successEvent = null;
            failureEvent = null;
        }

        public override void OnEnter()
        {
            if (!targetFrameRate.IsNone)
            {
                // A field left as None keeps the current Application or QualitySettings value.
                Application.targetFrameRate = targetFrameRate.Value;
            }

            if (!vSyncCount.IsNone)
            {
                // Values outside 0 to 2 are clamped, so 5 becomes 2 and -1 becomes 0.
                QualitySettings.vSyncCount = Mathf.Clamp(vSyncCount.Value, 0, 2);
            }

            bool success = true;

            if (setDpiCap.Value)
            {
                if (logResult.Value)
                {
                    Debug.Log("SetWebGLPerformance: DPI cap only applies to WebGL builds.");
                }
            }

            if (logResult.Value)
            {
                // The log reads back the applied Application and QualitySettings values rather
                // than the inputs, so it shows what the engine actually holds.
                Debug.Log(
                    $"SetWebGLPerformance: " +
                    $"targetFrameRate={Application.targetFrameRate}, " +
                    $"vSync={QualitySettings.vSyncCount}, " +
                    $"dpiCap={(setDpiCap.Value ? dpiCap.Value.ToString() : "off")}, " +
                    $"dynamic={(dynamicDpi.Value ? "on" : "off")}, " +
                    $"baseWidth={dynamicBaseWidth.Value}"
                );
            }
            
            if (success)
            {
                Fsm.Event(successEvent);
            }
            else
            {
                Fsm.Event(failureEvent);
            }
            Finish();
        }
    }
}
