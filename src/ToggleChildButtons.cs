using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ToggleChildButtons : MonoBehaviour
{
    public enum ToggleMode
    {
        SetGameObjectActive,      // Hide/show entire child button GameObjects (fades if a CanvasGroup is found)
        SetButtonInteractable     // Keep GameObjects active, disable Button interactability
    }

    [Header("Toggle Settings")]
    public ToggleMode toggleMode = ToggleMode.SetGameObjectActive;
    public bool startOn = true;

    [Header("Optional")]
    public bool includeInactiveChildren = true;

    [Header("Fade (Canvas Group)")]
    [Tooltip("Only used in SetGameObjectActive mode. When a CanvasGroup is found on a child " +
             "button or its first child (index 0), its alpha is faded instead of snapping " +
             "active/inactive. Set to 0 for an instant change.")]
    public float fadeDuration = 0.25f;
    [Tooltip("Use unscaled time so fades still run while the game is paused (timeScale = 0).")]
    public bool useUnscaledTime = true;
    [Tooltip("When fading OUT, also SetActive(false) after the fade completes. Turn off to " +
             "keep the object active at alpha 0 (pure CanvasGroup hide).")]
    public bool deactivateAfterFadeOut = true;

    [Header("PC Only Exclusions")]
    public GameObject[] pcOnlyObjectsToKeepOff;

    [Header("Console Messages")]
    public bool sendConsoleMessages;
    public string toggledOnMessage = "Settings On";
    public string toggledOffMessage = "Settings Off";

    private bool isOn;
    private Button mainButton;
    private HashSet<GameObject> pcOnlyExcludedObjects;
    private Dictionary<GameObject, Coroutine> fadeRoutines;

    void Awake()
    {
        isOn = startOn;
        fadeRoutines = new Dictionary<GameObject, Coroutine>();

        BuildPCOnlyExclusionSet();
        ForcePCOnlyObjectsOff();

        mainButton = GetComponent<Button>();

        if (mainButton != null)
        {
            mainButton.onClick.AddListener(Toggle);
        }
        else
        {
            Debug.LogWarning("ToggleChildButtons requires a Button component on the same GameObject.");
        }

        ApplyState(instant: true);
    }

    void OnDestroy()
    {
        if (mainButton != null)
        {
            mainButton.onClick.RemoveListener(Toggle);
        }
    }

    public void Toggle()
    {
        isOn = !isOn;
        ApplyState();
        SendConsoleMessage();
    }

    public void SetOn()
    {
        isOn = true;
        ApplyState();
        SendConsoleMessage();
    }

    public void SetOff()
    {
        isOn = false;
        ApplyState();
        SendConsoleMessage();
    }

    private void ApplyState(bool instant = false)
    {
        // Buttons hidden by SetGameObjectActive are inactive, so that mode always looks at
        // inactive children too, or they could never be shown again.
        Button[] buttons = GetComponentsInChildren<Button>(includeInactiveChildren || toggleMode == ToggleMode.SetGameObjectActive);

        foreach (Button b in buttons)
        {
            if (b.gameObject == gameObject)
                continue;

            if (IsPCOnlyExcludedObject(b.gameObject))
            {
                StopFade(b.gameObject);
                b.gameObject.SetActive(false);
                continue;
            }

            switch (toggleMode)
            {
                case ToggleMode.SetGameObjectActive:
                    ApplyActiveState(b.gameObject, isOn, instant);
                    break;

                case ToggleMode.SetButtonInteractable:
                    b.interactable = isOn;
                    break;
            }
        }

        ForcePCOnlyObjectsOff();
    }

    // ------------------------------------------------------------
    //  Active / fade handling (SetGameObjectActive mode)
    // ------------------------------------------------------------

    private void ApplyActiveState(GameObject go, bool state, bool instant)
    {
        CanvasGroup cg = FindCanvasGroup(go);

        if (cg == null)
        {
            // No CanvasGroup - fall back to the old instant behavior.
            StopFade(go);
            go.SetActive(state);
            return;
        }

        StopFade(go);

        if (instant || fadeDuration <= 0f || !isActiveAndEnabled)
        {
            ApplyInstant(go, cg, state);
            return;
        }

        fadeRoutines[go] = StartCoroutine(FadeRoutine(go, cg, state));
    }

    private void ApplyInstant(GameObject go, CanvasGroup cg, bool state)
    {
        if (state)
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

            if (deactivateAfterFadeOut)
                go.SetActive(false);
        }
    }

    private IEnumerator FadeRoutine(GameObject go, CanvasGroup cg, bool turnOn)
    {
        if (turnOn)
        {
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
            // No input while fading out
            cg.interactable = false;
            cg.blocksRaycasts = false;
        }

        float start = cg.alpha;
        float end = turnOn ? 1f : 0f;
        float time = 0f;

        while (time < fadeDuration)
        {
            time += useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            cg.alpha = Mathf.Lerp(start, end, time / fadeDuration);
            yield return null;
        }

        cg.alpha = end;

        if (!turnOn && deactivateAfterFadeOut)
            go.SetActive(false);

        if (fadeRoutines != null)
            fadeRoutines.Remove(go);
    }

    private void StopFade(GameObject go)
    {
        if (fadeRoutines == null)
            return;

        if (fadeRoutines.TryGetValue(go, out Coroutine routine) && routine != null)
            StopCoroutine(routine);

        fadeRoutines.Remove(go);
    }

    // NOTE:
    // Checks the child button itself first, then its first child (index 0).
    private CanvasGroup FindCanvasGroup(GameObject go)
    {
        if (go == null)
            return null;

        CanvasGroup cg = go.GetComponent<CanvasGroup>();
        if (cg != null)
            return cg;

        if (go.transform.childCount > 0)
        {
            cg = go.transform.GetChild(0).GetComponent<CanvasGroup>();
            if (cg != null)
                return cg;
        }

        return null;
    }

    private void SendConsoleMessage()
    {
        if (!sendConsoleMessages)
            return;

        if (isOn)
            ConsoleManager.Log(toggledOnMessage);
        else
            ConsoleManager.Log(toggledOffMessage);
    }

    private void BuildPCOnlyExclusionSet()
    {
        pcOnlyExcludedObjects = new HashSet<GameObject>();

        if (pcOnlyObjectsToKeepOff == null)
            return;

        foreach (GameObject obj in pcOnlyObjectsToKeepOff)
        {
            if (obj != null)
                pcOnlyExcludedObjects.Add(obj);
        }
    }

    private void ForcePCOnlyObjectsOff()
    {
        if (!IsPCPlatform())
            return;

        if (pcOnlyObjectsToKeepOff == null)
            return;

        foreach (GameObject obj in pcOnlyObjectsToKeepOff)
        {
            if (obj != null)
                obj.SetActive(false);
        }
    }

    private bool IsPCOnlyExcludedObject(GameObject obj)
    {
        if (!IsPCPlatform())
            return false;

        if (obj == null || pcOnlyExcludedObjects == null)
            return false;

        foreach (GameObject excluded in pcOnlyExcludedObjects)
        {
            if (excluded == null)
                continue;

            if (obj == excluded)
                return true;

            if (obj.transform.IsChildOf(excluded.transform))
                return true;
        }

        return false;
    }

    private bool IsPCPlatform()
    {
#if UNITY_STANDALONE || UNITY_EDITOR
        return true;
#else
        return false;
#endif
    }
}
