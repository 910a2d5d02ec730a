using System;
using System.Collections;
using System.IO;
using UnityEngine;

/// <summary>
/// Singleton utility that captures a screenshot of the current frame and saves it
/// to the device's persistent path. Attach to any GameObject in your scene.
/// </summary>
public class ScreenshotUtility : MonoBehaviour
{
    /// <summary>Global accessor. Only one instance should exist per scene.</summary>
    public static ScreenshotUtility Instance { get; private set; }

    /// <summary>Invoked after a screenshot is successfully written to disk.</summary>
    public static event Action OnScreenshotTaken;

    public enum ImageFormat { PNG, JPG }

    [Header("Format")]
    [Tooltip("PNG produces lossless output. JPG is smaller but lossy.")]
    public ImageFormat format = ImageFormat.PNG;

    [Range(1, 100)]
    [Tooltip("JPG quality (1-100). Ignored for PNG.")]
    public int jpgQuality = 90;

    [Header("Resolution")]
    [Tooltip("Multiplier applied to the current screen resolution (1 = native).")]
    [Range(1, 4)]
    public int superSize = 1;

    [Header("File Naming")]
    [Tooltip("Prefix used when generating automatic file names.")]
    public string filePrefix = "Screenshot";

    void Awake()
    {
        // Enforce single instance.
        if (Instance != null && Instance != this)
        {
            // Destroys the whole duplicate GameObject, including any other components on it.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        // Survives scene loads, so the instance in the first scene loaded stays and later scenes'
        // copies are destroyed.
        DontDestroyOnLoad(gameObject);
    }

    /// <summary>
    /// Public entry point. Builds a filename from the current date/time
    /// (e.g. Screenshot_2026-02-09_21-37-23.png) and starts the capture coroutine.
    /// </summary>
    public void TakeScreenshot()
    {
        // Names have one-second resolution. Two calls within the same second produce the same
        // name, and File.WriteAllBytes replaces the earlier file.
        string timestamp = string.Format("{0}_{1:yyyy-MM-dd_HH-mm-ss}", filePrefix, DateTime.Now);
        TakeScreenshot(timestamp);
    }

    /// <summary>
    /// Overload that lets callers specify their own base filename (without extension).
    /// </summary>
    public void TakeScreenshot(string baseFilename)
    {
        // The coroutine is owned by this component, so it stops if this GameObject is disabled or
        // destroyed before the frame ends.
        StartCoroutine(CaptureRoutine(baseFilename));
    }

    private IEnumerator CaptureRoutine(string baseFilename)
    {
        // Wait until rendering is complete so we capture the fully drawn frame.
        yield return new WaitForEndOfFrame();

        // Example: a 1920x1080 screen at superSize 2 captures 3840x2160.
        int width  = Screen.width  * superSize;
        int height = Screen.height * superSize;

        // Allocate a texture large enough for the capture (RGB24 is sufficient for screenshots).
        Texture2D tex = new Texture2D(width, height, TextureFormat.RGB24, false);

        // If we are rendering at super-size, render the main camera into a RenderTexture first.
        if (superSize > 1)
        {
            RenderTexture rt = new RenderTexture(width, height, 24);
            Camera cam = Camera.main;
            if (cam == null)
            {
                cam = FindFirstObjectByType<Camera>();
            }

            if (cam != null)
            {
                // The camera's own target is restored right after the single render, so normal
                // output continues unchanged.
                RenderTexture previous = cam.targetTexture;
                cam.targetTexture = rt;
                cam.Render();
                cam.targetTexture = previous;
            }

            // ReadPixels reads from the active RenderTexture. Resetting it to null afterwards
            // returns later reads to the back buffer.
            RenderTexture.active = rt;
            tex.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            tex.Apply();
            RenderTexture.active = null;
            Destroy(rt);
        }
        else
        {
            // Native resolution: grab the back buffer directly.
            tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
            tex.Apply();
        }

        // Encode to the selected image format.
        byte[] bytes;
        string extension;

        if (format == ImageFormat.JPG)
        {
            bytes = tex.EncodeToJPG(jpgQuality);
            extension = "jpg";
        }
        else
        {
            bytes = tex.EncodeToPNG();
            extension = "png";
        }

        // Free the temporary texture now that we have the encoded bytes.
        Destroy(tex);

        string fullFilename = baseFilename + "." + extension;

        string savePath = Path.Combine(Application.persistentDataPath, fullFilename);
        // If the write throws, the coroutine ends here and OnScreenshotTaken is not raised.
        File.WriteAllBytes(savePath, bytes);
        Debug.Log("[ScreenshotUtility] Saved to: " + savePath);

        // Notify any subscribers that a screenshot has been saved.
        OnScreenshotTaken?.Invoke();
    }
}
