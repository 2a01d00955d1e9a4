using Microsoft.MixedReality.Toolkit;
using Photon.Pun;
using UnityEngine;

/// <summary>
/// Seats a player and, while frozen, pins the playspace to a seat and limits turning to the yaw
/// range.
/// </summary>
public class FreezeCharacterControl : MonoBehaviourPun
{


    #region Variables
    public bool isFreezed = false; // Check if character is  Freezed
    public Vector3 freezeCamPosXZ; //Freeze Cam Position
    [Tooltip("Sol (minimum) yaw limiti, -180 ile 0 arası değer gir")]
    public float minYawLimit = -45f;
    [Tooltip("Sağ (maksimum) yaw limiti, 0 ile 180 arası değer gir")]
    public float maxYawLimit = 45f;

    private Transform playerPlayspace; // Get Player Playspace for HMD's
    [SerializeField] private GameObject podiumObj; // Get Podium position for teleportation

    private float playerPlayspaceInitialPositionY; 
    #endregion

    void Start()
    {
        // Headsets move the MRTK playspace. Other platforms move the main camera and remember its
        // starting height for unfreezing.
        if (GlobalVariables.instance.isHololens || GlobalVariables.instance.isMetaQuest)
        {
            playerPlayspace = MixedRealityPlayspace.Transform;
        }
        // HoloLens and MetaQuest use the Mixed Reality Playspace
        else // Other platforms use the Main Camera Current Position
        {
            playerPlayspace = Camera.main.transform;
            playerPlayspaceInitialPositionY = playerPlayspace.position.y;
        }

        // For the MasterClient to teleport himself
        if (PhotonNetwork.IsMasterClient && photonView.IsMine)
        {
            // Find the podium position
            podiumObj = GameObject.Find("PodiumOrigin");
            TeleportCameraPodium();

        }

    }
    
    public void TeleportCameraPodium()
    {
        // Keeps the current height so that only X/Z and yaw change.
        Vector3 pos = new Vector3(podiumObj.transform.position.x, playerPlayspace.position.y, podiumObj.transform.position.z);


        LeanTween.rotateY(playerPlayspace.gameObject, podiumObj.transform.eulerAngles.y, 0.75f)
            .setEase(LeanTweenType.easeInOutSine);
        LeanTween.move(playerPlayspace.gameObject, pos, 1.5f)
            .setEase(LeanTweenType.easeInOutSine)
            .setOnComplete(() =>
            {
                Debug.Log("Pozisyon Degistirildi");
            });
    }

    [PunRPC]
    public void TeleportCamera(Vector3 pos, float yaw)
    {
        Debug.Log("RPC geldi");
        freezeCamPosXZ = pos;
        // For client controller to teleport Camera to seats
        if (photonView.IsMine && playerPlayspace != null)
        {
            // Camera Rotation
            LeanTween.rotateY(playerPlayspace.gameObject, yaw, 0.75f).setEase(LeanTweenType.easeInOutSine);
            // Camera Pos
            LeanTween.move(playerPlayspace.gameObject, pos, 1.5f)
                .setEase(LeanTweenType.easeInOutSine)
                //When it arrives on seats freeze cameras
                .setOnComplete(() =>
                {
                    // LansmanManager freezes everyone on its next Update, once this player's move
                    // has finished.
                    LansmanManager.instance.callFreeze = true;
                });

           
        }
    }


    [PunRPC]
    public void SetFreezeState(bool state)
    {
        // The same transform Start picks: a buffered call may come before Start.
        playerPlayspace = GlobalVariables.instance.isHololens || GlobalVariables.instance.isMetaQuest ? MixedRealityPlayspace.Transform : Camera.main.transform;
        // Determine the state of attendees sitting animation 
        gameObject.GetComponent<Animator>().SetBool("IsSitting", state);
        isFreezed = state;


        // Check if Character State is True For Master Client give a position and setting up LansmanManager's sitting menu is buggy
        // Because Instance will not be set so it will not reach the sitting hand menu object.
        if (photonView.IsMine)
        {
            if (LansmanManager.instance != null && LansmanManager.instance.sittingHandMenu != null)
            {
                LansmanManager.instance.sittingHandMenu.gameObject.SetActive(state);
            }
            else
            {
                Debug.LogWarning("SittingHandMenu is null or destroyed!");
            }
        }



        // For MetaQuest rotation bug
        if (state && GlobalVariables.instance.isMetaQuest)
        {
            MetaQuestControls.instance.enabled = false;
        }
        else if (!state && GlobalVariables.instance.isMetaQuest)
        {
            MetaQuestControls.instance.enabled = true;
        }

    }

    void LateUpdate()
    {
        // For Stopping Sliding when player rotates lefth anf right
        if (isFreezed)
        {
            LimitRotation();
        }
    }

    /// <summary>
    /// Runs on the character's own transform. eulerAngles gives 0..360, so 270 becomes -90 before
    /// the clamp.
    /// </summary>
    void LimitRotation()
    {
        Vector3 currentEuler = transform.eulerAngles;

        float yaw = currentEuler.y;
        // Clamp Rotation Y Limit between the minYawLimit and maxYawLimit
        if (yaw > 180f)
            yaw -= 360f; // Calculate the Vector3 angles for maintaince

        // Apply Clamp
        yaw = Mathf.Clamp(yaw, minYawLimit, maxYawLimit);

        // Apply Back calculated Euler to object
        transform.rotation = Quaternion.Euler(currentEuler.x, yaw, currentEuler.z);
    }

    void Update()
    {
        if (!photonView.IsMine || playerPlayspace == null)
            return;

        // Teleport camera to the podium when "P" Key is pressed 
        if (Input.GetKeyDown(KeyCode.P))
        {

            photonView.RPC("TeleportCamera", photonView.Owner, podiumObj.transform.position, podiumObj.transform.eulerAngles.y);

        }
        // Update Camera Position by limiting user Z and X coordinates relative that seats position
        if (isFreezed)
        {
            // Only X and Z are held at the seat; height follows the headset.
            playerPlayspace.position = new Vector3(freezeCamPosXZ.x, playerPlayspace.position.y, freezeCamPosXZ.z);
            
            float yaw = playerPlayspace.eulerAngles.y;
            // Calculate the allowed angles by limiting player looking yaw
            float clampedYaw = Mathf.Clamp(Mathf.DeltaAngle(0f, yaw), minYawLimit, maxYawLimit);
            // Prevent Minus Yaws
            float correctedYaw = clampedYaw < 0 ? clampedYaw + 360f : clampedYaw;
            // Apply the clamp values to the yaw which is runtime
            playerPlayspace.rotation = Quaternion.Euler(playerPlayspace.eulerAngles.x, correctedYaw, playerPlayspace.eulerAngles.z);

        }
    }
    // Set Playspace Y coordinate to initial pos
    public void SetPlayerPlayscapeToInitialPos()
    {
        playerPlayspace.position = new Vector3(playerPlayspace.position.x, playerPlayspaceInitialPositionY, playerPlayspace.position.z);

    }
}
