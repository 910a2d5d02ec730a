using UnityEngine;

namespace DorlaVio
{
    /// <summary>Drop on your XR Origin root. Re-parks the anchor at the head whenever a teleport is detected.</summary>
    [DefaultExecutionOrder(50)] // run late so CameraOffset / hardware move the head first
    public class VRSnapAnchor : MonoBehaviour
    {
        [Header("References")]
        [Tooltip("The VR/HMD eye camera. Falls back to Camera.main if left empty.")]
        public Camera vrCamera;

        [Tooltip("A plain empty GameObject, parked on each snap point and used as the fader's bodyAnchor. " +
                 "MUST be at the scene root (not parented to the rig) so it stays fixed when the head leans out.")]
        public Transform anchorObject;

        [Header("Teleport Detection")]
        [Tooltip("If the camera moves further than this in a SINGLE frame it is treated as a teleport " +
                 "and the anchor re-parks. Set it below your smallest snap-point spacing and above any " +
                 "lean / turn-arc head movement. ~0.75m suits most pieces; physical movement never covers " +
                 "this much in one frame, so only a teleport trips it.")]
        public float jumpThreshold = 0.75f;

        [Tooltip("Park the anchor at the head's horizontal position but keep the anchor object's existing Y " +
                 "(e.g. floor height). Off = park at the full head position including height.")]
        public bool keepAnchorHeight;

        [Header("Diagnostics")]
        [Tooltip("Log teleport detections and jump distances. Use with 'adb logcat -s Unity' to tune jumpThreshold on device.")]
        public bool verboseLogging;

        private Vector3 _lastCamPos;
        private bool _initialised;

        private void Awake()
        {
            if (vrCamera == null) vrCamera = Camera.main;
            if (vrCamera == null) Debug.LogError("VRSnapAnchor: no camera assigned and no Camera.main found.");
            if (anchorObject == null) Debug.LogError("VRSnapAnchor: no anchorObject assigned.");
        }

        private void LateUpdate()
        {
            if (vrCamera == null || anchorObject == null) return;

            Vector3 headPos = vrCamera.transform.position;

            // The first valid frame always parks at the head, wherever the anchor sat in the
            // scene. There is no previous position to compare against yet.
            if (!_initialised)
            {
                ParkAnchor(headPos);
                _lastCamPos = headPos;
                _initialised = true;
                return;
            }

            // Full 3D distance, including height, even when keepAnchorHeight is on. A vertical
            // jump over the threshold also counts as a teleport.
            float camJump = Vector3.Distance(headPos, _lastCamPos);

            // Strictly greater: a jump of exactly jumpThreshold does not re-park.
            if (camJump > jumpThreshold)
            {
                // Snap-to-point teleport: the head moved far in one frame. Re-park the anchor here so the
                // valid position always tracks wherever the player actually stands. From this frame on the
                // detector measures small deltas again until the next teleport. X AND Z both re-zero.
                ParkAnchor(headPos);
                if (verboseLogging)
                    Debug.Log($"[VRSnapAnchor] teleport detected (jump {camJump:F2}m) " +
                              $"-> anchor parked at {anchorObject.position}");
            }

            // Updated every frame, so the threshold is per frame. A walk that covers any distance
            // slowly never re-parks.
            _lastCamPos = headPos;
        }

        private void ParkAnchor(Vector3 headPos)
        {
            Vector3 p = headPos;
            // Keeps whatever Y the anchor had before, so its height is fixed by scene placement,
            // not the head.
            if (keepAnchorHeight) p.y = anchorObject.position.y;
            anchorObject.position = p;
        }
    }
}
