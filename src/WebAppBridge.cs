/*
 * Keeps one persistent bridge object whose public methods take string flags such as "true" or
 * "installed". These flags show or hide install-related buttons and pause or resume the game.
 * Install and fullscreen requests only log here. Pausing saves the current time scale and resuming
 * restores it. One flag guards both, so repeated pause or resume calls have no extra effect, and
 * the P key flips the same pair.
 */
using UnityEngine;

public class WebAppBridge : MonoBehaviour
{
    /// <summary>
    /// Holds the first instance. Any later copy destroys its own GameObject in Awake, so only one
    /// bridge survives scene loads.
    /// </summary>
    private static WebAppBridge instance;

    [Header("Optional UI References")]
    [SerializeField] private GameObject browserButtons;
    [SerializeField] private GameObject installWebAppButton;

    private bool wasPausedByPage;
    private float previousTimeScale = 1f;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public void RequestInstall()
    {
        Debug.Log("[WebAppBridge] RequestInstall is only available in WebGL builds.");
    }

    public void EnterFullscreen()
    {
        Debug.Log("[WebAppBridge] EnterFullscreen is only available in WebGL builds.");
    }

    public void ExitFullscreen()
    {
        Debug.Log("[WebAppBridge] ExitFullscreen is only available in WebGL builds.");
    }

    public void ToggleFullscreen()
    {
        Debug.Log("[WebAppBridge] ToggleFullscreen is only available in WebGL builds.");
        ConsoleManager.Log("Toggle full screen");
    }

    public void SetInstalledStatus(string status)
    {
        Debug.Log("[WebAppBridge] App install status: " + status);

        // Only the exact string "installed" counts as installed. Any other value, including null,
        // makes the buttons visible.
        bool installed = status == "installed";

        // The serialized reference wins. GameObject.Find is only a fallback and finds active
        // objects only, so what it finds is kept for when this method has hidden it.
        GameObject target = browserButtons;

        if (target == null)
        {
            target = browserButtons = GameObject.Find("BrowserButtons");
        }

        if (target != null)
        {
            target.SetActive(!installed);
        }
        else
        {
            Debug.LogWarning("[WebAppBridge] BrowserButtons object was not found.");
        }
    }

    public void SetInstallAvailable(string isAvailable)
    {
        // Only the exact lowercase "true" shows the button. Values like "True", "1" or null hide
        // it.
        bool available = isAvailable == "true";

        Debug.Log("[WebAppBridge] Install available: " + available);

        GameObject target = installWebAppButton;

        if (target == null)
        {
            target = installWebAppButton = GameObject.Find("InstallWebApp");
        }

        if (target != null)
        {
            target.SetActive(available);
        }
        else
        {
            Debug.LogWarning("[WebAppBridge] InstallWebApp object was not found.");
        }
    }

    public void PauseFromPage()
    {
        if (wasPausedByPage)
            return;

        // Saved so resume restores whatever scale was in effect, for example 0.5 for slow motion,
        // rather than forcing 1.
        previousTimeScale = Time.timeScale;

        Time.timeScale = 0f;
        AudioListener.pause = true;

        wasPausedByPage = true;

        Debug.Log("[WebAppBridge] Paused from page.");
    }

    public void ResumeFromPage()
    {
        if (!wasPausedByPage)
            return;

        Time.timeScale = previousTimeScale;
        AudioListener.pause = false;

        wasPausedByPage = false;

        Debug.Log("[WebAppBridge] Resumed from page.");
    }

    public void SetPageOrientationPaused(string value)
    {
        // Any value other than exactly "true" resumes, which does nothing unless a pause is
        // currently recorded.
        if (value == "true")
        {
            PauseFromPage();
        }
        else
        {
            ResumeFromPage();
        }
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.P))
        {
            if (wasPausedByPage)
                ResumeFromPage();
            else
                PauseFromPage();
        }
    }
}
