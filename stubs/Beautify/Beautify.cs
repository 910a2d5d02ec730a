// Stand-in for Beautify.Universal: the Beautify volume override and BeautifySettings, which finds it on the scene's global Volume.
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Beautify.Universal
{
    public class Beautify : VolumeComponent
    {
        public VolumeParameter<float> blurIntensity = new VolumeParameter<float>(0f);
    }

    public static class BeautifySettings
    {
        public static Beautify settings
        {
            get
            {
                foreach (var volume in Object.FindObjectsByType<Volume>(FindObjectsSortMode.None).Where(v => v.isGlobal && v.enabled && v.profile != null))
                {
                    if (volume.profile.TryGet(out Beautify b)) return b;
                }
                return null;
            }
        }
    }
}
