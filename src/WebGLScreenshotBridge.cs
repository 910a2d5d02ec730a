/// <summary>
/// Stub for handing captured screenshot bytes to the browser for download.
/// Currently does nothing.
/// </summary>
public static class WebGLScreenshotBridge
{
    /// <summary>
    /// All three arguments are discarded. Callers get no download and no error.
    /// </summary>
    public static void DownloadFile(string filename, string mimeType, string base64Data)
    {
    }
}
