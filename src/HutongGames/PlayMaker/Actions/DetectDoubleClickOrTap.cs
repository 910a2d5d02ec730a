/*
 * Detects two quick presses close together on screen, from the primary touch or the left mouse
 * button, and reports them as one double click or tap. OnEnter and OnUpdate clear the stored
 * result and call CheckInput, which reads the new Input System first and falls back to the legacy
 * UnityEngine.Input API only when no press was seen there. Each press goes to CheckMouseClick or
 * CheckTouchTap, which compare it with the last remembered press of the same kind and either
 * trigger detection or remember the new press. TriggerDetected stores the result, sends the event
 * and may finish the action.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using UnityEngine.InputSystem;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Input")]
    public class DetectDoubleClickOrTap : FsmStateAction
    {
        public FsmBool detectMouse;
        public FsmBool detectTouch;

        /// <summary>
        /// Largest gap in seconds, on the clock chosen by useUnscaledTime, allowed between the
        /// first and second press.
        /// </summary>
        public FsmFloat maxTimeBetweenClicks;
        /// <summary>
        /// Largest distance, in the same screen coordinates as the input positions, allowed between
        /// the two presses.
        /// </summary>
        public FsmFloat maxScreenDistance;
        public FsmBool useUnscaledTime;

        public FsmEvent doubleClickOrTapEvent;

        public FsmBool storeDetected;
        public FsmVector2 storeScreenPosition;

        public FsmBool finishOnDetection;

        /// <summary>
        /// Time of the remembered first press for each input kind; -999 makes the gap about 1000
        /// seconds or more, far above the 0.3 default, so the next press starts a new pair.
        /// </summary>
        private float lastMouseClickTime;
        private float lastTouchTapTime;

        /// <summary>
        /// Mouse and touch keep separate histories, so a click and a tap never pair up as a double
        /// press.
        /// </summary>
        private Vector2 lastMouseClickPosition;
        private Vector2 lastTouchTapPosition;

        public override void Reset()
        {
            detectMouse = true;
            detectTouch = true;

            maxTimeBetweenClicks = 0.3f;
            maxScreenDistance = 80f;
            useUnscaledTime = true;

            doubleClickOrTapEvent = null;

            storeDetected = null;
            storeScreenPosition = null;

            finishOnDetection = false;

            // Starts with no first press remembered, the same state as right after a detection.
            lastMouseClickTime = -999f;
            lastTouchTapTime = -999f;

            lastMouseClickPosition = Vector2.zero;
            lastTouchTapPosition = Vector2.zero;
        }

        public override void OnEnter()
        {
            // Clearing here keeps storeDetected true only for the frame in which a double press is
            // found.
            SetDetected(false, Vector2.zero);
            CheckInput();
        }

        public override void OnUpdate()
        {
            SetDetected(false, Vector2.zero);
            CheckInput();
        }

        void CheckInput()
        {
            // When the new Input System reports a press, the legacy check is skipped so one press
            // is not counted twice in the same frame.
            if (CheckNewInputSystem())
            {
                return;
            }

            CheckOldInputSystem();
        }

        bool CheckNewInputSystem()
        {
            // Touch is checked before the mouse, and returning after a tap means a mouse click in
            // the same frame is ignored.
            if (detectTouch.Value && Touchscreen.current != null)
            {
                var touch = Touchscreen.current.primaryTouch;

                if (touch.press.wasPressedThisFrame)
                {
                    Vector2 screenPosition = touch.position.ReadValue();

                    CheckTouchTap(screenPosition);
                    return true;
                }
            }

            if (detectMouse.Value && Mouse.current != null)
            {
                if (Mouse.current.leftButton.wasPressedThisFrame)
                {
                    Vector2 screenPosition = Mouse.current.position.ReadValue();

                    CheckMouseClick(screenPosition);
                    return true;
                }
            }

            return false;
        }

        void CheckOldInputSystem()
        {
            // On the legacy path only the first touch counts, and only in its Began phase, so a
            // held finger is not read as repeated taps.
            if (detectTouch.Value)
            {
                if (UnityEngine.Input.touchCount > 0)
                {
                    Touch touch = UnityEngine.Input.GetTouch(0);

                    if (touch.phase == UnityEngine.TouchPhase.Began)
                    {
                        CheckTouchTap(touch.position);
                        return;
                    }
                }
            }

            if (detectMouse.Value)
            {
                if (UnityEngine.Input.GetMouseButtonDown(0))
                {
                    Vector2 screenPosition = UnityEngine.Input.mousePosition;

                    CheckMouseClick(screenPosition);
                }
            }
        }

        void CheckMouseClick(Vector2 position)
        {
            float currentTime = GetCurrentTime();

            // Example with the defaults 0.3 s and 80: a click at 1.00 s at (100,100) is
            // remembered; a click at 1.20 s at (130,140) is 0.2 s and 50 units away, so it
            // triggers detection.
            bool firstInputStillValid = currentTime - lastMouseClickTime <= maxTimeBetweenClicks.Value;
            bool closeEnough = Vector2.Distance(position, lastMouseClickPosition) <= maxScreenDistance.Value;

            if (firstInputStillValid && closeEnough)
            {
                TriggerDetected(position);
                // Clearing the time makes a third press start a new pair instead of pairing with
                // the second one.
                lastMouseClickTime = -999f;
            }
            else
            {
                lastMouseClickTime = currentTime;
                lastMouseClickPosition = position;
            }
        }

        void CheckTouchTap(Vector2 position)
        {
            float currentTime = GetCurrentTime();

            bool firstTapStillValid = currentTime - lastTouchTapTime <= maxTimeBetweenClicks.Value;
            bool closeEnough = Vector2.Distance(position, lastTouchTapPosition) <= maxScreenDistance.Value;

            if (firstTapStillValid && closeEnough)
            {
                TriggerDetected(position);
                lastTouchTapTime = -999f;
            }
            else
            {
                // A press that is too late or too far becomes the new first press rather than
                // being dropped.
                lastTouchTapTime = currentTime;
                lastTouchTapPosition = position;
            }
        }

        void TriggerDetected(Vector2 position)
        {
            SetDetected(true, position);
            Fsm.Event(doubleClickOrTapEvent);

            if (finishOnDetection.Value)
            {
                Finish();
            }
        }

        void SetDetected(bool detected, Vector2 position)
        {
            // These outputs are null after Reset, so each is written only when a variable has been
            // assigned.
            if (storeDetected != null)
            {
                storeDetected.Value = detected;
            }

            if (storeScreenPosition != null)
            {
                storeScreenPosition.Value = position;
            }
        }

        float GetCurrentTime()
        {
            // Unscaled time keeps the timing window working while Time.timeScale is zero or
            // changed.
            return useUnscaledTime.Value ? Time.unscaledTime : Time.time;
        }
    }
}
