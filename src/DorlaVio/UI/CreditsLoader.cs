using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace DorlaVio.UI
{
    /// <summary>
    /// Loads a plain-text credits file from Unity's StreamingAssets folder and
    /// displays it inside a TextMeshPro (uGUI) TMP_Text field at runtime.
    ///
    /// The file is read through UnityWebRequest using a file:// URI built from
    /// Application.streamingAssetsPath (used as it is where it is already a URL).
    ///
    /// Typical use: attach to a Canvas text element, place the credits file
    /// under &lt;Project&gt;/Assets/StreamingAssets/ (e.g.
    /// StreamingAssets/Credits/credits.txt), set its path relative to that
    /// folder on the &quot;Relative Path&quot; field, and let the component
    /// load it in Start (or call LoadCredits() yourself).
    /// </summary>
    public class CreditsLoader : MonoBehaviour
    {
        [Header("Target")]
        [Tooltip("The uGUI TextMeshPro field the credits text will be written into.")]
        [SerializeField] private TMP_Text creditsText;

        [Header("Source")]
        [Tooltip("Path relative to StreamingAssets, e.g. \"Credits/credits.txt\".")]
        [SerializeField] private string relativePath = "Credits/credits.txt";

        [Header("Behaviour")]
        [Tooltip("Load automatically in Start(). Disable if you'd rather call LoadCredits() yourself.")]
        [SerializeField] private bool loadOnStart = true;

        [Tooltip("Text shown while the credits file is loading. Leave blank to show nothing.")]
        [SerializeField] private string loadingText = "";

        [Tooltip("Text shown if the credits file could not be loaded.")]
        [SerializeField] private string errorText = "Credits unavailable.";

        /// <summary>
        /// The TMP field the credits text is written into. Exposed so other
        /// scripts can reuse this loader with a different target.
        /// </summary>
        public TMP_Text CreditsText
        {
            // The routine reads this field when the request finishes. Swapping the target mid-load
            // sends the result, or the error text, to the new target.
            get => creditsText;
            set => creditsText = value;
        }

        /// <summary>Currently running load routine, if any. Used to cancel overlapping loads.</summary>
        private Coroutine loadRoutine;

        private void Start()
        {
            if (loadOnStart)
                LoadCredits();
        }

        /// <summary>
        /// Start (or restart) loading the credits file into <see cref="creditsText"/>.
        /// Any in-flight load is cancelled first so at most one load runs at a time.
        /// </summary>
        public void LoadCredits()
        {
            // With no target, nothing starts and any load already running is left alone.
            if (creditsText == null)
            {
                Debug.LogError("[CreditsLoader] No TMP_Text target assigned - nothing to write the credits into.", this);
                return;
            }

            // Stops the earlier load so an older, slower request cannot overwrite a newer result.
            if (loadRoutine != null)
                StopCoroutine(loadRoutine);

            // With a blank loadingText, the previous text stays visible until the load completes.
            if (!string.IsNullOrEmpty(loadingText))
                creditsText.text = loadingText;

            loadRoutine = StartCoroutine(LoadCreditsRoutine());
        }

        private IEnumerator LoadCreditsRoutine()
        {
            string url = BuildStreamingAssetUrl(relativePath);

            using (UnityWebRequest request = UnityWebRequest.Get(url))
            {
                yield return request.SendWebRequest();

                // Any non-success result, including a missing file or a connection or protocol
                // error, shows errorText instead of partial content.
                if (request.result != UnityWebRequest.Result.Success)
                {
                    Debug.LogError($"[CreditsLoader] Failed to load credits from \"{url}\": {request.error}", this);
                    creditsText.text = errorText;
                    // The handle is cleared before exiting so a later LoadCredits does not try to
                    // stop a routine that has already finished.
                    loadRoutine = null;
                    yield break;
                }

                // DownloadHandler decodes the raw bytes as UTF-8 into .text.
                creditsText.text = request.downloadHandler.text;
            }

            loadRoutine = null;
        }

        /// <summary>
        /// Builds a file:// URI for a file under StreamingAssets from
        /// Application.streamingAssetsPath and the given relative path. Where the root is already
        /// a URL (jar:file:// on Android, http on WebGL), no scheme is added.
        /// </summary>
        private static string BuildStreamingAssetUrl(string relativeFilePath)
        {
            // Every leading forward slash is removed, so "//Credits/a.txt" gives "Credits/a.txt"
            // and never a doubled separator after the root.
            string trimmed = relativeFilePath.TrimStart('/');
            string root = Application.streamingAssetsPath;
            return (root.Contains("://") ? "" : "file://") + root + "/" + trimmed;
        }
    }
}
