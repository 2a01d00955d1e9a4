/*
 * Drives a picture-in-picture camera and the UI panel that shows it, and keeps both in step across
 * a Photon room through buffered RPCs. The camera is aimed in one of three ways: it tracks a
 * follow point built beside a chosen object, sits at a fixed pin point, or rides on another user's
 * avatar. Update and LateUpdate move the camera each frame from whichever of followPoint,
 * followAvatar or the MR object is set. Each aiming path clears the others' fields first. Pin
 * choices also move listed scene objects onto a hide layer, using a child cache that Start builds.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PIPManager : MonoBehaviour
{
    /// <summary>
    /// Singleton set in Awake; a second instance destroys its own GameObject.
    /// </summary>
    public static PIPManager instance { get; private set; }
    public Camera pipCamera;

    [Space]
    public RectTransform sizeChangeButtonRect;
    public Image sizeChangeIcon;
    public List<Sprite> sizeChangeSprites;

    [Space]
    public RectTransform ui;
    public RectTransform sliderRect;

    [Space]
    public List<Transform> pipPinPoints;

    /// <summary>
    /// Indexed in step with the pin points: HidePipObjects gets the same index as
    /// SetCameraToPinPoint, so entry i is the object left visible for pin i.
    /// </summary>
    public List<GameObject> pipObjectsToHide;
    /// <summary>
    /// Layer given to every listed object except the chosen one, in HidePipObjects,
    /// RPC_SetLayerOnNetwork and the MR branch.
    /// </summary>
    public int hidePIPLayer;

    [Space]
    public List<GameObject> pipContentObjects;
    public GameObject content; // All PIP Objects

    [Space]
    public RectTransform pipRect; // RectTransform of the PIP Screen
    [Space]
    public Vector2 fullScreenPosition = new Vector2(0, 0); // Position when in full screen mode
    public Vector2 fullScreenDimensions = new Vector2(1, 1); // Dimensions in full screen mode

    /// <summary>
    /// Set from outside; in the "Class 1" scene a pin change opens and loads the video when this is
    /// true, as for pin 3.
    /// </summary>
    [Space] private bool isStartVideo;
    public List<GameObject> videoBarObjects;
    public GameObject documentView;
    [Space]
    public PhotonView pw;
    private bool isFullScreen;
    
    [Space] 
    public Transform followPoint; // Transform of follow point
    public Transform followAvatar; // Transform of follow avatar
    public Transform followAvatarLeftHand;
    public Vector3 followAvatarOffset;
    /// <summary>
    /// When set, its first child is the view-only menu that SetViewOnlyMenuOffset moves, and Update
    /// points it at the followed avatar's left hand.
    /// </summary>
    public SolverHandler spawnedSolver;
    /// <summary>
    /// Its radius is reset to 0.35 each time a follow point or pin point is chosen.
    /// </summary>
    public SphereCollider pipRepelTrigger;
    /// <summary>
    /// Culling mask for object and pin views; withPlayerMask is used while riding an avatar,
    /// classViewMask after SetClassView.
    /// </summary>
    public LayerMask noPlayerMask;
    public LayerMask withPlayerMask;
    public LayerMask classViewMask;

    /// <summary>
    /// Added to mrParent's position each frame to place the MR object while isViewMR is true.
    /// </summary>
    public Vector3 mrOffset;
    public Vector3 mrOffsetRotation;
    public Vector3 pipAvatarOffset;
    /// <summary>
    /// Last position the avatar-following camera was snapped to; new targets closer than
    /// positionThreshold to it are ignored.
    /// </summary>
    private Vector3 lastFollowPosition;
    private Quaternion lastFollowRotation;
    /// <summary>
    /// With the default 0.25, an avatar that drifts 0.2 m leaves the camera still, while 0.3 m
    /// snaps it to the new spot.
    /// </summary>
    public float positionThreshold = 0.25f;
    public float rotationThreshold = 2f; // degrees


    /// <summary>
    /// Added to the follow point's position every frame before the camera is placed there.
    /// </summary>
    public Vector3 pipCameraRepel;
    /// <summary>
    /// True makes Update aim the camera at followPoint with LookAt; false copies followPoint's
    /// rotation.
    /// </summary>
    [HideInInspector] public bool isLookAtFollowPoint;
    /// <summary>
    /// True while pin 3 is chosen; FollowPoint does nothing then, so an object selection cannot
    /// pull the camera off that view.
    /// </summary>
    private bool isFocusOnTV;
    Vector3 viewOnlyMenuOffset;
    private bool isViewMR;
    
    /// <summary>
    /// Each hide object mapped to all of its descendants as of Start, so SetLayer can relayer a
    /// hierarchy without walking it again.
    /// </summary>
    private Dictionary<GameObject, List<GameObject>> objectChildrenMap = new Dictionary<GameObject, List<GameObject>>();
    private int lastHiddenObjectIndex = -1; // Tracks the last hidden object index

    
    

    public void SetIsStartVideo(bool isStart)
    {
        isStartVideo = isStart;
    }
    
    /// <summary>
    /// The first instance claims the singleton slot; the panel and camera start hidden until a
    /// follow or pin call enables them.
    /// </summary>
    void Awake()
    {
       if (instance != null && instance != this)
        {
            Destroy(this.gameObject);
            return;
        }

        instance = this; 
        
        content.SetActive(false);
        pipCamera.gameObject.SetActive(false);
         
    }

    /// <summary>
    /// Runs after every Awake, so the child cache exists before any pin choice calls SetLayer;
    /// children added later are not in it.
    /// </summary>
    void Start()
    {
        SetViewOnlyMenuOffset();
        CachePIPHideObjectChildren();
    }
    
/// <summary>
/// The follow point made by the last FollowPoint call, destroyed when a new one is created so only
/// one exists.
/// </summary>
private Transform previousFollowPoint;
private Coroutine followRoutine;
/// <summary>
/// Horizontal offset from the target to the follow point, kept so LateUpdate can trail the target
/// at the same distance.
/// </summary>
private Vector3 followOffset;
/// <summary>
/// Either a marker child placed at the object's collider centre or the object itself;
/// RPC_RotateVolumeContainer uses it to find what to turn.
/// </summary>
private Transform followTarget;
private Coroutine animateRoutine;

[Header("Teacher Avatar Follow Variables (Set on runtime)")]
public Transform avatarToFollow;
public Transform avatarToFollowLeftHand;
public PhotonView avatarPW;
public Vector3 avatarFollowOffset;

    /// <summary>
    /// Up to three passes can move the camera in one frame, in this order: follow point, avatar,
    /// then the MR LookAt, so the later pass wins where they overlap.
    /// </summary>
    void Update()
    {
        if (followPoint != null)
        {
            // The follow point is moved by LateUpdate after this, so the camera uses the previous
            // frame's follow position.
            pipCamera.transform.position = followPoint.position + pipCameraRepel;

            if (isLookAtFollowPoint)
            {
                // Point to followPoint 1
                Debug.Log($"LOOK AT ME {followPoint} 1");
                pipCamera.transform.LookAt(followPoint);
            }
            else
            {
                // Point to followPoint 2
                Debug.Log($"LOOK AT ME {followPoint} 2");
                pipCamera.transform.rotation = followPoint.rotation;
            }
        }

        // Set only by RPC_SetOthersCameraToAvatar; the object and pin paths clear it.
        if (followAvatar != null)
        {
            if (spawnedSolver != null)
            {
                spawnedSolver.TransformOverride = followAvatarLeftHand;
                Debug.LogError("Found left hand on: " + followAvatar);
            }

            pipCamera.cullingMask = withPlayerMask;
            // Parenting makes the camera turn with the avatar, which is why the rotation below is
            // local identity rather than a world rotation.
            pipCamera.transform.parent = followAvatar;

            // The avatar's y is dropped, so height comes from pipAvatarOffset; followAvatarOffset
            // is turned into the avatar's facing before being added.
            Vector3 baseTargetPos = new Vector3(followAvatar.position.x, 0, followAvatar.position.z) 
                                 + followAvatar.TransformDirection(followAvatarOffset)
                                 + pipAvatarOffset;
            Quaternion baseLocalRot = Quaternion.identity;

            // Only update if the change is significant
            if (Vector3.Distance(baseTargetPos, lastFollowPosition) > positionThreshold)
            {
                pipCamera.transform.position = baseTargetPos;
                lastFollowPosition = baseTargetPos;
            }

            // Only update rotation if significant
            Debug.Log($"LOOK AT ME {followPoint} 3");
            // Local rotation is reset every frame regardless of the threshold; lastFollowRotation
            // is only bookkeeping.
            pipCamera.transform.localRotation = baseLocalRot;
            if (Quaternion.Angle(baseLocalRot, lastFollowRotation) > rotationThreshold)
            {
                lastFollowRotation = baseLocalRot;
            }
        }
        else
        {
            // Returns the camera to this manager each frame when no avatar is followed, so a pin
            // or object view is not carried along by an old avatar.
            pipCamera.transform.parent = transform;
        }


        // pipMrObj and mrParent are both set by SetMRParent.
        if (pipMrObj != null && mrParent != null)
        {
            if (isViewMR)
            {
                // Update position every update in MR Viewing.
                Debug.Log($"LOOK AT ME {followPoint} 4");
                // The LookAt then overrides any rotation set earlier in the frame.
                pipMrObj.transform.position = mrParent.transform.position + mrOffset;
                pipCamera.transform.LookAt(followPoint);
            }
            else
            {
                Debug.Log($"LOOK AT ME {followPoint} 5");
                // We do not want to update the position of the MR Device if we aren't watching MR.
            }
        }
    }
    
    public void ChangeIsViewMR(bool val)
    {
        isViewMR = val;
    }

    /// <summary>
    /// A call with only the transform binds to the one-parameter overload below, because C# prefers
    /// a candidate that needs no defaulted argument; so the serverless branch is only reached when
    /// a distance is passed.
    /// </summary>
    public void CreateFollowPoint(Transform followObject, float distance = 0.75f)
    {
        // Serverless sessions identify the object by name alone; otherwise the object needs its
        // own PhotonView, or nothing is sent.
        if (GlobalVariables.instance != null && GlobalVariables.instance.isServerless)
        {
            pw.RPC("RPC_CreateFollowPointServerless", RpcTarget.AllBuffered, followObject.name, 0.75f);
            return;
        }


        // AllBuffered runs the RPC here too and replays it for players who join later.
        PhotonView pv;
        if (followObject.TryGetComponent<PhotonView>(out pv))
        {
            pw.RPC("RPC_CreateFollowPoint", RpcTarget.AllBuffered, pv.ViewID, followObject.name, 0.75f);
        }
    }
    public void CreateFollowPoint(Transform followObject)
    {
        PhotonView pv;
        if (followObject.TryGetComponent<PhotonView>(out pv))
        {
            pw.RPC("RPC_CreateFollowPoint", RpcTarget.AllBuffered, pv.ViewID, followObject.name, 0.75f);
        }
        else
        {
            Debug.LogError("Missing PhotonView on" + followObject.name);
        }
    }

/// <summary>
/// Runs on every client; the object is found by view ID first, then by scene name, and on failure
/// nothing changes beyond clearing followAvatar.
/// </summary>
[PunRPC]
private void RPC_CreateFollowPoint(int followObjectViewID, string followObjectName, float distance)
{
    followAvatar = null;
    Transform followObject = null;
    PhotonView foundPhotonView = PhotonView.Find(followObjectViewID);
    if (foundPhotonView != null)
    {
        followObject = foundPhotonView.transform;
    }
    else
    {
        Debug.LogWarning("PhotonView not found with ID: " + followObjectViewID + ". Trying to find by name: " + followObjectName);
        GameObject foundObject = GameObject.Find(followObjectName);
        if (foundObject != null)
        {
            followObject = foundObject.transform;
        }
        else
        {
            Debug.LogError("Couldn't find follow object by name either: " + followObjectName);
            return;
        }
    }
    
    // Object views hide players; followAvatar is cleared above so Update stops reparenting the
    // camera to an avatar.
    pipCamera.cullingMask = noPlayerMask;
    FollowPoint(followObject, distance);
}

/// <summary>
/// Same as the networked version but resolves the object only by its scene name.
/// </summary>
[PunRPC]
private void RPC_CreateFollowPointServerless(string followObjectName, float distance)
{
    followAvatar = null;
    GameObject foundObject = GameObject.Find(followObjectName);
    if (foundObject == null)
    {
        Debug.LogError("Couldn't find follow object with name: " + followObjectName);
        return;
    }
    
    pipCamera.cullingMask = noPlayerMask;
    FollowPoint(foundObject.transform, distance);
}

/// <summary>
/// Builds the follow point beside the object on the side facing this client's main camera; each
/// client runs it, so each gets its own follow point.
/// </summary>
private void FollowPoint(Transform followObject, float distance = 0.75f)
{
    if (isFocusOnTV)
        return;

    // Opens the panel if the camera is off; SetPIPActive below sets the final state either way.
    if (!pipCamera.gameObject.activeSelf) TogglePIP();

    // Destroy the previous follow point if it exists
    if (previousFollowPoint != null)
    {
        Destroy(previousFollowPoint.gameObject);
    }

    SetPIPAspectRatio();

    // Create a new follow point
    Transform newFollowPoint = new GameObject("PIP FOLLOW TRANSFORM").transform;
    Collider collider = followObject.GetComponent<Collider>();
    Debug.LogError($"Collider: {collider != null}");

    // The collider's bounds centre aims at the object's visual middle rather than its pivot.
    newFollowPoint.position = collider ? collider.bounds.center : followObject.transform.position;

    // Position the follow point at the specified distance from the follow object in the direction of the main camera
    Vector3 directionToCamera = Camera.main.transform.position - newFollowPoint.position;
    // Flattening keeps the offset horizontal. With the object centre at (0,1,0) and camera at
    // (3,1.6,4), the direction (3,0,4) normalises to (0.6,0,0.8), and a distance of 0.75 gives
    // (0.45,0,0.6), so the point is at (0.45,1,0.6).
    directionToCamera.y = 0f;
    followOffset = Vector3.Normalize(directionToCamera) * distance;
    newFollowPoint.position += followOffset;

    if (collider != null)
    {
        Debug.LogError($"Old y: {newFollowPoint.position.y} new y: {collider.bounds.center.y}");
        // Resets the height to the collider centre so the camera looks level at the object.
        newFollowPoint.position = new Vector3(newFollowPoint.position.x, collider.bounds.center.y, newFollowPoint.position.z);
            
        // Create an offset game object to keep updating the position of the follow object
        GameObject obj = new GameObject("NEW FOLLOW OBJECT");
        // The marker is parented to the object so it keeps following the collider centre as the
        // object moves.
        obj.transform.position = collider.bounds.center;
        obj.transform.parent = followObject;
        followTarget = obj.transform;
    }
    else followTarget = followObject.transform;
    
    followPoint = newFollowPoint;
    previousFollowPoint = newFollowPoint; // Update the previous follow point
    // Aims the new point at the target once; Update then copies this rotation because
    // isLookAtFollowPoint is set false.
    newFollowPoint.LookAt(followTarget.transform);
    // Only the master client forwards the active state to others.
    SetPIPActive(true, PhotonNetwork.IsMasterClient);
    isLookAtFollowPoint = false;
    
    pipRepelTrigger.radius = 0.35f;
    
    // On Android in "Class 1", opens the menu with index 8 after the view is set.
    if (SceneManager.GetActiveScene().name == "Class 1" && GlobalVariables.instance != null && GlobalVariables.instance.isAndroid)
    {
        AndroidUIManager.instance.ActivateMenu(8);
    }
}

/// <summary>
/// Trails the follow point after the target. t = deltaTime * 24 is 0.4 at 60 fps, closing 40% of
/// the gap per frame, and Lerp clamps it to 1 below 24 fps, where the point snaps.
/// </summary>
private void LateUpdate()
{
    // Pin point transforms are skipped by their "PIPpin:" name prefix, so pin transforms must
    // carry it or they would be dragged toward the last object target.
    if (followTarget != null && followPoint != null && !followPoint.name.StartsWith("PIPpin:"))
    {
        followPoint.position = Vector3.Lerp(followPoint.position, followTarget.position + followOffset,
            Time.deltaTime * 24f);
    }
}


    
    public void SwitchScreenSize()
    {
        if (pipCamera == null)
        {
            Debug.LogError("PIP Camera is not assigned!");
            return;
        }

        // IS FULL SCREEN HERE IS FACING IN THE OPPOSITE DIRECTION EG. WHEN IT IS TRUE THEN IT IS INACTIVE
        sizeChangeIcon.sprite = isFullScreen? sizeChangeSprites[0] : sizeChangeSprites[1];
        // The icon is picked from the old value before the flip: going from false to true shows
        // sprite 1.
        isFullScreen = !isFullScreen;
        SetPIPAspectRatio();
    }

    /// <summary>
    /// Tweens the camera's viewport rect linearly over duration; a zero duration skips the loop and
    /// applies toRect at once.
    /// </summary>
    private IEnumerator AnimateRect(Rect fromRect, Rect toRect, float duration)
    {
        float elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / duration);

            float x = Mathf.Lerp(fromRect.x, toRect.x, t);
            float y = Mathf.Lerp(fromRect.y, toRect.y, t);
            float width = Mathf.Lerp(fromRect.width, toRect.width, t);
            float height = Mathf.Lerp(fromRect.height, toRect.height, t);

            pipCamera.rect = new Rect(x, y, width, height);

            yield return null;
        }

        // Applied after the loop so the last frame lands exactly on toRect.
        pipCamera.rect = toRect;
    }

    /// <summary>
    /// Applies the pin on every client, then does the presser-only work: closing Android menus,
    /// hiding the view-only hand menu, and relayering the hide objects.
    /// </summary>
    public void SetCameraToPinPoint(int pinPointIndex)
    {
        // Set here as well as in the RPC so it holds at once for this client.
        isFocusOnTV = pinPointIndex == 3;

        // Offline there is no room to send to, so the RPC method is called directly.
        if (!PhotonNetwork.IsConnected)
        {
            RPC_SetCameraToPinPoint(pinPointIndex);
        }
        else
        {
            pw.RPC("RPC_SetCameraToPinPoint", RpcTarget.AllBuffered, pinPointIndex);
        }

        // In "MrTestScene", pins 0 to 2 keep Android menus open; pin 3 and every other scene close
        // them.
        var isInMrView = SceneManager.GetActiveScene().name == "MrTestScene" && pinPointIndex < 3;

        if (GlobalVariables.instance != null && GlobalVariables.instance.isAndroid && !isInMrView)
        {
            AndroidUIManager.instance.CloseAllMenus();
        }

        if (PhotonNetwork.IsConnected)
        {
            pw.RPC(nameof(RPC_ShowHandMenuViewOnly), RpcTarget.AllBuffered, false);
        }

        Debug.Log($"content active : {content.activeInHierarchy == false}");
        // The presser's inset stays on with the pin's view.
        SetPIPGUI(true);
        
        // Also sends the layer choice to others, except for pin 3 in "MrTestScene".
        HidePipObjects(pinPointIndex);
    }
    
    [PunRPC]
    public void RPC_SetCameraToPinPoint(int pinPointIndex)
    {
        // Indexes outside the pin list are refused before any state changes.
        if (pinPointIndex < 0 || pinPointIndex >= pipPinPoints.Count)
        {
            Debug.LogError("Invalid pin point index!");
            return;
        }
        
        SetPIPAspectRatio();
        
        isFocusOnTV = pinPointIndex == 3;

        pipCamera.cullingMask = noPlayerMask;
        
        // Only the "Class 1" scene has the video player logic: pin 3 or a started video opens it
        // and shows the video bar, and otherwise a running player is paused.
        if (SceneManager.GetActiveScene().name == "Class 1")
        {
            if (isStartVideo || isFocusOnTV)
            {
                foreach (var o in videoBarObjects)
                {
                    o.SetActive(true);
                }
                
                documentView.SetActive(false);
                
                // Start Video
                VideoPlayerControl.instance.OpenVideo();
                VideoPlayerControl.instance.StartVideoLoad();
            }
            else if (VideoPlayerControl.instance.gameObject.activeSelf == true)
            {
                VideoPlayerControl.instance.PauseVideo();
            }
        }

        SetPIPActive(isActive: true);
        
        pipRepelTrigger.radius = 0.35f;
        
        Transform targetPinPoint = pipPinPoints[pinPointIndex];

        // Clearing both lets the tween move the camera without Update pulling it back.
        followPoint = null;
        followAvatar = null;

        // Once the 0.3 s move ends, the pin becomes the follow point and Update holds the camera
        // there with the pin's rotation.
        LeanTween.move(pipCamera.gameObject, targetPinPoint.position, 0.3f).setOnComplete(() =>
        {
            isLookAtFollowPoint = false;
            followPoint = targetPinPoint;
        });
        
        LeanTween.rotate(pipCamera.gameObject, targetPinPoint.rotation.eulerAngles, 0.3f);
    }

    /// <summary>
    /// Only the local user's own avatar is accepted; its data is stored so SetOthersCameraToAvatar
    /// can broadcast it later.
    /// </summary>
    public void SetAvatar(PIPFollowAvatar avatar)
    {
        if (avatar == null)
        {
            Debug.LogError("[PIP] Avatar is Null");
            return;
        }

        if (!avatar.pw.IsMine)
        {
            Debug.LogError("[PIP] Avatar is Not Mine");
            return;
        }
        Debug.Log("[PIP] Setting avatar with id: " + avatar.pw.ViewID);
        avatarPW = avatar.pw;
        avatarToFollow = avatar.avatarToFollow;
        avatarToFollowLeftHand = avatar.avatarToFollowLeftHand;
        avatarFollowOffset = avatar.avatarFollowOffset;

        // Tells every client to show the view-only hand menu.
        pw.RPC(nameof(RPC_ShowHandMenuViewOnly), RpcTarget.AllBuffered, true);
    }

    [PunRPC]
    public void RPC_ShowHandMenuViewOnly(bool value)
    {
        if (ClosePIPTestHandMenu.instance != null)
        {
            ClosePIPTestHandMenu.instance.OnValueChanged(value);
        }
    }
    public void SetOthersCameraToAvatar()
    {
        Debug.Log($"[PIP] Photon View ID Sent: {avatarPW.ViewID}");
        // Needs SetAvatar first, since avatarPW supplies the ID; OthersBuffered leaves the
        // sender's own camera alone.
        pw.RPC("RPC_SetOthersCameraToAvatar", RpcTarget.OthersBuffered, avatarPW.ViewID, avatarFollowOffset);
    }

    [PunRPC]
    public void RPC_SetOthersCameraToAvatar(int avatarViewID, Vector3 avatarFollowOffset)
    {
        // If the lookup fails, the earlier followAvatar and left hand stay in place.
        var view = PhotonView.Find(avatarViewID);
        PIPFollowAvatar pipFollowAvatar = null;
        
        Debug.Log($"[PIP] Photon View ID: {avatarViewID}");

        if (view != null)
        {
            pipFollowAvatar = view.transform.GetComponent<PIPFollowAvatar>();
        }
        else
        {
            Debug.LogError($"[PIP] AvatarView is NULL! ID: {avatarViewID}");
        }
        
        if (pipFollowAvatar != null)
        {
            Debug.Log($"[PIP] pipFollowAvatar PhotonView ID: {pipFollowAvatar.pw.ViewID}");
            
            followAvatar = pipFollowAvatar.avatarToFollow;
            followAvatarLeftHand = pipFollowAvatar.avatarToFollowLeftHand;
        }
        else
        {
            Debug.LogError($"[PIP] pipFollowAvatar is NULL! ID: {avatarViewID}");
        }
        Debug.LogError($"[PIP] followAvatar: {followAvatar}, followAvatarLeftHand: {followAvatarLeftHand}");
        
        // Clearing followPoint leaves Update driving the camera from the avatar alone.
        followPoint = null;
        this.followAvatarOffset = avatarFollowOffset;
        SetPIPActive(true);
    }

    /// <summary>
    /// The panel and camera only turn on when isActive is true and the device is neither HoloLens
    /// nor Meta Quest; the PIP objects copy the panel state.
    /// </summary>
    public void SetPIPActive(bool isActive, bool isRPC = false)
    {
        content.SetActive(isActive && !GlobalVariables.instance.isHololens && !GlobalVariables.instance.isMetaQuest);
        foreach (var o in pipContentObjects)
        {
            o.SetActive(content.activeSelf);
        }
        
        if (GlobalVariables.instance != null)
            pipCamera.gameObject.SetActive(!GlobalVariables.instance.isHololens && !GlobalVariables.instance.isMetaQuest && content.activeSelf);
        
        // When isRPC is true, the same request is sent to others, and each evaluates its own
        // device flags.
        if (isRPC)
            pw.RPC(nameof(RPC_SetOthersPIPActive), RpcTarget.OthersBuffered, isActive);
    }
    
    /// <summary>
    /// Receiver side of SetPIPActive, doing the same work without sending anything on.
    /// </summary>
    [PunRPC]
    public void RPC_SetOthersPIPActive(bool isActive)
    {
        content.SetActive(isActive && !GlobalVariables.instance.isHololens && !GlobalVariables.instance.isMetaQuest);
        foreach (var o in pipContentObjects)
        {
            o.SetActive(content.activeSelf);
        }
        
        if (GlobalVariables.instance != null)
            pipCamera.gameObject.SetActive(!GlobalVariables.instance.isHololens && !GlobalVariables.instance.isMetaQuest && content.activeSelf);
    }
    
    /// <summary>
    /// Flips the panel locally, then lets SetPIPGUI settle camera and panel.
    /// </summary>
    public void TogglePIP(bool isActivate = false)
    {
        if (content == null)
        {
            Debug.Log("content is null");
            return;
        }

        // The content objects copy the new panel state.
        content.SetActive(!content.activeSelf);

        foreach (var o in pipContentObjects)
        {
            o.SetActive(content.activeSelf);
        }
        
        if (pw == null)
        {
            Debug.Log("PW IS NULL");
            return;
        }

        // Only the master client forwards isActivate to others, and it sends the parameter rather
        // than the new panel state.
        if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
        {
            pw.RPC("RPC_TogglePIP", RpcTarget.OthersBuffered, isActivate);
        }

        if (pipCamera == null)
        {
            Debug.Log("pip camera is null");
            return;
        }

        // With false, the camera ends up on when the panel was off before the flip, and the panel
        // then follows the camera; so the default call ends with the panel in its original state
        // on a non-headset device.
        SetPIPGUI(isActivate);
    }

    [Space]
    public Button pipButtonAndroid;
    public Color pipActiveColor;
    public Color pipInactiveColor;
    /// <summary>
    /// Asks for the opposite of the current camera state; the master applies it on all clients,
    /// others and offline players only locally.
    /// </summary>
    public void TogglePIPAndroid()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
        {
            pw.RPC(nameof(RPC_TogglePIP), RpcTarget.All, !pipCamera.gameObject.activeSelf);
        }
        else
        {
            RPC_TogglePIP(!pipCamera.gameObject.activeSelf);
        }
    }
    
    /// <summary>
    /// The camera is set first and the panel then mirrors it, so panel and camera agree on exit.
    /// </summary>
    private void SetPIPGUI(bool isActivate)
    {
        if (isActivate)
        {
            pipCamera.gameObject.SetActive(!GlobalVariables.instance.isHololens && !GlobalVariables.instance.isMetaQuest);
        }
        else
        {
            if (GlobalVariables.instance != null)
                pipCamera.gameObject.SetActive(!GlobalVariables.instance.isHololens && !GlobalVariables.instance.isMetaQuest && !content.activeSelf);
        }
        
        content.SetActive(!GlobalVariables.instance.isHololens && !GlobalVariables.instance.isMetaQuest && pipCamera.gameObject.activeSelf);
        
        // WebGL skips the button tint.
        if (GlobalVariables.instance.isWebGL)
        {
            return;
        }
        
        pipButtonAndroid.image.color = content.activeSelf ? pipActiveColor : pipInactiveColor;
    }

    /// <summary>
    /// Sets the camera from isActivate and the device flags, then mirrors the panel to it, and
    /// tints the button outside WebGL.
    /// </summary>
    [PunRPC]
    public void RPC_TogglePIP(bool isActivate)
    {
        SetPIPAspectRatio();
        // Reads the camera state before this call changes it, so the menu offset matches the
        // previous state.
        SetViewOnlyMenuOffset();
        if (isActivate)
        {
            pipCamera.gameObject.SetActive(!GlobalVariables.instance.isHololens && !GlobalVariables.instance.isMetaQuest);
        }
        else
        {
            pipCamera.gameObject.SetActive(false);
        }
        
        content.SetActive(!GlobalVariables.instance.isHololens && !GlobalVariables.instance.isMetaQuest && pipCamera.gameObject.activeSelf);
        
        if (GlobalVariables.instance.isWebGL)
        {
            return;
        }
        
        pipButtonAndroid.image.color = content.activeSelf ? pipActiveColor : pipInactiveColor;
    }

    /// <summary>
    /// Puts the menu at its solver's origin while the camera is on, and 10 units below otherwise.
    /// </summary>
    void SetViewOnlyMenuOffset()
    {
        if (spawnedSolver != null)
        {
            if (pipCamera.gameObject.activeSelf)
            {
                viewOnlyMenuOffset = Vector3.zero;
            }
            else
            {
                viewOnlyMenuOffset = Vector3.down * 10f;
            }

            spawnedSolver.transform.GetChild(0).localPosition = viewOnlyMenuOffset;
        }
    }

    [Space]
    public Transform mrParent;
    /// <summary>
    /// The first object found whose name starts with "PIP MR", inactive ones included.
    /// </summary>
    GameObject pipMrObj;

    /// <summary>
    /// Also searches for the MR object; Update positions it only while both are set and isViewMR is
    /// true.
    /// </summary>
    public void SetMRParent(Transform mrParent)
    {
        this.mrParent = mrParent;
        pipMrObj = FindObjectsOfType<GameObject>(true).FirstOrDefault(obj => obj.name.StartsWith("PIP MR"));
    }
    
    /// <summary>
    /// Moves the MR object to the scene root so it no longer inherits a parent's motion.
    /// </summary>
    public void DeparentMrPIP()
    {
        if (pipMrObj != null)
        {
            pipMrObj.transform.parent = null;
        }
    }

    /// <summary>
    /// Editor helper that fills pipContentObjects with every object, active or not, named with the
    /// "PIP " prefix, so "PIP MR" objects are picked up too.
    /// </summary>
    [ContextMenu("Find All PIP")]
    public void FindAllPipObjects()
    {
        pipContentObjects = FindObjectsOfType<GameObject>(true).Where(obj => obj.name.StartsWith("PIP ")).ToList();
    }

    public void SetFOV(float fov)
    {
        pipCamera.fieldOfView = fov;
    }

    public void UpdateFOV(float sliderValue)
    {
        // Inverts the slider so a higher value narrows the view: slider 30 gives a field of view
        // of 90, slider 60 gives 60.
        SetFOV(120 - sliderValue);
    }
    
    /// <summary>
    /// Runs on every client, including this one.
    /// </summary>
    public void SetViewOnlyContentActive(bool isActive)
    {
        pw.RPC(nameof(RPC_SetViewOnlyContentActive), RpcTarget.All, isActive);
    }
    
    [PunRPC]
    public void RPC_SetViewOnlyContentActive(bool isActive)
    {
        // Without the include-inactive flag, only active objects are searched, so a hidden hand
        // menu is not found.
        var allObjects = FindObjectsOfType<GameObject>();
        foreach (var obj in allObjects)
        {
            if (obj.name == "HandMenuClassViewOnly(Clone)" || obj.name == "HandMenuMRViewOnly(Clone)")
            {
                Debug.LogError("Hand menu Found: " + obj.name);
                // The first child is shown only if isActive is true, the local nickname equals one
                // fixed name, and the PIP camera is on.
                obj.transform.GetChild(0).gameObject.SetActive(isActive && PhotonNetwork.LocalPlayer.NickName == "Jordan Sample" && pipCamera.gameObject.activeSelf); 
                Debug.LogError("Child: " + obj.transform.GetChild(0).name + " Set to: " + isActive);
            }
        }
    }

    /// <summary>
    /// Rebuilds the map from scratch; a listed object that appears twice keeps its last walk.
    /// </summary>
    private void CachePIPHideObjectChildren()
    {
        objectChildrenMap.Clear();

        foreach (GameObject obj in pipObjectsToHide)
        {
            List<GameObject> childrenList = new List<GameObject>();
            GetAllChildrenPIPHide(obj.transform, childrenList);
            objectChildrenMap[obj] = childrenList;
        }
    }

    /// <summary>
    /// Depth-first walk that adds every descendant, not only direct children.
    /// </summary>
    private void GetAllChildrenPIPHide(Transform parent, List<GameObject> children)
    {
        foreach (Transform child in parent)
        {
            children.Add(child.gameObject);
            GetAllChildrenPIPHide(child, children);
        }
    }
    
    /// <summary>
    /// Leaves the object for the chosen pin on layer 0 and moves the others to the hide layer, then
    /// repeats the choice on other clients.
    /// </summary>
    public void HidePipObjects(int currentIndexToNotHide)
    {
        // MR pin 3 shows entry 3 and its current children, walking them live, and hides the rest;
        // it returns before the network call, so others keep their layers.
        if (SceneManager.GetActiveScene().name == "MrTestScene" && currentIndexToNotHide == 3)
        {
            Debug.LogError("For MR View");
            
            for (var i = 0; i < pipObjectsToHide.Count; i++)
            {
                GameObject pipObject = pipObjectsToHide[i];
                if (i == 3)
                {
                    SetLayerRecursively(pipObject, 0);
                }
                else
                {
                    SetLayer(pipObject, hidePIPLayer);
                }
            }
            return;
        }

        // Other MR pins first hide entry 3 through a live walk, so children added after Start are
        // hidden too.
        if (SceneManager.GetActiveScene().name == "MrTestScene" && currentIndexToNotHide != 3)
        {
            SetLayerRecursively(pipObjectsToHide[3], hidePIPLayer);
        }
        
        // Clears every listed object back to layer 0 before the chosen one is kept visible.
        ResetPipObjectsLayers();

        lastHiddenObjectIndex = currentIndexToNotHide;

        for (var i = 0; i < pipObjectsToHide.Count; i++)
        {
            GameObject pipObject = pipObjectsToHide[i];
            if (i == currentIndexToNotHide)
            {
                SetLayer(pipObject, 0);
            }
            else
            {
                SetLayer(pipObject, hidePIPLayer);
            }
        }

        // Buffered for late joiners; the receiver does only the cached relayering, not the MR
        // steps.
        pw.RPC("RPC_SetLayerOnNetwork", RpcTarget.OthersBuffered, currentIndexToNotHide);
    }

    public void ResetPipObjectsLayers()
    {
        foreach (GameObject pipObject in pipObjectsToHide)
        {
            if (pipObject == null) continue;
            SetLayer(pipObject, 0);
        }
    }

    /// <summary>
    /// Covers the object and the descendants cached at Start; a listed object not in the map has
    /// only its own layer changed.
    /// </summary>
    private void SetLayer(GameObject obj, int layer)
    {
        if (obj == null) return;

        obj.layer = layer;

        if (objectChildrenMap.TryGetValue(obj, out List<GameObject> children))
        {
            foreach (var child in children)
            {
                if (child != null)
                    child.layer = layer;
            }
        }
    }
    
    /// <summary>
    /// Walks the live hierarchy, so children created after Start are covered too.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;
        Debug.LogError("HIDDEN: " + obj.name);
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
    
    /// <summary>
    /// Receiver side of HidePipObjects for all indexes, including pin 3 in "MrTestScene".
    /// </summary>
    [PunRPC]
    private void RPC_SetLayerOnNetwork(int currentIndexToNotHide)
    {
        ResetPipObjectsLayers();
        lastHiddenObjectIndex = currentIndexToNotHide;

        for (var i = 0; i < pipObjectsToHide.Count; i++)
        {
            GameObject pipObject = pipObjectsToHide[i];
            if (i == currentIndexToNotHide)
            {
                SetLayer(pipObject, 0);
            }
            else
            {
                SetLayer(pipObject, hidePIPLayer);
            }
        }
    }

    public void SetClassView()
    {
        pw.RPC(nameof(RPC_SetClassView), RpcTarget.All);
    }
    
    [PunRPC]
    public void RPC_SetClassView()
    {
        // Every client switches to the class mask and returns all listed objects to layer 0.
        pipCamera.cullingMask = classViewMask;
        ResetPipObjectsLayers();
    }

    /// <summary>
    /// Does nothing until an object has been followed, since followTarget gives the object to turn.
    /// </summary>
    internal void RotateLastItem(float rotateValue, RotationAxis axis)
    {
        if (followTarget != null)
        {
            // In a room every client runs the rotation tween; otherwise it runs locally.
            if (PhotonNetwork.InRoom)
            {
                pw.RPC(nameof(RPC_RotateVolumeContainer), RpcTarget.All, rotateValue, axis);
            }
            else
            {
                RPC_RotateVolumeContainer(rotateValue, axis);
            }
        }
    }

    [PunRPC]
    void RPC_RotateVolumeContainer(float rotateValue, RotationAxis axis)
    {
        if (followTarget != null)
        {
            // The follow target is the collider's centre under the object, or the object itself
            // when it has no collider.
            var lastObject = followTarget.name == "NEW FOLLOW OBJECT" ? followTarget.parent.gameObject : followTarget.gameObject;

            // Objects with colliders are turned through a pivot; others turn about their own
            // pivot.
            Collider collider = lastObject.GetComponent<Collider>();
            if (collider != null)
            {
                // A pivot is reused if the object already sits in one. A new one is placed at the
                // bounds centre so the object turns around its visual middle.
                var rotationParent = lastObject.transform.parent != null && lastObject.transform.parent.name == "ROTATE PARENT" ? lastObject.transform.parent : null;

                if (rotationParent == null)
                {
                    rotationParent = new GameObject("ROTATE PARENT").transform;
                    rotationParent.position = collider.bounds.center;
                    rotationParent.rotation = lastObject.transform.rotation;
                    // The pivot takes the object's place under its old parent and matches its
                    // rotation, so inserting it leaves the object in place.
                    rotationParent.parent = lastObject.transform.parent;
                    lastObject.transform.parent = rotationParent;
                }
                
                // From here the pivot is the object being rotated.
                lastObject = rotationParent.gameObject;
            }
            
            var rot = lastObject.transform.eulerAngles;

            switch (axis)
            {
                default:
                    break;
                // X adds a turn about the object's own X axis via quaternion multiplication, then
                // tweens to the resulting Euler angles.
                case RotationAxis.X:
                    var quat = lastObject.transform.rotation;
                    quat *= Quaternion.Euler(rotateValue, 0f,0 );
                    LeanTween.rotate(lastObject, quat.eulerAngles, 0.25f)
                        .setEase(LeanTweenType.easeOutQuad);
                    break;
                case RotationAxis.Y:
                    // Y and Z add to world Euler angles, so a value of 90 from a yaw of 30 tweens
                    // to 120 over 0.25 s.
                    rot.y += rotateValue;
                    LeanTween.rotateY(lastObject, rot.y, 0.25f)
                        .setEase(LeanTweenType.easeOutQuad);
                    break;
                case RotationAxis.Z:
                    rot.z += rotateValue;
                    LeanTween.rotateZ(lastObject, rot.z, 0.25f)
                        .setEase(LeanTweenType.easeOutQuad);
                    break;
            }
        }
    }

    /// <summary>
    /// Tweens the panel size from screen shape, scene and isFullScreen. Landscape windows use 0.3
    /// of full size and portrait 0.6: a 1920x1080 class view gives 576x324.
    /// </summary>
    public void SetPIPAspectRatio()
    {
        var isLandscape = Screen.width > Screen.height;
        var viewingWindowMultiplier = isLandscape ? 0.3f : 0.6f;
        Debug.LogError($"Screen: {Screen.width}x{Screen.height}, isLandscape: {isLandscape}");

        
        if (isFullScreen)
        {
            if (SceneManager.GetActiveScene().name == "MrTestScene")
            {
                // "MrTestScene" uses a square of the shorter screen side, for example 1080x1080 on
                // 1920x1080, or 648x648 windowed in portrait at 0.6.
                float squareSize = Mathf.Min(Screen.width, Screen.height);
                LeanTween.size(pipRect, new Vector2(squareSize, squareSize), 0.3f);
            }
            else
            {
                // Other scenes use full width at a 16:9 height, as 1920 x 0.5625 = 1080; the size
                // is set at once, so the tween starts already there.
                pipRect.sizeDelta = new Vector2(Screen.width, Screen.width * 0.5625f);
                LeanTween.size(pipRect, new Vector2(Screen.width, Screen.width * 0.5625f), 0.3f);
            }
        }
        else
        {
            if (SceneManager.GetActiveScene().name == "MrTestScene")
            {
                float squareSize = Mathf.Min(Screen.width, Screen.height);
                LeanTween.size(pipRect, new Vector2(squareSize, squareSize)  * viewingWindowMultiplier, 0.3f);

            }
            else
            {
                LeanTween.size(pipRect, new Vector2(Screen.width, Screen.width * 0.5625f) * viewingWindowMultiplier, 0.3f);
            }
        }

        if (isLandscape)
        {
            sizeChangeButtonRect.localScale = Vector3.one;
            sliderRect.localScale = Vector3.one;
        }
        else
        {
            // In portrait the controls scale with width against 1080: a 720-wide screen gives
            // 0.667.
            sizeChangeButtonRect.localScale = Vector3.one * (Screen.width / 1080f);
            sliderRect.localScale = Vector3.one * (Screen.width / 1080f);
        }
    }
}
