using Photon.Voice.PUN;
using UnityEngine;

/// <summary>
/// PointersController manages the active state of pointer GameObjects
/// based on the local player's voice activity (down) and recording status (up).
/// Attach this component to the same GameObject as PhotonVoiceView.
/// </summary>
[RequireComponent(typeof(PhotonVoiceView))]
public class PointersController : MonoBehaviour
{
    [SerializeField]
    private GameObject pointerDown;
    [SerializeField]
    private GameObject pointerUp;

    private PhotonVoiceView photonVoiceView;

    private void Awake()
    {
        // Cache the reference on Awake for efficiency
        photonVoiceView = GetComponent<PhotonVoiceView>();

        // Initialize pointer objects to inactive
        SetActiveSafe(pointerUp, false);
        // Both pointers start hidden, and Update sets them from the voice state on the first
        // frame.
        SetActiveSafe(pointerDown, false);
    }

    /// <summary>
    /// Runs every frame, so the pointers follow speaking and recording changes within one frame.
    /// </summary>
    private void Update()
    {
        // Show pointerDown when the player is speaking
        SetActiveSafe(pointerDown, photonVoiceView.IsSpeaking);

        // Show pointerUp when the player is recording voice
        SetActiveSafe(pointerUp, photonVoiceView.IsRecording);
    }

    /// <summary>
    /// Safely sets the active state of a GameObject only if needed.
    /// </summary>
    private void SetActiveSafe(GameObject go, bool active)
    {
        // Skips SetActive when the state already matches, so it is not called every frame, and
        // unassigned pointers are ignored.
        if (go != null && go.activeSelf != active)
            go.SetActive(active);
    }
}
