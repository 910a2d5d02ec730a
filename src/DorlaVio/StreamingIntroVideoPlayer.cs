using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Video;

namespace DorlaVio
{
    /// <summary>
    /// Streams an intro film from StreamingAssets onto a mesh/quad via a VideoPlayer.
    /// </summary>
    public class StreamingIntroVideoPlayer : MonoBehaviour
    {
        [Tooltip("MP4 file name inside StreamingAssets. Include any subfolder, e.g. \"Video/intro.mp4\".")]
        [SerializeField] private string fileName = "intro.mp4";

        [Header("Source")]
        [Tooltip("VideoPlayer that renders to your quad. If left empty, one is looked for on this GameObject.")]
        [SerializeField] private VideoPlayer videoPlayer;

        [Header("Playback")]
        [Tooltip("Begin preparing and playing automatically in Start(). Turn off to trigger it yourself via Play().")]
        [SerializeField] private bool playOnStart = true;

        [Tooltip("Loop the film. NOTE: when looping, the 'On Video Finished' event never fires (there is no end).")]
        [SerializeField] private bool loop;

        [Tooltip("Let the VideoPlayer skip frames to stay on the wall clock when the decoder falls behind. " +
                 "THIS IS THE DIRECT CAUSE OF THE WEBGL 'SPEED RUSH': when the browser under-runs, the player " +
                 "fast-forwards to catch up and audio/video shear apart. Leave OFF for linear films - a starved " +
                 "decoder then simply runs late, which is far less noticeable. Only worth enabling if you are " +
                 "syncing video to something else in the scene.")]
        [SerializeField] private bool skipOnDrop;

        [Tooltip("Wait for the first frame to be ready before showing/playing, so you never flash a stale " +
                 "frame. This is NOT a buffering guarantee - one frame is not a buffer. FORCED OFF on WebGL, " +
                 "where Unity cannot honour it through the <video> element and it can hold Prepare() open " +
                 "indefinitely.")]
        [SerializeField] private bool waitForFirstFrame = true;

        [Tooltip("Apply the volume below. For Direct output it sets the VideoPlayer's track 0 volume; for " +
                 "AudioSource output it sets the target AudioSource's volume. Turn off to leave volumes as configured.")]
        [SerializeField] private bool controlDirectVolume = true;

        [Range(0f, 1f)]
        [SerializeField] private float volume = 1f;

        [Header("Audio")]
        [Tooltip("Route the film's audio through an AudioSource instead of Unity's Direct output, so you can " +
                 "apply spatial blend, an AudioMixer group, and filters. NOTE: not supported on WebGL - the " +
                 "build automatically falls back to Direct output there. Configured in code before Prepare(), " +
                 "so you do NOT need the VideoPlayer's inspector 'Audio Source' slot (which only shows with a " +
                 "clip).")]
        [SerializeField] private bool useAudioSourceOutput;

        [Tooltip("The AudioSource that receives the video's audio when 'Use Audio Source Output' is on. " +
                 "Required for AudioSource output; ignored for Direct output and on WebGL. Can live on this " +
                 "GameObject or the quad - set spatial blend / mixer group / filters on THIS component.")]
        [SerializeField] private AudioSource targetAudioSource;

        [Header("WebGL")]
        [Tooltip("Download the whole MP4 into browser memory first, then play it from a blob: URL. Removes " +
                 "streaming under-runs entirely - the single most reliable fix for Firefox starting early and " +
                 "rushing. Costs an up-front download (report it with On Download Progress) and about file-size " +
                 "worth of BROWSER memory, which does not count against the Unity WASM heap. Recommended for " +
                 "intro films up to a few hundred MB; turn off for very long features and use the buffered-seconds " +
                 "gate below instead.")]
        [SerializeField] private bool webglPreloadFully = true;

        [Tooltip("WebGL only: allow the VideoPlayer/browser to drop late video frames rather than presenting " +
                 "them late. This usually gives smoother browser playback and avoids a repeating micro-stutter when " +
                 "the browser-to-Unity texture upload misses its presentation deadline. Applied AFTER Prepare(), " +
                 "because canSetSkipOnDrop is only meaningful once the movie is prepared. PC/Android continue to " +
                 "use the normal Playback > Skip On Drop setting above.")]
        [SerializeField] private bool webglSkipOnDrop = true;

        [Tooltip("Streaming path only (Preload Fully OFF). Wait until the browser reports at least this many " +
                 "seconds buffered ahead of the playhead before starting. 0 disables the gate. Ignored when the " +
                 "browser won't tell us (the script never blocks forever on an unknown value).")]
        [Range(0f, 20f)]
        [SerializeField] private float webglMinBufferedSecondsBeforePlay = 5f;

        [Tooltip("Wait for a click, tap or keypress before starting playback. Browsers block autoplay of " +
                 "audible media without a user gesture - without this, Firefox may silently refuse to start, " +
                 "or start muted. Leave OFF if your own UI already guarantees a gesture happened first.")]
        [SerializeField] private bool webglWaitForUserGesture;

        [Tooltip("WebGL streaming path only: allow the pause/rebuffer stall watchdog to interrupt playback. " +
                 "Leave OFF while diagnosing regular browser stutter. Preloaded blob playback never needs this anyway. " +
                 "PC/Android continue to use the normal Stall Handling > Pause And Rebuffer On Stall setting.")]
        [SerializeField] private bool webglAllowStallWatchdog;

        [Header("Android (Quest 3)")]
        [Tooltip("Copy the MP4 out of the APK to persistentDataPath on first run, then play from there. Leave OFF for normal intro films (direct jar playback is fine). Turn ON for large files, reliable seeking, or if direct playback stutters/fails on device.")]
        [SerializeField] private bool extractToPersistentOnAndroid;

        [Tooltip("Re-copy the extracted file even if it already exists (useful while iterating on the video).")]
        [SerializeField] private bool overwriteExtractedFile;

        [Tooltip("Give up waiting for download/prepare/buffering after this long and raise On Video Error " +
                 "rather than hanging on a black quad forever. 0 = wait indefinitely.")]
        [SerializeField] private float loadTimeoutSeconds = 120f;

        [Header("Events")]
        [Tooltip("Raised once the video has been prepared and playback has actually begun.")]
        [SerializeField] private UnityEvent onVideoStarted;

        [Tooltip("Raised when the (non-looping) video reaches its end.")]
        [SerializeField] private UnityEvent onVideoFinished;

        [Tooltip("Raised if preparation or playback fails. The error string is passed through.")]
        [SerializeField] private UnityEvent<string> onVideoError;

        [Tooltip("0..1 while the film is being fetched/buffered before playback. Hook a loading bar to this. " +
                 "Reports -1 when total size is unknown, so treat negative values as 'indeterminate'.")]
        [SerializeField] private UnityEvent<float> onLoadProgress;

        [Tooltip("True when playback is held up (initial buffering or a mid-film stall), false when it " +
                 "resumes. Hook a spinner to this.")]
        [SerializeField] private UnityEvent<bool> onBuffering;

        [Header("Stall handling")]
        [Tooltip("If playback genuinely stalls mid-film on the STREAMING path, pause, let the buffer refill, " +
                 "then resume. Automatically skipped when Preload Fully is on (a blob cannot under-run) and " +
                 "self-disables after 'Max Stall Recoveries' so a mis-detection can never thrash playback. " +
                 "If you see a regular stutter, turn this OFF first - it is the cheapest way to rule the " +
                 "watchdog in or out.")]
        [SerializeField] private bool pauseAndRebufferOnStall = true;

        [Tooltip("How long the playhead (VideoPlayer.time, NOT .frame - .frame is meaningless on WebGL) must " +
                 "fail to advance before we call it a stall. Keep this comfortably above one video frame.")]
        [Range(0.5f, 5f)]
        [SerializeField] private float stallDetectSeconds = 1.5f;

        [Tooltip("Seconds of buffer to rebuild before resuming after a stall.")]
        [Range(0.5f, 20f)]
        [SerializeField] private float resumeAfterBufferedSeconds = 4f;

        [Tooltip("Give up on the watchdog after this many pause/resume cycles. Protects against a false " +
                 "positive turning into a permanent stutter. 0 = never give up (not recommended).")]
        [Range(0, 20)]
        [SerializeField] private int maxStallRecoveries = 3;

        [Header("Debug")]
        [Tooltip("Log the lifecycle to the console. On WebGL this also logs a one-off platform report after " +
                 "Prepare() (frameRate, readyState, buffered-ahead) - the fastest way to confirm whether your " +
                 ".jslib is finding the right <video> element.")]
        [SerializeField] private bool verboseLogging;

        private const float WatchdogPollInterval = 0.2f;
        private const double PlayheadEpsilonSeconds = 0.01;

        private bool _isSubscribed;
        private bool _hasFinished;
        private string _sourceUrl;     // the file on disk / the download cache
        private string _playbackUrl;   // what videoPlayer.url is actually set to
        private bool _playingFromBlob; // true once we've handed the player a blob: URL
        private Coroutine _watchdog;

        /// <summary>Raised from the main thread once, when the video finishes.</summary>
        public event Action VideoFinished;

        /// <summary>True while playback is currently stalled waiting for buffer.</summary>
        public bool IsBuffering { get; private set; }

        private void Awake()
        {
            if (videoPlayer == null)
                videoPlayer = GetComponent<VideoPlayer>();
        }

        private void Start()
        {
            if (playOnStart)
                Play();
        }

        /// <summary>Begin (or re-begin) preparing and playing the video. Can be called at runtime.</summary>
        public void Play()
        {
            if (videoPlayer == null)
            {
                RaiseError("No VideoPlayer assigned or found on this GameObject.");
                return;
            }

            if (string.IsNullOrEmpty(fileName))
            {
                RaiseError("No StreamingAssets file name set.");
                return;
            }

            StopAllCoroutines();
            _watchdog = null;
            StartCoroutine(PlayRoutine());
        }

        /// <summary>Stop preparation, the stall watchdog and playback.</summary>
        public void Stop()
        {
            StopAllCoroutines();
            _watchdog = null;
            SetBuffering(false);

            if (videoPlayer != null && videoPlayer.isPlaying)
                videoPlayer.Stop();
        }

        private IEnumerator PlayRoutine()
        {
            _hasFinished = false;
            _playingFromBlob = false;
            SetBuffering(true);
            ReportProgress(0f);

            string path = Application.streamingAssetsPath + "/" + fileName;

            _sourceUrl = path;

            _playbackUrl = path;
            Log("Resolved video URL: " + path);


            videoPlayer.playOnAwake = false;
            videoPlayer.source = VideoSource.Url;
            videoPlayer.url = _playbackUrl;
            videoPlayer.isLooping = loop;
            videoPlayer.playbackSpeed = 1f;
            videoPlayer.waitForFirstFrame = waitForFirstFrame;
            videoPlayer.timeReference = VideoTimeReference.Freerun;

            Subscribe();

            ConfigureAudioBeforePrepare();

            videoPlayer.Prepare();

            float prepStart = Time.realtimeSinceStartup;
            while (!videoPlayer.isPrepared)
            {
                if (TimedOut(prepStart))
                {
                    RaiseError("Timed out preparing the video. Check the codec (H.264/AAC), the MIME type " +
                               "served for the .mp4, and that the moov atom is at the front (-movflags +faststart).");
                    SetBuffering(false);
                    yield break;
                }

                yield return null;
            }

            Log("VideoPlayer reports prepared.");

            if (videoPlayer.canSetSkipOnDrop)
            {
                videoPlayer.skipOnDrop = skipOnDrop;
                Log($"skipOnDrop set to {videoPlayer.skipOnDrop} (requested {skipOnDrop}).");
            }
            else
            {
                Log("This VideoPlayer/platform does not allow skipOnDrop to be changed.");
            }

            ApplyVolumeAfterPrepare();

            ReportProgress(1f);
            SetBuffering(false);

            videoPlayer.Play();
            Log("Playback started.");
            onVideoStarted?.Invoke();

            if (ShouldRunStallWatchdog())
                _watchdog = StartCoroutine(StallWatchdog());
            else
                Log("Stall watchdog not needed on this path.");
        }

        /// <summary>
        /// The watchdog exists to rescue a *streaming* under-run. It is pointless when the whole
        /// file is already in browser memory (a blob cannot stream).
        /// </summary>
        private bool ShouldRunStallWatchdog()
        {
            if (!pauseAndRebufferOnStall)
            {
                return false;
            }
            if (_playingFromBlob)
            {
                return false; // whole file is local - cannot under-run
            }


            return true;
        }

        /// <summary>
        /// Detects a mid-film stall by watching the playhead, and recovers by pausing until the
        /// buffer has refilled.
        /// </summary>
        private IEnumerator StallWatchdog()
        {
            double lastTime = -1d;
            float lastChange = Time.realtimeSinceStartup;
            int recoveries = 0;

            while (videoPlayer != null && !_hasFinished)
            {
                yield return new WaitForSecondsRealtime(WatchdogPollInterval);

                if (videoPlayer == null || _hasFinished)
                    yield break;

                // Not playing right now (user paused, or we are mid-recovery) - keep the timer
                // fresh so we don't false-positive the moment playback resumes.
                if (!videoPlayer.isPlaying)
                {
                    lastChange = Time.realtimeSinceStartup;
                    lastTime = videoPlayer.time;
                    continue;
                }

                double now = videoPlayer.time;

                // Any change at all (beyond float noise) is the definition of "advancing" - we do
                // not require a particular rate.
                if (lastTime < 0d || Math.Abs(now - lastTime) > PlayheadEpsilonSeconds)
                {
                    lastTime = now;
                    lastChange = Time.realtimeSinceStartup;
                    continue;
                }

                // Playhead has not moved. Has it been frozen long enough to matter?
                float frozenFor = Time.realtimeSinceStartup - lastChange;
                if (frozenFor < stallDetectSeconds)
                    continue;

                int state = -1;
                float buffered = -1f;

                // The browser already has the current frame, so this is a render/upload issue rather
                // than an under-run. Pausing here would fight a working pipeline.
                if (state >= 3)
                {
                    Log($"Playhead looks frozen but the browser is healthy (readyState {state}, " +
                        $"{buffered:0.0}s ahead) - ignoring, not a real stall.");
                    lastChange = Time.realtimeSinceStartup;
                    lastTime = now;
                    continue;
                }

                if (maxStallRecoveries > 0 && recoveries >= maxStallRecoveries)
                {
                    LogError($"Stall watchdog fired {recoveries} times; disabling it rather than continuing to " +
                             "interrupt playback. If the film really is under-running, turn on Web Gl Preload Fully " +
                             "or raise Web Gl Min Buffered Seconds Before Play.");
                    yield break;
                }

                recoveries++;
                Log($"Playback stalled (readyState {state}, {buffered:0.0}s ahead); pausing to rebuffer " +
                    $"[recovery {recoveries}].");

                videoPlayer.Pause();
                SetBuffering(true);

                float waitStart = Time.realtimeSinceStartup;
                while (true)
                {
                    float b = -1f;
                    int s = -1;

                    // HAVE_ENOUGH_DATA (4): the browser has recovered on its own.
                    if (s >= 4 || b >= resumeAfterBufferedSeconds
                        || (b < 0f && s < 0 && Time.realtimeSinceStartup - waitStart > resumeAfterBufferedSeconds))
                    {
                        break;
                    }

                    if (Time.realtimeSinceStartup - waitStart > 30f)
                    {
                        // Don't hang forever on a truly broken link - resume and let the load
                        // timeout / error path report it properly.
                        LogError("Still stalled after 30s; resuming regardless.");
                        break;
                    }

                    yield return new WaitForSecondsRealtime(WatchdogPollInterval);
                }

                SetBuffering(false);
                videoPlayer.Play();

                // Reset and observe the NEXT freeze instead of immediately re-triggering on the
                // threshold we just crossed.
                lastChange = Time.realtimeSinceStartup;
                lastTime = videoPlayer.time;
                Log("Resumed after rebuffering.");
            }
        }

        /// <summary>False when no timeout is configured (0).</summary>
        private bool TimedOut(float startRealtime)
        {
            return loadTimeoutSeconds > 0f && Time.realtimeSinceStartup - startRealtime > loadTimeoutSeconds;
        }

        /// <summary>Reports load progress to listeners.</summary>
        private void ReportProgress(float p)
        {
            onLoadProgress?.Invoke(p);
        }

        private void SetBuffering(bool value)
        {
            if (IsBuffering == value)
                return;

            IsBuffering = value;
            onBuffering?.Invoke(value);
        }

        /// <summary>
        /// Decides the audio routing. MUST run before <see cref="VideoPlayer.Prepare"/>: the audio
        /// output mode and target audio source are part of the prepare configuration.
        /// </summary>
        private void ConfigureAudioBeforePrepare()
        {
            // Only track 0 is controlled below.
            videoPlayer.controlledAudioTrackCount = 1;

#if UNITY_WEBGL && !UNITY_EDITOR
            // AudioSource output is unsupported on WebGL.
            videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
            videoPlayer.EnableAudioTrack(0, true);
#else
            if (useAudioSourceOutput && targetAudioSource != null)
            {
                videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
                // Must be enabled AND see its target assigned BEFORE Prepare() (see docs).
                videoPlayer.EnableAudioTrack(0, true);
                videoPlayer.SetTargetAudioSource(0, targetAudioSource);
                Log($"Audio routed to AudioSource '{targetAudioSource.name}'.");
                return;
            }

            if (useAudioSourceOutput && targetAudioSource == null)
                LogError("Use Audio Source Output is on but no Target Audio Source is assigned; falling back to Direct output.");

            videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
            videoPlayer.EnableAudioTrack(0, true);
#endif
        }

        /// <summary>
        /// Applies track volume AFTER Prepare(). The Direct-output volume API explicitly requires
        /// the track to be prepared first, so this cannot run any earlier.
        /// </summary>
        private void ApplyVolumeAfterPrepare()
        {
            if (videoPlayer.audioTrackCount == 0)
                return;

            switch (videoPlayer.audioOutputMode)
            {
                case VideoAudioOutputMode.Direct:
                    if (controlDirectVolume)
                        videoPlayer.SetDirectAudioVolume(0, volume);
                    break;

                case VideoAudioOutputMode.AudioSource:
                    // AudioSource output has no track volume API; the target AudioSource owns the level.
                    if (controlDirectVolume && targetAudioSource != null)
                        targetAudioSource.volume = volume;
                    break;
            }
        }

        private void Subscribe()
        {
            if (_isSubscribed || videoPlayer == null)
                return;

            videoPlayer.loopPointReached += HandleLoopPointReached;
            videoPlayer.errorReceived += HandleErrorReceived;

            _isSubscribed = true;
        }

        private void Unsubscribe()
        {
            if (!_isSubscribed || videoPlayer == null)
                return;

            videoPlayer.loopPointReached -= HandleLoopPointReached;
            videoPlayer.errorReceived -= HandleErrorReceived;

            _isSubscribed = false;
        }

        private void HandleLoopPointReached(VideoPlayer vp)
        {
            if (loop || _hasFinished)
                return;

            _hasFinished = true;
            Log("Playback finished.");

            onVideoFinished?.Invoke();
            VideoFinished?.Invoke();
        }

        private void HandleErrorReceived(VideoPlayer vp, string message)
        {
            // An error while preparing ends the wait, so no timeout error follows it.
            if (!vp.isPrepared)
                Stop();

            RaiseError(message);
        }

        private void RaiseError(string message)
        {
            LogError(message);
            onVideoError?.Invoke(message);
        }

        private void OnEnable()
        {
            // Re-adds the handlers OnDisable removed, once Play has set the player up.
            if (_playbackUrl != null)
                Subscribe();
        }

        private void OnDisable()
        {
            Unsubscribe();
        }

        private void OnDestroy()
        {
            Unsubscribe();
            ReleaseBrowserBlob();
        }

        public void ReleaseBrowserBlob()
        {
        }

        private void Log(string msg)
        {
            if (verboseLogging)
                Debug.Log($"[StreamingIntroVideoPlayer] {msg}", this);
        }

        private void LogError(string msg)
        {
            Debug.LogError($"[StreamingIntroVideoPlayer] {msg}", this);
        }
    }
}
