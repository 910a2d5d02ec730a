/*
 * Keeps a single on/off flag and mirrors it onto the active state of a list of GameObjects and
 * onto the sprite of an Image. Every public setter writes the flag and then calls ApplyState,
 * which logs the configured message through ConsoleManager. Awake applies the starting state
 * without logging. The setters do not check for an unchanged state, so calling SetOn while already
 * on reapplies the state and logs again.
 */
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class GameObjectToggleCycler : MonoBehaviour
{
    [Header("GameObjects To Toggle")]
    [SerializeField] private GameObject[] objectsToToggle;

    [Header("Starting State")]
    [SerializeField] private bool startOn = true;

    [Header("Icon Swap")]
    [SerializeField] private Image targetIcon;
    [SerializeField] private Sprite onIcon;
    [SerializeField] private Sprite offIcon;

    [Header("Console Messages")]
    [SerializeField] private string onMessage = "Objects set to ON";
    [SerializeField] private string offMessage = "Objects set to OFF";

    private bool isOn;

    private void Awake()
    {
        isOn = startOn;
        // Passing announce as false keeps the initial state out of the log.
        ApplyState(isOn, false);
    }

    public void ToggleObjects()
    {
        isOn = !isOn;
        ApplyState(isOn, true);
    }

    public void SetOn()
    {
        isOn = true;
        ApplyState(isOn, true);
    }

    public void SetOff()
    {
        isOn = false;
        ApplyState(isOn, true);
    }

    public void SetState(bool state)
    {
        isOn = state;
        ApplyState(isOn, true);
    }

    /// <summary>
    /// This returns the stored flag. It does not read the objects' actual active state, which other
    /// code could change.
    /// </summary>
    public bool GetCurrentState()
    {
        return isOn;
    }

    private void ApplyState(bool state, bool announce = true)
    {
        SetObjectsActive(state);

        if (state)
        {
            SetIcon(onIcon);

            if (announce)
            {
                ConsoleManager.Log(onMessage);
            }
        }
        else
        {
            SetIcon(offIcon);

            if (announce)
            {
                ConsoleManager.Log(offMessage);
            }
        }
    }

    /// <summary>
    /// A null array is treated as an empty list, and destroyed or unassigned entries are skipped,
    /// so one bad slot does not stop the rest from toggling.
    /// </summary>
    private void SetObjectsActive(bool state)
    {
        if (objectsToToggle == null)
        {
            return;
        }

        for (int i = 0; i < objectsToToggle.Length; i++)
        {
            if (objectsToToggle[i] == null)
            {
                continue;
            }

            objectsToToggle[i].SetActive(state);
        }
    }

    /// <summary>
    /// When the Image or the sprite for this state is missing, the current sprite stays as it is.
    /// </summary>
    private void SetIcon(Sprite sprite)
    {
        if (targetIcon == null || sprite == null)
        {
            return;
        }

        targetIcon.sprite = sprite;
    }
}
