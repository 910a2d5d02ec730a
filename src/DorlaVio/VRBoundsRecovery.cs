using UnityEngine;
using UnityEngine.Events;

namespace DorlaVio
{
    /// <summary>Drop on your XR Origin. Leashes the head to the fixed snap anchor by nudging the rig back.</summary>
    [DefaultExecutionOrder(150)] // run after camera + anchor update in LateUpdate
    public class VRBoundsRecovery : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("The VR/HMD eye camera. Falls back to Camera.main if left empty.")]
        public Camera vrCamera;

        [Tooltip("The XR Origin transform -- the object that moves the whole rig (your 'XR Origin (XR Rig)'). " +
                 "This is what gets nudged to pull the head back. NOT the camera, and NOT CameraOffset.")]
        public Transform xrOrigin;

        [Tooltip("The fixed valid anchor -- the same empty parked on the snap point by VRSnapAnchor and fed to VRWallClipDetector.bodyAnchor.")]
        public Transform anchor;

        [Header("Leash")]
        [Tooltip("Maximum horizontal distance (metres) the head may be from the anchor. " +
                 "Within this the player leans freely; beyond it the origin is pushed to hold the head at this radius. " +
                 "Set to your genuine lean / room-scale budget so normal movement is untouched and only the excessive " +
                 "lean of a ratchet attempt hits the leash.")]
        public float leashRadius = 0.6f;

        [Tooltip("Ignore vertical displacement so crouch/stand at the snap point doesn't trigger a pull. Usually true.")]
        public bool horizontalOnly = true;

        [Tooltip("Cap on how fast (m/s) the origin catches up when the head is already well past the leash " +
                 "(e.g. after enabling this, or a big single-frame lunge). " +
                 "Keep it such that maxRecoverySpeed * your frame time stays below VRSnapAnchor.jumpThreshold " +
                 "so the pull is never mistaken for a teleport. 5 m/s is safe at Quest frame rates.")]
        public float maxRecoverySpeed = 5f;

        [Header("Gating (optional)")]
        [Tooltip("Only push while the view is substantially obscured, so the reposition happens under black" +
                 " (most comfortable). Requires a detector reference. Off = always leash " +
                 "(catches strays that don't trip the blackout too, with visible-but-masked motion).")]
        public bool onlyWhileObscured;

        [Tooltip("The detector whose CurrentAmount gates the push when onlyWhileObscured is on.")]
        public VRWallClipDetector detector;

        [Range(0f, 1f)]
        [Tooltip("Obscured amount at/above which pushing is allowed (when onlyWhileObscured is on). ~0.85 = essentially black.")]
        public float obscuredThreshold = 0.85f;

        [Header("Events")]
        [Tooltip("Fired when the head first crosses the leash and the pull begins.")]
        public UnityEvent onLeashEngaged;

        [Tooltip("Fired when the head returns inside the leash and the pull stops.")]
        public UnityEvent onLeashReleased;

        [Header("Diagnostics")]
        [Tooltip("Log leash state and per-frame correction. Use with 'adb logcat -s Unity' to tune leashRadius on device.")]
        public bool verboseLogging;

        /// <summary>True while the rig is being pulled back toward the anchor this frame.</summary>
        public bool IsRecovering { get; private set; }

        /// <summary>Current head-from-anchor distance (horizontal when horizontalOnly is on).</summary>
        public float CurrentDisplacement { get; private set; }

        private void Awake()
        {
            // Resolved once; a camera that becomes main later is not picked up.
            if (vrCamera == null) vrCamera = Camera.main;
            if (vrCamera == null) Debug.LogError("VRBoundsRecovery: no camera assigned and no Camera.main.");
            if (xrOrigin == null) Debug.LogError("VRBoundsRecovery: no xrOrigin assigned -- nothing to push.");
        }

        private void LateUpdate()
        {
            // A missing anchor is not reported in Awake; the leash just stays idle until one is
            // assigned.
            if (vrCamera == null || xrOrigin == null || anchor == null) return;

            Vector3 headPos = vrCamera.transform.position;

            // XZ displacement from the valid anchor.
            Vector3 toAnchor = headPos - anchor.position;
            if (horizontalOnly) toAnchor.y = 0f;
            // With horizontalOnly, crouching or standing over the anchor never counts toward the
            // leash.
            float displacement = toAnchor.magnitude;
            CurrentDisplacement = displacement;

            // Strictly greater, so a head exactly on the radius is treated as inside.
            bool overLeash = displacement > leashRadius;

            // Edge-fire the leash events so callers can hook audio/haptics/UI without polling.
            if (overLeash && !IsRecovering)
            {
                IsRecovering = true;
                onLeashEngaged?.Invoke();
                if (verboseLogging) Debug.Log($"[BoundsRecovery] leash engaged @ {displacement:F3}m");
            }
            else if (!overLeash && IsRecovering)
            {
                IsRecovering = false;
                onLeashReleased?.Invoke();
                if (verboseLogging) Debug.Log("[BoundsRecovery] leash released");
            }

            // The engage/release events above fire before the obscured gate. Engaged can therefore
            // fire on a frame where no push happens.
            if (!overLeash) return;

            // Optional gate: only pull while the view is already blacked out.
            if (onlyWhileObscured)
            {
                // With onlyWhileObscured on and no detector, the amount reads as 0 and the rig is
                // never pushed.
                float amt = detector != null ? detector.CurrentAmount : 0f;
                if (amt < obscuredThreshold)
                {
                    if (verboseLogging)
                        Debug.Log($"[BoundsRecovery] past leash but not yet obscured " +
                                  $"(amt {amt:F2}) -- holding push");
                    return;
                }
            }

            // How far past the leash we've drifted.
            float overshoot = displacement - leashRadius;

            // Ease the origin toward the leash line, not straight to the anchor line.
            // Per-frame cap keeps a normal frame's correction well under jumpThreshold
            // so it can never be double-read as a teleport.
            float step = Mathf.Min(overshoot, maxRecoverySpeed * Time.unscaledDeltaTime);

            // Shove the XR Origin (the whole rig) so the head comes back.
            // Push opposite to displacement => head moves toward the anchor.
            Vector3 dir = (anchor.position - headPos);
            if (horizontalOnly) dir.y = 0f;
            // Only the direction is kept; the length comes from 'step', so the head ends no closer
            // than the leash line.
            Vector3 shove = dir.normalized * step;

            Vector3 p = xrOrigin.position;
            p.x += shove.x;
            p.z += shove.z;
            // In horizontal mode shove.y is already 0; skipping Y also leaves the rig height
            // untouched.
            if (!horizontalOnly) p.y += shove.y;
            // Shifting the origin carries the camera by the same offset, so VRSnapAnchor sees it
            // next frame as a head move of 'step'. If that ever exceeded jumpThreshold, the anchor
            // would re-park at the displaced head and the leash would lose its reference.
            xrOrigin.position = p;

            if (verboseLogging)
                Debug.Log($"[BoundsRecovery] disp={displacement:F3} over={overshoot:F3} " +
                          $"step={step:F3}");
        }

        private void OnDisable()
        {
            // Don't leave a dangling "recovering" state if this component is switched off mid-push.
            if (IsRecovering)
            {
                // Pairs every engaged event with a release so listeners are not left in the pulled
                // state.
                IsRecovering = false;
                onLeashReleased?.Invoke();
            }
        }
    }
}
