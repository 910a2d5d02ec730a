/*
 * Mouse-look fly camera: Update turns mouse movement into yaw and pitch angles, eases the
 * transform toward them, and moves it along its own forward and right axes. Shift raises the
 * speed, and Ctrl or a left click lowers it. The two angle fields hold the only rotation state.
 * They are seeded from the transform in Awake and again in Start. ResetRotation and
 * SetInitialRotation snap both the transform and these fields to a stored Euler rotation.
 */
using AwesomeTechnologies.ExampleScripts;
using UnityEngine;

namespace AwesomeTechnologies.Demo
{
    public class ExtendedFlycamRoam: MonoBehaviour
    {
        public float CameraSensitivity = 90;

        public float ClimbSpeed = 4;
        public float NormalMoveSpeed = 10;
        public float SlowMoveFactor = 0.25f;
        public float FastMoveFactor = 3f;
        public Vector3 initialRotationEuler;

        private float _rotationX;
        private float _rotationY;

        void Awake()
        {
            initialRotationEuler = transform.eulerAngles;
            _rotationX = initialRotationEuler.y;
            // Euler x comes back as 0..360, so DeltaAngle maps it to -180..180 and the sign is
            // flipped so that positive means looking up; for example, x = 350 gives -10, so pitch
            // is 10.
            _rotationY = -Mathf.DeltaAngle(0f, initialRotationEuler.x);
        }

        void Start()
        {
            _rotationX = transform.eulerAngles.y;
            _rotationY = -Mathf.DeltaAngle(0f, transform.eulerAngles.x);
        }

        void Update()
        {
            _rotationX += Input.GetAxis("Mouse X") * CameraSensitivity * Time.deltaTime;
            _rotationY += Input.GetAxis("Mouse Y") * CameraSensitivity * Time.deltaTime;
            // Pitch is kept between straight down and straight up so the view never flips over.
            _rotationY = Mathf.Clamp(_rotationY, -90, 90);

            Quaternion targetRotation = Quaternion.Euler(-_rotationY, _rotationX, 0);
            // A Slerp factor of deltaTime * 4 closes only part of the gap each frame, so the
            // rotation trails the mouse smoothly.
            transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * 4f);

            float movementFactor = 1;
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
              movementFactor = FastMoveFactor;
            }

            // This check comes after the Shift check, so the slow factor wins when both are held.
            // GetMouseButtonDown is true only on the frame the button is pressed.
            if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl) || Input.GetMouseButtonDown(0))
            {
              movementFactor = SlowMoveFactor;
            }

            transform.position += transform.forward * NormalMoveSpeed * movementFactor * Input.GetAxis("Vertical") * Time.deltaTime;
            transform.position += transform.right * NormalMoveSpeed * movementFactor * Input.GetAxis("Horizontal") * Time.deltaTime;

            float verticalInput = 0f;
            transform.position += transform.up * NormalMoveSpeed * movementFactor * verticalInput * Time.deltaTime;

        }

        public void ResetRotation()
        {
            // The transform and both angle fields are set together; otherwise the next Update
            // would slerp back to the old angles.
            transform.eulerAngles = initialRotationEuler;
            _rotationX = initialRotationEuler.y;
            _rotationY = -Mathf.DeltaAngle(0f, initialRotationEuler.x);
        }
        public void SetInitialRotation(Vector3 newInitialRotationEuler)
        {
            initialRotationEuler = newInitialRotationEuler;
            ResetRotation();
        }
    }
}
