using UnityEngine;

/// <summary>
/// Detects when the player's head (the HMD camera) nears/crosses an environment
/// surface and outputs a smoothed 0..1 "clip amount" for screen-fade / blur.
/// </summary>
[DefaultExecutionOrder(100)] // run after the XR rig has written the head pose this frame
public class VRWallClipDetector : MonoBehaviour
{
    [Header("References")]
    [Tooltip("The VR/HMD camera. Falls back to Camera.main if left empty.")]
    public Camera vrCamera;

    [Tooltip("Optional. A transform kept in valid space (e.g. the player capsule at neck height). If set, casts originate here instead of from the last-known-valid head position. Keep it clear of walls.")]
    public Transform bodyAnchor;

    [Header("Detection")]
    [Tooltip("Layers considered solid environment.")]
    public LayerMask environmentMask = ~0;

    [Tooltip("Cast radius in metres. Roughly the camera near-clip extent plus a margin so the fade starts just before the player sees through.")]
    public float castRadius = 0.08f;

    [Tooltip("How far the head can poke into a wall before the screen is fully obscured (metres).")]
    public float maxPenetration = 0.25f;

    public QueryTriggerInteraction triggerInteraction = QueryTriggerInteraction.Ignore;

    [Tooltip("Optional safety net: also obscure if the head sphere overlaps any environment collider, even without crossing a tracked surface (catches spawning inside geometry). May cause partial fades when the player simply peeks very close to a wall, so it's off by default.")]
    public bool useProximitySafetyNet = false;

    [Range(0f, 1f)] public float proximitySafetyAmount = 0.6f;

    [Header("Fade Response")]
    [Tooltip("Ramp-up speed when clipping (units per second).")]
    public float fadeInSpeed = 12f;

    [Tooltip("Recovery speed when clear (units per second).")]
    public float fadeOutSpeed = 6f;

    /// <summary>0 = head clear, 1 = head effectively inside a wall.</summary>
    public float CurrentAmount { get; private set; }

    [Header("Blur Output (optional)")]
    [Tooltip("Also push the amount to a global shader float so a URP Full Screen Pass blur can read it. See VRClipBlur.shader.")]
    public bool driveBlurGlobal = false;
    public string blurGlobalName = "_BlurStrength";
    private int _blurId;

    private Vector3 _lastSafePos;
    private bool _hasSafe;

    void Awake()
    {
        if (vrCamera == null) vrCamera = Camera.main;
        // The ID is resolved once, so changing blurGlobalName after Awake has no effect.
        _blurId = Shader.PropertyToID(blurGlobalName);
    }

    void LateUpdate()
    {
        if (vrCamera == null) return;

        Vector3 head = vrCamera.transform.position;
        float target = 0f;

        // Pick a starting point the head is known to be in free space.
        Vector3 start = bodyAnchor != null ? bodyAnchor.position
                      : (_hasSafe ? _lastSafePos : head);

        Vector3 dir = head - start;
        float dist = dir.magnitude;

        // When head and start coincide, no cast is made and target stays 0.
        if (dist > 0.0001f)
        {
            Vector3 n = dir / dist;
            // SphereCast = camera near-clip proxy: triggers as soon as geometry
            // comes within castRadius of the head along the path.
            if (Physics.SphereCast(start, castRadius, n, out RaycastHit hit, dist,
                                   environmentMask, triggerInteraction))
            {
                // hit.distance is how far the cast travelled before contact;
                // the remainder of the path is how deep into the wall the head is.
                float pen = hit.distance > 0f ? (dist - hit.distance) : maxPenetration;
                target = Mathf.Clamp01(pen / Mathf.Max(maxPenetration, 0.0001f));
            }
            else if (bodyAnchor == null)
            {
                // Head is across free space; remember it as a safe anchor.
                _lastSafePos = head;
                _hasSafe = true;
            }
        }
        else if (bodyAnchor == null && !_hasSafe)
        {
            _lastSafePos = head;
            _hasSafe = true;
        }

        // Optional proximity safety net: catches spawning/teleporting inside
        // geometry where no surface was ever crossed. Off by default because it
        // can cause partial fades when the player simply peeks close to a wall.
        if (useProximitySafetyNet && target < proximitySafetyAmount
            && Physics.CheckSphere(head, castRadius, environmentMask, triggerInteraction))
        {
            target = Mathf.Max(target, proximitySafetyAmount);
        }

        // Smooth, with independent in/out speeds for a comfortable recovery.
        float speed = target > CurrentAmount ? fadeInSpeed : fadeOutSpeed;
        // Unscaled time keeps the fade moving when timeScale is 0. At 12/s a full fade-in takes
        // about 0.083 s; at 6/s recovery takes about 0.167 s.
        CurrentAmount = Mathf.MoveTowards(CurrentAmount, target, speed * Time.unscaledDeltaTime);

        if (driveBlurGlobal)
            Shader.SetGlobalFloat(_blurId, CurrentAmount);
    }
}
