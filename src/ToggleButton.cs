using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Switches a target object on or off, either by scale or by active state, locally or across the
/// Photon room, and optionally restricted to the master client.
/// </summary>
public class ToggleButton : MonoBehaviour
{
    [Header("MAIN TOGGLE TARGET")]
    [SerializeField] private GameObject ClippingObject;         // The main object to toggle
    [SerializeField] private List<GameObject> DeactivateObjects; // Objects to disable when toggling

    [Header("INITIAL STATE")]
    public bool toggleOffByDefault;                         // Whether to toggle off at start
    public Vector3 originalClippingScale;                   // Stores original scale of main object

    [Header("TOGGLE BEHAVIOR")]
    public bool toggleByScale;                             // Use scaling instead of active state
    public bool isFindClipping;                            // Should find clipping object by name
    public string clippingName;                            // Name to find if needed
    public bool isCrossSection;                            // This button is a cross section button
    public bool isNonHololens;                          // If true, will not toggle on Hololens
    public bool isGPTBoard;                             // If true, will only toggle if gpt token has been generated
    [Header("PHOTON NETWORKING")]
    public bool isPhoton;                                  // Is this a networked button
    public bool isMasterOnly;                             // Only master client can toggle

    public PhotonView pw;                                 // Photon view component
    private bool isScaledDown = false;                    // Tracks current scale state

    // Dictionary to store original scales for deactivated objects
    private Dictionary<GameObject, Vector3> originalDeactivateScales = new Dictionary<GameObject, Vector3>();

    private void Start()
    {
        if (pw == null && isPhoton)
        {
            // If there is no PhotonView, add one.
            pw = gameObject.AddComponent<PhotonView>();
            // If there is no PhotonView ID, allocate one manually.
            PhotonNetwork.AllocateViewID(pw);
        }
        else if (PhotonNetwork.IsConnected && pw != null && pw.ViewID == 0)
        {
            // If there is a PhotonView without an id, allocate one; a scene view keeps the id every client shares.
            PhotonNetwork.AllocateViewID(pw);
        }
        // With no GPT key, the target is hidden and setup stops, so the DeactivateObjects scales
        // are never recorded.
        if(isGPTBoard)
        {
            // if no gpt key, return
            if(string.IsNullOrEmpty(UsersInRoomServerSync.instance.gptKey))
            {
                ClippingObject.SetActive(false);
                return;
            }
        }
        // Find clipping object if needed
        if (isFindClipping)
        {
            // Replaces any target assigned in the Inspector; a failed Find leaves it null, and
            // toggles then do nothing.
            ClippingObject = GameObject.Find(clippingName);
        }

        // Set initial state
        if (ClippingObject != null)
        {
            if (toggleOffByDefault && toggleByScale)
            {
                ClippingObject.transform.localScale = Vector3.zero;
                isScaledDown = true;
            }
            else if (toggleOffByDefault)
            {
                ClippingObject.SetActive(false);
            }
        }
        foreach (GameObject deactivateObject in DeactivateObjects)
        {
            if (deactivateObject != null)
            {
                // Store original scale before any modifications
                originalDeactivateScales[deactivateObject] = deactivateObject.transform.localScale;

                if (toggleOffByDefault && toggleByScale)
                {
                    deactivateObject.transform.localScale = Vector3.zero;
                }
                else if (toggleOffByDefault)
                {
                    deactivateObject.SetActive(false);
                }
            }
        }
    }

    public void ToggleClipping()
    {
        if(isPhoton)
        {
            if(PhotonNetwork.IsConnected)
            {
                // When the client is not the master on a master-only button, it falls through to a
                // local-only toggle.
                if ((isMasterOnly && PhotonNetwork.IsMasterClient) || !isMasterOnly)
                {
                    Debug.LogError("Toggled by RPC");
                    // This goes to all clients including this one, so the local state changes
                    // through the RPC and not directly.
                    pw.RPC("RPC_ToggleClipping", RpcTarget.All);
                    return;
                }
            }
            // Offline, a networked button still toggles locally.
            RPC_ToggleClipping();
        }
        else
        {
            RPC_ToggleClipping();
        }
    }

    [PunRPC]
    public void RPC_ToggleClipping()
    {
        if(isNonHololens)
        {
            if(GlobalVariables.instance.isHololens)
            {
                return; // if this button is not for Hololens and you are on Hololens, return
            }
        }

        if (ClippingObject == null){
            return; // if no clipping object, return
        }

        if (isGPTBoard)
        {
            // if no gpt key, return
            if (string.IsNullOrEmpty(UsersInRoomServerSync.instance.gptKey))
            {
                UserNotification.instance.ShowMessage("You don't have a valid GPT key", false, false);
                ClippingObject.SetActive(false);
                return;
            }
        }

        // Toggle behavior - either by scale or active state
        if (toggleByScale)
        {
            // The target itself is restored to originalClippingScale, which must be set in the
            // Inspector because Start never records it.
            if (isScaledDown)
            {
                // Restore original scaling
                ClippingObject.transform.localScale = originalClippingScale;
                foreach (GameObject deactivateObject in DeactivateObjects)
                {
                    if (deactivateObject != null && originalDeactivateScales.ContainsKey(deactivateObject))
                    {
                        deactivateObject.transform.localScale = originalDeactivateScales[deactivateObject];
                    }
                }
                isScaledDown = false;
            }
            else
            {

                // Scale down to zero
                ClippingObject.transform.localScale = Vector3.zero;
                foreach (GameObject deactivateObject in DeactivateObjects)
                {
                    if (deactivateObject != null)
                    {
                        deactivateObject.transform.localScale = Vector3.zero;
                    }
                }
                isScaledDown = true;
            }
        }
        else
        {
            // Toggle active state for clipping object
            bool newState = !ClippingObject.activeInHierarchy;
            ClippingObject.SetActive(newState);

            // Disable other objects
            foreach (GameObject deactivateObject in DeactivateObjects)
            {
                if (deactivateObject != null)
                {
                    // In active-state mode the extra objects are only ever turned off, never back
                    // on.
                    deactivateObject.SetActive(false);
                }
            }
        }

        Debug.Log($"[Toggle Button] Toggled: {ClippingObject.name} to: {ClippingObject.activeSelf}");

        // Handle cross section
        if(isCrossSection) // if toggle button is a cross section
        {
            MrManager.instance.SetCrossSectionPosition(); // check the camera position for the cross section shader
            MrManager.instance.ToggleAllSlicersOff(true); // toggle all the cross sections off and update shaders
        }
    }
}
