// Stand-in for audio output and animation playback: AudioClip, AudioSource, AudioListener, Animator and UnityEngine.Playables.PlayableDirector. Plain devices that advance with the frame clock.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; }

        internal AudioClip(string name, float length)
        {
            this.name = name;
            this.length = length;
        }
    }

    public static class AudioListener
    {
        public static bool pause { get; set; }
    }

    public sealed class AudioSource : Behaviour
    {
        private bool _paused;

        public AudioClip clip { get; set; }
        public float time { get; set; }
        public float pitch { get; set; } = 1f;
        public bool loop { get; set; }
        public float volume { get; set; } = 1f;
        public bool isPlaying { get; private set; }

        public void Play()
        {
            time = 0f;
            _paused = false;
            isPlaying = clip != null;
        }

        public void Stop()
        {
            isPlaying = false;
            _paused = false;
            time = 0f;
        }

        public void Pause()
        {
            if (!isPlaying) return;
            isPlaying = false;
            _paused = true;
        }

        public void UnPause()
        {
            if (!_paused) return;
            _paused = false;
            isPlaying = true;
        }

        private void Update()
        {
            if (!isPlaying || AudioListener.pause) return;
            time += Time.unscaledDeltaTime * pitch;
            if (time < clip.length) return;
            if (loop) time %= clip.length;
            else Stop();
        }
    }

    public struct AnimatorStateInfo
    {
        public int fullPathHash { get; internal set; }
        public float normalizedTime { get; internal set; }
    }

    public sealed class Animator : Behaviour
    {
        private int _state;
        private float _time;

        public float speed { get; set; } = 1f;
        public bool keepAnimatorStateOnDisable { get; set; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { fullPathHash = _state, normalizedTime = _time };

        public void Play(int stateNameHash, int layer, float normalizedTime)
        {
            _state = stateNameHash;
            _time = normalizedTime;
        }

        /// <summary>
        /// Adds raw seconds times speed, whereas Unity divides by the state's length, so here
        /// normalizedTime grows by 1 per second at speed 1.
        /// </summary>
        public void Update(float deltaTime) => _time += deltaTime * speed;

        public void Rebind() => _time = 0f;

        private void OnDisable()
        {
            if (!keepAnimatorStateOnDisable) _time = 0f;
        }

        private void LateUpdate() => Update(Time.deltaTime);
    }
}

namespace UnityEngine.Playables
{
    public enum PlayState { Paused, Playing }

    public sealed class PlayableDirector : Behaviour
    {
        public bool playOnAwake { get; set; } = true;
        public PlayState state { get; private set; }
        public double time { get; set; }
        /// <summary>
        /// duration is never assigned and stays 0, so a playing director pauses on its first
        /// Update; Unity takes duration from the playable asset.
        /// </summary>
        public double duration { get; private set; }

        public void Play() => state = PlayState.Playing;

        private void OnEnable()
        {
            if (!playOnAwake) return;
            time = 0;
            Play();
        }

        private void OnDisable() => state = PlayState.Paused;

        public void Pause() => state = PlayState.Paused;

        public void Resume() => state = PlayState.Playing;

        private void Update()
        {
            if (state != PlayState.Playing) return;
            time = Math.Min(time + Time.deltaTime, duration);
            if (time >= duration) state = PlayState.Paused;
        }
    }
}
