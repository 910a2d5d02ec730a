// Stand-in for Unity.Cinemachine: the camera's lens and the Perlin noise gain src/ eases.
namespace Unity.Cinemachine
{
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineCamera : UnityEngine.MonoBehaviour
    {
        public LensSettings Lens = new LensSettings { FieldOfView = 60f };
    }

    public class CinemachineBasicMultiChannelPerlin : UnityEngine.MonoBehaviour
    {
        public float AmplitudeGain = 1f;
    }
}
