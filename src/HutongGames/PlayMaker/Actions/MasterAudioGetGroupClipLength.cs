/*
 * A PlayMaker action that finds a Master Audio sound group by name, picks one of its variations,
 * and writes the length of that variation's loaded clip, in seconds, into a float variable.
 * OnEnter runs the lookup once and finishes unless everyFrame is set, in which case OnUpdate
 * repeats it every frame. Each failed check logs a warning and returns without writing, so the
 * variable keeps whatever value it held before.
 */
using System.Linq;
using UnityEngine;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using DarkTonic.MasterAudio;

namespace HutongGames.PlayMaker.Actions
{
    [ActionCategory("Master Audio")]
	[Tooltip("Gets the length in seconds of a Master Audio Sound Group's clip and stores it in a Float variable. Reads the first variation by default, or a named variation.")]
    public class MasterAudioGetGroupClipLength : FsmStateAction 
    {
        [RequiredField]
        [Tooltip("Name of the Master Audio Sound Group.")]
        public FsmString soundGroupName;

		[Tooltip("Optional: the exact Variation name. Leave empty to use the group's first variation.")]
        public FsmString variationName;

		[Tooltip("Divide the length by the variation's pitch to get actual play duration. Off = raw clip length.")]
		public FsmBool accountForPitch;

		[RequiredField]
        [UIHint(UIHint.Variable)]
		[Tooltip("Store the clip length (in seconds) here.")]
        public FsmFloat storeLength;

        [Tooltip("Repeat every frame. Usually leave off — the length doesn't change, so call it once.")]
		public bool everyFrame;

        public override void Reset()
        {
            soundGroupName = null;
            variationName = new FsmString { UseVariable = true };
            accountForPitch = false;
           storeLength = null;
            everyFrame = false;  
        }

        public override void OnEnter()
        {
            DoGetLength();

            if (!everyFrame)
            {
                Finish();
            }
        }

        public override void OnUpdate()
        {
            DoGetLength();
        }
	
		void DoGetLength()
		{
			// With no variable to write into, the lookup is skipped entirely and no warning is
			// logged.
			if (storeLength == null || storeLength.IsNone) return;
			
			string group = soundGroupName.Value;
			if (string.IsNullOrEmpty(group))
			{
				LogWarning("Sound Group name is empty.");
				return;
			}
			
			if (MasterAudio.SafeInstance == null)
			{
				LogWarning("No Master Audio prefab found in the scene.");
				return;
			}
			
			MasterAudioGroup groupScript = MasterAudio.GrabGroup(group, false);
			if (groupScript == null)
			{
				LogWarning("Sound Group '" + group + "' was not found.");
				return;
			}
			
			// Passing true includes inactive children, so disabled variations can still be matched
			// by name or chosen as the first entry.
			SoundGroupVariation[] variations = groupScript.GetComponentsInChildren<SoundGroupVariation>(true);
			if (variations == null || variations.Length == 0)
			{
				LogWarning("Sound Group '" + group + "' has no variations.");
				return;
			}
			
			SoundGroupVariation variation = null;
			if (!string.IsNullOrEmpty(variationName.Value))
			{
				// Matching uses the GameObject name, exact and case-sensitive. If several
				// variations share a name, the first one in hierarchy order wins.
				for (int i = 0; i < variations.Length; i++)
				{
					if (variations[i] != null && variations[i].name == variationName.Value)
					{
						variation = variations[i];
						break;
					}
				}
				if (variation == null)
				{
					LogWarning("Variation '" + variationName.Value + "' was not found in group '" + group + "'.");
					return;
				}
			}
			else
			{
				// With no name given, the first variation found in the child hierarchy is used.
				variation = variations[0];
			}
			
			AudioClip clip = variation != null && variation.VarAudio != null ? variation.VarAudio.clip : null;
			if (clip == null)
			{
				// Resource-file / streaming variations have no loaded AudioClip — length
				// isn't knowable until the clip is actually loaded from disk.
				LogWarning("Variation '" + (variation != null ? variation.name : "?") + "' has no loaded AudioClip. If it's a Resource File or streaming clip, its length isn't available until it's loaded.");
				return;
			}
			
			float length = clip.length;
			if (accountForPitch.Value)
			{
				// Abs keeps the result positive for a negative pitch. A pitch at or below 0.0001
				// leaves the raw length, which avoids dividing by zero. For example, a 2 s clip at
				// pitch 0.5 stores 4 s.
				float pitch = Mathf.Abs(variation.VarAudio.pitch);
				if (pitch > 0.0001f) length = length / pitch;
			}
			
			storeLength.Value = length;
		}
	}
}
