/*
 * Toggles a captions GameObject when either of two bound input actions performs, or when
 * ToggleCaptions is called directly, then briefly shows a notification of the new state. A button
 * press raises onButtonPressed first, and the toggle itself then raises onCaptionsToggled with the
 * new active state. Only one notification coroutine runs at a time: a new toggle stops the old one
 * and restarts from the current alpha, so rapid presses extend the message instead of stacking.
 * Display time and fades use unscaled time, so they keep running when timeScale is zero.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class XRCaptionsToggle : MonoBehaviour
{
    [Header("Input (XR Actions)")]
    [Tooltip("Primary button action from your XR actions set (e.g. A / X). Bind with a Press interaction.")]
    [SerializeField] private InputActionReference primaryButtonAction;

    [Tooltip("Secondary button action from your XR actions set (e.g. B / Y). Optional. Bind with a Press interaction.")]
    [SerializeField] private InputActionReference secondaryButtonAction;

    [Header("Captions")]
    [Tooltip("The GameObject that gets toggled on/off (your captions).")]
    [SerializeField] private GameObject captionsObject;

    [Header("Notification")]
    [Tooltip("GameObject shown briefly to announce the caption state change. Left inactive when idle.")]
    [SerializeField] private GameObject notificationObject;

    [Tooltip("TMP text used for the notification message. If empty, it is auto-found on/under the notification object.")]
    [SerializeField] private TMP_Text notificationText;

    [Tooltip("How long the notification stays fully visible, in seconds (excludes fade time).")]
    [SerializeField] private float notificationDuration = 1.5f;

    [Header("Messages")]
    [SerializeField] private string captionsOnMessage = "Captions On.";
    [SerializeField] private string captionsOffMessage = "Captions Off.";

    [Header("Optional Fade")]
    [Tooltip("If a CanvasGroup is present on the notification object, fade it in/out instead of a hard cut.")]
    [SerializeField] private bool fadeNotification = true;
    [SerializeField] private float fadeDuration = 0.2f;

    [Header("Events")]
    [Tooltip("Invoked ONLY when the primary/secondary input button is physically pressed (not when " +
             "ToggleCaptions is called from code/UI). Fires before the captions state changes.")]
    [SerializeField] private UnityEvent onButtonPressed;

    [Tooltip("Invoked after a real button press with the NEW captions state (true = on, false = off). " +
             "Handy for wiring separate on/off responses in the inspector.")]
    [SerializeField] private UnityEvent<bool> onCaptionsToggled;

    [Header("Debug")]
    [SerializeField] private bool verboseLogging = false;

    /// <summary>
    /// Handle of the running notification coroutine, null when idle, used to stop it before a
    /// restart.
    /// </summary>
    private Coroutine _notificationRoutine;
    /// <summary>
    /// Taken from the notification object itself, not its children. When null, the notification
    /// shows and hides with no fade.
    /// </summary>
    private CanvasGroup _canvasGroup;

    private void Awake()
    {
        if (notificationText == null && notificationObject != null)
            notificationText = notificationObject.GetComponentInChildren<TMP_Text>(true);

        if (notificationObject != null)
            _canvasGroup = notificationObject.GetComponent<CanvasGroup>();

        // Hidden at startup so it is only visible while a notification coroutine runs.
        if (notificationObject != null)
            notificationObject.SetActive(false);
    }

    private void OnEnable()
    {
        Subscribe(primaryButtonAction, true);
        // When both references resolve to the same action, it is subscribed only once. Otherwise a
        // single press would toggle twice and cancel itself out.
        if (!SameAction(primaryButtonAction, secondaryButtonAction))
            Subscribe(secondaryButtonAction, true);
    }

    private void OnDisable()
    {
        Subscribe(primaryButtonAction, false);
        if (!SameAction(primaryButtonAction, secondaryButtonAction))
            Subscribe(secondaryButtonAction, false);
    }

    private void Subscribe(InputActionReference reference, bool subscribe)
    {
        if (reference == null || reference.action == null) return;

        if (subscribe)
        {
            reference.action.performed += OnButtonPressed;
            // Ensures the action itself is live even if nothing else enables its action map.
            reference.action.Enable();
        }
        else
        {
            // Unsubscribing only removes the handler and leaves the action enabled.
            reference.action.performed -= OnButtonPressed;
        }
    }

    private static bool SameAction(InputActionReference a, InputActionReference b)
    {
        return a != null && b != null && a.action != null && a.action == b.action;
    }

    private void OnButtonPressed(InputAction.CallbackContext ctx)
    {
        if (verboseLogging)
            Debug.Log($"[XRCaptionsToggle] Button pressed via '{ctx.action?.name}'.", this);

        // Raised before the toggle, so listeners still see the old captions state.
        onButtonPressed?.Invoke();
        ToggleCaptions();
    }

    /// <summary>
    /// Toggles captions and shows the notification. Safe to call from a UI button too; only
    /// onButtonPressed is reserved for the input actions.
    /// </summary>
    public void ToggleCaptions()
    {
        // With no captions object, nothing toggles and neither the event nor the notification
        // fires.
        if (captionsObject == null)
        {
            if (verboseLogging)
                Debug.LogWarning("[XRCaptionsToggle] No captions object assigned.", this);
            return;
        }

        // The new state inverts activeSelf, so it follows the object's own flag even when a parent
        // is inactive.
        bool newState = !captionsObject.activeSelf;
        captionsObject.SetActive(newState);

        string message = newState ? captionsOnMessage : captionsOffMessage;

        if (verboseLogging)
            Debug.Log($"[XRCaptionsToggle] Captions {(newState ? "ON" : "OFF")}.", this);

        onCaptionsToggled?.Invoke(newState);
        ShowNotification(message);
    }

    private void ShowNotification(string message)
    {
        if (notificationObject == null) return;

        if (notificationText != null)
            notificationText.text = message;
        else if (verboseLogging)
            Debug.LogWarning("[XRCaptionsToggle] No TMP_Text found for the notification.", this);

        if (_notificationRoutine != null)
            StopCoroutine(_notificationRoutine);

        _notificationRoutine = StartCoroutine(NotificationRoutine());
    }

    private IEnumerator NotificationRoutine()
    {
        notificationObject.SetActive(true);

        if (fadeNotification && _canvasGroup != null)
        {
            // The fade starts from the current alpha, so a restart during a fade-out turns back up
            // from where it was instead of jumping.
            yield return Fade(_canvasGroup.alpha, 1f, fadeDuration);
        }
        else if (_canvasGroup != null)
        {
            // Without fading, alpha is forced to 1 in case an interrupted fade left it partly
            // transparent.
            _canvasGroup.alpha = 1f;
        }

        // Use unscaled time so the notification still times out even if something else in
        // the scene pauses the game (timeScale = 0) while it's on screen.
        yield return new WaitForSecondsRealtime(notificationDuration);

        if (fadeNotification && _canvasGroup != null)
            yield return Fade(_canvasGroup.alpha, 0f, fadeDuration);

        notificationObject.SetActive(false);
        _notificationRoutine = null;
    }

    private IEnumerator Fade(float from, float to, float duration)
    {
        if (_canvasGroup == null) yield break;

        // A zero or negative duration sets the target alpha at once, which also keeps the division
        // below from using zero.
        if (duration <= 0f)
        {
            _canvasGroup.alpha = to;
            yield break;
        }

        float t = 0f;
        while (t < duration)
        {
            // Unscaled time keeps the fade moving at timeScale 0. On the last frame t can pass
            // duration, for example 0.21 / 0.2 = 1.05, but Mathf.Lerp clamps to the target, and
            // alpha is set to it exactly after the loop.
            t += Time.unscaledDeltaTime;
            _canvasGroup.alpha = Mathf.Lerp(from, to, t / duration);
            yield return null;
        }

        _canvasGroup.alpha = to;
    }
}
