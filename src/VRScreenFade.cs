using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Renders a full-screen overlay quad in front of the head-mounted camera and
/// fades its opacity by the wall-clip amount from VRWallClipDetector.
///
/// WHY AN OVERLAY (not a colour tint): camera background colour has no transparency
/// and a tint only recolours the world render. A quad just in front of the XR camera
/// is the reliable way to obscure the whole visible display in VR.
/// </summary>
[RequireComponent(typeof(VRWallClipDetector))]
[DefaultExecutionOrder(200)]
public class VRScreenFade : MonoBehaviour
{
    [Header("Material (assign in Inspector!)")]
    [Tooltip("A Material using the Custom/VROverlayFade shader. Assigning it here prevents the shader from being stripped from device builds. The component instances a copy at runtime, so the asset is not modified.")]
    public Material overlayMaterial;

    [Header("Appearance")]
    public Color color = Color.black;
    [Range(0f, 1f)] public float maxAlpha = 1f;

    [Tooltip("Distance in front of the camera to place the overlay (metres). Keep it just beyond the near clip plane.")]
    public float quadDistance = 0.1f;

    [Tooltip("Assumed total field of view used to size the quad so it always fills the view, including wide-FOV headsets.")]
    public float assumedFov = 150f;

    [Tooltip("Optional curve to shape alpha from the raw 0..1 amount.")]
    public AnimationCurve response = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    VRWallClipDetector _detector;
    Camera _cam;
    Material _mat;

    // Cached shader property IDs, avoids string lookups every frame.
    static readonly int ColorId = Shader.PropertyToID("_Color");

    void Awake()
    {
        _detector = GetComponent<VRWallClipDetector>();
        // Falls back to Camera.main when the detector has no vrCamera assigned.
        _cam = _detector.vrCamera != null ? _detector.vrCamera : Camera.main;

        if (overlayMaterial == null)
        {
            Debug.LogError("VRScreenFade: 'overlayMaterial' is not assigned. Create a Material from the Custom/VROverlayFade shader and assign it in the Inspector, or it will not appear in device builds.");
            // Disabling stops LateUpdate. _mat stays null if the component is enabled again later.
            enabled = false;
            return;
        }
        if (_cam == null)
        {
            Debug.LogError("VRScreenFade: no camera found (vrCamera unset and no Camera.main).");
            enabled = false;
            return;
        }

        BuildOverlay();
    }

    void BuildOverlay()
    {
        // Quad primitive as overlay; destroy its collider (built-in Quad includes one).
        var quad = GameObject.CreatePrimitive(PrimitiveType.Quad);
        quad.name = "VRFadeOverlay";
        // Without this, the quad's collider, parented to the head, could be hit by the detector's
        // casts, because its default mask includes every layer.
        Destroy(quad.GetComponent<Collider>());

        var t = quad.transform;
        t.SetParent(_cam.transform, false);
        // If quadDistance is inside the near clip plane, the quad is clipped away and no fade
        // shows.
        t.localPosition = new Vector3(0f, 0f, quadDistance);
        t.localRotation = Quaternion.identity;

        // Size to fill the view: view height at distance d given vertical FOV.
        // half-height = d * tan(fov/2); use assumedFov for both axes with some margin.
        float halfFovRad = assumedFov * 0.5f * Mathf.Deg2Rad;
        // With 150° and 0.1 m: tan(75°)≈3.732, so 0.1×3.732×1.3×2 ≈ 0.97 m per side. assumedFov
        // must stay below 180, where tan grows without bound.
        float viewSize = quadDistance * Mathf.Tan(halfFovRad) * 1.3f * 2f;
        t.localScale = new Vector3(viewSize, viewSize, 1f);

        // A runtime instance is not released with the GameObject, so OnDestroy destroys it.
        _mat = new Material(overlayMaterial); // instance, never modifies the asset
        var c = color;
        c.a = 0f;
        _mat.SetColor(ColorId, c); // invisible at rest

        var mr = quad.GetComponent<MeshRenderer>();
        mr.sharedMaterial = _mat;
        mr.shadowCastingMode = ShadowCastingMode.Off;
        mr.receiveShadows = false;
        mr.lightProbeUsage = LightProbeUsage.Off;
        mr.reflectionProbeUsage = ReflectionProbeUsage.Off;
    }

    void LateUpdate() // after detector (DefaultExecutionOrder) and before render
    {
        // Guards the case where Awake disabled the component and it is enabled again.
        if (_mat == null) return;
        float a = response.Evaluate(_detector.CurrentAmount) * maxAlpha;
        var c = color;
        // The response curve can return values outside 0..1, so alpha is clamped after scaling.
        c.a = Mathf.Clamp01(a);
        _mat.SetColor(ColorId, c);
    }

    void OnDestroy()
    {
        if (_mat != null) Destroy(_mat);
    }
}
