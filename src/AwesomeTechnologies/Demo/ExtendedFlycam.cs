/*
 * Runs a look-around camera rig. The player rotates it by dragging the mouse or swiping one
 * finger, zooms with the wheel or a pinch, and sends it to hotspot objects picked by a click or
 * tap raycast. Each frame, Update does one of two things. If a hotspot move is in progress, it
 * advances that move, which then controls position and rotation. Otherwise it turns input into
 * target yaw, pitch and field of view, which SmoothRotation and SmoothZoom ease toward. Hotspots
 * are direct children of one parent, and their sibling order decides which ones are neighbours for
 * visibility and for the vertical look-ahead. A move follows a straight line or a sine-shaped bow
 * set by optional child handles. Events fire when a hotspot is clicked and when it is reached.
 */
using Unity.Cinemachine;
using UnityEngine;

namespace AwesomeTechnologies.Demo
{
    /// <summary>
    /// LookTransform receives the rotation, while RigRootToMove receives the travel. When neither
    /// is assigned, they are this object and its parent, so rotation and translation sit on
    /// separate transforms.
    /// </summary>
    public class ExtendedFlycam : MonoBehaviour
    {
        [Header("Look Target")]
        public Transform LookTransform;

        [Header("Look Around")]
        public float MouseSensitivity = 0.18f;
        /// <summary>
        /// Degrees per pixel of touch deltaPosition. A 100-pixel swipe at 0.12 turns the target by
        /// 12 degrees.
        /// </summary>
        public float TouchSensitivity = 0.12f;
        /// <summary>
        /// Multiplied by Time.deltaTime to give the lerp fraction. At 60 fps a value of 10 closes
        /// about a sixth of the remaining gap each frame. Because the lerp clamps its fraction to
        /// 1, values at or above the frame rate snap straight to the target.
        /// </summary>
        public float RotationSmoothSpeed = 10f;

        [Header("Invert Look")]
        public bool InvertMouseX = false;
        public bool InvertMouseY = false;
        public bool InvertTouchX = false;
        public bool InvertTouchY = false;

        [Header("Pitch Clamp")]
        public float MinPitch = -80f;
        public float MaxPitch = 80f;

        [Header("Cameras")]
        public Camera RaycastCamera;
        /// <summary>
        /// Receives the zoom when no Cinemachine camera is set. Falls back to RaycastCamera.
        /// </summary>
        public Camera FovCamera;

        [Header("Cinemachine")]
        public CinemachineCamera CinemachineFovCamera;

        [Header("Zoom")]
        public bool ControlCameraFOV = true;
        public float StartingFOV = 60f;
        public float MinFOV = 40f;
        public float MaxFOV = 80f;
        /// <summary>
        /// One wheel notch up (scroll 1) lowers the target by 8 degrees, which narrows the view.
        /// </summary>
        public float MouseWheelZoomSensitivity = 8f;
        /// <summary>
        /// Applied per pixel of change in finger separation. Fingers spreading from 200 to 240
        /// pixels apart lower the target by 40 × 0.05 = 2 degrees.
        /// </summary>
        public float PinchZoomSensitivity = 0.05f;
        public float ZoomSmoothSpeed = 10f;

        [Header("Mouse Input")]
        public bool RequireMouseButtonHeld = true;
        public int MouseButton = 0;
        /// <summary>
        /// Only colliders on these layers are hit. Trigger colliders are always ignored by the
        /// raycast.
        /// </summary>
        public LayerMask HotspotLayerMask = 1 << 6;
        public float HotspotRayDistance = 500f;

        [Tooltip("How far the finger / mouse may travel and still count as a tap or click instead of a swipe or drag.")]
        public float MaxClickMovement = 8f;

        [Header("Tap To Select")]
        [Tooltip("ON: hotspots need a double tap on touch screens (original behaviour). OFF: a single tap selects a hotspot.")]
        public bool RequireDoubleTapOnTouch = true;

        [Tooltip("Maximum time between the two taps of a double tap. Only used when RequireDoubleTapOnTouch is ON.")]
        public float DoubleTapTime = 0.35f;

        [Tooltip("Maximum distance between the two taps of a double tap. Only used when RequireDoubleTapOnTouch is ON.")]
        public float DoubleTapMaxDistance = 60f;

        [Tooltip("Longest a finger may stay down and still count as a tap. Stops a slow look-around-and-release from selecting a hotspot. Set to 0 to disable this check.")]
        public float MaxTapDuration = 0.6f;

        [Header("Hotspots")]
        public Transform RigRootToMove;
        /// <summary>
        /// When true, only the siblings directly before and after the current hotspot stay active.
        /// When false, only the current hotspot is hidden and every other one keeps its state.
        /// </summary>
        public bool OnlyEnableAdjacentHotspots = true;

        [Header("Starting Hotspot")]
        public GameObject StartingDisabledHotspot;

        [Header("Hotspot Visibility")]
        public Transform HotspotsParent;

        [Header("Hotspot Movement")]
        public float MoveDuration = 1.25f;
        /// <summary>
        /// Maps linear move progress to eased progress. Curve values outside 0..1 overshoot on
        /// straight moves but are clamped on curved ones.
        /// </summary>
        public AnimationCurve MoveEase = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        /// <summary>
        /// When false, every alignment direction is flattened onto the horizontal plane, so an
        /// aligned arrival leaves the view level.
        /// </summary>
        public bool AlignPitchToo = false;
        public bool AlignToHotspotForward = true;
        /// <summary>
        /// Used only when the vertical look-ahead is off or finds no direction.
        /// </summary>
        public HotspotAlignmentMode AlignmentMode = HotspotAlignmentMode.ClosestForwardOrBackward;

        [Header("Vertical Movement Flags")]
        public bool IsMovingUpwards = false;
        public bool IsMovingDownwards = false;

        [Header("Vertical Hotspot Look")]
        public bool LookAtAdjacentHotspotByVerticalDirection = false;
        public bool PreventOppositeVerticalAdjacentLook = false;

        [Range(-1f, 1f)]
        public float VerticalAdjacentLookMinimumTravelDot = 0.2f;

        [Header("Curved Hotspot Movement")]
        public bool UseCurveHandles = true;
        /// <summary>
        /// Children of a hotspot whose names start with this text are curve handles. Any text after
        /// the prefix is parsed as that handle's strength.
        /// </summary>
        public string CurveHandlePrefix = "Curve";
        public float DefaultCurveStrength = 1.0f;
        /// <summary>
        /// Used twice: as the per-frame height change that sets the moving flags, and as the total
        /// height change that decides whether a move is vertical at all.
        /// </summary>
        public float VerticalMovementThreshold = 0.001f;
        /// <summary>
        /// When the primary neighbour is rejected for facing against travel, the neighbour on the
        /// other side is tried instead.
        /// </summary>
        public bool TryOppositeAdjacentHotspotWhenBlocked = true;

        [Header("Events")]
        [Tooltip("Fired the instant the player clicks / taps a hotspot, before the camera starts moving. Passes the clicked hotspot GameObject.")]
        public HotspotEvent OnHotspotClicked;

        [Tooltip("Fired when the camera finishes moving to a hotspot. Passes the arrived hotspot GameObject.")]
        public HotspotEvent OnHotspotReached;

        [Header("Control")]
        public bool InputEnabled = true;

        /// <summary>
        /// Input and arrival write the target angles. SmoothRotation moves the current angles
        /// toward them, and the current angles are what LookTransform shows.
        /// </summary>
        private float _targetYaw;
        private float _targetPitch;
        private float _currentYaw;
        private float _currentPitch;
        /// <summary>
        /// The zoom goal, kept inside MinFOV..MaxFOV by every writer. SmoothZoom eases the live
        /// lens toward it.
        /// </summary>
        private float _targetFOV;

        private Vector2 _lastMousePosition;
        private Vector2 _mouseDownPosition;
        /// <summary>
        /// True from button-down until button-up. It is also cleared on any frame with touches,
        /// which drops the press so it cannot become a click.
        /// </summary>
        private bool _mouseWasDragging;
        private float _mouseMaxDistanceFromDown;

        private Vector2 _lastTapPosition;
        /// <summary>
        /// -100 marks that no first tap is pending. Time.time minus -100 is at least 100 seconds,
        /// far above DoubleTapTime, so the next tap is never read as a second tap.
        /// </summary>
        private float _lastTapTime = -100f;

        private Vector2 _touchStartPosition;
        private float _touchStartTime;
        private float _touchMaxDistanceFromStart;
        /// <summary>
        /// -1 means no finger is being tracked.
        /// </summary>
        private int _activeTouchFingerId = -1;
        /// <summary>
        /// Set only when a single finger's Began phase is seen. Pinching, adopting a finger
        /// mid-gesture and ending a sequence all clear it.
        /// </summary>
        private bool _touchCanBecomeTap;

        private bool _isMovingToHotspot;
        private Vector3 _moveStartPosition;
        private Vector3 _moveTargetPosition;
        private bool _useCurveForCurrentMove;
        /// <summary>
        /// The point the curved path passes through at eased progress 0.5.
        /// </summary>
        private Vector3 _moveCurvePoint;
        private float _moveTimer;
        /// <summary>
        /// The rig's height on the previous move frame, compared against the new height to set the
        /// vertical flags.
        /// </summary>
        private float _previousMovementY;
        /// <summary>
        /// The start and end of the rotation slerp that runs alongside the move.
        /// </summary>
        private Quaternion _rotationBeforeHotspotAlign;
        private Quaternion _rotationTargetFromHotspot;

        /// <summary>
        /// The hotspot being travelled to or stood at. It is set as soon as a move starts and kept
        /// inactive.
        /// </summary>
        private GameObject _currentDisabledHotspot;
        /// <summary>
        /// Changes only on arrival, in Start or through SetCurrentHotspot, so during travel it
        /// still names the hotspot that was left.
        /// </summary>
        private GameObject _arrivedHotspot;

        /// <summary>
        /// True from the first frame with two or more touches until a frame with fewer. While set,
        /// _lastPinchDistance holds the previous frame's finger separation.
        /// </summary>
        private bool _wasPinching;
        private float _lastPinchDistance;

        private void Start()
        {
            // Must come first, because every step below reads LookTransform.
            ResolveReferences();

            Vector3 startingEuler = LookTransform.eulerAngles;
            _targetYaw = startingEuler.y;
            // eulerAngles.x lies in 0..360, so a view tilted 10 degrees up reads 350.
            // NormalizeAngle turns that into -10, which lines up with MinPitch and MaxPitch.
            _targetPitch = NormalizeAngle(startingEuler.x);
            _currentYaw = _targetYaw;
            _currentPitch = _targetPitch;

            // The clamped value is written back into the public field.
            StartingFOV = Mathf.Clamp(StartingFOV, MinFOV, MaxFOV);
            _targetFOV = StartingFOV;
            ApplyStartingFOV();

            IsMovingUpwards = false;
            IsMovingDownwards = false;

            // With a starting hotspot, its neighbours are shown. Without one, in adjacency mode,
            // every direct child of HotspotsParent is deactivated.
            if (StartingDisabledHotspot != null)
            {
                _currentDisabledHotspot = StartingDisabledHotspot;
                _arrivedHotspot = StartingDisabledHotspot;

                if (HotspotsParent == null && StartingDisabledHotspot.transform.parent != null)
                {
                    HotspotsParent = StartingDisabledHotspot.transform.parent;
                }

                UpdateHotspotVisibilityAroundCurrent();
            }
            else if (OnlyEnableAdjacentHotspots && HotspotsParent != null)
            {
                DisableAllDirectHotspotsUnderParent();
            }
        }

        private void Update()
        {
            // While moving, UpdateHotspotMovement alone sets position and rotation, and
            // SmoothRotation is skipped so it does not pull against the slerp. Zoom keeps easing.
            if (_isMovingToHotspot)
            {
                UpdateHotspotMovement();
                SmoothZoom();
                return;
            }

            if (!InputEnabled)
            {
                ResetInputState();
                SmoothZoom();
                return;
            }

            // Mouse is read first and backs off on frames with touches. Smoothing runs last, so it
            // uses this frame's new targets.
            HandleMouseInput();
            HandleTouchInput();
            HandleMouseWheelZoom();

            SmoothRotation();
            SmoothZoom();
        }

        /// <summary>
        /// Each reference falls back to the one resolved before it. If Camera.main is also null,
        /// both cameras stay null: raycasts return early, and zoom has no effect unless a
        /// Cinemachine camera is assigned.
        /// </summary>
        private void ResolveReferences()
        {
            if (LookTransform == null)
            {
                LookTransform = transform;
            }

            if (RaycastCamera == null)
            {
                RaycastCamera = Camera.main;
            }

            if (FovCamera == null)
            {
                FovCamera = RaycastCamera;
            }

            if (RigRootToMove == null)
            {
                if (LookTransform.parent != null)
                {
                    RigRootToMove = LookTransform.parent;
                }
                else
                {
                    RigRootToMove = LookTransform;
                }
            }
        }

        /// <summary>
        /// Snaps the lens to StartingFOV, so the view opens at that value instead of easing toward
        /// it from the camera's own setting.
        /// </summary>
        private void ApplyStartingFOV()
        {
            if (!ControlCameraFOV)
            {
                return;
            }

            if (CinemachineFovCamera != null)
            {
                // The lens is copied out, changed and assigned back. Changing the copy alone would
                // leave the camera unaffected.
                LensSettings lens = CinemachineFovCamera.Lens;
                lens.FieldOfView = StartingFOV;
                CinemachineFovCamera.Lens = lens;
            }
            else if (FovCamera != null)
            {
                FovCamera.fieldOfView = StartingFOV;
            }
        }

        private void HandleMouseInput()
        {
            // A touch anywhere ends any pending mouse press, so touch and mouse cannot both rotate
            // in one frame.
            if (Input.touchCount > 0)
            {
                _mouseWasDragging = false;
                return;
            }

            if (Input.GetMouseButtonDown(MouseButton))
            {
                _mouseDownPosition = Input.mousePosition;
                _lastMousePosition = Input.mousePosition;
                _mouseMaxDistanceFromDown = 0f;
                _mouseWasDragging = true;
            }

            // The drag continues only while the press started by GetMouseButtonDown is still open.
            bool buttonStillCountsAsHeld = !RequireMouseButtonHeld || Input.GetMouseButton(MouseButton);

            if (buttonStillCountsAsHeld && _mouseWasDragging)
            {
                Vector2 currentMousePosition = Input.mousePosition;
                Vector2 delta = currentMousePosition - _lastMousePosition;
                _lastMousePosition = currentMousePosition;

                // Keeps the farthest distance ever reached from the press point. This is what
                // stops an out-and-back drag from passing as a click.
                _mouseMaxDistanceFromDown = Mathf.Max(
                    _mouseMaxDistanceFromDown,
                    Vector2.Distance(_mouseDownPosition, currentMousePosition)
                );

                float yawDirection = InvertMouseX ? -1f : 1f;
                // Screen y grows upward, so the default -1 makes an upward drag lower pitch, which
                // tilts the view up.
                float pitchDirection = InvertMouseY ? 1f : -1f;

                _targetYaw += delta.x * MouseSensitivity * yawDirection;
                _targetPitch += delta.y * MouseSensitivity * pitchDirection;
                _targetPitch = Mathf.Clamp(_targetPitch, MinPitch, MaxPitch);
            }

            // Example: press at (200,200), drag to (205,203), release at (204,201). The farthest
            // distance is about 5.8 and the release distance about 4.1. Both are 8 or less, so
            // this counts as a click.
            if (Input.GetMouseButtonUp(MouseButton))
            {
                Vector2 mouseUpPosition = Input.mousePosition;
                float movementSinceDown = Vector2.Distance(_mouseDownPosition, mouseUpPosition);

                bool wasDrag = _mouseWasDragging;
                _mouseWasDragging = false;

                // wasDrag rules out releases whose press was dropped by touch input.
                if (wasDrag && movementSinceDown <= MaxClickMovement && _mouseMaxDistanceFromDown <= MaxClickMovement)
                {
                    TryActivateHotspot(mouseUpPosition);
                }

                _mouseMaxDistanceFromDown = 0f;
            }
        }

        private void HandleTouchInput()
        {
            // A single finger rotates and may tap. Two or more pinch.
            if (Input.touchCount == 1)
            {
                Touch touch = Input.GetTouch(0);

                // The finger left over after a pinch cannot finish as a tap.
                if (_wasPinching)
                {
                    _touchCanBecomeTap = false;
                }

                _wasPinching = false;

                if (touch.phase == TouchPhase.Began)
                {
                    BeginTouchSequence(touch);
                }
                else if (touch.fingerId != _activeTouchFingerId)
                {
                    _activeTouchFingerId = touch.fingerId;
                    _touchStartPosition = touch.position;
                    _touchStartTime = Time.time;
                    _touchMaxDistanceFromStart = 0f;
                    _touchCanBecomeTap = false;
                }

                _touchMaxDistanceFromStart = Mathf.Max(
                    _touchMaxDistanceFromStart,
                    Vector2.Distance(_touchStartPosition, touch.position)
                );

                // Only the Moved phase rotates the view. A Stationary finger adds nothing.
                if (touch.phase == TouchPhase.Moved)
                {
                    Vector2 delta = touch.deltaPosition;

                    float yawDirection = InvertTouchX ? -1f : 1f;
                    float pitchDirection = InvertTouchY ? 1f : -1f;

                    _targetYaw += delta.x * TouchSensitivity * yawDirection;
                    _targetPitch += delta.y * TouchSensitivity * pitchDirection;
                    _targetPitch = Mathf.Clamp(_targetPitch, MinPitch, MaxPitch);
                }

                if (touch.phase == TouchPhase.Canceled)
                {
                    EndTouchSequence();
                    return;
                }

                // IsTouchATap has to read the sequence state before EndTouchSequence wipes it.
                if (touch.phase == TouchPhase.Ended)
                {
                    bool wasTap = IsTouchATap(touch);
                    EndTouchSequence();

                    if (wasTap)
                    {
                        HandleTap(touch.position);
                    }
                }
            }
            else if (Input.touchCount >= 2)
            {
                _touchCanBecomeTap = false;

                Touch zero = Input.GetTouch(0);
                Touch one = Input.GetTouch(1);

                float distance = Vector2.Distance(zero.position, one.position);

                if (!_wasPinching)
                {
                    _wasPinching = true;
                    _lastPinchDistance = distance;
                }
                else
                {
                    float diff = distance - _lastPinchDistance;
                    _lastPinchDistance = distance;

                    // Spreading the fingers gives a positive diff, which lowers the field of view
                    // and zooms in.
                    _targetFOV -= diff * PinchZoomSensitivity;
                    _targetFOV = Mathf.Clamp(_targetFOV, MinFOV, MaxFOV);
                }
            }
            else
            {
                // No touches at all: any unfinished touch sequence is dropped.
                _wasPinching = false;
                EndTouchSequence();
            }
        }

        private void BeginTouchSequence(Touch touch)
        {
            _activeTouchFingerId = touch.fingerId;
            _touchStartPosition = touch.position;
            _touchStartTime = Time.time;
            _touchMaxDistanceFromStart = 0f;
            _touchCanBecomeTap = true;
        }

        /// <summary>
        /// Leaves _lastTapTime alone, so a pending first tap survives the gap between two separate
        /// touches of a double tap.
        /// </summary>
        private void EndTouchSequence()
        {
            _activeTouchFingerId = -1;
            _touchCanBecomeTap = false;
            _touchMaxDistanceFromStart = 0f;
        }

        /// <summary>
        /// The checks run in order: the sequence must allow a tap, the finger must be the same, the
        /// press must be short enough, and the movement must be small both at its peak and at
        /// release. For example, with MaxTapDuration 0.6, a finger held for 0.8 seconds is rejected
        /// even if it never moves.
        /// </summary>
        private bool IsTouchATap(Touch touch)
        {
            if (!_touchCanBecomeTap)
            {
                return false;
            }

            if (touch.fingerId != _activeTouchFingerId)
            {
                return false;
            }

            if (MaxTapDuration > 0f)
            {
                if (Time.time - _touchStartTime > MaxTapDuration)
                {
                    return false;
                }
            }

            if (_touchMaxDistanceFromStart > MaxClickMovement)
            {
                return false;
            }

            float totalDistance = Vector2.Distance(_touchStartPosition, touch.position);
            return totalDistance <= MaxClickMovement;
        }

        // Decides whether a confirmed tap activates a hotspot right now, or first waits
        // for a double tap depending on the RequireDoubleTapOnTouch setting.
        private void HandleTap(Vector2 screenPosition)
        {
            // Single-tap mode: select the hotspot immediately, no second tap required.
            if (!RequireDoubleTapOnTouch)
            {
                // Clears any pending first tap, so a tap left over from double-tap mode cannot
                // pair up later.
                _lastTapTime = -100f;
                TryActivateHotspot(screenPosition);
                return;
            }

            float timeSinceLastTap = Time.time - _lastTapTime;
            float distanceSinceLastTap = Vector2.Distance(screenPosition, _lastTapPosition);

            // Example: first tap at 2.00 s at (100,100), second at 2.30 s at (130,140). The gap is
            // 0.30 ≤ 0.35 and the distance is 50 ≤ 60, so the hotspot is activated.
            if (timeSinceLastTap <= DoubleTapTime && distanceSinceLastTap <= DoubleTapMaxDistance)
            {
                // Resetting here means a third quick tap starts a new pair instead of firing
                // again.
                _lastTapTime = -100f;
                TryActivateHotspot(screenPosition);
            }
            else
            {
                // This tap becomes the first of a possible pair. A tap that came too late or too
                // far away therefore still counts as a new first tap.
                _lastTapTime = Time.time;
                _lastTapPosition = screenPosition;
            }
        }

        /// <summary>
        /// Also clears the pending first tap, so a double tap cannot span a hotspot move or a
        /// period of disabled input.
        /// </summary>
        private void ResetInputState()
        {
            _mouseWasDragging = false;
            _mouseMaxDistanceFromDown = 0f;
            _wasPinching = false;
            _lastTapTime = -100f;
            EndTouchSequence();
        }

        private void HandleMouseWheelZoom()
        {
            float scroll = Input.mouseScrollDelta.y;

            // Ignores tiny wheel noise so the zoom target does not drift.
            if (Mathf.Abs(scroll) <= 0.001f)
            {
                return;
            }

            _targetFOV -= scroll * MouseWheelZoomSensitivity;
            _targetFOV = Mathf.Clamp(_targetFOV, MinFOV, MaxFOV);
        }

        private void TryActivateHotspot(Vector2 screenPosition)
        {
            if (RaycastCamera == null)
            {
                return;
            }

            Ray ray = RaycastCamera.ScreenPointToRay(screenPosition);

            // The first collider hit on HotspotLayerMask within HotspotRayDistance is taken as the
            // hotspot. Its event fires before the move begins.
            if (Physics.Raycast(ray, out RaycastHit hit, HotspotRayDistance, HotspotLayerMask, QueryTriggerInteraction.Ignore))
            {
                OnHotspotClicked?.Invoke(hit.transform.gameObject);
                BeginMoveToHotspot(hit.transform);
            }
        }

        /// <summary>
        /// The steps here run in order. Visibility depends on the new current hotspot, and the
        /// curve and look-ahead read the start and target positions stored below. It can also be
        /// called mid-move, which restarts travel from wherever the rig is now.
        /// </summary>
        private void BeginMoveToHotspot(Transform hotspot)
        {
            if (RigRootToMove == null || hotspot == null || LookTransform == null)
            {
                return;
            }

            // Clears any partial gesture, so a press from before the move cannot finish as a click
            // after it.
            ResetInputState();

            Vector3 hotspotPosition = hotspot.position;
            Vector3 hotspotForward = hotspot.forward;
            GameObject hotspotGameObject = hotspot.gameObject;

            // Outside adjacent mode only the current hotspot is hidden, so the one being left is
            // shown again.
            if (!OnlyEnableAdjacentHotspots && _currentDisabledHotspot != null)
            {
                _currentDisabledHotspot.SetActive(true);
            }

            // From this point the destination counts as current, even though the rig has not
            // reached it yet.
            _currentDisabledHotspot = hotspotGameObject;

            if (HotspotsParent == null && hotspot.parent != null)
            {
                HotspotsParent = hotspot.parent;
            }

            // In adjacency mode every hotspot goes dark during travel. Otherwise only the
            // destination is hidden.
            HideHotspotsDuringMovement();

            _isMovingToHotspot = true;
            _moveTimer = 0f;

            // Must be stored before SetupCurveForMove and TryGetAdjacentHotspotLookDirection,
            // which both read these fields.
            _moveStartPosition = RigRootToMove.position;
            _moveTargetPosition = hotspotPosition;
            _previousMovementY = _moveStartPosition.y;

            IsMovingUpwards = false;
            IsMovingDownwards = false;

            SetupCurveForMove(hotspot);

            // The slerp starts from the rotation actually shown now, not from the smoothed
            // targets.
            _rotationBeforeHotspotAlign = LookTransform.rotation;

            if (AlignToHotspotForward)
            {
                // The full vector from the rig's current position to the hotspot. It is flattened
                // only when pitch alignment is off.
                Vector3 travelDirection = hotspotPosition - RigRootToMove.position;
                Vector3 targetLookDirection;

                if (LookAtAdjacentHotspotByVerticalDirection && TryGetAdjacentHotspotLookDirection(hotspot, travelDirection, out targetLookDirection))
                {
                    Vector3 alignedAdjacentLookDirection = targetLookDirection;

                    if (!AlignPitchToo)
                    {
                        alignedAdjacentLookDirection.y = 0f;

                        // A purely vertical direction flattens to zero, which LookRotation cannot
                        // use, so the current horizontal heading is kept instead.
                        if (alignedAdjacentLookDirection.sqrMagnitude < 0.0001f)
                        {
                            alignedAdjacentLookDirection = LookTransform.forward;
                            alignedAdjacentLookDirection.y = 0f;
                        }
                    }

                    _rotationTargetFromHotspot = Quaternion.LookRotation(alignedAdjacentLookDirection.normalized, Vector3.up);
                }
                else
                {
                    Vector3 alignmentForward = GetAlignmentForward(hotspotForward, travelDirection);

                    if (!AlignPitchToo)
                    {
                        alignmentForward.y = 0f;

                        if (alignmentForward.sqrMagnitude < 0.0001f)
                        {
                            alignmentForward = LookTransform.forward;
                            alignmentForward.y = 0f;
                        }
                    }

                    _rotationTargetFromHotspot = Quaternion.LookRotation(alignmentForward.normalized, Vector3.up);
                }
            }
            else
            {
                // With alignment off, rotation is left alone during the move and the player's
                // angles carry over.
                _rotationTargetFromHotspot = LookTransform.rotation;
            }
        }

        private void HideHotspotsDuringMovement()
        {
            if (OnlyEnableAdjacentHotspots && HotspotsParent != null)
            {
                DisableAllDirectHotspotsUnderParent();
            }
            else if (_currentDisabledHotspot != null)
            {
                _currentDisabledHotspot.SetActive(false);
            }
        }

        /// <summary>
        /// Example: with six children and the current hotspot at index 3, only indices 2 and 4 end
        /// up active. At index 0, only index 1 does. A hotspot with no parent, or one outside
        /// HotspotsParent, is simply hidden.
        /// </summary>
        private void UpdateHotspotVisibilityAroundCurrent()
        {
            if (_currentDisabledHotspot == null)
            {
                return;
            }

            if (!OnlyEnableAdjacentHotspots)
            {
                _currentDisabledHotspot.SetActive(false);
                return;
            }

            Transform currentTransform = _currentDisabledHotspot.transform;

            if (HotspotsParent == null)
            {
                if (currentTransform.parent != null)
                {
                    HotspotsParent = currentTransform.parent;
                }
                else
                {
                    _currentDisabledHotspot.SetActive(false);
                    return;
                }
            }

            int currentIndex = GetHotspotIndexInParent(currentTransform);

            if (currentIndex < 0)
            {
                _currentDisabledHotspot.SetActive(false);
                return;
            }

            int beforeIndex = currentIndex - 1;
            int afterIndex = currentIndex + 1;

            // Visits every direct child, so any child that is not a hotspot is also switched off
            // unless it sits next to the current one.
            for (int i = 0; i < HotspotsParent.childCount; i++)
            {
                Transform childTransform = HotspotsParent.GetChild(i);
                bool shouldBeActive = i == beforeIndex || i == afterIndex;

                childTransform.gameObject.SetActive(shouldBeActive);
            }

            _currentDisabledHotspot.SetActive(false);
        }

        /// <summary>
        /// Only direct children are affected. Deeper descendants keep their own active flags.
        /// </summary>
        private void DisableAllDirectHotspotsUnderParent()
        {
            if (HotspotsParent == null)
            {
                return;
            }

            for (int i = 0; i < HotspotsParent.childCount; i++)
            {
                HotspotsParent.GetChild(i).gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// A linear search by sibling index. It returns -1 when the transform is not a direct child
        /// of HotspotsParent.
        /// </summary>
        private int GetHotspotIndexInParent(Transform hotspot)
        {
            if (hotspot == null || HotspotsParent == null)
            {
                return -1;
            }

            for (int i = 0; i < HotspotsParent.childCount; i++)
            {
                if (HotspotsParent.GetChild(i) == hotspot)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Example: a start at (0,0,0), a target at (10,0,0) and a handle at (5,4,0) with strength
        /// 0.5 put the curve point at (5,2,0). The rig then bows 2 units toward the handle at
        /// mid-travel.
        /// </summary>
        private void SetupCurveForMove(Transform hotspot)
        {
            _useCurveForCurrentMove = false;
            _moveCurvePoint = Vector3.zero;

            if (!UseCurveHandles)
            {
                return;
            }

            Transform curveHandle;
            float curveStrength;

            if (!TryGetCurveHandle(hotspot, out curveHandle, out curveStrength))
            {
                return;
            }

            Vector3 straightMidpoint = Vector3.Lerp(_moveStartPosition, _moveTargetPosition, 0.5f);

            // Vector3.Lerp clamps its fraction, so strengths above 1 act as 1 and negative
            // strengths act as 0.
            _moveCurvePoint = Vector3.Lerp(straightMidpoint, curveHandle.position, curveStrength);
            _useCurveForCurrentMove = true;
        }

        /// <summary>
        /// Picks the direct child handle nearest the rig's start position. A hotspot can therefore
        /// hold one handle per approach side, and the one on the side being approached from is
        /// used.
        /// </summary>
        private bool TryGetCurveHandle(Transform hotspot, out Transform curveHandle, out float curveStrength)
        {
            curveHandle = null;
            curveStrength = DefaultCurveStrength;

            if (hotspot == null)
            {
                return false;
            }

            float closestDistance = float.MaxValue;
            string closestCurveSuffix = "";

            for (int i = 0; i < hotspot.childCount; i++)
            {
                Transform child = hotspot.GetChild(i);

                if (!child.name.StartsWith(CurveHandlePrefix))
                {
                    continue;
                }

                float childDistance = (child.position - _moveStartPosition).sqrMagnitude;

                if (childDistance < closestDistance)
                {
                    closestDistance = childDistance;
                    curveHandle = child;
                    // A name such as "Curve 1.5" gives the suffix "1.5". Parsing uses the
                    // invariant culture, so a dot is the decimal mark. An empty or unparsable
                    // suffix keeps DefaultCurveStrength.
                    closestCurveSuffix = child.name.Substring(CurveHandlePrefix.Length).Trim();
                }
            }

            if (curveHandle == null)
            {
                return false;
            }

            float parsedCurveStrength;

            if (!string.IsNullOrEmpty(closestCurveSuffix) &&
                float.TryParse(
                    closestCurveSuffix,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out parsedCurveStrength))
            {
                curveStrength = parsedCurveStrength;
            }

            return true;
        }

        /// <summary>
        /// Returns false for moves whose height change is within the threshold, and the caller then
        /// uses GetAlignmentForward. Because neighbours come from sibling order, climbing looks at
        /// the next sibling and descending looks at the previous one.
        /// </summary>
        private bool TryGetAdjacentHotspotLookDirection(
            Transform hotspot,
            Vector3 travelDirection,
            out Vector3 lookDirection)
        {
            lookDirection = Vector3.zero;

            if (hotspot == null)
            {
                return false;
            }

            float movementY = _moveTargetPosition.y - _moveStartPosition.y;

            Transform primaryAdjacentHotspot = null;
            Transform oppositeAdjacentHotspot = null;

            if (movementY > VerticalMovementThreshold)
            {
                primaryAdjacentHotspot = GetNextHotspotInParent(hotspot);
                oppositeAdjacentHotspot = GetPreviousHotspotInParent(hotspot);
            }
            else if (movementY < -VerticalMovementThreshold)
            {
                primaryAdjacentHotspot = GetPreviousHotspotInParent(hotspot);
                oppositeAdjacentHotspot = GetNextHotspotInParent(hotspot);
            }
            else
            {
                return false;
            }

            // Without the opposite-look check, the primary neighbour is used whatever its
            // direction relative to travel. A neighbour sitting on the target position gives no
            // direction.
            if (!PreventOppositeVerticalAdjacentLook)
            {
                if (primaryAdjacentHotspot == null)
                {
                    return false;
                }

                lookDirection = primaryAdjacentHotspot.position - _moveTargetPosition;
                return lookDirection.sqrMagnitude > 0.0001f;
            }

            if (TryGetValidVerticalAdjacentLookDirection(
                    primaryAdjacentHotspot,
                    travelDirection,
                    out lookDirection))
            {
                return true;
            }

            if (TryOppositeAdjacentHotspotWhenBlocked &&
                TryGetValidVerticalAdjacentLookDirection(
                    oppositeAdjacentHotspot,
                    travelDirection,
                    out lookDirection))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rejects a neighbour whose direction from the target points too far away from the travel
        /// heading. On success it returns the full, unflattened direction to the neighbour.
        /// </summary>
        private bool TryGetValidVerticalAdjacentLookDirection(
            Transform adjacentHotspot,
            Vector3 travelDirection,
            out Vector3 lookDirection)
        {
            lookDirection = Vector3.zero;

            if (adjacentHotspot == null)
            {
                return false;
            }

            Vector3 directionToAdjacentHotspot =
                adjacentHotspot.position - _moveTargetPosition;

            if (directionToAdjacentHotspot.sqrMagnitude < 0.0001f)
            {
                return false;
            }

            Vector3 lookCheckDirection = directionToAdjacentHotspot;
            Vector3 travelCheckDirection = travelDirection;

            if (!AlignPitchToo)
            {
                lookCheckDirection.y = 0f;
                travelCheckDirection.y = 0f;
            }

            if (lookCheckDirection.sqrMagnitude < 0.0001f ||
                travelCheckDirection.sqrMagnitude < 0.0001f)
            {
                return false;
            }

            lookCheckDirection.Normalize();
            travelCheckDirection.Normalize();

            // Example: with travel heading along +z, a neighbour straight ahead gives 1 and one
            // directly to the side gives 0. With the default threshold of 0.2, the side one is
            // rejected.
            float travelDot = Vector3.Dot(lookCheckDirection, travelCheckDirection);

            if (travelDot < VerticalAdjacentLookMinimumTravelDot)
            {
                return false;
            }

            lookDirection = directionToAdjacentHotspot;
            return true;
        }

        /// <summary>
        /// This and GetPreviousHotspotInParent may set HotspotsParent from the hotspot's own parent
        /// as a side effect.
        /// </summary>
        private Transform GetNextHotspotInParent(Transform hotspot)
        {
            if (hotspot == null)
            {
                return null;
            }

            if (HotspotsParent == null)
            {
                HotspotsParent = hotspot.parent;
            }

            if (HotspotsParent == null)
            {
                return null;
            }

            int currentIndex = GetHotspotIndexInParent(hotspot);

            if (currentIndex < 0)
            {
                return null;
            }

            int nextIndex = currentIndex + 1;

            if (nextIndex >= HotspotsParent.childCount)
            {
                return null;
            }

            return HotspotsParent.GetChild(nextIndex);
        }

        private Transform GetPreviousHotspotInParent(Transform hotspot)
        {
            if (hotspot == null)
            {
                return null;
            }

            if (HotspotsParent == null)
            {
                HotspotsParent = hotspot.parent;
            }

            if (HotspotsParent == null)
            {
                return null;
            }

            int currentIndex = GetHotspotIndexInParent(hotspot);

            if (currentIndex < 0)
            {
                return null;
            }

            int previousIndex = currentIndex - 1;

            if (previousIndex < 0)
            {
                return null;
            }

            return HotspotsParent.GetChild(previousIndex);
        }

        /// <summary>
        /// Returns a unit direction. If the travel direction flattens to zero, the hotspot's
        /// forward is returned whatever the mode.
        /// </summary>
        private Vector3 GetAlignmentForward(Vector3 hotspotForward, Vector3 travelDirection)
        {
            Vector3 alignedHotspotForward = hotspotForward;
            Vector3 alignedTravelDirection = travelDirection;

            if (!AlignPitchToo)
            {
                alignedHotspotForward.y = 0f;
                alignedTravelDirection.y = 0f;
            }

            // A hotspot facing straight up or down has no horizontal forward, so the camera's
            // current forward is used instead.
            if (alignedHotspotForward.sqrMagnitude < 0.0001f)
            {
                alignedHotspotForward = LookTransform.forward;
            }

            if (alignedTravelDirection.sqrMagnitude < 0.0001f)
            {
                return alignedHotspotForward.normalized;
            }

            alignedHotspotForward.Normalize();
            alignedTravelDirection.Normalize();

            switch (AlignmentMode)
            {
                case HotspotAlignmentMode.HotspotForward:
                    return alignedHotspotForward;

                case HotspotAlignmentMode.TravelDirection:
                    return alignedTravelDirection;

                case HotspotAlignmentMode.ClosestForwardOrBackward:
                default:
                    // Example: with hotspot forward (0,0,1) and travel (0.71,0,-0.71), forwardDot
                    // is -0.71 and backwardDot is 0.71. The reversed forward (0,0,-1) wins, so the
                    // camera never arrives facing away from where it went.
                    float forwardDot = Vector3.Dot(alignedHotspotForward, alignedTravelDirection);
                    float backwardDot = Vector3.Dot(-alignedHotspotForward, alignedTravelDirection);

                    if (backwardDot > forwardDot)
                    {
                        return -alignedHotspotForward;
                    }

                    return alignedHotspotForward;
            }
        }

        /// <summary>
        /// Runs once per frame while a move is active. If its transforms have gone missing, it
        /// abandons the move without firing OnHotspotReached.
        /// </summary>
        private void UpdateHotspotMovement()
        {
            if (RigRootToMove == null || LookTransform == null)
            {
                _isMovingToHotspot = false;
                IsMovingUpwards = false;
                IsMovingDownwards = false;
                return;
            }

            _moveTimer += Time.deltaTime;

            // A MoveDuration of zero or less gives progress 1 on the first frame, so the rig jumps
            // straight there. At 1.25 s and 60 fps a move takes about 75 frames.
            float progress = MoveDuration <= 0f
                ? 1f
                : Mathf.Clamp01(_moveTimer / MoveDuration);

            float easedProgress = MoveEase.Evaluate(progress);

            Vector3 newPosition;

            if (_useCurveForCurrentMove)
            {
                newPosition = GetGentleCurvePosition(easedProgress);
            }
            else
            {
                // The unclamped lerp lets an overshooting ease curve carry the rig past the target
                // before it settles.
                newPosition = Vector3.LerpUnclamped(_moveStartPosition, _moveTargetPosition, easedProgress);
            }

            // The flags compare the new height with the previous frame's height, so they must be
            // updated before that height is overwritten.
            UpdateVerticalMovementFlags(newPosition.y);
            RigRootToMove.position = newPosition;

            if (AlignToHotspotForward)
            {
                LookTransform.rotation = Quaternion.Slerp(
                    _rotationBeforeHotspotAlign,
                    _rotationTargetFromHotspot,
                    easedProgress);
            }

            if (progress >= 1f)
            {
                // Snaps exactly onto the target in case the ease curve does not end at 1.
                RigRootToMove.position = _moveTargetPosition;

                if (AlignToHotspotForward)
                {
                    LookTransform.rotation = _rotationTargetFromHotspot;

                    // The smoothed angles are synced to the arrival rotation. Without this,
                    // SmoothRotation would swing the view back to its pre-move angles on the next
                    // frame.
                    Vector3 currentEuler = LookTransform.eulerAngles;
                    _targetYaw = currentEuler.y;
                    _targetPitch = Mathf.Clamp(
                        NormalizeAngle(currentEuler.x),
                        MinPitch,
                        MaxPitch);

                    _currentYaw = _targetYaw;
                    _currentPitch = _targetPitch;
                }

                _arrivedHotspot = _currentDisabledHotspot;

                _isMovingToHotspot = false;
                _useCurveForCurrentMove = false;
                IsMovingUpwards = false;
                IsMovingDownwards = false;

                // Visibility is updated before OnHotspotReached fires, so listeners see the final
                // set of active hotspots.
                ResetInputState();
                UpdateHotspotVisibilityAroundCurrent();

                OnHotspotReached?.Invoke(_arrivedHotspot);
            }
        }

        /// <summary>
        /// Example: with a threshold of 0.001, a rise of 0.0005 in one frame sets neither flag.
        /// This can happen near the slow ends of an eased move.
        /// </summary>
        private void UpdateVerticalMovementFlags(float newY)
        {
            float yDelta = newY - _previousMovementY;
            bool movedUpEnough = yDelta > VerticalMovementThreshold;
            bool movedDownEnough = yDelta < -VerticalMovementThreshold;

            if (movedUpEnough)
            {
                IsMovingUpwards = true;
                IsMovingDownwards = false;
            }
            else if (movedDownEnough)
            {
                IsMovingUpwards = false;
                IsMovingDownwards = true;
            }
            else
            {
                IsMovingUpwards = false;
                IsMovingDownwards = false;
            }

            _previousMovementY = newY;
        }

        /// <summary>
        /// The offset is scaled by sin(πt), which is 0 at both ends and 1 at t = 0.5. The path
        /// therefore leaves from the start, passes through _moveCurvePoint and lands on the target.
        /// Clamping t stops ease overshoot on curved moves.
        /// </summary>
        private Vector3 GetGentleCurvePosition(float t)
        {
            t = Mathf.Clamp01(t);

            Vector3 straightLinePosition = Vector3.LerpUnclamped(_moveStartPosition, _moveTargetPosition, t);
            Vector3 straightMidpoint = Vector3.LerpUnclamped(_moveStartPosition, _moveTargetPosition, 0.5f);
            Vector3 curveOffset = _moveCurvePoint - straightMidpoint;
            float curveShape = Mathf.Sin(t * Mathf.PI);

            return straightLinePosition + (curveOffset * curveShape);
        }

        private void SmoothRotation()
        {
            if (LookTransform == null)
            {
                return;
            }

            // LerpAngle takes the short way around the wrap. Going from 350 to 10 passes through 0
            // and covers 20 degrees, not 340.
            _currentYaw = Mathf.LerpAngle(
                _currentYaw,
                _targetYaw,
                Time.deltaTime * RotationSmoothSpeed);

            // A plain Lerp is enough for pitch, because it stays inside the pitch clamp and never
            // wraps.
            _currentPitch = Mathf.Lerp(
                _currentPitch,
                _targetPitch,
                Time.deltaTime * RotationSmoothSpeed);

            // Roll is always rebuilt as 0.
            LookTransform.rotation = Quaternion.Euler(
                _currentPitch,
                _currentYaw,
                0f);
        }

        /// <summary>
        /// Uses the same frame-rate-scaled easing as rotation. A Cinemachine camera, when set,
        /// takes priority over FovCamera.
        /// </summary>
        private void SmoothZoom()
        {
            if (!ControlCameraFOV)
            {
                return;
            }

            if (CinemachineFovCamera != null)
            {
                LensSettings lens = CinemachineFovCamera.Lens;

                lens.FieldOfView = Mathf.Lerp(
                    lens.FieldOfView,
                    _targetFOV,
                    Time.deltaTime * ZoomSmoothSpeed);

                CinemachineFovCamera.Lens = lens;
                return;
            }

            if (FovCamera == null)
            {
                return;
            }

            FovCamera.fieldOfView = Mathf.Lerp(
                FovCamera.fieldOfView,
                _targetFOV,
                Time.deltaTime * ZoomSmoothSpeed);
        }

        /// <summary>
        /// Maps angles above 180 into the negative range, so 350 becomes -10. Angles of 180 or less
        /// pass through unchanged.
        /// </summary>
        private float NormalizeAngle(float angle)
        {
            if (angle > 180f)
            {
                angle -= 360f;
            }

            return angle;
        }

        /// <summary>
        /// Starts a move with no raycast and without firing OnHotspotClicked. It runs even when
        /// InputEnabled is false.
        /// </summary>
        public void MoveToHotspot(Transform hotspot)
        {
            BeginMoveToHotspot(hotspot);
        }

        public bool IsMovingToHotspot()
        {
            return _isMovingToHotspot;
        }

        // Turns double-tap-required mode on (original behaviour) or off (one tap selects).
        // Can be called at runtime, e.g. from a UI toggle.
        public void SetRequireDoubleTapOnTouch(bool requireDoubleTap)
        {
            RequireDoubleTapOnTouch = requireDoubleTap;
            // Clears the pending first tap and any touch in progress, so nothing begun under the
            // old mode can finish under the new one.
            _lastTapTime = -100f;
            EndTouchSequence();
        }

        // Convenience helper for a UI toggle that wants to think in terms of "single tap mode"
        // rather than "require double tap": set it to TRUE to make a one-tap select a hotspot.
        public void SetSingleTapToSelect(bool useSingleTap)
        {
            SetRequireDoubleTapOnTouch(!useSingleTap);
        }

        // Returns the current mode so a UI toggle can show its state correctly on start.
        public bool GetRequireDoubleTapOnTouch()
        {
            return RequireDoubleTapOnTouch;
        }

        public bool GetIsMovingUpwards()
        {
            return IsMovingUpwards;
        }

        public bool GetIsMovingDownwards()
        {
            return IsMovingDownwards;
        }

        /// <summary>
        /// This and GetCurrentHotspot return the same field. It names the destination from the
        /// moment a move starts, whereas GetArrivedHotspot changes only once the rig gets there.
        /// </summary>
        public GameObject GetCurrentDisabledHotspot()
        {
            return _currentDisabledHotspot;
        }

        public GameObject GetCurrentHotspot()
        {
            return _currentDisabledHotspot;
        }

        public Transform GetCurrentHotspotTransform()
        {
            if (_currentDisabledHotspot == null)
            {
                return null;
            }

            return _currentDisabledHotspot.transform;
        }

        /// <summary>
        /// Returns an empty string when there is no current hotspot.
        /// </summary>
        public string GetCurrentHotspotName()
        {
            if (_currentDisabledHotspot == null)
            {
                return "";
            }

            return _currentDisabledHotspot.name;
        }

        public GameObject GetArrivedHotspot()
        {
            return _arrivedHotspot;
        }

        public Transform GetArrivedHotspotTransform()
        {
            if (_arrivedHotspot == null)
            {
                return null;
            }

            return _arrivedHotspot.transform;
        }

        public string GetArrivedHotspotName()
        {
            if (_arrivedHotspot == null)
            {
                return "";
            }

            return _arrivedHotspot.name;
        }

        /// <summary>
        /// Sets both the current and the arrived hotspot without moving the rig or firing events.
        /// Passing null clears both and leaves every hotspot's active state as it is.
        /// </summary>
        public void SetCurrentHotspot(GameObject hotspot)
        {
            _currentDisabledHotspot = hotspot;
            _arrivedHotspot = hotspot;

            if (_currentDisabledHotspot != null &&
                HotspotsParent == null &&
                _currentDisabledHotspot.transform.parent != null)
            {
                HotspotsParent = _currentDisabledHotspot.transform.parent;
            }

            UpdateHotspotVisibilityAroundCurrent();
        }

        public void RefreshHotspotVisibility()
        {
            UpdateHotspotVisibilityAroundCurrent();
        }

        public float GetTargetFOV()
        {
            return _targetFOV;
        }

        public void SetTargetFOV(float fov)
        {
            // Only the target changes here. The lens eases toward it over the following frames,
            // and only while ControlCameraFOV is on.
            _targetFOV = Mathf.Clamp(fov, MinFOV, MaxFOV);
        }
    }
}
