/*
 * Eases the camera toward a target pose of position, rotation and field of view that presets and
 * player input edit. Update first fills the target from the current transform once, then lets
 * touch input own the frame if any finger is down; otherwise number keys pick a preset, WASD or
 * arrows pan and the mouse wheel zooms. Pan and zoom move only the target position, while rotation
 * and field of view change only through the two presets. ApplyDamping then moves the real
 * transform part of the way toward the target each frame.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace RiseOfAges.Unity
{
    public sealed class CityCameraController : MonoBehaviour
    {
        [SerializeField] private float panSpeed = 16f;
        [SerializeField] private float zoomSpeed = 48f;
        [SerializeField] private float touchPanSpeed = 0.035f;
        [SerializeField] private float touchZoomSpeed = 0.018f;
        /// <summary>
        /// Height limits are applied only when zooming; panning stays in the horizontal plane and
        /// keeps the target's height.
        /// </summary>
        [SerializeField] private float minHeight = 10f;
        [SerializeField] private float maxHeight = 36f;
        [SerializeField] private Vector3 overviewPosition = new Vector3(18f, 22f, -24f);
        [SerializeField] private Vector3 overviewRotation = new Vector3(55f, -38f, 0f);
        [SerializeField] private float overviewFieldOfView = 42f;
        [SerializeField] private Vector3 workingPosition = new Vector3(13f, 14.5f, -17.5f);
        [SerializeField] private Vector3 workingRotation = new Vector3(43f, -38f, 0f);
        [SerializeField] private float workingFieldOfView = 38f;
        [SerializeField] private float positionDamping = 9.5f;
        [SerializeField] private float rotationDamping = 11f;
        [SerializeField] private float zoomDamping = 10f;

        private Vector3 _targetPosition;
        private Quaternion _targetRotation;
        private float _targetFieldOfView;
        private bool _targetInitialized;

        public void ApplyOverviewPreset()
        {
            ApplyPreset(overviewPosition, overviewRotation, overviewFieldOfView);
        }

        public void ApplyWorkingPreset()
        {
            ApplyPreset(workingPosition, workingRotation, workingFieldOfView);
        }

        private void Update()
        {
            EnsureTarget();
            if (HandleTouchCamera())
            {
                ApplyDamping();
                return;
            }

            if (Input.GetKeyDown(KeyCode.Alpha1)) ApplyOverviewPreset();
            if (Input.GetKeyDown(KeyCode.Alpha2)) ApplyWorkingPreset();

            // Keyboard panning uses world axes, so W moves toward world +Z whatever the camera's
            // yaw, while touch panning follows the camera's own axes.
            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) move += Vector3.forward;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) move += Vector3.back;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) move += Vector3.left;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) move += Vector3.right;

            if (move.sqrMagnitude > 0f)
            {
                // Normalized so diagonals are not faster: at 16 units per second and 60 fps each
                // frame adds about 0.27 units.
                _targetPosition += move.normalized * (panSpeed * Time.deltaTime);
            }

            float scroll = Input.mouseScrollDelta.y;
            if (Mathf.Abs(scroll) > 0.001f)
            {
                // Moves along the current, damped view direction and clamps only Y, so at a height
                // limit the target keeps sliding horizontally. One wheel notch at 60 fps moves 48
                // × 1/60 = 0.8 units.
                Vector3 zoomed = _targetPosition + transform.forward * (scroll * zoomSpeed * Time.deltaTime);
                zoomed.y = Mathf.Clamp(zoomed.y, minHeight, maxHeight);
                _targetPosition = zoomed;
            }

            ApplyDamping();
        }

        private bool HandleTouchCamera()
        {
            if (Input.touchCount <= 0)
            {
                return false;
            }

            if (Input.touchCount == 1)
            {
                Touch touch = Input.GetTouch(0);
                // A touch over UI still returns true, so the frame is consumed and keyboard and
                // wheel input are skipped as well.
                if (IsTouchOverUi(touch.fingerId))
                {
                    return true;
                }

                if (touch.phase != TouchPhase.Moved)
                {
                    return true;
                }

                // Camera axes are flattened onto the ground so dragging never changes height; the
                // minus signs move the camera against the finger so the ground follows it. A
                // 100-pixel drag moves 100 × 0.035 = 3.5 units, not scaled by frame time.
                Vector3 right = Vector3.ProjectOnPlane(transform.right, Vector3.up).normalized;
                Vector3 forward = Vector3.ProjectOnPlane(transform.forward, Vector3.up).normalized;
                Vector2 delta = touch.deltaPosition;
                Vector3 worldDelta = (-right * delta.x - forward * delta.y) * touchPanSpeed;
                _targetPosition += worldDelta;
                return true;
            }

            // With two or more touches only the first two are read.
            Touch first = Input.GetTouch(0);
            Touch second = Input.GetTouch(1);
            if (IsTouchOverUi(first.fingerId) || IsTouchOverUi(second.fingerId))
            {
                return true;
            }

            // Last frame's positions are rebuilt by subtracting each delta; fingers spreading from
            // 300 to 340 pixels apart give pinch 40 and move 40 × 0.018 = 0.72 units forward,
            // zooming in.
            Vector2 previousFirst = first.position - first.deltaPosition;
            Vector2 previousSecond = second.position - second.deltaPosition;
            float previousDistance = Vector2.Distance(previousFirst, previousSecond);
            float currentDistance = Vector2.Distance(first.position, second.position);
            float pinch = currentDistance - previousDistance;
            if (Mathf.Abs(pinch) > 0.1f)
            {
                Vector3 zoomed = _targetPosition + transform.forward * (pinch * touchZoomSpeed);
                zoomed.y = Mathf.Clamp(zoomed.y, minHeight, maxHeight);
                _targetPosition = zoomed;
            }

            return true;
        }

        /// <summary>
        /// False when there is no EventSystem, so touches then always drive the camera.
        /// </summary>
        private static bool IsTouchOverUi(int fingerId)
        {
            return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject(fingerId);
        }

        private void ApplyPreset(Vector3 position, Vector3 rotation, float fieldOfView)
        {
            // Runs first so a preset set before the first Update is not overwritten later by the
            // one-time initialization.
            EnsureTarget();
            _targetPosition = position;
            _targetRotation = Quaternion.Euler(rotation);
            _targetFieldOfView = fieldOfView;
        }

        /// <summary>
        /// Copies the current pose into the target only once; without a Camera component the field
        /// of view falls back to 42.
        /// </summary>
        private void EnsureTarget()
        {
            if (_targetInitialized)
            {
                return;
            }

            Camera cam = GetComponent<Camera>();
            _targetPosition = transform.position;
            _targetRotation = transform.rotation;
            _targetFieldOfView = cam != null ? cam.fieldOfView : 42f;
            _targetInitialized = true;
        }

        /// <summary>
        /// Each frame covers 1 − e^(−k·dt) of the remaining gap, so the motion looks the same at
        /// any frame rate; for position, k 9.5 at 60 fps covers about 15 percent per frame and
        /// halves the gap in about 0.07 seconds. Unscaled time keeps the easing going while
        /// Time.timeScale is 0, though keyboard pan and wheel zoom use scaled time and stop then.
        /// </summary>
        private void ApplyDamping()
        {
            float deltaTime = Mathf.Max(0.0001f, Time.unscaledDeltaTime);
            transform.position = Vector3.Lerp(transform.position, _targetPosition, 1f - Mathf.Exp(-positionDamping * deltaTime));
            transform.rotation = Quaternion.Slerp(transform.rotation, _targetRotation, 1f - Mathf.Exp(-rotationDamping * deltaTime));
            Camera cam = GetComponent<Camera>();
            if (cam != null)
            {
                cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, _targetFieldOfView, 1f - Mathf.Exp(-zoomDamping * deltaTime));
            }
        }
    }
}
