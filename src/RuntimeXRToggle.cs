/*
 * Starts and stops the XR loader and its subsystems at runtime through XR Management's manager.
 * Start launches the start coroutine when useXR is set, and ToggleXR records the choice before
 * starting or stopping XR.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.Management;

public class RuntimeXRToggle : MonoBehaviour
{
    public bool useXR = true;

    private void Start()
    {
        if (useXR)
            StartCoroutine(StartXR());
    }

    public IEnumerator StartXR()
    {
        var manager = XRGeneralSettings.Instance.Manager;

        // Initialization is skipped when a loader is already active. InitializeLoader is yielded
        // so the coroutine waits for it, and a loader that is still null afterwards means
        // initialization failed.
        if (manager.activeLoader == null)
        {
            yield return manager.InitializeLoader();

            if (manager.activeLoader == null)
            {
                Debug.LogError("XR failed to initialize.");
                yield break;
            }
        }

        manager.StartSubsystems();
        Debug.Log("XR started.");
    }

    public void StopXR()
    {
        var manager = XRGeneralSettings.Instance.Manager;

        if (manager.activeLoader != null)
        {
            // Subsystems are stopped before the loader is deinitialized.
            manager.StopSubsystems();
            manager.DeinitializeLoader();

            Debug.Log("XR stopped.");
        }
    }

    public void ToggleXR(bool enable)
    {
        useXR = enable;

        if (enable)
            StartCoroutine(StartXR());
        else
            StopXR();
    }
}
