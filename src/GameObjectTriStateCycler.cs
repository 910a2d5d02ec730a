/*
 * Shows one of two GameObjects or neither, and swaps an icon sprite to match the state. Every
 * public setter stores the new state in current and goes through ApplyState, which asks ShouldShow
 * whether each object belongs to that state and passes the answer to SetObjectVisible. Objects
 * without a CanvasGroup on themselves or their first child are simply activated or deactivated.
 * Objects with one fade their alpha in a coroutine kept per object, and any running fade is
 * stopped before a new one begins. Awake must build the arrays and cache the groups before its
 * first, instant and silent, ApplyState.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class GameObjectTriStateCycler : MonoBehaviour
{
    /// <summary>
    /// The order of these values matters: Cycle, CycleBack and SetState(int) do arithmetic on the
    /// values 0, 1 and 2, and ShouldShow maps ObjectA and ObjectB to array indexes 0 and 1.
    /// </summary>
    public enum CycleState
    {
        ObjectA,
        ObjectB,
        None
    }

    [Header("GameObjects (with their children)")]
    [Tooltip("Shown in the ObjectA state. Its children come along with it.")]
    [SerializeField] private GameObject objectA;
    [Tooltip("Shown in the ObjectB state. Its children come along with it.")]
    [SerializeField] private GameObject objectB;

    [Header("Starting State")]
    [SerializeField] private CycleState startState = CycleState.ObjectA;

    [Header("Icon Swap")]
    [SerializeField] private Image targetIcon;
    [SerializeField] private Sprite objectAIcon;
    [SerializeField] private Sprite objectBIcon;
    [SerializeField] private Sprite noneIcon;

    [Header("Fade (Canvas Group)")]
    [Tooltip("Seconds for the alpha fade when a CanvasGroup is found on the object or its first child (index 0). Set to 0 for an instant change.")]
    [SerializeField] private float fadeDuration = 0.25f;
    [Tooltip("Use unscaled time so fades still run while the game is paused (timeScale = 0).")]
    [SerializeField] private bool useUnscaledTime = true;
    [Tooltip("When fading OUT, also SetActive(false) after the fade completes. Turn this off to keep the object active at alpha 0 (pure CanvasGroup hide).")]
    [SerializeField] private bool deactivateAfterFadeOut = true;

    [Header("Console Messages")]
    [SerializeField] private string objectAMessage = "Showing Object A";
    [SerializeField] private string objectBMessage = "Showing Object B";
    [SerializeField] private string noneMessage = "Both objects hidden";

    private CycleState current;

    private GameObject[] objects;
    private CanvasGroup[] canvasGroups;
    /// <summary>
    /// Holds one slot per object for its running fade, so a later state change can stop that fade;
    /// a slot is null when no fade runs.
    /// </summary>
    private Coroutine[] fadeRoutines;

    private void Awake()
    {
        BuildArrays();
        CacheCanvasGroups();

        current = startState;
        // Instant means the starting state is in place on the first frame without a fade, and
        // announce false keeps startup from logging a message.
        ApplyState(current, announce: false, instant: true);
    }

    /// <summary>Advance to the next state in order (ObjectA -> ObjectB -> None -> ObjectA). Wire this to a Button's OnClick.</summary>
    public void Cycle()
    {
        // Adding one modulo three wraps None (2) back to ObjectA (0).
        current = (CycleState)(((int)current + 1) % 3);
        ApplyState(current);
    }

    /// <summary>Advance to the previous state in order (ObjectA -> None -> ObjectB -> ObjectA).</summary>
    public void CycleBack()
    {
        // Adding two modulo three steps back one without going negative: ObjectA (0) becomes
        // (0+2)%3 = 2, which is None.
        current = (CycleState)(((int)current + 2) % 3);
        ApplyState(current);
    }

    public void SetObjectA()
    {
        current = CycleState.ObjectA;
        ApplyState(current);
    }

    public void SetObjectB()
    {
        current = CycleState.ObjectB;
        ApplyState(current);
    }

    public void SetNone()
    {
        current = CycleState.None;
        ApplyState(current);
    }

    /// <summary>Set the state directly by passing the enum value from the Inspector or via UnityEvent.</summary>
    public void SetState(CycleState state)
    {
        current = state;
        ApplyState(current);
    }

    /// <summary>
    /// Set the state by index (0 = ObjectA, 1 = ObjectB, 2 = None).
    /// Useful for UnityEvents, keypad-style inputs, or anywhere you want to jump straight to a state.
    /// </summary>
    public void SetState(int stateIndex)
    {
        // Out-of-range indexes are clamped rather than rejected, so 5 becomes None and -1 becomes
        // ObjectA.
        stateIndex = Mathf.Clamp(stateIndex, 0, 2);
        current = (CycleState)stateIndex;
        ApplyState(current);
    }

    public CycleState GetCurrentState() => current;

    private void ApplyState(CycleState state, bool announce = true, bool instant = false)
    {
        for (int i = 0; i < objects.Length; i++)
        {
            bool show = ShouldShow(i, state);
            SetObjectVisible(i, show, instant);
        }

        switch (state)
        {
            case CycleState.ObjectA:
                SetIcon(objectAIcon);
                if (announce) ConsoleManager.Log(objectAMessage);
                break;
            case CycleState.ObjectB:
                SetIcon(objectBIcon);
                if (announce) ConsoleManager.Log(objectBMessage);
                break;
            case CycleState.None:
                SetIcon(noneIcon);
                if (announce) ConsoleManager.Log(noneMessage);
                break;
        }
    }

    private bool ShouldShow(int index, CycleState state)
    {
        switch (state)
        {
            case CycleState.ObjectA: return index == 0;
            case CycleState.ObjectB: return index == 1;
            default: return false;
        }
    }

    private void SetObjectVisible(int index, bool show, bool instant)
    {
        GameObject go = objects[index];
        if (go == null) return;

        CanvasGroup cg = (canvasGroups != null && index < canvasGroups.Length) ? canvasGroups[index] : null;

        // No CanvasGroup found - plain activate/deactivate.
        if (cg == null)
        {
            go.SetActive(show);
            return;
        }

        // Stopping the old fade keeps two coroutines from fighting over one alpha; the new fade
        // starts from whatever alpha the old one had reached.
        if (fadeRoutines != null && fadeRoutines[index] != null)
        {
            StopCoroutine(fadeRoutines[index]);
            fadeRoutines[index] = null;
        }

        // Unity cannot start coroutines on an inactive or disabled behaviour, so in that case the
        // change is applied at once.
        if (instant || fadeDuration <= 0f || !isActiveAndEnabled)
        {
            ApplyInstant(go, cg, show);
            return;
        }

        fadeRoutines[index] = StartCoroutine(FadeRoutine(index, go, cg, show));
    }

    private void ApplyInstant(GameObject go, CanvasGroup cg, bool show)
    {
        if (show)
        {
            go.SetActive(true);
            cg.alpha = 1f;
            cg.interactable = true;
            cg.blocksRaycasts = true;
        }
        else
        {
            cg.alpha = 0f;
            cg.interactable = false;
            cg.blocksRaycasts = false;
            // With deactivateAfterFadeOut off, the object stays active at alpha 0 but no longer
            // takes input or blocks raycasts.
            if (deactivateAfterFadeOut) go.SetActive(false);
        }
    }

    private IEnumerator FadeRoutine(int index, GameObject go, CanvasGroup cg, bool turnOn)
    {
        if (turnOn)
        {
            // Alpha is reset to 0 only for an inactive object, so a fade-in that interrupts a
            // fade-out carries on from the partial alpha instead of flashing.
            if (!go.activeSelf)
            {
                cg.alpha = 0f;
                go.SetActive(true);
            }
            cg.interactable = true;
            cg.blocksRaycasts = true;
        }
        else
        {
            // Lock out interaction immediately, so nothing that is fading out can be clicked mid-fade.
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }

        float start = cg.alpha;
        float end = turnOn ? 1f : 0f;

        float time = 0f;
        while (time < fadeDuration)
        {
            time += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            // The ratio can pass 1 on the last step, and Lerp clamps it: with 0.25 s and 0.1 s
            // frames, time reaches 0.3, giving 1.2, which is clamped to 1.
            cg.alpha = Mathf.Lerp(start, end, time / fadeDuration);
            yield return null;
        }

        cg.alpha = end;
        if (!turnOn && deactivateAfterFadeOut) go.SetActive(false);

        // Clearing the slot marks that no fade is running, so SetObjectVisible has nothing to
        // stop.
        if (fadeRoutines != null && index < fadeRoutines.Length)
            fadeRoutines[index] = null;
    }

    private void BuildArrays()
    {
        // This order makes index 0 objectA and index 1 objectB, as ShouldShow expects; an
        // unassigned entry stays null and SetObjectVisible skips it.
        objects = new[] { objectA, objectB };
        canvasGroups = new CanvasGroup[objects.Length];
        fadeRoutines = new Coroutine[objects.Length];
    }

    // Finds a CanvasGroup on the object itself, or on its first child (index 0), for faded transitions.
    private void CacheCanvasGroups()
    {
        for (int i = 0; i < objects.Length; i++)
            canvasGroups[i] = FindCanvasGroup(objects[i]);
    }

    private CanvasGroup FindCanvasGroup(GameObject go)
    {
        if (go == null) return null;

        CanvasGroup cg = go.GetComponent<CanvasGroup>();
        if (cg != null) return cg;

        if (go.transform.childCount > 0)
        {
            // Only the first child is searched, not deeper descendants or other siblings.
            cg = go.transform.GetChild(0).GetComponent<CanvasGroup>();
            if (cg != null) return cg;
        }

        return null;
    }

    private void SetIcon(Sprite sprite)
    {
        // A missing sprite leaves the previous icon in place rather than clearing it.
        if (targetIcon == null || sprite == null) return;
        targetIcon.sprite = sprite;
    }
}
