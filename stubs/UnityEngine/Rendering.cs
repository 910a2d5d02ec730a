// Stand-in for the renderer side: Light, Camera, Material, Shader, textures, renderers, URP assets and volumes. Nothing is drawn; state is kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StbImageWriteSharp;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Light : Behaviour
    {
        public float intensity { get; set; } = 1f;
        public float range { get; set; } = 10f;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();
        internal static readonly Dictionary<int, float> Globals = new Dictionary<int, float>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id)) _ids[name] = id = _ids.Count + 1;
            return id;
        }

        public static void SetGlobalFloat(int nameID, float value) => Globals[nameID] = value;

        public static float GetGlobalFloat(int nameID) => Globals.TryGetValue(nameID, out float v) ? v : 0f;

        /// <summary>
        /// Any name gives a new Shader here; Unity's Shader.Find returns null when no shader of
        /// that name exists.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        internal readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();

        public Material(Shader shader) { name = shader.name; }

        public Material(Material source)
        {
            name = source.name;
            foreach (var kv in source.Textures) Textures[kv.Key] = kv.Value;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
        }

        public void SetColor(int nameID, Color value) => _colors[nameID] = value;
        public Color GetColor(int nameID) => _colors.TryGetValue(nameID, out Color c) ? c : default;
        public int[] GetTexturePropertyNameIDs() => Textures.Keys.ToArray();
        public Texture GetTexture(int nameID) => Textures.TryGetValue(nameID, out Texture t) ? t : null;
    }

    public class Texture : Object
    {
        public float mipMapBias { get; set; }
        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 = 3 }

    public sealed class Texture2D : Texture
    {
        private readonly byte[] _pixels;

        /// <summary>
        /// textureFormat and mipChain are ignored here: the buffer is always three bytes a pixel
        /// and has no mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            _pixels = new byte[width * height * 3];
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            // The screen and render textures are blank, as the renderer draws nothing.
            Array.Clear(_pixels, 0, _pixels.Length);
        }

        public void Apply() { }

        public byte[] EncodeToPNG()
        {
            using var stream = new MemoryStream();
            new ImageWriter().WritePng(_pixels, width, height, ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }

        public byte[] EncodeToJPG(int quality)
        {
            using var stream = new MemoryStream();
            new ImageWriter().WriteJpg(_pixels, width, height, ColorComponents.RedGreenBlue, stream, quality);
            return stream.ToArray();
        }
    }

    public sealed class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Renderer : Component
    {
        private Material[] _materials = new Material[0];

        public bool enabled { get; set; } = true;
        public Material[] sharedMaterials { get => _materials; set => _materials = value ?? new Material[0]; }
        public Material sharedMaterial { get => _materials.FirstOrDefault(); set => _materials = new[] { value }; }
        /// <summary>
        /// Unity's getter gives this renderer its own copy of the shared material on first use.
        /// Here it returns the shared one, so a change reaches every renderer using it.
        /// </summary>
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        public bool receiveShadows { get; set; } = true;
        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;
        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;
    }

    public sealed class MeshRenderer : Renderer
    {
    }

    public enum LineTextureMode { Stretch, Tile }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[2];

        public bool useWorldSpace { get; set; } = true;
        public int numCapVertices { get; set; }
        public LineTextureMode textureMode { get; set; }
        public float startWidth { get; set; } = 1f;
        public float endWidth { get; set; } = 1f;
        public Color startColor { get; set; } = new Color(1f, 1f, 1f);
        public Color endColor { get; set; } = new Color(1f, 1f, 1f);

        public int positionCount
        {
            get => _positions.Length;
            set => Array.Resize(ref _positions, value);
        }

        public void SetPosition(int index, Vector3 position) => _positions[index] = position;
        public Vector3 GetPosition(int index) => _positions[index];
    }

    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public RenderTexture targetTexture { get; set; }

        public static Camera main
            => FindObjectsByType<Camera>(FindObjectsSortMode.None).FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        public void Render()
        {
            // The renderer draws nothing; the target texture keeps its blank contents.
        }

        /// <summary>
        /// The ray starts at the camera's position here; Unity starts it on the near clip plane.
        /// </summary>
        public Ray ScreenPointToRay(Vector3 pos)
        {
            float aspect = (float)Screen.width / Screen.height;
            float tanHalf = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            float nx = pos.x / Screen.width * 2f - 1f;
            float ny = pos.y / Screen.height * 2f - 1f;
            var local = new Vector3(nx * tanHalf * aspect, ny * tanHalf, 1f);
            return new Ray(transform.position, transform.rotation * local);
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }

    public enum LightProbeUsage { Off, BlendProbes }

    public enum ReflectionProbeUsage { Off, BlendProbes }

    public class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        internal static RenderPipelineAsset Current;

        public static RenderPipelineAsset currentRenderPipeline => Current;
    }

    public class VolumeParameter<T>
    {
        public T value { get; set; }
        public bool overrideState { get; set; }

        public VolumeParameter(T value, bool overrideState = false)
        {
            this.value = value;
            this.overrideState = overrideState;
        }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public sealed class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        public float renderScale { get; set; } = 1f;
    }

    public sealed class DepthOfField : VolumeComponent
    {
        public VolumeParameter<float> focusDistance = new VolumeParameter<float>(10f);
    }
}
