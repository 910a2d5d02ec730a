/*
 * Wraps Master Audio sound-group calls in string-parameter methods that UnityEvents and UI can
 * call, plus static shortcuts through a single instance. Each call first rejects blank names and
 * unknown groups, logging when warnIfGroupMissing is set. Fades work on group volume, so the
 * bridge caches each group's resting volume the first time a fade touches it, and Play and Stop
 * restore that level, undoing a fade-out left at zero. Groups never faded have no cached entry and
 * keep whatever volume they hold.
 */
using UnityEngine;
using DarkTonic.MasterAudio;
using System.Collections.Generic;

public class MasterAudioBridge : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake. While it is null the static helpers only log a warning.
    /// </summary>
    public static MasterAudioBridge Instance;

    [Header("Optional")]
    public bool dontDestroyOnLoad = true;
    public bool warnIfGroupMissing = true;

    [Header("Fade")]
    [Tooltip("Fade time (seconds) used by the single-argument FadeIn(string) / FadeOut(string) for UnityEvents.")]
    public float defaultFadeTime = 1f;

    [Tooltip("If TRUE, FadeOut releases the voice once fully silent. This frees the audio voice, but a later FadeIn will RESTART the sound from the beginning instead of resuming. If FALSE (default), the voice keeps playing silently at volume 0 so FadeIn can resume it.")]
    public bool stopAfterFadeOut = false;

    /// <summary>
    /// Keyed by group name. Entries are added only by GetRestingVolume and never removed, so the
    /// first snapshot stays the restore target for this object's lifetime.
    /// </summary>
    private readonly Dictionary<string, float> _restingVolume = new Dictionary<string, float>();

    void Awake()
    {
        if (Instance != null && Instance != this)
        {
            // A duplicate removes its whole GameObject, not just this component.
            Destroy(gameObject);
            return;
        }

        Instance = this;
        if (dontDestroyOnLoad) DontDestroyOnLoad(gameObject);
    }

    // UnityEvent / UI-friendly methods

    public void Play(string groupName)
    {
        if (!IsValidGroupName(groupName)) return;
        if (!SoundGroupExists(groupName)) return;

        // Restoring first matters after a FadeOut has left the group volume at 0; otherwise the
        // new sound would play silent.
        RestoreRestingVolume(groupName);

        MasterAudio.PlaySound(groupName);
    }

    public void PlayWithVolume(string groupName, float volume)
    {
        if (!IsValidGroupName(groupName)) return;
        if (!SoundGroupExists(groupName)) return;

        RestoreRestingVolume(groupName);

        // The volume argument goes to this one PlaySound call, while the group volume is still
        // reset to its resting level first.
        MasterAudio.PlaySound(groupName, volume);
    }

    public void Stop(string groupName)
    {
        if (!IsValidGroupName(groupName)) return;
        if (!SoundGroupExists(groupName)) return;

        MasterAudio.StopAllOfSound(groupName);
        // Restoring after stopping leaves the group at its resting level for whatever plays next.
        RestoreRestingVolume(groupName);
    }

    public void FadeIn(string groupName)
    {
        FadeIn(groupName, defaultFadeTime);
    }

    public void FadeIn(string groupName, float fadeTime)
    {
        if (!IsValidGroupName(groupName)) return;
        if (!SoundGroupExists(groupName)) return;

        // This snapshot is taken before the group is zeroed below. If the group's volume is 0.8
        // when it is first touched, 0.8 is cached and becomes the fade target; if it is already 0
        // on first touch, FadeIn fades to 0.
        float resting = GetRestingVolume(groupName);

        // If it isn't playing yet, start it silently so the fade has something to push up.
        // (Voices that are hard-stopped with StopAllOfSound are gone, not paused — there's
        // nothing left to resume unless you use FadeOut's stopAfterFadeOut = false path.)
        if (!MasterAudio.IsSoundGroupPlaying(groupName))
        {
            // Zeroing the group before PlaySound makes the new voice start silent, so the fade
            // rises from 0 instead of jumping to full volume.
            MasterAudio.SetGroupVolume(groupName, 0f);
            MasterAudio.PlaySound(groupName);
        }

        MasterAudio.FadeSoundGroupToVolume(groupName, resting, fadeTime, null);
    }

    public void FadeOut(string groupName)
    {
        FadeOut(groupName, defaultFadeTime);
    }

    public void FadeOut(string groupName, float fadeTime)
    {
        if (!IsValidGroupName(groupName)) return;
        if (!SoundGroupExists(groupName)) return;

        // The return value is unused. The call exists to cache the resting volume before this fade
        // drives the group to 0, so a later FadeIn, Play or Stop can restore it.
        GetRestingVolume(groupName);

        // When stopAfterFadeOut is true, a later FadeIn finds the group not playing and starts it
        // again from silence instead of resuming.
        MasterAudio.FadeSoundGroupToVolume(groupName, 0f, fadeTime, null, stopAfterFadeOut);
    }

    // Bool versions for UnityEvents with bool parameters

    public void PlayOrStop(string groupName, bool play)
    {
        if (play) Play(groupName);
        else Stop(groupName);
    }

    public void FadeInOrOut(string groupName, bool fadeIn)
    {
        if (fadeIn) FadeIn(groupName);
        else FadeOut(groupName);
    }

    // Static convenience methods

    public static void PlaySound(string groupName)
    {
        if (Instance == null)
        {
            Debug.LogWarning("MasterAudioBridge: No instance found in the scene.");
            return;
        }

        Instance.Play(groupName);
    }

    public static void StopSound(string groupName)
    {
        if (Instance == null)
        {
            Debug.LogWarning("MasterAudioBridge: No instance found in the scene.");
            return;
        }

        Instance.Stop(groupName);
    }

    public static void FadeInSound(string groupName)
    {
        if (Instance == null)
        {
            Debug.LogWarning("MasterAudioBridge: No instance found in the scene.");
            return;
        }

        Instance.FadeIn(groupName);
    }

    public static void FadeOutSound(string groupName)
    {
        if (Instance == null)
        {
            Debug.LogWarning("MasterAudioBridge: No instance found in the scene.");
            return;
        }

        Instance.FadeOut(groupName);
    }

    // Resting-volume helpers

    private float GetRestingVolume(string groupName)
    {
        if (!_restingVolume.TryGetValue(groupName, out float cached))
        {
            // First time: snapshot whatever the group's volume already is. That's the
            // level you tuned in the Inspector, so FadeIn brings it back to that exact level.
            cached = MasterAudio.GetGroupVolume(groupName);
            _restingVolume[groupName] = cached;
        }
        return cached;
    }

    private void RestoreRestingVolume(string groupName)
    {
        // Does nothing for a group never passed to GetRestingVolume, so Play and Stop leave that
        // group's volume as it is.
        if (_restingVolume.TryGetValue(groupName, out float cached))
        {
            MasterAudio.SetGroupVolume(groupName, cached);
        }
    }

    // Safety helpers

    private bool IsValidGroupName(string groupName)
    {
        // Whitespace-only names are rejected too, and this warning shares the warnIfGroupMissing
        // flag with unknown groups.
        if (string.IsNullOrWhiteSpace(groupName))
        {
            if (warnIfGroupMissing)
                Debug.LogWarning("MasterAudioBridge: Sound Group name is empty.");
            return false;
        }

        return true;
    }

    private bool SoundGroupExists(string groupName)
    {
        bool exists = MasterAudio.SoundGroupExists(groupName);

        if (!exists && warnIfGroupMissing)
            Debug.LogWarning("MasterAudioBridge: Master Audio Sound Group not found: " + groupName);

        return exists;
    }
}
