/*
 * Reports how much of a Master Audio sound group variation's clip is left to play. DoGetRemaining
 * runs once on enter, or every frame when everyFrame is set; it checks the group name, the Master
 * Audio instance and the group, collects every SoundGroupVariation under the group including
 * inactive ones, and asks SelectVariation which one to read. It then reads the AudioSource's clip
 * length and playback time, optionally scales both by pitch, and writes the remaining time,
 * position, length and playing flag to whichever FSM variables are set. Each failed check logs a
 * warning and leaves the outputs as they were.
 */
using UnityEngine;
using HutongGames.PlayMaker;
using DarkTonic.MasterAudio;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Master Audio")]
    [Tooltip("Reads the CURRENT playback position of a Master Audio Sound Group's variation and stores the time remaining (in seconds) from that point. Handles pause/resume — a paused variation reports its frozen position. Optionally auto-finds the variation that is currently playing (or paused).")]
    public class MasterAudioGetGroupClipTimeRemaining : FsmStateAction
    {
        [RequiredField]
        [Tooltip("Name of the Master Audio Sound Group.")]
        public FsmString soundGroupName;

        [Tooltip("Optional: the exact Variation name. Leave empty to auto-select (see 'Auto Find Playing').")]
        public FsmString variationName;

        [Tooltip("When no Variation name is given: find the variation that is currently PLAYING, and failing that, one that is PAUSED (time > 0). Off = just use the first variation.")]
        public FsmBool autoFindPlaying;

        [Tooltip("Convert times to real (wall-clock) seconds by dividing by the variation's pitch. Off = raw clip-time seconds.")]
        public FsmBool accountForPitch;

        [RequiredField]
        [UIHint(UIHint.Variable)]
        [Tooltip("Store the time remaining (in seconds) here.")]
        public FsmFloat storeRemaining;

        [UIHint(UIHint.Variable)]
        [Tooltip("Optional: store the current playback position (in seconds) here.")]
        public FsmFloat storeCurrentPosition;

        [UIHint(UIHint.Variable)]
        [Tooltip("Optional: store the total clip length (in seconds) here.")]
        public FsmFloat storeTotalLength;

        [UIHint(UIHint.Variable)]
        [Tooltip("Optional: store whether the chosen variation is actively playing (false while paused/stopped).")]
        public FsmBool storeIsPlaying;

        [Tooltip("Log diagnostic detail about which variation was chosen and the values read.")]
        public FsmBool debugLog;

        [Tooltip("Repeat every frame. Turn ON if you want to poll the remaining time during playback.")]
        public bool everyFrame;

        public override void Reset()
        {
            soundGroupName = null;
            // The optional fields start in variable mode with no variable chosen, which the IsNone
            // checks below treat as unset; an empty variationName means auto-selection.
            variationName = new FsmString { UseVariable = true };
            autoFindPlaying = true;
            accountForPitch = false;
            storeRemaining = null;
            storeCurrentPosition = new FsmFloat { UseVariable = true };
            storeTotalLength = new FsmFloat { UseVariable = true };
            storeIsPlaying = new FsmBool { UseVariable = true };
            debugLog = false;
            everyFrame = false;
        }

        public override void OnEnter()
        {
            DoGetRemaining();
            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetRemaining();
        }

        private void DoGetRemaining()
        {
            // Without a target variable there is nothing to write, so the whole lookup is skipped.
            if (storeRemaining == null || storeRemaining.IsNone) return;

            string groupName = soundGroupName.Value;
            if (string.IsNullOrEmpty(groupName))
            {
                LogWarning("Sound Group name is empty.");
                return;
            }

            if (MasterAudio.SafeInstance == null)
            {
                LogWarning("No Master Audio prefab found in the scene.");
                return;
            }

            MasterAudioGroup group = MasterAudio.GrabGroup(groupName, false);
            if (group == null)
            {
                LogWarning("Sound Group '" + groupName + "' was not found.");
                return;
            }

            // Passing true also collects variations on inactive GameObjects.
            SoundGroupVariation[] variations = group.GetComponentsInChildren<SoundGroupVariation>(true);
            if (variations == null || variations.Length == 0)
            {
                LogWarning("Sound Group '" + groupName + "' has no variations.");
                return;
            }

            SoundGroupVariation variation = SelectVariation(variations, groupName);
            // SelectVariation has already logged the reason whenever it returns null.
            if (variation == null) return;

            AudioSource source = variation.VarAudio;
            AudioClip clip = source != null ? source.clip : null;
            if (clip == null)
            {
                LogWarning("Variation '" + variation.name + "' has no loaded AudioClip. If it's a Resource File or streaming clip, its position isn't available until it's loaded.");
                return;
            }

            float total = clip.length;
            // Clamping keeps the position within 0 to the clip length, so the remaining time
            // cannot exceed the length or go negative from an out-of-range time.
            float position = Mathf.Clamp(source.time, 0f, total);

            // Example: a 10 s clip at time 4 s with pitch 2 gives total 5, position 2 and
            // remaining 3 wall-clock seconds; negative pitch uses its absolute value, and a pitch
            // at or below 0.0001 keeps raw clip seconds instead of dividing by nearly zero.
            if (accountForPitch.Value)
            {
                float p = Mathf.Abs(source.pitch);
                if (p > 0.0001f)
                {
                    // time-left-in-clip stays put, but playback covers that distance in (1/p) wall-clock seconds
                    total = total / p;
                    position = position / p;
                }
            }

            float remaining = total - position;
            if (remaining < 0f) remaining = 0f;

            storeRemaining.Value = remaining;
            // Optional outputs are written only when a variable is assigned; the playing flag is
            // false for a paused or stopped source.
            if (storeCurrentPosition != null && !storeCurrentPosition.IsNone) storeCurrentPosition.Value = position;
            if (storeTotalLength != null && !storeTotalLength.IsNone) storeTotalLength.Value = total;
            if (storeIsPlaying != null && !storeIsPlaying.IsNone) storeIsPlaying.Value = (source != null && source.isPlaying);

            if (debugLog.Value)
            {
                Debug.Log("[MasterAudioGetGroupClipTimeRemaining] Group '" + groupName + "' variation '" + variation.name + "' | isPlaying=" + (source != null && source.isPlaying) + " | position=" + position.ToString("F2") + "s | total=" + total.ToString("F2") + "s | remaining=" + remaining.ToString("F2") + "s" + (accountForPitch.Value ? " (pitch-adjusted)" : ""));
            }
        }

        /// <summary>Resolves which variation to read from the group.</summary>
        private SoundGroupVariation SelectVariation(SoundGroupVariation[] variations, string groupName)
        {
            // 1) explicit variation name
            if (!string.IsNullOrEmpty(variationName.Value))
            {
                for (int i = 0; i < variations.Length; i++)
                {
                    // Names are compared exactly, and when several variations share a name the
                    // first one in the array wins.
                    if (variations[i] != null && variations[i].name == variationName.Value)
                    {
                        return variations[i];
                    }
                }
                LogWarning("Variation '" + variationName.Value + "' was not found in group '" + groupName + "'.");
                // A name that is given but not found does not fall back to auto-selection, so
                // nothing is written this frame.
                return null;
            }

            // 2) auto-find the one that's playing (or paused — paused keeps a frozen time > 0)
            if (autoFindPlaying.Value)
            {
                // A variation that is actively playing is preferred over one that is only paused.
                for (int i = 0; i < variations.Length; i++)
                {
                    SoundGroupVariation v = variations[i];
                    if (v != null && v.VarAudio != null && v.VarAudio.isPlaying) return v;
                }
                // A source time above 0 is taken as a paused variation; if neither loop finds one,
                // or autoFindPlaying is off, the first variation is read even if silent, so a time
                // of 0 reports the full clip length as remaining.
                for (int i = 0; i < variations.Length; i++)
                {
                    SoundGroupVariation v = variations[i];
                    if (v != null && v.VarAudio != null && v.VarAudio.time > 0f) return v;
                }
            }

            // 3) fallback: first variation
            return variations[0];
        }
    }
}
