/*
 * Reads Meta Quest controller input each frame through the MRTK input system and turns it into
 * playspace motion. The right thumbstick turns the player, the left moves them along the camera's
 * horizontal heading, and the X button toggles the hand menu through MetaQuestHandMenuHandler. One
 * instance persists across scenes, and after each scene load it disables the input system and
 * enables it again a quarter second later. Fields carry state between frames so one flick gives
 * one turn and one press gives one toggle.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Utilities;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MetaQuestControls : MonoBehaviour
{
    public static MetaQuestControls instance;

    public float snapAngle = 45f; // Grid'den dönülecek açı
    /// <summary>
    /// Stick x beyond this triggers a snap turn; re-arming uses the fixed 0.2 threshold further
    /// down.
    /// </summary>
    public float deadZone = 0.6f;
    /// <summary>
    /// Degrees per second at full stick deflection when snap turning is off.
    /// </summary>
    public float smoothRotationSpeed = 60f;
    public float moveSpeed = 1.5f;

    public bool useSnapTurning = true;

    [Space]
    public bool isDebug;
    
    /// <summary>
    /// Edge detector for the X button: true from the first pressed frame until a released frame is
    /// seen.
    /// </summary>
    private bool wasXButtonPressedLastFrame = false;
    /// <summary>
    /// Cleared after a snap turn and set again only when the stick returns near center, so a held
    /// stick turns once.
    /// </summary>
    private bool canSnap = true;

    private void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    private void OnEnable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        Debug.Log("[QuestControllerResetInput] Scene loaded. Disabling and re-enabling input system.");

        var inputSystem = CoreServices.InputSystem;
        if (inputSystem != null)
        {
            // Hacky but very effective reset!
            inputSystem.Disable();
            Debug.Log("[QuestControllerResetInput] Input system disabled.");

            StartCoroutine(ReenableInputSystemNextFrame());
        }
    }

    private IEnumerator ReenableInputSystemNextFrame()
    {
        yield return new WaitForSeconds(0.25f);

        var inputSystem = CoreServices.InputSystem;
        if (inputSystem != null)
        {
            inputSystem.Enable();
            Debug.Log("[QuestControllerResetInput] Input system re-enabled.");
        }
    }

    void Update()
    {
        // Event sistemi link: https://learn.microsoft.com/en-us/windows/mixed-reality/mrtk-unity/mrtk2/features/input/handlers?view=mrtkunity-2022-05
        Vector2 rightInput = Vector2.zero;
        // Both sticks start at zero each frame, so with no controller nothing moves, and in snap
        // mode the centered value re-arms the snap.
        Vector2 leftInput = Vector2.zero;
        if (isDebug)
            Debug.Log("Update called");
        
        var inputSystem = CoreServices.InputSystem;
        if (inputSystem != null)
        {
            // If several controllers report the same hand, the last thumbstick read wins.
            foreach (var controller in inputSystem.DetectedControllers)
            {
                if (isDebug)
                    Debug.Log($"Controller: {controller.ControllerHandedness}");
                
                foreach (var inputSource in controller.Interactions)
                {
                    if (inputSource.InputType == DeviceInputType.ThumbStick)
                    {
                        if (controller.ControllerHandedness == Handedness.Right)
                        {
                            rightInput = inputSource.Vector2Data;
                            
                            if (isDebug)
                                Debug.Log($"Right stick: {rightInput}");
                        }
                        else if (controller.ControllerHandedness == Handedness.Left)
                        {
                            leftInput = inputSource.Vector2Data;
                            if (isDebug)
                                Debug.Log($"Left stick: {leftInput}");   
                        }
                    }
                    
                    if (inputSource.BoolData)
                    {
                        Debug.Log("interaction description: " + inputSource.Description);
                    }
                    
                    if (new[]{"Button.Three Press"}.Contains(inputSource.Description))
                    {
                        bool currentPressed = inputSource.BoolData;

                        // Toggles only on the released-to-pressed edge; holding the button keeps
                        // the flag true and does nothing more.
                        if (currentPressed && !wasXButtonPressedLastFrame)
                        {
                            // X tuşuna ilk basılan frame
                            Debug.Log("X button pressed (debounced)");
                            ToggleHandMenu();

                            wasXButtonPressedLastFrame = true;
                        }
                        else if (!currentPressed)
                        {
                            // Tuş bırakıldı
                            Debug.Log(inputSource.Description + " released");
                            wasXButtonPressedLastFrame = false;
                        }
                        
                        Debug.Log($"Was button pressed: {wasXButtonPressedLastFrame} ");
                    }
                    
                }
            }
        }
        
        // Snap or smooth rotation
        if (useSnapTurning)
        {
            // Example: x = 0.7 turns +45 degrees and disarms, and holding 0.7 turns no further;
            // dropping below 0.2 re-arms. Values between 0.2 and the dead zone change nothing.
            if (Mathf.Abs(rightInput.x) > deadZone && canSnap)
            {
                float direction = rightInput.x > 0 ? snapAngle : -snapAngle;
                if (isDebug)
                    Debug.Log($"Snap rotating by {direction} degrees");
                MixedRealityPlayspace.Transform.Rotate(0, direction, 0);
                canSnap = false;
            }
            else if (Mathf.Abs(rightInput.x) < 0.2f) // örnek smoothing
            {
                // Reset snap after returning to center
                if (isDebug)
                    Debug.Log("Resetting snap allowance");
                canSnap = true;
            }
        }
        else
        {
            // Example: x = 1, speed 60 and a 0.02 s frame give 1.2 degrees, which is 60 degrees
            // per second.
            float rotation = rightInput.x * smoothRotationSpeed * Time.deltaTime;
            if (isDebug)
                Debug.Log($"Smooth rotating by {rotation} degrees");
            MixedRealityPlayspace.Transform.Rotate(0, rotation, 0);
        }
        
        Vector3 moveVector = new Vector3(leftInput.x, 0f, leftInput.y);
        if (isDebug)
            Debug.Log($"Move input vector: {moveVector}");
        moveVector = Camera.main.transform.TransformDirection(moveVector);
        // Removing the vertical part keeps movement level; with the head pitched, the horizontal
        // part left over is shorter than the stick input.
        moveVector.y = 0;
        if (isDebug)
            Debug.Log($"World move vector: {moveVector}");
        // Example: full forward stick, a level camera and moveSpeed 1.5 give 1.5 units per second;
        // nothing moves while ClassRoomController.MovementAllowed is false.
        if (ClassRoomController.MovementAllowed)
            MixedRealityPlayspace.Transform.position += moveVector * (moveSpeed * Time.deltaTime);
    }

    private void ToggleHandMenu()
    {
        Debug.Log("Toggled");
        MetaQuestHandMenuHandler.instance.OnToggle();
    }
}
