/*
 * Logs the user out after a span with no input or motion. One instance survives scene loads, and
 * later copies destroy themselves. Once StartInactivityTimer runs, Update adds unscaled frame time
 * to a count. That count goes back to zero on MRTK pointer-down, click, input-down or input-up
 * events, or when the head camera or an index fingertip moves past fixed limits. Time spent paused
 * is added on resume. Reaching timeoutDuration calls DisconnectAndLoadScene, stops the timer and
 * shows a notice, and quitting stores the current time under LastLoginTime.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

public class InactivityTimeout : MonoBehaviour, IMixedRealityPointerHandler, IMixedRealityInputHandler
{
    public static InactivityTimeout instance;
    public float timeoutDuration = 10f; // Duration in seconds until the session is reset
    /// <summary>
    /// Seconds since the last detected activity, shown in the Inspector.
    /// </summary>
    [SerializeField] private float inactivityTimer = 0f;
    [SerializeField] private float lastPauseTime;

    /// <summary>
    /// Stays false until StartInactivityTimer; a timeout sets it false again, so no second timeout
    /// fires until the timer is restarted.
    /// </summary>
    private bool isTimerActive = false;

    private Vector3 lastHeadPosition;
    private Quaternion lastHeadRotation;
    /// <summary>
    /// Starts at the origin, so the first tracked fingertip more than 0.1 units from it resets the
    /// timer.
    /// </summary>
    private Vector3 lastHandPosition;
    private Quaternion lastHandRotation;

    private void Awake()
    {
        // Singleton pattern to ensure only one instance exists
        if (instance == null)
        {
            instance = this;
            // Persisting across scenes is why OnSceneLoaded registers the input handlers again.
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void Start()
    {
        RegisterEventHandlers();

        if (PlayerPrefs.HasKey("LastLoginTime"))
        {
            // Reads the yyyy-MM-dd HH:mm:ss text written by OnApplicationQuit; the value is only
            // logged.
            DateTime lastLoginTime = DateTime.Parse(PlayerPrefs.GetString("LastLoginTime"));
            Debug.Log("Last login time: " + lastLoginTime.ToString());
        }
        else
        {
            Debug.Log("No last login time found.");
        }

        // Initialize first-person tracking
        lastHeadPosition = Camera.main.transform.position;
        // Sets the head baseline; Camera.main must exist when Start runs.
        lastHeadRotation = Camera.main.transform.rotation;
    }

    private void Update()
    {
        if (!isTimerActive) return;

        // Update the timer
        inactivityTimer += Time.unscaledDeltaTime;

        // Check for significant movement or rotation in first-person
        CheckForMovementAndRotation();

        // Check if the timer has exceeded the timeout duration
        if (inactivityTimer >= timeoutDuration)
        {
            OnInactivityTimeout();
            // Clears the count; Update adds nothing more until StartInactivityTimer is called.
            inactivityTimer = 0f;
        }
    }

    private void CheckForMovementAndRotation()
    {
        // Head tracking
        Transform head = Camera.main.transform;
        Vector3 currentHeadPosition = head.position;
        Quaternion currentHeadRotation = head.rotation;

        // Baselines move only when a limit is crossed, so slow drift adds up: steps of 0.05 units
        // reach 0.1 on the second frame, which is not above the limit, and reset the timer on the
        // third at 0.15.
        if (Vector3.Distance(currentHeadPosition, lastHeadPosition) > 0.1f ||
            Quaternion.Angle(currentHeadRotation, lastHeadRotation) > 5f)
        {
            ResetInactivityTimer();
            lastHeadPosition = currentHeadPosition;
            lastHeadRotation = currentHeadRotation;
        }

        // Hand tracking
        if (HandJointUtils.TryGetJointPose(TrackedHandJoint.IndexTip, Handedness.Any, out MixedRealityPose handPose))
        {
            Vector3 currentHandPosition = handPose.Position;
            Quaternion currentHandRotation = handPose.Rotation;

            if (Vector3.Distance(currentHandPosition, lastHandPosition) > 0.1f ||
                Quaternion.Angle(currentHandRotation, lastHandRotation) > 5f)
            {
                ResetInactivityTimer();
                lastHandPosition = currentHandPosition;
                lastHandRotation = currentHandRotation;
            }
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            lastPauseTime = Time.realtimeSinceStartup;

        }
        else
        {
            // Time spent paused counts as inactive. For example, a timer at 4 s paused for 30 s
            // becomes 34.
            float timeInBackground = Time.realtimeSinceStartup - lastPauseTime;
            inactivityTimer += timeInBackground;
        }

    }
    private void OnInactivityTimeout()
    {
        LoadLoginSceneManager.instance.DisconnectAndLoadScene(false, false);
        isTimerActive = false;
        UserNotification.instance.ShowMessage("Logged out because of inactivity", false, false);
    }

    public void ResetInactivityTimer()
    {
        inactivityTimer = 0f;
    }

    public void StartInactivityTimer()
    {
        isTimerActive = true;
        inactivityTimer = 0f;
    }

    private void OnApplicationQuit()
    {
        DateTime now = DateTime.Now;
        string formattedDateTime = now.ToString("yyyy-MM-dd HH:mm:ss");

        PlayerPrefs.SetString("LastLoginTime", formattedDateTime);
        PlayerPrefs.Save();
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Re-register event handlers after scene load
        RegisterEventHandlers();
    }

    private void RegisterEventHandlers()
    {
        // Global registration delivers these events without this object needing focus; the
        // null-conditional call skips it when no input system exists.
        CoreServices.InputSystem?.RegisterHandler<IMixedRealityPointerHandler>(this);
        CoreServices.InputSystem?.RegisterHandler<IMixedRealityInputHandler>(this);
    }

    private void UnregisterEventHandlers()
    {
        CoreServices.InputSystem?.UnregisterHandler<IMixedRealityPointerHandler>(this);
        CoreServices.InputSystem?.UnregisterHandler<IMixedRealityInputHandler>(this);
    }

    #region IMixedRealityPointerHandler Implementation
    public void OnPointerClicked(MixedRealityPointerEventData eventData)
    {
        ResetInactivityTimer();
    }

    public void OnPointerDown(MixedRealityPointerEventData eventData)
    {
        ResetInactivityTimer();
    }

    /// <summary>
    /// Releasing or dragging a pointer does not count as activity.
    /// </summary>
    public void OnPointerUp(MixedRealityPointerEventData eventData)
    {
    }

    public void OnPointerDragged(MixedRealityPointerEventData eventData)
    {
    }
    #endregion

    #region IMixedRealityInputHandler Implementation
    public void OnInputDown(InputEventData eventData)
    {
        ResetInactivityTimer();
    }

    public void OnInputUp(InputEventData eventData)
    {
        ResetInactivityTimer();
    }
    #endregion

    private void OnDestroy()
    {
        // Removes the global handlers so the input system stops calling a destroyed object.
        UnregisterEventHandlers();
    }
}
