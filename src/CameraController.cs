/*
 * Drives a camera rig whose input handlers only record intent, while Update turns that intent into
 * target values and eases the rig and its child camera toward them each frame. The rig moves and
 * yaws in world space. The child camera sits at a local offset along a direction set by its tilt
 * angle, so zoom slides it along that direction and tilt swings it on an arc around the rig.
 * cameraDistance, cameraTiltAngle and zoomAmount must agree with the camera target, so Start, the
 * tilt step, the reset and SetPositionRotation all recompute the three together.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    /// <summary>
    /// Times Time.deltaTime, this gives the Lerp factor in Update; at 100 and 60 fps the factor is
    /// about 1.67, which Lerp clamps to 1, so the rig reaches its target in a single frame.
    /// </summary>
    [SerializeField] float movementSmoothingFactor = 100;
    [SerializeField] float movementSpeed = 0.05f;
    [SerializeField] float horizontalRotationSpeed = 1f;
    [SerializeField] float mouseHorizRotationSpeed = 50f;
    /// <summary>
    /// The tilt target snaps to multiples of this many degrees, and each tilt step adds this
    /// amount.
    /// </summary>
    [SerializeField] private int cameraTiltStep = 5;
    [SerializeField] private float cameraTiltSpeed = 0.1f;
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private float zoomSpeed = 5f;
    /// <summary>
    /// The rig target is clamped to this box; for the camera's local zoom offset only the y range
    /// is checked.
    /// </summary>
    [SerializeField] private Vector3 minBounds = new Vector3(-480f, 0f, -480f);
    [SerializeField] private Vector3 maxBounds = new Vector3(480f, 1000f, 480f);
    [SerializeField] private float minCameraDistance = 0f;
    [SerializeField] private float maxCameraDistance = 900f;

    // refPoints for panning
    Vector3 OriginalRigPosition;
    Quaternion OriginalRigRotation;
    Vector3 OriginalCamPosition;
    Vector3 OriginalCamRotation;
    /// <summary>
    /// Unit direction (0, sin tilt, -cos tilt) from rig to camera in local space. At 45° it is
    /// about (0, 0.707, -0.707), so distance 10 puts the camera about 7.07 up and 7.07 back.
    /// </summary>
    Vector3 zoomAmount;
    float cameraTiltAngle;


    // private target vars for smoothing 
    private Vector3 newPosition;
    private Quaternion newRotation;
    private Vector3 newCameraRotation;
    private Vector3 newPositionZoom;

    // vars for movement and zoom application
    private Vector3 movingDirection;
    /// <summary>
    /// Stays in effect every frame until OnMove sends a new value, so a zero vector is needed to
    /// stop.
    /// </summary>
    private Vector2 movingLastInput;
    private Quaternion rotatingDirection;
    /// <summary>
    /// Update never clears this, so a nonzero value keeps zooming each frame until OnZoom sends 0.
    /// </summary>
    private float zoomingDirection;

    //vars for mouse move and look control
    private Vector3 dragStartPosition;
    private Vector3 dragCurrentPosition;
    private Vector3 rotateStartPosition;
    private Vector3 rotateCurrentPosition;
    private bool isMoveDragging;
    private bool isHoldingMouseMove;
    private bool isLookDragging;
    private bool isHoldingMouseLook;
    private bool isHoldingModifierShift;
    private bool isHoldingModifierControl;
    private float cameraDistance;
    /// <summary>
    /// Values of magnitude 1 or more persist across frames; smaller ones, which come from mouse
    /// look, are cleared after one step.
    /// </summary>
    private float cameraTiltDirection;

    private void Start()
    {
        // Replaces any serialized reference with the first Camera on this object or its children;
        // without one, reading .transform throws.
        cameraTransform = GetComponentInChildren<Camera>().transform;

        // Targets start equal to the current pose so nothing moves on the first frame; the
        // originals feed OnResetOriginalPosition.
        OriginalRigPosition = newPosition = transform.position;
        OriginalRigRotation = newRotation = transform.rotation;
        OriginalCamRotation = newCameraRotation = cameraTransform.localEulerAngles;
        OriginalCamPosition = newPositionZoom = cameraTransform.localPosition;
        cameraDistance = newPositionZoom.magnitude;
        cameraTiltAngle = cameraTransform.localEulerAngles.x;
        zoomAmount = new Vector3(0, Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad), -Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad));

        movingDirection = Vector3.zero;
        rotatingDirection = Quaternion.identity;
    }

    private void Update()
    {
        if (cameraTiltDirection != 0f)
        {
            // Snaps to the nearest step and clamps to 15–90°. Example: actual angle 42, step 5,
            // direction 1 gives (42+5)/5 = 9.4, which rounds to 9 and becomes 45.
            newCameraRotation.x = Mathf.Clamp(Mathf.RoundToInt((cameraTransform.localEulerAngles.x + cameraTiltStep * cameraTiltDirection) / cameraTiltStep) * cameraTiltStep, 15f, 90f);
            // Shifts the offset by the change in cos and sin so the camera stays on an arc of the
            // same radius. Example: distance 10, 45° to 50° raises z by about 0.64 and y by about
            // 0.59.
            newPositionZoom.z += cameraDistance * (Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad) - Mathf.Cos(newCameraRotation.x * Mathf.Deg2Rad));
            newPositionZoom.y -= cameraDistance * (Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad) - Mathf.Sin(newCameraRotation.x * Mathf.Deg2Rad));
            cameraDistance = newPositionZoom.magnitude;
            cameraTiltAngle = newCameraRotation.x;
            zoomAmount = new Vector3(0, Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad), -Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad));
            if (Mathf.Abs(cameraTiltDirection) < 1f)
            {
                cameraTiltDirection = 0f;
            }
        }

        if (zoomingDirection != 0f)
        {
            // The effective step is -zoomValue * zoomSpeed², because OnZoom already multiplied by
            // zoomSpeed; with scroll 1 and zoomSpeed 5 the distance drops by 25.
            cameraDistance += zoomingDirection * zoomSpeed;
            Vector3 tryPosition = zoomAmount * cameraDistance;
            // A height outside the y bounds is rejected, and the distance reverts to the current
            // target's length.
            if (tryPosition.y > minBounds.y && tryPosition.y < maxBounds.y)
            {
                newPositionZoom = tryPosition;
            }
            else
            {
                cameraDistance = newPositionZoom.magnitude;
            }
            // The clamp acts on the stored distance for later frames; tryPosition above used the
            // unclamped value.
            cameraDistance = Mathf.Clamp(cameraDistance, minCameraDistance, maxCameraDistance);
        }

        if (rotatingDirection != Quaternion.identity || isHoldingMouseLook)
        {
            newRotation *= rotatingDirection;
            // Each OnRotate call yields a single yaw step.
            rotatingDirection = Quaternion.identity;
        }

        // Movement follows the rig's current facing and scales with min(2, distance). Example:
        // input (0,1), speed 0.05 and distance 900 give 0.1 units per frame.
        movingDirection = (movingLastInput.y * transform.forward + movingLastInput.x * transform.right) * movementSpeed * Mathf.Min(2f, cameraDistance);

        newPosition = ClampVec(movingDirection + newPosition, minBounds, maxBounds);

        float t = Time.deltaTime * movementSmoothingFactor;
        transform.position = Vector3.Lerp(transform.position, newPosition, t);
        transform.rotation = Quaternion.Lerp(transform.rotation, newRotation, t);
        // Dividing by zoomSpeed² makes zoom ease much more slowly: 1.67 / 25 is about 0.067 per
        // frame.
        cameraTransform.localPosition = Vector3.Lerp(cameraTransform.localPosition, newPositionZoom, t / (zoomSpeed * zoomSpeed));
        cameraTransform.localEulerAngles = Vector3.Lerp(cameraTransform.localEulerAngles, newCameraRotation, t * cameraTiltSpeed);
    }

    private Vector3 ClampVec(Vector3 value, Vector3 min, Vector3 max)
    {
        return new Vector3(Mathf.Clamp(value.x, min.x, max.x),
                            Mathf.Clamp(value.y, min.y, max.y),
                           Mathf.Clamp(value.z, min.z, max.z));
    }

    public void OnResetOriginalPosition()
    {
        newPosition = OriginalRigPosition;
        newRotation = OriginalRigRotation;

        newPositionZoom = OriginalCamPosition;
        newCameraRotation = OriginalCamRotation;
        cameraDistance = newPositionZoom.magnitude;
        cameraTiltAngle = newCameraRotation.x;
        zoomAmount = new Vector3(0, Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad), -Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad));
    }

    public void SetPositionRotation(Vector3 rigPos, Quaternion rigRot, Vector3 camPos, Vector3 camRot)
    {
        newPosition = rigPos;
        newRotation = rigRot;

        newPositionZoom = camPos;
        newCameraRotation = camRot;
        cameraDistance = newPositionZoom.magnitude;
        cameraTiltAngle = newCameraRotation.x;
        zoomAmount = new Vector3(0, Mathf.Sin(cameraTiltAngle * Mathf.Deg2Rad), -Mathf.Cos(cameraTiltAngle * Mathf.Deg2Rad));
    }

    /// <summary>
    /// Returns targets rather than current transforms, so a Get and Set round trip restores the
    /// destination even mid-smoothing.
    /// </summary>
    public void GetPositionRotation(out Vector3 rigPos, out Quaternion rigRot, out Vector3 camPos, out Vector3 camRot)
    {
        rigPos = newPosition;
        rigRot = newRotation;
        camPos = newPositionZoom;
        camRot = newCameraRotation;
    }

    public void OnMove(Vector2 moveDirection)
    {
        movingLastInput = moveDirection;
    }

    public void OnRotate(float rotateDirection)
    {
        rotatingDirection = Quaternion.Euler(Vector3.up * rotateDirection * horizontalRotationSpeed);
    }

    public void OnZoom(float zoomValue)
    {
        // Zoom input is ignored while the look button is held.
        if (isHoldingMouseLook)
        {
            return;
        }
        zoomingDirection = -zoomValue * zoomSpeed;
    }
    public void OnMoveMouseButton(bool isPressed)
    {
        // Clearing the drag flags makes the next OnMouseMove take a fresh anchor.
        isMoveDragging = false;
        isLookDragging = false;
        isHoldingMouseMove = isPressed;
        Cursor.visible = true;
    }

    public void OnLookMouseButton(bool isPressed)
    {
        // Clears pending tilt and yaw so none carries over into or out of mouse look.
        cameraTiltDirection = 0f;
        isMoveDragging = false;
        isLookDragging = false;
        isHoldingMouseLook = isPressed;
        rotatingDirection = Quaternion.identity;
        if (isPressed)
        {
            Cursor.visible = false;
        }
        else
        {
            Cursor.visible = true;
        }
    }

    public void OnTiltCamera(float direction)
    {
        cameraTiltDirection = -direction;
    }

    public void OnModifierShift(bool isPressed)
    {
        isHoldingModifierShift = isPressed;
    }

    public void OnModifierControl(bool isPressed)
    {
        isHoldingModifierControl = isPressed;
        rotatingDirection = Quaternion.identity;
    }

    public void OnMouseMove(Vector2 deltaMove)
    {
        if (isHoldingMouseMove)
        {
            // Projects the cursor onto the y=0 ground plane; if the ray misses, the previous point
            // is kept.
            Plane plane = new Plane(Vector3.up, Vector3.zero);
            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            float entry;

            if (!isMoveDragging)
            {
                isMoveDragging = true;
                if (plane.Raycast(ray, out entry))
                {
                    dragStartPosition = ray.GetPoint(entry);
                }
            }
            else
            {
                if (plane.Raycast(ray, out entry))
                {
                    dragCurrentPosition = ray.GetPoint(entry);
                }

                // Moves the rig by the gap between the anchor and the current hit, keeping the
                // grabbed ground point under the cursor.
                newPosition = transform.position + dragStartPosition - dragCurrentPosition;
            }
        }
        else if (isHoldingMouseLook)
        {
            if (!isLookDragging)
            {
                isLookDragging = true;
                // The first delta after pressing is dropped.
                return;
            }

            // Vector2.up widens to (0,1,0), so this is yaw only: 50 * dx / 1000, or 0.05° per
            // pixel.
            rotatingDirection = Quaternion.Euler((Vector2.up * (mouseHorizRotationSpeed * deltaMove.x / 1000f)));

            cameraTiltDirection = -deltaMove.y * cameraTiltSpeed;
        }
    }
}
