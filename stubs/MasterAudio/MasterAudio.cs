// Stand-in for DarkTonic.MasterAudio: a small working replacement with sound groups, variations, play/pause/stop, group volume and fades, written from src/'s calls.
using System;
using System.Linq;
using UnityEngine;

namespace DarkTonic.MasterAudio
{
    public class PlaySoundResult
    {
        public bool SoundPlayed { get; internal set; }
        public SoundGroupVariation ActingVariation { get; internal set; }
    }

    // Scene shape: a MasterAudio object, one child per group (named as the group), and under each
    // group its variations, each with an AudioSource holding a clip.
    public class SoundGroupVariation : MonoBehaviour
    {
        internal float VolumePercentage = 1f;
        internal float FadeFactor = 1f;
        internal float FadeRate;
        internal Transform Follow;

        public AudioSource VarAudio => GetComponent<AudioSource>();
    }

    public class MasterAudioGroup : MonoBehaviour
    {
        public float groupMasterVolume = 1f;

        private float _fadeTarget;
        private float _fadeRate;
        private bool _fading;
        private bool _stopAfterFade;
        private Action _fadeDone;

        internal SoundGroupVariation[] Variations => GetComponentsInChildren<SoundGroupVariation>(true);

        internal void FadeTo(float volume, float seconds, Action done, bool stopAfterFade)
        {
            _fadeTarget = volume;
            _fadeRate = seconds > 0f ? Mathf.Abs(volume - groupMasterVolume) / seconds : float.MaxValue;
            _stopAfterFade = stopAfterFade;
            _fadeDone = done;
            _fading = true;
            if (seconds <= 0f)
            {
                StepFade(1f);
                ApplyVolumes();
            }
        }

        private void StepFade(float dt)
        {
            if (!_fading) return;
            groupMasterVolume = Mathf.MoveTowards(groupMasterVolume, _fadeTarget, _fadeRate * dt);
            if (groupMasterVolume != _fadeTarget) return;
            _fading = false;
            if (_stopAfterFade) MasterAudio.StopVariations(this);
            _fadeDone?.Invoke();
        }

        internal void CancelFade() => _fading = false;

        internal void ApplyVolumes()
        {
            foreach (var v in Variations)
            {
                if (v.VarAudio != null) v.VarAudio.volume = groupMasterVolume * v.VolumePercentage * v.FadeFactor;
            }
        }

        private void Update()
        {
            float dt = Time.unscaledDeltaTime;
            StepFade(dt);

            foreach (var v in Variations)
            {
                if (v.Follow != null) v.transform.position = v.Follow.position;
                if (v.FadeRate <= 0f || v.VarAudio == null) continue;
                v.FadeFactor = Mathf.MoveTowards(v.FadeFactor, 0f, v.FadeRate * dt);
                if (v.FadeFactor <= 0f) v.VarAudio.Stop();
            }
            ApplyVolumes();
        }
    }

    public class MasterAudio : MonoBehaviour
    {
        public static MasterAudio SafeInstance => FindFirstObjectByType<MasterAudio>();

        public static MasterAudioGroup GrabGroup(string sType, bool logIfMissing = true)
        {
            MasterAudio instance = SafeInstance;
            Transform child = instance != null ? instance.transform.Find(sType) : null;
            MasterAudioGroup group = child != null ? child.GetComponent<MasterAudioGroup>() : null;
            if (group == null && logIfMissing) Debug.LogError($"Could not grab Sound Group '{sType}' because it does not exist in this scene.");
            return group;
        }

        public static bool SoundGroupExists(string sType) => GrabGroup(sType, false) != null;

        public static PlaySoundResult PlaySound(string sType, float volumePercentage = 1f) => Play(sType, volumePercentage, null, false);

        public static PlaySoundResult PlaySound3DAtTransform(string sType, Transform sourceTrans) => Play(sType, 1f, sourceTrans, false);

        public static PlaySoundResult PlaySound3DFollowTransform(string sType, Transform sourceTrans) => Play(sType, 1f, sourceTrans, true);

        private static PlaySoundResult Play(string sType, float volumePercentage, Transform where, bool follow)
        {
            var result = new PlaySoundResult();
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group == null) return result;
            var variations = group.Variations.Where(v => v.VarAudio != null && v.VarAudio.clip != null).ToArray();
            if (variations.Length == 0) return result;

            // This takes the first idle variation, or else restarts the first one; Master Audio
            // picks by the group's variation mode, which is random by default.
            SoundGroupVariation chosen = variations.FirstOrDefault(v => !v.VarAudio.isPlaying) ?? variations[0];
            chosen.VolumePercentage = volumePercentage;
            chosen.FadeFactor = 1f;
            chosen.FadeRate = 0f;
            chosen.Follow = follow ? where : null;
            if (where != null) chosen.transform.position = where.position;
            chosen.VarAudio.Play();
            group.ApplyVolumes();

            result.SoundPlayed = true;
            result.ActingVariation = chosen;
            return result;
        }

        internal static void StopVariations(MasterAudioGroup group)
        {
            foreach (var v in group.Variations)
            {
                v.FadeRate = 0f;
                v.FadeFactor = 1f;
                v.VarAudio?.Stop();
            }
        }

        public static void StopAllOfSound(string sType)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group != null) StopVariations(group);
        }

        public static void PauseSoundGroup(string sType)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group == null) return;
            foreach (var v in group.Variations) v.VarAudio?.Pause();
        }

        public static void UnpauseSoundGroup(string sType)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group == null) return;
            foreach (var v in group.Variations) v.VarAudio?.UnPause();
        }

        public static void FadeOutAllOfSound(string sType, float fadeTime)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group == null) return;
            foreach (var v in group.Variations.Where(v => v.VarAudio != null && v.VarAudio.isPlaying))
            {
                v.FadeRate = fadeTime > 0f ? v.FadeFactor / fadeTime : float.MaxValue;
            }
        }

        public static void FadeSoundGroupToVolume(string sType, float newVolume, float fadeTime, Action completionCallback, bool willStopAfterFade = false)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            group?.FadeTo(newVolume, fadeTime, completionCallback, willStopAfterFade);
        }

        public static void SetGroupVolume(string sType, float volumeLevel)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            if (group == null) return;
            group.CancelFade();
            group.groupMasterVolume = volumeLevel;
            group.ApplyVolumes();
        }

        public static float GetGroupVolume(string sType)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            return group != null ? group.groupMasterVolume : 0f;
        }

        public static bool IsSoundGroupPlaying(string sType)
        {
            MasterAudioGroup group = GrabGroup(sType, false);
            return group != null && group.Variations.Any(v => v.VarAudio != null && v.VarAudio.isPlaying);
        }
    }
}
