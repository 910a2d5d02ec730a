/*
 * Eases a chosen GameObject from its place in the scene to a hold point with a coroutine. While it
 * is held, the player can spin it by dragging with the mouse or one finger, and zoom it along a
 * local axis with the wheel or a pinch. Putting it back eases it home and restores its parent,
 * sibling index, local transform and rigidbody flags. When enabled, a URP Depth Of Field focus
 * distance is animated alongside each move. Three flags gate the calls. PickUp runs only when the
 * object is neither held nor moving. PutBack runs only when it is held and settled. Update reads
 * input only when the object is held, settled and interactive.
 */
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

public class ObjectHoldExamineSystem : MonoBehaviour
{
    [Header("Object Setup")]
    public GameObject objectToHold;
    public Transform holdPoint;

    [Header("Movement")]
    public float moveDuration = 0.6f;
    public AnimationCurve moveEase = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Rotation")]
    public bool allowRotation = true;
    public float mouseRotationSpeed = 12f;
    public float touchRotationSpeed = 0.08f;
    public float rotationAcceleration = 18f;
    public float rotationDamping = 4f;
    public float maxRotationVelocity = 720f;
    public bool invertVerticalRotation = false;
    public bool lockHorizontal = false;

    [Header("Zoom")]
    public bool allowZoom = true;
    public Vector3 zoomLocalAxis = Vector3.forward;
    public float minZoomOffset = -0.4f;
    public float maxZoomOffset = 0.7f;
    public float mouseWheelZoomSpeed = 0.25f;
    public float pinchZoomSpeed = 0.003f;
    public float zoomLerpSpeed = 10f;

    [Header("Optional URP Depth Of Field")]
    public bool controlDepthOfField = true;
    public Volume globalVolume;
    public float depthOfFieldTransitionDuration = 0.35f;
    public float focusDistanceWhenNotHolding = 10f;
    public float focusDistanceWhenHolding = 0.1f;
    public AnimationCurve depthOfFieldEase = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [Header("Optional Physics Handling")]
    public bool disableRigidbodyWhileHeld = true;

    private Transform originalParent;
    private int originalSiblingIndex;
    private Vector3 originalWorldPosition;
    private Quaternion originalWorldRotation;
    private Vector3 originalLocalPosition;
    private Quaternion originalLocalRotation;
    private Vector3 originalLocalScale;

    private Vector3 heldBaseLocalPosition;
    private Rigidbody heldRigidbody;
    private bool originalRigidbodyKinematic;
    private bool originalRigidbodyUseGravity;

    private DepthOfField depthOfField;
    private bool originalDepthOfFieldActive;
    private float originalDepthOfFieldFocusDistance;
    private bool hasStoredOriginalDepthOfFieldValues;

    private bool isHeld = false;
    private bool isMoving = false;
    private bool canInteract = false;

    private float currentZoomOffset;
    private float targetZoomOffset;

    /// <summary>
    /// These are rotation speeds in degrees per second, with x driving the spin about the hold
    /// point's up axis and y driving the spin about its right axis.
    /// </summary>
    private Vector2 currentRotationVelocity;
    private Vector2 targetRotationVelocity;

    private Coroutine moveRoutine;
    private Coroutine depthOfFieldRoutine;

    private float previousPinchDistance;

    /// <summary>
    /// The depth-of-field state is snapshotted before any transition changes it, so the put-back
    /// transition can restore it.
    /// </summary>
    private void Awake()
    {
        CacheDepthOfField();
        StoreOriginalDepthOfFieldValues();
    }

    private void Update()
    {
        if (!isHeld || isMoving || !canInteract || objectToHold == null)
        {
            return;
        }

        HandleRotationInput();
        ApplySmoothRotation();

        HandleZoomInput();
        ApplyZoom();
    }

    public void PickUp()
    {
        if (objectToHold == null)
        {
            Debug.LogWarning("ObjectHoldExamineSystem: No objectToHold assigned.");
            return;
        }

        PickUp(objectToHold);
    }

    public void PickUp(GameObject newObjectToHold)
    {
        if (newObjectToHold == null || holdPoint == null)
        {
            Debug.LogWarning("ObjectHoldExamineSystem: Missing object or hold point.");
            return;
        }

        // A request during either move is ignored, so the running coroutine keeps sole control of
        // the transform. So is one while an object is held, which would overwrite the stored
        // original pose with the held one.
        if (isMoving || isHeld)
        {
            return;
        }

        // The target is assigned before the helper calls because each of them reads objectToHold.
        objectToHold = newObjectToHold;

        StoreOriginalTransformData();
        PrepareRigidbodyForHolding();
        ResetInteractionValues();
        // The focus transition starts alongside the move coroutine, and the two run independently
        // of each other.
        StartDepthOfFieldTransition(true);

        // Stopping any earlier routine keeps a single move coroutine writing to the transform.
        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
        }

        moveRoutine = StartCoroutine(MoveToHoldPoint());
    }

    public void PutBack()
    {
        if (objectToHold == null || !isHeld || isMoving)
        {
            return;
        }

        // Interaction and rotation velocity are cleared before the return move begins, so no
        // leftover spin carries into it.
        canInteract = false;
        ResetRotationVelocity();
        StartDepthOfFieldTransition(false);

        if (moveRoutine != null)
        {
            StopCoroutine(moveRoutine);
        }

        moveRoutine = StartCoroutine(MoveBackToOriginalPosition());
    }

    /// <summary>
    /// Only the target velocity is cleared here. The current y velocity is zeroed on the next
    /// ApplySmoothRotation call.
    /// </summary>
    public void SetLockHorizontal(bool locked)
    {
        lockHorizontal = locked;

        if (lockHorizontal)
        {
            targetRotationVelocity.y = 0f;
        }
    }

    /// <summary>
    /// The world pose is kept as the end point of the eased return trip. The local values are
    /// applied once the object is back under its parent, so it ends exactly where it started.
    /// </summary>
    private void StoreOriginalTransformData()
    {
        Transform target = objectToHold.transform;

        originalParent = target.parent;
        originalSiblingIndex = target.GetSiblingIndex();
        originalWorldPosition = target.position;
        originalWorldRotation = target.rotation;
        originalLocalPosition = target.localPosition;
        originalLocalRotation = target.localRotation;
        originalLocalScale = target.localScale;
    }

    private System.Collections.IEnumerator MoveToHoldPoint()
    {
        isMoving = true;
        // isHeld is set at the start, which makes PickUp refuse repeat calls. PutBack then waits
        // until isMoving clears.
        isHeld = true;
        canInteract = false;

        Transform target = objectToHold.transform;

        // The object is reparented with its world pose kept, so it does not jump. From this point
        // it follows the hold point.
        target.SetParent(holdPoint, true);

        Vector3 startPosition = target.position;
        Quaternion startRotation = target.rotation;

        // The end pose is read once. If the hold point moves mid-transition, the snap to local
        // zero afterward still lands the object on it.
        Vector3 endPosition = holdPoint.position;
        Quaternion endRotation = holdPoint.rotation;

        float timer = 0f;

        // The timer accumulates frame time. With a moveDuration of 0.6 at 60 fps, the move takes
        // about 36 frames. A moveDuration of 0 or less skips the loop and snaps at once. The
        // unclamped interpolation lets an easing curve overshoot past 0..1.
        while (timer < moveDuration)
        {
            timer += Time.deltaTime;

            float normalizedTime = Mathf.Clamp01(timer / moveDuration);
            float easedTime = moveEase.Evaluate(normalizedTime);

            target.position = Vector3.LerpUnclamped(startPosition, endPosition, easedTime);
            target.rotation = Quaternion.SlerpUnclamped(startRotation, endRotation, easedTime);

            yield return null;
        }

        target.position = endPosition;
        target.rotation = endRotation;

        // Zoom offsets are measured from this base, so ApplyZoom places the object relative to the
        // hold point's origin.
        heldBaseLocalPosition = Vector3.zero;
        target.localPosition = heldBaseLocalPosition;
        target.localRotation = Quaternion.identity;

        ResetInteractionValues();

        isMoving = false;
        canInteract = true;
    }

    private System.Collections.IEnumerator MoveBackToOriginalPosition()
    {
        isMoving = true;
        canInteract = false;

        Transform target = objectToHold.transform;

        // Returning to the original parent first means the remaining travel happens under that
        // parent, while the world pose is kept so nothing jumps.
        target.SetParent(originalParent, true);

        if (originalParent != null)
        {
            target.SetSiblingIndex(originalSiblingIndex);
        }

        Vector3 startPosition = target.position;
        Quaternion startRotation = target.rotation;

        Vector3 endPosition = originalWorldPosition;
        Quaternion endRotation = originalWorldRotation;

        float timer = 0f;

        while (timer < moveDuration)
        {
            timer += Time.deltaTime;

            float normalizedTime = Mathf.Clamp01(timer / moveDuration);
            float easedTime = moveEase.Evaluate(normalizedTime);

            target.position = Vector3.LerpUnclamped(startPosition, endPosition, easedTime);
            target.rotation = Quaternion.SlerpUnclamped(startRotation, endRotation, easedTime);

            yield return null;
        }

        // Reattaching without keeping the world pose and then writing the stored local values
        // makes the final pose exactly the stored one, not the eased approximation.
        target.SetParent(originalParent, false);

        if (originalParent != null)
        {
            target.SetSiblingIndex(originalSiblingIndex);
        }

        target.localPosition = originalLocalPosition;
        target.localRotation = originalLocalRotation;
        target.localScale = originalLocalScale;

        RestoreRigidbodyAfterHolding();

        // isHeld is cleared last, so a new PickUp is accepted only after the restore has finished.
        isHeld = false;
        isMoving = false;
        canInteract = false;
    }

    private void HandleRotationInput()
    {
        if (!allowRotation)
        {
            return;
        }

        Vector2 inputDelta = Vector2.zero;
        bool receivedInput = false;

        if (Input.GetMouseButton(0))
        {
            inputDelta.x = Input.GetAxis("Mouse X") * mouseRotationSpeed;
            inputDelta.y = Input.GetAxis("Mouse Y") * mouseRotationSpeed;
            receivedInput = true;
        }

        // When a single touch is moving, its delta replaces the mouse values for this frame.
        if (Input.touchCount == 1)
        {
            Touch touch = Input.GetTouch(0);

            if (touch.phase == TouchPhase.Moved)
            {
                inputDelta.x = touch.deltaPosition.x * touchRotationSpeed;
                inputDelta.y = touch.deltaPosition.y * touchRotationSpeed;
                receivedInput = true;
            }
        }

        if (invertVerticalRotation)
        {
            inputDelta.y *= -1f;
        }

        // Setting lockHorizontal zeroes the y component, which is the one that drives rotation
        // about the hold point's right axis.
        if (lockHorizontal)
        {
            inputDelta.y = 0f;
        }

        if (receivedInput)
        {
            // The per-frame delta is turned into degrees per second. For example, a Mouse X of 0.5
            // times 12 gives 6 per frame, which at a deltaTime of 0.0167 is about 360 per second,
            // under the default cap of 720. The Max guards against a deltaTime of zero.
            targetRotationVelocity = inputDelta / Mathf.Max(Time.deltaTime, 0.0001f);

            if (lockHorizontal)
            {
                targetRotationVelocity.y = 0f;
            }

            // The cap applies to the combined magnitude of both components, not to each one
            // separately.
            targetRotationVelocity = Vector2.ClampMagnitude(targetRotationVelocity, maxRotationVelocity);
        }
        else
        {
            // With no input this frame, the target drops to zero and the spin coasts to a stop.
            targetRotationVelocity = Vector2.zero;
        }
    }

    private void ApplySmoothRotation()
    {
        if (!allowRotation || objectToHold == null || holdPoint == null)
        {
            return;
        }

        if (lockHorizontal)
        {
            currentRotationVelocity.y = 0f;
            targetRotationVelocity.y = 0f;
        }

        // There are two Lerps: one accelerates toward the target and one damps toward zero. At 60
        // fps the factors are about 0.3 and 0.067, so a held drag settles somewhat below the
        // target speed.
        currentRotationVelocity = Vector2.Lerp(
            currentRotationVelocity,
            targetRotationVelocity,
            Time.deltaTime * rotationAcceleration
        );

        currentRotationVelocity = Vector2.Lerp(
            currentRotationVelocity,
            Vector2.zero,
            Time.deltaTime * rotationDamping
        );

        if (lockHorizontal)
        {
            currentRotationVelocity.y = 0f;
        }

        // A squared threshold of 0.001 means speeds under about 0.03 degrees per second are
        // ignored.
        if (currentRotationVelocity.sqrMagnitude < 0.001f)
        {
            return;
        }

        float horizontalRotationAmount = currentRotationVelocity.x * Time.deltaTime;
        float verticalRotationAmount = currentRotationVelocity.y * Time.deltaTime;

        RotateHeldObject(horizontalRotationAmount, verticalRotationAmount);
    }

    private void RotateHeldObject(float horizontalAmount, float verticalAmount)
    {
        Transform target = objectToHold.transform;

        // The object turns about the hold point's world axes, not its own, so dragging feels the
        // same however the object has already been turned. Horizontal drag is negated.
        target.Rotate(holdPoint.up, -horizontalAmount, Space.World);

        if (!lockHorizontal)
        {
            target.Rotate(holdPoint.right, verticalAmount, Space.World);
        }
    }

    private void HandleZoomInput()
    {
        if (!allowZoom)
        {
            return;
        }

        // Each notch changes the target zoom by mouseWheelZoomSpeed. Three notches up at 0.25
        // would reach 0.75, which is clamped to 0.7.
        float scrollDelta = Input.mouseScrollDelta.y;

        if (Mathf.Abs(scrollDelta) > 0.01f)
        {
            targetZoomOffset += scrollDelta * mouseWheelZoomSpeed;
            targetZoomOffset = Mathf.Clamp(targetZoomOffset, minZoomOffset, maxZoomOffset);
        }

        if (Input.touchCount == 2)
        {
            Touch touchZero = Input.GetTouch(0);
            Touch touchOne = Input.GetTouch(1);

            float currentPinchDistance = Vector2.Distance(touchZero.position, touchOne.position);

            // On the frame a finger lands, only a baseline is recorded. Without this, the first
            // delta would be measured from a stale distance or from the 0 set by
            // ResetInteractionValues.
            if (touchZero.phase == TouchPhase.Began || touchOne.phase == TouchPhase.Began)
            {
                previousPinchDistance = currentPinchDistance;
                return;
            }

            float pinchDelta = currentPinchDistance - previousPinchDistance;

            // Spreading the fingers by 100 pixels adds 100 × 0.003 = 0.3 to the target.
            targetZoomOffset += pinchDelta * pinchZoomSpeed;
            targetZoomOffset = Mathf.Clamp(targetZoomOffset, minZoomOffset, maxZoomOffset);

            previousPinchDistance = currentPinchDistance;
        }
    }

    private void ApplyZoom()
    {
        if (objectToHold == null)
        {
            return;
        }

        currentZoomOffset = Mathf.Lerp(
            currentZoomOffset,
            targetZoomOffset,
            Time.deltaTime * zoomLerpSpeed
        );

        // A zero axis normalizes to zero, which leaves the object at its base position whatever
        // the offset.
        Vector3 axis = zoomLocalAxis.normalized;
        objectToHold.transform.localPosition = heldBaseLocalPosition + axis * currentZoomOffset;
    }

    private void ResetInteractionValues()
    {
        currentZoomOffset = 0f;
        targetZoomOffset = 0f;

        ResetRotationVelocity();

        previousPinchDistance = 0f;
    }

    private void ResetRotationVelocity()
    {
        currentRotationVelocity = Vector2.zero;
        targetRotationVelocity = Vector2.zero;
    }

    /// <summary>
    /// TryGet leaves the field null when the profile has no Depth Of Field override, and every
    /// later caller checks for that.
    /// </summary>
    private void CacheDepthOfField()
    {
        depthOfField = null;

        if (globalVolume == null || globalVolume.profile == null)
        {
            return;
        }

        globalVolume.profile.TryGet(out depthOfField);
    }

    private void StoreOriginalDepthOfFieldValues()
    {
        if (depthOfField == null)
        {
            CacheDepthOfField();
        }

        if (depthOfField == null)
        {
            return;
        }

        originalDepthOfFieldActive = depthOfField.active;
        originalDepthOfFieldFocusDistance = depthOfField.focusDistance.value;
        hasStoredOriginalDepthOfFieldValues = true;
    }

    /// <summary>
    /// Any running focus transition is stopped, so pickup and put-back never fight. The new
    /// transition starts from the current focus value.
    /// </summary>
    private void StartDepthOfFieldTransition(bool pickingUp)
    {
        if (!controlDepthOfField)
        {
            return;
        }

        if (depthOfField == null)
        {
            CacheDepthOfField();
        }

        if (depthOfField == null)
        {
            return;
        }

        if (!hasStoredOriginalDepthOfFieldValues)
        {
            StoreOriginalDepthOfFieldValues();
        }

        if (depthOfFieldRoutine != null)
        {
            StopCoroutine(depthOfFieldRoutine);
        }

        depthOfFieldRoutine = StartCoroutine(DepthOfFieldTransition(pickingUp));
    }

    private System.Collections.IEnumerator DepthOfFieldTransition(bool pickingUp)
    {
        // The override is forced active so the animated focus distance takes effect even if the
        // profile had it off.
        depthOfField.active = true;
        depthOfField.focusDistance.overrideState = true;

        float startValue = depthOfField.focusDistance.value;
        float endValue = pickingUp ? focusDistanceWhenHolding : focusDistanceWhenNotHolding;

        // The 0.01 floor keeps the division defined when the configured duration is 0.
        float duration = Mathf.Max(0.01f, depthOfFieldTransitionDuration);
        float timer = 0f;

        while (timer < duration)
        {
            timer += Time.deltaTime;

            float normalizedTime = Mathf.Clamp01(timer / duration);
            float easedTime = depthOfFieldEase.Evaluate(normalizedTime);

            depthOfField.focusDistance.value = Mathf.Lerp(startValue, endValue, easedTime);

            yield return null;
        }

        depthOfField.focusDistance.value = endValue;

        // After a put-back, the focus distance and active flag jump to their stored values, so
        // focusDistanceWhenNotHolding is visible only during the transition. Without stored
        // values, the override is switched off.
        if (!pickingUp)
        {
            if (hasStoredOriginalDepthOfFieldValues)
            {
                depthOfField.active = originalDepthOfFieldActive;
                depthOfField.focusDistance.value = originalDepthOfFieldFocusDistance;
            }
            else
            {
                depthOfField.active = false;
            }
        }

        depthOfFieldRoutine = null;
    }

    private void PrepareRigidbodyForHolding()
    {
        // Clearing the reference first ensures the restore step never touches the previous
        // object's body.
        heldRigidbody = null;

        if (!disableRigidbodyWhileHeld || objectToHold == null)
        {
            return;
        }

        heldRigidbody = objectToHold.GetComponent<Rigidbody>();

        if (heldRigidbody == null)
        {
            return;
        }

        // The original flags are saved before the body is made kinematic and stopped, so
        // RestoreRigidbodyAfterHolding can put them back.
        originalRigidbodyKinematic = heldRigidbody.isKinematic;
        originalRigidbodyUseGravity = heldRigidbody.useGravity;

        heldRigidbody.isKinematic = true;
        heldRigidbody.useGravity = false;
        heldRigidbody.linearVelocity = Vector3.zero;
        heldRigidbody.angularVelocity = Vector3.zero;
    }

    private void RestoreRigidbodyAfterHolding()
    {
        // The restore uses the current value of disableRigidbodyWhileHeld. If that value is
        // switched off while an object is held, the saved flags are not reapplied.
        if (!disableRigidbodyWhileHeld || heldRigidbody == null)
        {
            return;
        }

        heldRigidbody.isKinematic = originalRigidbodyKinematic;
        heldRigidbody.useGravity = originalRigidbodyUseGravity;
        heldRigidbody = null;
    }
}
