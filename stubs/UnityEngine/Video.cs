// Stand-in for UnityEngine.Video.VideoPlayer: a plain decoder that prepares from the file at its url (length and sound tracks from the MP4 headers) and advances with the frame clock.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip, Url }

    public enum VideoTimeReference { Freerun, InternalTime, ExternalTime }

    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }

    public sealed class VideoPlayer : Behaviour
    {
        internal static bool Stalled;

        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);

        public event EventHandler loopPointReached;
        public event ErrorEventHandler errorReceived;

        private bool _preparing;
        private ushort _soundTracks;

        public bool playOnAwake { get; set; } = true;
        public VideoSource source { get; set; }
        public string url { get; set; }
        public bool isLooping { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public bool waitForFirstFrame { get; set; }
        public VideoTimeReference timeReference { get; set; }
        public bool skipOnDrop { get; set; } = true;
        public bool isPrepared { get; private set; }
        public bool canSetSkipOnDrop => isPrepared;
        public bool isPlaying { get; private set; }
        public double time { get; set; }
        public double length { get; private set; }
        public ushort controlledAudioTrackCount { get; set; }
        public ushort audioTrackCount => isPrepared ? _soundTracks : (ushort)0;
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;

        /// <summary>
        /// These bodies are empty, so enabling tracks, routing them to an AudioSource and setting
        /// direct volume change nothing here. Unity applies each of these to the track's sound.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public void SetTargetAudioSource(ushort trackIndex, AudioSource source) { }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }

        public void Prepare()
        {
            isPrepared = false;
            _preparing = true;
        }

        public void Play() => isPlaying = true;
        public void Pause() => isPlaying = false;

        public void Stop()
        {
            isPlaying = false;
            time = 0;
        }

        private void Update()
        {
            if (_preparing)
            {
                _preparing = false;
                string path = url != null && url.StartsWith("file://") ? url.Substring(7) : url;
                byte[] data = File.Exists(path) ? File.ReadAllBytes(path) : null;
                double? seconds = data != null ? ReadDuration(data) : null;
                if (seconds == null)
                {
                    errorReceived?.Invoke(this, $"Cannot read file {url}");
                    return;
                }
                length = seconds.Value;
                _soundTracks = CountSoundTracks(data);
                isPrepared = true;
                return;
            }

            if (!isPlaying || Stalled) return;
            // The clock here is unscaled frame time times playbackSpeed, whatever timeReference,
            // waitForFirstFrame or skipOnDrop hold. Unity's player follows the chosen time
            // reference.
            time += Time.unscaledDeltaTime * playbackSpeed;
            if (time < length) return;
            loopPointReached?.Invoke(this);
            if (isLooping) time -= length;
            else
            {
                time = length;
                isPlaying = false;
            }
        }

        // The movie header box (mvhd) holds the timescale and the duration in its units.
        private static double? ReadDuration(byte[] data)
        {
            int at = IndexOf(data, Encoding.ASCII.GetBytes("mvhd"));
            if (at < 0 || at + 32 > data.Length) return null;
            int version = data[at + 4];
            int p = at + 8 + (version == 1 ? 16 : 8);
            ulong timescale = ReadBig(data, p, 4);
            ulong duration = ReadBig(data, p + 4, version == 1 ? 8 : 4);
            return timescale == 0 ? (double?)null : (double)duration / timescale;
        }

        // Each track's handler box (hdlr) names its media type after version, flags and a
        // reserved word; sound tracks say "soun".
        private static ushort CountSoundTracks(byte[] data)
        {
            ushort count = 0;
            byte[] hdlr = Encoding.ASCII.GetBytes("hdlr");
            for (int at = IndexOf(data, hdlr); at >= 0 && at + 16 <= data.Length; at = IndexOf(data, hdlr, at + 4))
            {
                if (Encoding.ASCII.GetString(data, at + 12, 4) == "soun") count++;
            }
            return count;
        }

        private static ulong ReadBig(byte[] data, int offset, int count)
        {
            ulong v = 0;
            for (int i = 0; i < count; i++) v = (v << 8) | data[offset + i];
            return v;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start = 0)
        {
            for (int i = start; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }
    }
}
