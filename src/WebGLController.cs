/*
 * Gives a WebGL build desktop first-person control in place of mixed-reality hand input. WASD
 * moves the main camera on the horizontal plane with eased speed, a right-mouse drag looks around,
 * and a left click goes to a UI input field, a tagged Interactable button, a PinchSlider or an
 * ObjectManipulator object. One instance persists across scene loads, re-reads the camera yaw and,
 * in WebGL, disables the MixedRealityToolkit object after each load. Update runs movement, then
 * interaction, then counts down the button-press lock. Dragging moves objectFollowTransform ahead
 * of the camera and applies its frame-to-frame motion to the grabbed object until ReleaseObject
 * ends it.
 */
using UnityEngine;
using Photon.Pun;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using System.Linq;
using System;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;


public class WebGLController : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake; any later copy destroys itself, so this always refers to the
    /// surviving controller.
    /// </summary>
    public static WebGLController instance;

    [Header("Camera Controls")]
    public float moveSpeed = 5f;
    public float lookSpeed = 2f;

    [Header("Interaction Settings")]
    public LayerMask interactionLayers;
    public float grabDistance = 5f;
    public float followSpeed = 5f; 
    private Transform grabbedObject;
    /// <summary>
    /// Lerp factor per second for currentSpeed: at 60 fps, 37 × 0.0167 ≈ 0.62, so speed closes
    /// about 62% of the remaining gap each frame.
    /// </summary>
    private float acceleration = 37f;
    [HideInInspector]
    public float yaw;
    /// <summary>
    /// Vertical look angle, clamped to ±65 degrees and never reset on scene load.
    /// </summary>
    private float pitch;
    /// <summary>
    /// While true, no clicks, drags or mouse-up releases are processed; hover tracking still runs.
    /// </summary>
    public bool leftClickInhibiting;
    /// <summary>
    /// Marks that the object under the centre ray has been captured into instantInteractObject;
    /// both flags clear once the centre ray rests on an object with a different name while the left
    /// button is up.
    /// </summary>
    public bool leftClickInhibitingOnce;
    [SerializeField]
    private GameObject instantInteractObject;

    private bool canMove;
    /// <summary>
    /// Seconds left in the press lock; Update decrements it while isAnimating and clears
    /// isAnimating once it reaches zero or below.
    /// </summary>
    private float animateTimer;
    /// <summary>
    /// Distance ahead of the camera where the follow point is placed each frame; a new drag
    /// overwrites it with the object's distance, and release leaves that value in place.
    /// </summary>
    public float objectFollowDistance = 2f;
    private float currentSpeed = 0f;
    /// <summary>
    /// Follow-point position the drag delta is measured from; when no drag is active it is reset to
    /// the current follow point every frame.
    /// </summary>
    private Vector3 lastFollowPosition;
    /// <summary>
    /// Normalised WASD direction from the latest movement pass, also read to decide whether a drag
    /// frame counts as motion; it keeps its old value while canMove is false.
    /// </summary>
    private Vector3 moveDirection;
    private GameObject objectToManipulate;
    private bool isObjectBeingManipulated;
    /// <summary>
    /// Awake and every interaction frame read its position, so it must be assigned.
    /// </summary>
    public Transform objectFollowTransform;
    private bool isAnimating;
    private float rotationSpeed = 5f;
    private float lerpSpeed = 6f;
    private GameObject lastHit;
    /// <summary>
    /// HideOnFocusExit currently under the centre ray, kept so its isRayOnTop flag can be cleared
    /// once the ray leaves it.
    /// </summary>
    private HideOnFocusExit hideOnFocusExit;
    [HideInInspector]
    public PinchSlider slider;
    /// <summary>
    /// Scales the offset track position: SliderValue = (t - sliderAdjustValue) × sliderMult, e.g. t
    /// = 1, adjust 0.66, mult 3 gives 1.02.
    /// </summary>
    public float sliderMult;
    public float sliderAdjustValue = 0.66f;

    private void Awake()
    {
        // A duplicate returns before subscribing to sceneLoaded or overwriting instance, so only
        // the survivor reacts to scene loads.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);
        SceneManager.sceneLoaded += OnSceneLoaded;
        lastFollowPosition = objectFollowTransform.position;
        canMove = true;
    }

    private void Start()
    {
        // The object stays active only when GlobalVariables reports WebGL; once inactive, Update
        // no longer runs.
        gameObject.SetActive(GlobalVariables.instance.isWebGL);
        InitializeCameraState();
    }

    void OnDestroy()
    {
        // Removes the handler from the static sceneLoaded event so it no longer references a
        // destroyed controller.
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {

        // Lock, yaw and movement are reset on every load, even outside WebGL; only the toolkit
        // lookup is WebGL-only.
        isAnimating = false;

        InitializeCameraState();
        canMove = true;

        if (!GlobalVariables.instance.isWebGL)
        {
            return;
        }

        // The toolkit root is found by its object name and deactivated.
        GameObject MRTKToolkit = GameObject.Find("MixedRealityToolkit");
        if (MRTKToolkit != null)
        {
            MRTKToolkit.SetActive(false);
            Debug.Log("MixedRealityToolkit has been disabled.");
        }
        else
        {
            Debug.LogWarning("MixedRealityToolkit GameObject not found.");
        }

    }

    /// <summary>
    /// Copies only the yaw; pitch keeps its old value, so the first right-drag after a load
    /// combines the new yaw with the previous pitch. Does nothing when no camera is tagged
    /// MainCamera.
    /// </summary>
    public void InitializeCameraState()
    {
        if (Camera.main == null)
        {
            return;
        }

        Vector3 currentRotation = Camera.main.transform.eulerAngles;
        yaw = currentRotation.y;
    }

    public void DeactivateMovement()
    {
        // Only a scene load sets canMove back to true in this class.
        canMove = false;
    }

    void Update()
    {
        // Movement runs first so interaction sees this frame's moveDirection and camera pose.
        HandleCameraMovement();
        HandleMRTKInteractions();

        if (isAnimating)
        {
            if (animateTimer > 0)
            {
                animateTimer -= Time.deltaTime;
            }
            else
            {
                isAnimating = false;
            }
        }
    }

    void HandleCameraMovement()
    {
        if (!canMove) 
        { 
            return;
        }

        Transform cameraTransform = Camera.main.transform;

        Vector3 forward = cameraTransform.forward;
        // Dropping the vertical part keeps W and S on the ground plane when looking up or down;
        // the ±65° pitch clamp keeps the flattened vector from collapsing to zero before
        // Normalize.
        forward.y = 0; 
        forward.Normalize();

        Vector3 right = cameraTransform.right;
        right.y = 0;
        right.Normalize();

        moveDirection = Vector3.zero;
        if (Input.GetKey(KeyCode.W)) moveDirection += forward;
        if (Input.GetKey(KeyCode.S)) moveDirection -= forward;
        if (Input.GetKey(KeyCode.A)) moveDirection -= right;
        if (Input.GetKey(KeyCode.D)) moveDirection += right;

        // Keeps diagonals at the same speed as a single key; opposite keys cancel to zero, which
        // Normalize leaves as zero.
        moveDirection.Normalize();

        if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.D))
        {
            // Speed eases up and down whether or not ClassRoomController allows the move, so it
            // can build while movement is blocked.
            currentSpeed = Mathf.Lerp(currentSpeed, moveSpeed, acceleration * Time.deltaTime);
        }
        else
        {
            currentSpeed = Mathf.Lerp(currentSpeed, 0, acceleration * Time.deltaTime);
        }

        // Apply the smoothed speed
        if (ClassRoomController.MovementAllowed)
            cameraTransform.position += moveDirection * currentSpeed * Time.deltaTime;

        if (Input.GetMouseButton(1))
        {
            // Look applies only while the right button is held; the rotation is rebuilt from the
            // accumulated angles with zero roll, not added incrementally.
            yaw += Input.GetAxis("Mouse X") * lookSpeed;
            pitch -= Input.GetAxis("Mouse Y") * lookSpeed;
            pitch = Mathf.Clamp(pitch, -65f, 65f);
            cameraTransform.localRotation = Quaternion.Euler(pitch, yaw, 0);
        }
    }

    void HandleMRTKInteractions()
    {
        // Repositioned before anything else, so drag deltas include this frame's camera movement
        // and look.
        objectFollowTransform.position = Camera.main.transform.position + (Camera.main.transform.forward * objectFollowDistance);

        // Tags that count as clickable targets; a collider with one of these tags is never dragged
        // even if it has a manipulator.
        string[] allowedTags =
        {
            "WebGLIgnoreMove",
            "SinglePlayerButtonTag",
            "MultiPlayerButtonTag",
            "HostTag",
            "ClientTag",
            "HelpTag",
            "Chalkboard",
            "PinchSlider"
        };

        // Check if the raycast is hovering over an interactable
        if (Physics.Raycast(Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2)), out RaycastHit interactHit, grabDistance, interactionLayers, QueryTriggerInteraction.Ignore))
        {
            if (leftClickInhibiting && !leftClickInhibitingOnce)
            {
                instantInteractObject = interactHit.collider.gameObject;
                leftClickInhibitingOnce = true;
            }

            // Objects are compared by name, so moving between two objects with the same name does
            // not end the inhibit.
            if (leftClickInhibiting && instantInteractObject.name != interactHit.collider.gameObject.name && !Input.GetMouseButton(0))
            {
                leftClickInhibitingOnce = false;
                leftClickInhibiting = false;
            }

            // HideOnFocusExit under the centre ray is notified every frame it is hovered;
            // switching targets clears the previous one's flag, and leaving all targets clears it
            // too.
            if (interactHit.transform.TryGetComponent<HideOnFocusExit>(out HideOnFocusExit hideOnFocus))
            {
                hideOnFocus.isRayOnTop = true;
                hideOnFocus.OnFocusEnterWebGL();

                if (hideOnFocusExit != null && hideOnFocus != hideOnFocusExit)
                {
                    hideOnFocusExit.isRayOnTop = false;
                    hideOnFocusExit = hideOnFocus;
                }
                else if (hideOnFocusExit == null)
                {
                    hideOnFocusExit = hideOnFocus;
                }
            }
            else if (hideOnFocusExit != null)
            {
                hideOnFocusExit.isRayOnTop = false;
                hideOnFocusExit = null;
            }
        }
        else if (hideOnFocusExit != null)
        {
            hideOnFocusExit.isRayOnTop = false;
            hideOnFocusExit = null;
        }

        // Skipping here also skips mouse-up release, so a drag started earlier is not ended while
        // inhibited.
        if (leftClickInhibiting)
        {
            return;
        }

        if (Input.GetMouseButtonDown(0))
        {
            // While looking with the right button, the click uses the screen centre so it matches
            // the hover ray; otherwise it uses the cursor.
            Vector3 pos = Input.GetMouseButton(1) ? new Vector3(Screen.width / 2, Screen.height / 2) : Input.mousePosition;

            PointerEventData data = new PointerEventData(EventSystem.current)
            {
                position = pos
            };

            List<RaycastResult> results = new List<RaycastResult>();
            // UI is checked first: any TMP_InputField among the results takes focus and the click
            // gets no 3D handling.
            EventSystem.current.RaycastAll(data, results);

            foreach (var result in results)
            {
                // Check for TMP_InputField components
                TMP_InputField inputField = result.gameObject.GetComponent<TMP_InputField>();
                if (inputField != null)
                {
                    Debug.Log("Early return: Hit TMP_InputField on UI, skipping 3D interaction.");

                    // Mimic click on the input field to show keyboard and focus
                    EventSystem.current.SetSelectedGameObject(inputField.gameObject);
                    inputField.ActivateInputField();

                    Debug.Log("Activated TMP_InputField: " + inputField.name);

                    return;
                }
            }

            Ray ray = Camera.main.ScreenPointToRay(pos);

            Debug.DrawRay(ray.origin, ray.direction * grabDistance, Color.red, 1f);

            if (Physics.Raycast(ray, out RaycastHit hit, grabDistance, interactionLayers, QueryTriggerInteraction.Ignore))
            {
                Debug.Log("Raycast hit: " + hit.collider.name);

                Interactable interactable = hit.collider.GetComponent<Interactable>();

                if (interactable == null)
                {
                    Debug.Log("No Interactable on collider, checking parent/children...");
                    // Falls back to a parent, but the tag checked below is still the collider's
                    // own.
                    interactable = hit.collider.GetComponentInParent<Interactable>();
                }

                if (interactable != null && allowedTags.Contains(hit.collider.gameObject.tag))
                {
                    Debug.Log("Interactable found and tag is valid.");

                    var buttonObj = interactable.gameObject;

                    // Clicks during the 0.32 s lock are dropped; that equals the 0.12 s press plus
                    // the 0.15 s and 0.05 s scale-back steps.
                    if (isAnimating)
                    {
                        Debug.Log("Early return: Currently animating, interaction ignored.");
                        return;
                    }

                    lastHit = hit.transform.gameObject;
                    isAnimating = true;

                    // Press effect: the button moves 0.1 along local Z and shrinks to 92%; on
                    // completion it bounces back, overshoots to 108%, then settles.
                    Vector3 originalPos = buttonObj.transform.localPosition;
                    Vector3 pressedPos = originalPos + new Vector3(0f, 0f, 0.1f);

                    Vector3 originalScale = buttonObj.transform.localScale;
                    Vector3 pressedScale = originalScale * 0.92f;

                    animateTimer = 0.32f;
                    LeanTween.moveLocal(buttonObj, pressedPos, 0.12f).setEase(LeanTweenType.easeInExpo);
                    LeanTween.scale(buttonObj, pressedScale, 0.12f).setEase(LeanTweenType.easeInExpo).setOnComplete(() =>
                    {
                        LeanTween.moveLocal(buttonObj, originalPos, 0.20f).setEase(LeanTweenType.easeOutBounce);
                        LeanTween.scale(buttonObj, originalScale * 1.08f, 0.15f).setEase(LeanTweenType.easeOutElastic).setOnComplete(() =>
                        {
                            LeanTween.scale(buttonObj, originalScale, 0.05f).setEase(LeanTweenType.easeInOutSine);
                        });

                        Debug.Log($"Interacted with: {interactable.name}");
                        // OnClick fires when the 0.12 s press finishes, not on mouse down.
                        interactable.OnClick?.Invoke();
                    });
                }
                else if (hit.collider.gameObject.tag == "PinchSlider")
                {
                    Debug.Log("Hit a PinchSlider. Moving slider...");
                    slider = hit.collider.gameObject.GetComponent<WebGLPinchSliderHolder>().pinchSlider;
                    MoveSlider();
                }
                else if (!allowedTags.Contains(hit.collider.gameObject.tag))
                {
                    // Logged for any tag outside the list; the click still goes on to the
                    // manipulator check.
                    Debug.LogError("WebGL interaction   Invalid tag: " + hit.collider.gameObject.tag);
                }

                ObjectManipulator manipulator = hit.collider.GetComponent<ObjectManipulator>();

                if (manipulator == null)
                {
                    Debug.Log($"No ObjectManipulator on collider fo {hit.collider.name}, checking parent/children...");

                    // Searches the collider, then its parents, then its children.
                    manipulator = hit.collider.GetComponentInParent<ObjectManipulator>() ??
                        hit.collider.GetComponentInChildren<ObjectManipulator>();
                }
                else
                {
                    Debug.Log($"Found manipulator on {hit.transform.name}");
                }

                // Dragging needs a manipulator and a tag outside the list, so buttons and sliders
                // are never dragged.
                if (manipulator != null && !allowedTags.Contains(hit.collider.gameObject.tag))
                {
                    Debug.Log("Manipulator found and tag is NOT valid. Starting manipulation.");

                    objectToManipulate = manipulator.gameObject;
                    isObjectBeingManipulated = true;
                    // Unparenting keeps the world pose; the object stays unparented after release.
                    objectToManipulate.transform.parent = null;

                    Ray newRay = Camera.main.ScreenPointToRay(new Vector3(Screen.width / 2, Screen.height / 2));
                    float distanceToObject = Vector3.Distance(Camera.main.transform.position, objectToManipulate.transform.position);
                    // The follow point is kept at the object's current distance along the centre
                    // ray, from here on each frame, so the first drag delta starts near zero.
                    objectFollowTransform.position = newRay.GetPoint(distanceToObject);
                    // Remains after release, so the follow point keeps the last grab distance
                    // until another drag begins.
                    objectFollowDistance = distanceToObject;

                    lastFollowPosition = objectFollowTransform.position;
                }
                else if (manipulator == null || allowedTags.Contains(hit.collider.gameObject.tag))
                {
                    if (manipulator == null)
                    {
                        Debug.Log($"Manipulator is null: {hit.collider.gameObject}");
                    }
                    else if (allowedTags.Contains(hit.collider.gameObject.tag))
                    {
                        Debug.Log("Invalid tag: " + hit.collider.gameObject.tag);
                    }

                    // A click on anything non-draggable ends a current drag.
                    ReleaseObject();
                }
            }
            else
            {
                Debug.Log("Raycast missed nothing hit.");
            } 
        }
        // moveDirection is 0 or 1 in length, so the 0.25 check means any net WASD input; with no
        // key and no mouse movement, the dragged object stays put.
        bool isMoving = moveDirection.magnitude > 0.25f || Mathf.Abs(Input.GetAxis("Mouse Y")) > 0.01f || Mathf.Abs(Input.GetAxis("Mouse X")) > 0.01f;

        if (isObjectBeingManipulated && Input.GetMouseButton(0) && objectToManipulate != null && isMoving)
        {
            Rigidbody objectRB = objectToManipulate.GetComponent<Rigidbody>();

            if (objectFollowTransform != null)
            {
                Collider objectCollider = objectToManipulate.GetComponent<Collider>();
                if (objectCollider != null && isMoving)
                {
                    Vector3 followPosition = objectFollowTransform.position;
                    Quaternion followRotation = objectFollowTransform.rotation;

                    // Motion of the follow point not yet applied since lastFollowPosition.
                    Vector3 followDelta = followPosition - lastFollowPosition;

                    if (objectToManipulate.TryGetComponent<MoveAxisConstraint>(out MoveAxisConstraint axisConstraint))
                    {
                        // Flags mark locked axes, whose delta components are zeroed: with Y
                        // locked, (0.1, 0.2, 0) becomes (0.1, 0, 0).
                        AxisFlags axisFlags = axisConstraint.ConstraintOnMovement;

                        Vector3 constrainedDelta = Vector3.zero;

                        if (!axisFlags.HasFlag(AxisFlags.XAxis)) constrainedDelta.x = followDelta.x;
                        if (!axisFlags.HasFlag(AxisFlags.YAxis)) constrainedDelta.y = followDelta.y;
                        if (!axisFlags.HasFlag(AxisFlags.ZAxis)) constrainedDelta.z = followDelta.z;

                        followDelta = constrainedDelta;
                    }
                    Vector3 currentCenter = objectToManipulate.transform.position - objectCollider.bounds.center;

                    Vector3 targetPosition = objectToManipulate.transform.position + followDelta;
                    // A non-kinematic body gets velocity delta × lerpSpeed (0.05 m becomes 0.3
                    // m/s) and the physics step moves it.
                    if (objectRB != null && !objectRB.isKinematic)
                    {
                        Vector3 newVelocity = (targetPosition - objectToManipulate.transform.position) * lerpSpeed;
                        objectRB.velocity = newVelocity;
                    }
                    else
                    {
                        // Otherwise the object moves lerpSpeed × dt of the way, about 10% at 60
                        // fps.
                        objectToManipulate.transform.position = Vector3.Lerp(
                            objectToManipulate.transform.position,
                            targetPosition,
                            lerpSpeed * Time.deltaTime
                        );
                    }

                    // The baseline eases toward the follow point, about 8% per frame at
                    // followSpeed 5 and 60 fps, so one movement is spread over several frames of
                    // smaller deltas.
                    lastFollowPosition = Vector3.Lerp(
                        lastFollowPosition,
                        followPosition,
                        followSpeed * Time.deltaTime
                    );
                }
                else
                {
                    // Without a collider the object chases the follow point itself rather than
                    // applying a delta.
                    objectToManipulate.transform.position = Vector3.Lerp(
                        objectToManipulate.transform.position,
                        objectFollowTransform.position,
                        lerpSpeed * Time.deltaTime
                    );
                }
            }

            if (CustomSceneActivateSnappers.instance != null)
            {
                // Snappers stay on through every drag frame; ReleaseObject turns them off.
                CustomSceneActivateSnappers.instance.SetState(true);
            }

            // With Shift held, the larger mouse axis wins: vertical rotates about the camera's
            // right axis, horizontal about world up, 5 degrees per axis unit.
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                float horizontal = Input.GetAxis("Mouse X");
                float vertical = Input.GetAxis("Mouse Y");

                Vector3 pitchAxis = Camera.main.transform.right;

                Debug.Log($"Pitch Axis: {pitchAxis}");

                if (Mathf.Abs(vertical) > Mathf.Abs(horizontal))
                {
                    objectToManipulate.transform.Rotate(pitchAxis, -vertical * rotationSpeed, Space.World);
                }
                else
                {
                    objectToManipulate.transform.Rotate(Vector3.up, horizontal * rotationSpeed, Space.World);
                }
            }

            if (objectRB != null)
            {
                // Cleared each drag frame, so spin comes only from Shift input.
                objectRB.angularVelocity = Vector3.zero;
            }
        }

        if (Input.GetMouseButtonUp(0))
        {
            // Also runs when nothing is held; it then only switches the snappers off.
            ReleaseObject();
        }

        if (!isObjectBeingManipulated)
        {
            // Keeps the baseline current while idle, so a new drag starts from a zero delta.
            lastFollowPosition = objectFollowTransform.position;
        }
    }

    /// <summary>
    /// Casts again from the cursor against all layers with no distance limit, then projects the hit
    /// onto the track: start at origin, track (0.2, 0, 0), hit x = 0.05 gives t = 0.25, then
    /// SliderValue = (0.25 - sliderAdjustValue) × sliderMult.
    /// </summary>
    public void MoveSlider()
    {
        if (slider == null)
        {
            Debug.LogError("Slider is null");
            return;
        }

        Debug.Log("Starting MoveSlider");

        if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out RaycastHit hit))
        {
            Debug.Log("Raycast hit: " + hit.collider.name);

            if (hit.collider.CompareTag("PinchSlider"))
            {
                Debug.Log("Hit object is a PinchSlider");

                Vector3 start = slider.SliderStartPosition;
                Vector3 trackDir = slider.SliderTrackDirection;
                Vector3 dirNorm = trackDir.normalized;
                float trackLength = trackDir.magnitude;

                if (trackLength <= 0)
                {
                    Debug.LogError("trackLength must be greater than zero.");
                    // A length of 1 avoids dividing by zero in the normalisation below.
                    trackLength = 1;
                }

                Debug.Log($"Slider start: {start}");
                Debug.Log($"Slider track direction (normalized): {dirNorm}");
                Debug.Log($"Slider track length: {trackLength}");

                float projectedDist = Vector3.Dot(hit.point - start, dirNorm);
                Debug.Log($"Projected distance along slider: {projectedDist}");

                // Hits past either end pin to 0 or 1.
                float normalizedValue = Mathf.Clamp01(projectedDist / trackLength); // 0..1
                Debug.Log($"Slider value (before adjustment): {normalizedValue}");

                // Apply any custom offset
                float sliderValue = (normalizedValue - sliderAdjustValue) * sliderMult;
                slider.SliderValue = sliderValue;

                Debug.Log($"Set SliderValue to {sliderValue} on {slider.name}");
            }
            else
            {
                Debug.Log("Hit object is not tagged PinchSlider");
            }
        }
        else
        {
            Debug.Log("Raycast hit nothing");
        }
    }

    /// <summary>
    /// Zeroes only linear velocity so a released body does not keep drifting; angular velocity is
    /// left as is. It can be called with nothing held.
    /// </summary>
    public void ReleaseObject()
    {
        if (objectToManipulate != null)
        {
            Rigidbody objectRB = objectToManipulate.GetComponent<Rigidbody>();
            if (objectRB != null)
            {
                objectRB.velocity = Vector3.zero;
            }
        }

        isObjectBeingManipulated = false;
        objectToManipulate = null;

        if (CustomSceneActivateSnappers.instance != null)
        {
            CustomSceneActivateSnappers.instance.SetState(false);
        }
    }
}
