/*
 * Shows one message at a time on a TextMeshPro text: it fades the message in, holds it, then fades
 * it out, all on unscaled time, and other code reaches it through a static instance. The static
 * Log calls go to the single instance registered in Awake. Each ShowMessage or Clear stops any
 * running coroutine and starts a new one, so a newer message cuts an older one short after first
 * fading down from whatever alpha is on screen. Alpha is read from the CanvasGroup when one is
 * assigned, otherwise from the text, and is written to both.
 */
using System.Collections;
using TMPro;
using UnityEngine;

[DisallowMultipleComponent]
public class ConsoleManager : MonoBehaviour
{
    public static ConsoleManager Instance { get; private set; }

    [Header("References")]
    [Tooltip("The TextMeshPro UGUI element that displays messages.")]
    [SerializeField] private TMP_Text consoleText;

    [Tooltip("Optional. If assigned, this CanvasGroup's alpha is faded alongside the text. " +
             "Useful when the console has a background panel that should fade with it.")]
    [SerializeField] private CanvasGroup canvasGroup;

    [Header("Timing (seconds, unscaled)")]
    [Tooltip("Default time a message stays fully visible before fading out. Can be overridden per-call.")]
    [SerializeField, Min(0f)] private float defaultDisplayDuration = 3f;
    [SerializeField, Min(0f)] private float fadeInDuration = 0.2f;
    [SerializeField, Min(0f)] private float fadeOutDuration = 0.4f;

    private Coroutine activeRoutine;

    private void Awake()
    {
        // Only the first instance to wake keeps the static slot; a later one destroys just this
        // component, not its GameObject.
        if (Instance != null && Instance != this)
        {
            Debug.LogWarning($"[ConsoleManager] Duplicate instance found on '{name}'. Destroying it.", this);
            Destroy(this);
            return;
        }
        Instance = this;

        if (consoleText != null) consoleText.text = string.Empty;
        // Starting fully transparent lets the first message's routine skip its fade-out step.
        SetAlpha(0f);
    }

    private void OnDestroy()
    {
        // The slot is cleared only by the registered instance, so a destroyed duplicate cannot
        // null out the live one.
        if (Instance == this) Instance = null;
    }

    // ---------- Public API ----------

    public static void Log(string message)
    {
        if (Instance != null) Instance.ShowMessage(message);
        else Debug.LogWarning($"[ConsoleManager] No active instance. Message dropped: {message}");
    }

    public static void Log(string message, float duration)
    {
        if (Instance != null) Instance.ShowMessage(message, duration);
        else Debug.LogWarning($"[ConsoleManager] No active instance. Message dropped: {message}");
    }

    public void ShowMessage(string message) => ShowMessage(message, defaultDisplayDuration);

    public void ShowMessage(string message, float duration)
    {
        if (consoleText == null)
        {
            Debug.LogError("[ConsoleManager] Console Text is not assigned.", this);
            return;
        }

        // The new routine starts from the alpha left mid-fade. For example, at 0.5 it fades from
        // 0.5 to 0 over the whole fadeOutDuration before showing the new text.
        if (activeRoutine != null) StopCoroutine(activeRoutine);
        activeRoutine = StartCoroutine(MessageRoutine(message, duration));
    }

    public void Clear()
    {
        if (activeRoutine != null) StopCoroutine(activeRoutine);
        activeRoutine = StartCoroutine(ClearRoutine());
    }

    // ---------- Coroutines ----------

    private IEnumerator MessageRoutine(string message, float duration)
    {
        // Fade out whatever was already on screen (quickly), rather than instantly snapping.
        if (GetAlpha() > 0.001f)
        {
            yield return Fade(GetAlpha(), 0f, fadeOutDuration);
        }

        consoleText.text = message;

        yield return Fade(0f, 1f, fadeInDuration);

        // A duration of zero or less skips the hold, so the text starts fading out as soon as it
        // is fully faded in.
        if (duration > 0f)
            yield return new WaitForSecondsRealtime(duration);

        yield return Fade(1f, 0f, fadeOutDuration);

        consoleText.text = string.Empty;
        activeRoutine = null;
    }

    private IEnumerator ClearRoutine()
    {
        if (GetAlpha() > 0.001f)
        {
            yield return Fade(GetAlpha(), 0f, fadeOutDuration);
        }

        consoleText.text = string.Empty;
        activeRoutine = null;
    }

    // ---------- Fading helpers ----------

    private IEnumerator Fade(float from, float to, float dur)
    {
        if (dur <= 0f)
        {
            SetAlpha(to);
            yield break;
        }

        float t = 0f;
        while (t < dur)
        {
            // On the last frame t / dur can pass 1 (with dur 0.2, frame totals of 0.15 then 0.3
            // give 1.5). Mathf.Lerp and SetAlpha both clamp, and the SetAlpha(to) after the loop
            // lands on the exact end value.
            t += Time.unscaledDeltaTime;
            SetAlpha(Mathf.Lerp(from, to, t / dur));
            yield return null;
        }

        SetAlpha(to);
    }

    private float GetAlpha()
    {
        // Either source works because SetAlpha keeps both equal. With neither assigned this
        // returns 0, which makes both routines skip their fade-out.
        if (canvasGroup != null) return canvasGroup.alpha;
        if (consoleText != null) return consoleText.alpha;
        return 0f;
    }

    private void SetAlpha(float a)
    {
        a = Mathf.Clamp01(a);

        if (canvasGroup != null) canvasGroup.alpha = a;
        if (consoleText != null) consoleText.alpha = a;
    }
}
