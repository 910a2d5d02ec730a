/*
 * Configures the shared ScreenshotUtility, creating a GameObject carrying one if
 * ScreenshotUtility.Instance is null, and asks it to take a screenshot in the chosen format,
 * quality and scale. The action does not finish in OnEnter; it subscribes to the static
 * OnScreenshotTaken event and, when that is raised, sends finishedEvent and finishes. OnExit
 * removes the subscription in case the state is left before the capture reports back.
 */
using UnityEngine;
using HutongGames.PlayMaker;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Utility")]
    public class TakeScreenshotAction : FsmStateAction
    {
        public enum ScreenshotFormat
        {
            PNG,
            JPG
        }

        public FsmString filenameOverride;

        public ScreenshotFormat imageFormat;

        [HasFloatSlider(1, 100)]
        public FsmInt jpgQuality;

        [HasFloatSlider(1, 4)]
        public FsmInt superSize;

        public FsmEvent finishedEvent;

        public override void Reset()
        {
            filenameOverride = new FsmString
            {
                UseVariable = false,
                Value = ""
            };

            imageFormat = ScreenshotFormat.PNG;

            jpgQuality = new FsmInt
            {
                UseVariable = false,
                Value = 90
            };

            superSize = new FsmInt
            {
                UseVariable = false,
                Value = 1
            };

            finishedEvent = null;
        }

        public override void OnEnter()
        {
            ScreenshotUtility utility = ScreenshotUtility.Instance;

            if (utility == null)
            {
                GameObject go = new GameObject("ScreenshotUtility");
                utility = go.AddComponent<ScreenshotUtility>();
            }

            utility.format = (imageFormat == ScreenshotFormat.JPG)
                ? ScreenshotUtility.ImageFormat.JPG
                : ScreenshotUtility.ImageFormat.PNG;

            utility.jpgQuality = jpgQuality.Value;
            // The slider limits only the inspector; clamping also catches values coming from FSM
            // variables, so 6 becomes 4 and 0 becomes 1.
            utility.superSize = UnityEngine.Mathf.Clamp(
                superSize.Value,
                1,
                4
            );

            // Subscribing before TakeScreenshot means a capture that reports back immediately is
            // still caught.
            ScreenshotUtility.OnScreenshotTaken += HandleScreenshotTaken;

            // An empty or unset override calls the parameterless overload, leaving the file name
            // to ScreenshotUtility.
            if (!string.IsNullOrEmpty(filenameOverride.Value))
            {
                utility.TakeScreenshot(filenameOverride.Value);
            }
            else
            {
                utility.TakeScreenshot();
            }
        }

        private void HandleScreenshotTaken()
        {
            // The event is static, so unsubscribing first keeps any later screenshot from
            // re-triggering this action.
            ScreenshotUtility.OnScreenshotTaken -= HandleScreenshotTaken;

            Fsm.Event(finishedEvent);
            Finish();
        }

        public override void OnExit()
        {
            ScreenshotUtility.OnScreenshotTaken -= HandleScreenshotTaken;
        }
    }
}
