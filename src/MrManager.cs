/*
 * Loads NIfTI and DICOM volumes into the scene as volume-rendered objects, places and decorates
 * them, and mirrors user actions to other Photon clients. Many public actions apply a change
 * locally and then send a matching [PunRPC] twin, often buffered so late joiners replay it, and
 * the twin repeats the change without sending again. NIfTI loads run StartLoadNifti, then
 * LoadNiftiCoroutine, then NiftiAsync. NiftiAsync either instantiates a prebuilt prefab or
 * imports, optionally blurs and downsamples the data, then wires up a main volume
 * (currentLoadedMr) or adds a segment to the paired lists loadedSegmentationsMR and
 * loadedSegmentationTexturesMR. Three slicing planes (xy, xz, zy) are created, toggled or rebuilt
 * from the current volume, and the isSlicerActive flags record which ones should show. Update
 * re-aligns rotations, rotate buttons and the cross-section plane every frame.
 */
using UnityEngine;
using UnityVolumeRendering;
using Microsoft.MixedReality.Toolkit.Input;
using Photon.Pun;
using System.IO;
using System;
using System.Threading.Tasks;
using Photon.Realtime;
using TMPro;
using VolumeBox.Toolbox;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using Microsoft.MixedReality.Toolkit.UI.BoundsControlTypes;
using Microsoft.MixedReality.Toolkit.Utilities;
using System.IO.Compression;
using System.Collections;
using System.Linq;
using ReadyPlayerMe.Core;
using UnityEngine.Networking;
using UnityEngine.XR.ARFoundation;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using RenderMode = UnityVolumeRendering.RenderMode;
/// <summary>
/// Derives from MonoBehaviourPunCallbacks so it receives Photon callbacks such as OnPlayerLeftRoom;
/// every RPC below is sent through the photonView fetched in Start.
/// </summary>
public class MrManager : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Static reference that UpdateSlicerSegmentationTextures reads the segment lists through,
    /// instead of this.
    /// </summary>
    public static MrManager instance;

    
    [HideInInspector]
    public GameObject controlPlane; 
    
    public string filePath;
    public string fileName;
    /// <summary>
    /// When true, Update moves and turns leftCrossSectionPlane to the left index middle joint each
    /// frame; followRightHand moves rightCrossSectionPlane to the right joint, position only.
    /// </summary>
    public bool followLeftHand;
    public bool followRightHand;
    [HideInInspector]
    public GameObject leftCrossSectionPlane;
    [HideInInspector]
    public GameObject rightCrossSectionPlane;
    [HideInInspector]
    public GameObject leftCrossSectionPlaneSegmentation;
    /// <summary>
    /// Static, so every MrManager shares one main volume; NiftiAsync or DicomAsync set it, and the
    /// delete and reload paths destroy it and set it back to null.
    /// </summary>
    public static VolumeRenderedObject currentLoadedMr;
    /// <summary>
    /// Newest segmentation volume; StartLoadNifti and StartLoadDicom check the loading flags only
    /// while this is non-null.
    /// </summary>
    public static  VolumeRenderedObject currentLoadedSegmentationMr;
    /// <summary>
    /// The NIfTI load paths add to this list and loadedSegmentationTexturesMR together, and
    /// removals take the same index from each, so entry i of one pairs with entry i of the other.
    /// </summary>
    public List<VolumeRenderedObject> loadedSegmentationsMR;
    public List<Texture3D> loadedSegmentationTexturesMR;
    [HideInInspector]
    public PinchSlider VisibleValueRangeSlider;
    [HideInInspector]
    public PinchSlider VisibleValueRangeLengthSlider;
    /// <summary>
    /// Set for the whole run of a load coroutine and cleared when its Task ends, whether it
    /// succeeded or failed.
    /// </summary>
    private bool isMainLoading = false;
    private bool isSegmentationLoading = false;
    [HideInInspector]
    public TransferFunction defaultTransferFunction;
    [HideInInspector]
    public TransferFunction blueTransferFunction;

    /// <summary>
    /// Last transfer function applied; SetSlicerTransferFunction falls back to
    /// defaultTransferFunction while this is null.
    /// </summary>
    private TransferFunction currentTransferFunction;

    public SlicingPlane xyPlane;
    public SlicingPlane xzPlane;
    public SlicingPlane zyPlane;
    [HideInInspector]
    public GameObject xyPlaneCopy;
    [HideInInspector]
    public GameObject xzPlaneCopy;
    [HideInInspector]
    public GameObject zyPlaneCopy;
    private SlicingPlane xzPlane2D;
    [HideInInspector]
    public GameObject xzPlane2DCopy;
    [HideInInspector]
    public GameObject sliceRendererParent;
    public static string segFileName;
    [HideInInspector]
    public GameObject renderMode3;
    [HideInInspector]
    public GameObject segmentDeleteButton;

    /// <summary>
    /// Replaced in Start by the PhotonView on this GameObject, whatever was assigned in the
    /// inspector.
    /// </summary>
    [SerializeField] private PhotonView photonView;
    private GameObject character;

    public Vector3 rotateButtonOffset;
    public Camera mrCam;
    /// <summary>
    /// Volume container of the newest imported segment; Update forces its local rotation to -90°
    /// about X every frame.
    /// </summary>
    private GameObject lastInstantiatedSegment;
    /// <summary>
    /// Flipped by ToggleAllSegments so the same button alternates between loading the eight fixed
    /// segments and removing all segments.
    /// </summary>
    private bool allSegmentsAreLoaded;
    [HideInInspector]
    public bool isGaussianSplatting;
    /// <summary>
    /// Prebuilt volumes searched by file name when NiftiAsync takes the prefab path instead of
    /// importing a file.
    /// </summary>
    public List<GameObject> niftiPrefabsWebGL;
    /// <summary>
    /// Which slicing planes should be visible; ToggleSlicers, RPC_ToggleSlicers and
    /// ToggleAllSlicersOff write these, and load and teardown code reads them to recreate active
    /// planes.
    /// </summary>
    private bool isSlicerActiveXY;
    private bool isSlicerActiveXZ;
    private bool isSlicerActiveZY;
    [Header("Slicer Sliders")]
    [HideInInspector]
    public PinchSlider xySlider;
    [HideInInspector]
    public PinchSlider xzSlider;
    [HideInInspector]
    public PinchSlider zySlider;
    [HideInInspector]
    public MrSlicerSlider xySlicerManager;
    [HideInInspector]
    public MrSlicerSlider xzSlicerManager;
    [HideInInspector]
    public MrSlicerSlider zySlicerManager;
    public GameObject volumeRotateButtonsParent;
    public GameObject volumeRotateButtonsInstance;

    /// <summary>
    /// Fixed PhotonView ids given to the xy, xz and zy slicing planes so every client creates a
    /// plane with the same id.
    /// </summary>
    private const int id_xy = 1131;
    private const int id_xz = 1132;
    private const int id_zy = 1133;

    /// <summary>
    /// Declared in the order whose ints 0 to 3 ShowSlicerPlane receives and casts back.
    /// </summary>
    public enum SlicerPlane
    {
        axial, coronal, sagittal, all
    }

    /// <summary>
    /// Sets the MrVolumeOnly layer on the object and its direct children only; grandchildren keep
    /// their own layer.
    /// </summary>
    private void SetMRObjectLayer(GameObject obj) {
        Debug.Log($"{obj.name} layer set to MRVolumeOnly");
        var layerId = LayerMask.NameToLayer("MrVolumeOnly");
        obj.layer = layerId; // Set the parent object
        foreach (Transform child in obj.transform)
        {
            child.gameObject.layer = layerId; // Set all direct children
        }
    }

    private void Start()
    {
        // Looks up the PhotonView on the same GameObject, so the component must sit next to this
        // script or every RPC call throws.
        photonView = this.gameObject.GetComponent<PhotonView>();
    }

    private void OnApplicationQuit()
    {
        // Deletes the temporary zip and nii files first, so the cache is emptied even if the
        // Photon cleanup below fails.
        ClearAppDataLocalFolder();
        Debug.Log("Application quitting. Cleaning up Photon objects.");
        // Clean up the character if it exists
        if (character != null)
        {
            // Check if this client spawned the character
            PhotonView characterPhotonView = character.GetComponent<PhotonView>();
            
            // Determine if current client should destroy the character
            bool shouldDestroyCharacter =
                characterPhotonView != null &&
                (
                    (PhotonNetwork.IsMasterClient) || // Master client destroys all characters
                    (!PhotonNetwork.IsMasterClient && characterPhotonView.IsMine) // Non-master destroys their own character
                );

            if (characterPhotonView != null && shouldDestroyCharacter)
            {
                PhotonNetwork.Destroy(character);
            }
            Debug.Log("Destroyed character on application quit.");
        }
        // Runs last because PhotonNetwork.Destroy above needs the client still in the room to send
        // the destroy.
        PhotonNetwork.LeaveRoom();
    }
    private void Update()
    {
        // Re-applied every frame, so any other code that turns the newest segment is undone on the
        // next Update.
        if (lastInstantiatedSegment != null)
        {
            lastInstantiatedSegment.transform.localRotation = Quaternion.Euler(new Vector3(-90f, 0, 0));
        }

        // Keeps the first child of the main volume at its parent's origin each frame.
        if (currentLoadedMr != null && currentLoadedMr.gameObject.transform.GetChild(0) != null)
        {
            currentLoadedMr.gameObject.transform.GetChild(0).localPosition = Vector3.zero;
        }

        // Every frame, each segment gets a fixed outer rotation, and its first child is rotated by
        // platform: prefab-based platforms (WebGL that is not PC, or Android) use 180° about Z,
        // the rest 0°.
        foreach (VolumeRenderedObject obj in loadedSegmentationsMR)
        {
            if (obj == null) continue;
            
            obj.transform.localRotation = Quaternion.Euler(new Vector3(-90f, 0, 180f));

            var objView = obj.transform.GetChild(0);
            if (objView != null)
            {
                // Matches the platform test NiftiAsync uses to pick prebuilt prefabs, so
                // prefab-based segments get their own child rotation.
                bool isNiftiOnline = (GlobalVariables.instance.isWebGL && !GlobalVariables.instance.isPcWebGL) ||
                                 GlobalVariables.instance.isAndroid;
                if (!isNiftiOnline)
                {
                    Debug.Log("quest : " + GlobalVariables.instance.isMetaQuest + "android: " +
                              GlobalVariables.instance.isAndroid);
                    objView.transform.localRotation = Quaternion.Euler(new Vector3(-90f, 0, 0));
                }
                else if (isNiftiOnline)
                {
                    objView.transform.localRotation = Quaternion.Euler(new Vector3(-90f, 0, 180f));
                }
            }
        }

        if (Input.GetKeyDown(KeyCode.I))
        {
            Debug.Log("I tuşuna basıldı! Import ediliyor.");
            LoadNifti(filePath + fileName);
        }
        if (Input.GetKeyDown(KeyCode.L))
        {
            Debug.Log("L tuşuna basıldı! DicomImport ediliyor.");
            LoadDicom(filePath + fileName);
        }
        // Places the rotate buttons between the volume and the camera. Example: with
        // rotateButtonOffset (0, 0.1, 0.4) and the camera 2 m in front, the buttons sit 0.4 m
        // toward the camera and 0.1 m up from the volume centre, then turn to face the camera.
        if (volumeRotateButtonsInstance != null && currentLoadedMr != null)
        {
            var toCamera = Camera.main.transform.position - currentLoadedMr.volumeContainerObject.transform.position;
            volumeRotateButtonsInstance.transform.position = currentLoadedMr.volumeContainerObject.transform.position + (toCamera.normalized * rotateButtonOffset.z) + Vector3.up * rotateButtonOffset.y;
            volumeRotateButtonsInstance.transform.LookAt(Camera.main.transform);
        }

        {
            if (currentLoadedMr != null)
            {
                // Keeps the cross-section plane on the volume's vertical axis: it takes the
                // volume's X and Z but keeps its own height, so only Y is free. The hand-follow
                // code below runs after this and can override it.
                Vector3 volumePosition = currentLoadedMr.volumeContainerObject.transform.position;
                Vector3 planePosition = leftCrossSectionPlane.transform.position;
                leftCrossSectionPlane.transform.position = new Vector3(volumePosition.x, planePosition.y, volumePosition.z);
            }

            if (followLeftHand)
            {
                MixedRealityPose leftPose;
                // TryGetJointPose fails when the hand is not tracked, and the plane then keeps the
                // position set above.
                if (HandJointUtils.TryGetJointPose(TrackedHandJoint.IndexMiddleJoint, Handedness.Left,
                        out leftPose))
                {
                    
                    leftCrossSectionPlane.transform.position = leftPose.Position;
                    // Turns the plane 180° about Y relative to the joint's orientation.
                    leftCrossSectionPlane.transform.rotation = leftPose.Rotation * Quaternion.Euler(0, 180, 0);
                }
            }

            if (followRightHand)
            {
                MixedRealityPose rightPose;
                if (HandJointUtils.TryGetJointPose(TrackedHandJoint.IndexMiddleJoint, Handedness.Right,
                        out rightPose))
                {
                    rightCrossSectionPlane.transform.position = rightPose.Position;
                }
            }
        }

    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        Debug.Log("Player left: " + otherPlayer.NickName); // seen when other disconnects
    }

    /// <summary>
    /// Toggles the ObjectManipulator on this object and on sliceRendererParent together, using this
    /// object's state to decide, and relabels the button to offer the opposite action.
    /// </summary>
    public void ChangeManipulatorMode(GameObject moveBtn)
    {
        if (!this.gameObject.GetComponent<ObjectManipulator>().enabled)
        {
            this.gameObject.GetComponent<ObjectManipulator>().enabled = true;
            sliceRendererParent.GetComponent<ObjectManipulator>().enabled = true;
            // Expects the label at the child path IconAndText/TextMeshPro under the given button.
            moveBtn.transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text = "Disable Move Screen";
        }
        else
        {
            this.gameObject.GetComponent<ObjectManipulator>().enabled = false;
            sliceRendererParent.GetComponent<ObjectManipulator>().enabled = false;
            moveBtn.transform.Find("IconAndText/TextMeshPro").GetComponent<TextMeshPro>().text = "Enable Move Screen";
        }
    }

    /// <summary>
    /// Hides the segment button panels found by name, destroys each generated button under
    /// ButtonContainer, then removes the segment volumes through DeleteCurrentSegmentViews.
    /// </summary>
    public void DeleteCurrentSegments()
    {
        GameObject buttonContainer = GameObject.Find("ButtonContainer");
        GameObject containerBG = GameObject.Find("ContainerBG");
        GameObject localSegmentButtons = GameObject.Find("Local Segment Buttons");
        if (containerBG != null)
        {
            containerBG.SetActive(false);
        }

        if (localSegmentButtons != null)
        {
            localSegmentButtons.SetActive(false);
        }
        if (buttonContainer != null)
        {
            foreach (Transform child in buttonContainer.transform)
            {
                Destroy(child.gameObject);
            }
        }

        DeleteCurrentSegmentViews();
    }

    /// <summary>
    /// Local teardown of the main volume, its segmentation and rotate buttons, followed by one
    /// buffered RPC so other and late-joining clients run RPC_DeleteCurrentView.
    /// </summary>
    public void DeleteCurrentView()
    {
        if (currentLoadedMr != null)
        {
            Debug.LogError("Deleted Current View: " + currentLoadedMr.name);
            if (PIPManager.instance != null)
            {
                PIPManager.instance.mrParent = null;
            }
            // Passes false so ToggleAllSlicersOff sends no slicer RPC of its own;
            // RPC_DeleteCurrentView already handles the planes on other clients.
            ToggleAllSlicersOff(false);
            
            // SetCrossSectionPosition parents the cross-section plane under the volume container,
            // so it is detached first to keep it alive when the volume is destroyed.
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            if (currentLoadedSegmentationMr != null)
            {
                Destroy(currentLoadedSegmentationMr.gameObject);
            }

            if (volumeRotateButtonsInstance != null)
            {
                Destroy(volumeRotateButtonsInstance);
            }
            currentLoadedMr = null;
            currentLoadedSegmentationMr = null;
            if (PhotonNetwork.IsConnected)
            {
                photonView.RPC("RPC_DeleteCurrentView", RpcTarget.OthersBuffered);
            }
            // Deletes the downloaded temp files and then the segment volumes, which also sends
            // RPC_DeleteCurrentSegmentViews.
            ClearAppDataLocalFolder();
            DeleteCurrentSegmentViews();
        }
    }

    /// <summary>
    /// Deletes every *.zip and *.nii.gz.nii file directly in Application.temporaryCachePath;
    /// subfolders are not searched.
    /// </summary>
    private void ClearAppDataLocalFolder()
    {
        var folderPath = Application.temporaryCachePath;
        var zipFiles = Directory.GetFiles(folderPath, "*.zip");
        foreach (var zipFile in zipFiles)
        {
            Debug.Log("Deleting zip file: " + zipFile);
            File.Delete(zipFile);
        }
        var niiFiles = Directory.GetFiles(folderPath, "*.nii.gz.nii");
        foreach (var niiFile in niiFiles)
        {
            Debug.Log("Deleting nii.gz file: " + niiFile);
            File.Delete(niiFile);
        }
    }

    /// <summary>
    /// Detaches the cross-section plane, destroys every active object whose name contains _seg or
    /// _dseg, empties both segment lists and sends a buffered RPC to other clients.
    /// </summary>
    public void DeleteCurrentSegmentViews()
    {
        if (leftCrossSectionPlane != null)
        {
            leftCrossSectionPlane.transform.parent = null;
        }
        // FindObjectsOfType returns only active objects, so inactive objects with matching names
        // are not destroyed.
        var objects = GameObject.FindObjectsOfType<GameObject>();
        foreach (var obj in objects)
        {
            // Check if the object's name contains either "_seg" or "_dseg"
            if (obj.name.Contains("_seg") || obj.name.Contains("_dseg"))
            {
                // Destroy the object
                Destroy(obj);
            }
        }

        loadedSegmentationsMR.Clear();
        loadedSegmentationTexturesMR.Clear();
        currentLoadedSegmentationMr = null;
        photonView.RPC("RPC_DeleteCurrentSegmentViews", RpcTarget.OthersBuffered);
    }

    /// <summary>
    /// If the fixed segments are marked as loaded, it removes every segment; otherwise it starts
    /// loading them. The flag is set right away, before the routine has finished.
    /// </summary>
    public void ToggleAllSegments(bool isWeb)
    {
        if (allSegmentsAreLoaded)
        {
            RemoveAllSegments();
            allSegmentsAreLoaded = false;
            return;
        }
        StartCoroutine(ToggleAllSegmentsRoutine(isWeb));
        allSegmentsAreLoaded = true;
    }

    /// <summary>
    /// Connected, the flip goes to every client as a buffered RPC, so late joiners replay every
    /// flip and end with the same value; offline, the RPC method is called directly.
    /// </summary>
    public void ToggleGaussianSplatting()
    {
        if (PhotonNetwork.IsConnected)
        {
            photonView.RPC("RPC_SetGaussianSplatting", RpcTarget.AllBuffered);
        }
        else
        {
            RPC_SetGaussianSplatting();
        }
    }

    [PunRPC]
    private void RPC_SetGaussianSplatting()
    {
        isGaussianSplatting = !isGaussianSplatting;
    }
    /// <summary>
    /// Loads the eight fixed segment files one at a time, 0.75 s apart, so the last one starts 5.25
    /// s after the first.
    /// </summary>
    IEnumerator ToggleAllSegmentsRoutine(bool isWeb)
    {
        string[] niftiFiles = new string[]
        {
            "NiftiFiles/segment2.nii",
            "NiftiFiles/segment3.nii",
            "NiftiFiles/segment4.nii",
            "NiftiFiles/segment5.nii",
            "NiftiFiles/segment6.nii",
            "NiftiFiles/segment7.nii",
            "NiftiFiles/segment8.nii",
            "NiftiFiles/segment9.nii"
        };

        foreach (string file in niftiFiles)
        {
            // The web path loads from StreamingAssets and sends its own RPC; the other path uses
            // SegmentButtonListener, which loads through the persistent-data route.
            if (isWeb)
            {
                LoadSegmentNiftiFromStreamingAssets(file);
                Debug.Log("is web kısmına girdi");
            }
            else
            {
                SegmentButtonListener(file);
                Debug.Log("is web kısmına girmedi");
            }
             // Wait before loading the next segment
            yield return new WaitForSeconds(.75f);
        }
    }
    [PunRPC]
    private void RPC_DeleteCurrentView()
    {
        if (currentLoadedMr != null)
        {
            if (PIPManager.instance != null)
            {
                PIPManager.instance.mrParent = null;
            }
            Debug.LogError($"{isSlicerActiveXY} + {isSlicerActiveXZ} + {isSlicerActiveZY}");
            if (isSlicerActiveXY) CreateSliceRenderer("xy");
            if (isSlicerActiveXZ) CreateSliceRenderer("xz");
            if (isSlicerActiveZY) CreateSliceRenderer("zy");
            ToggleAllSlicersOff(false);
            // Re-applies the current transfer function to the plane materials after the toggles
            // above.
            SetSlicerTransferFunction();
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            if (volumeRotateButtonsInstance != null)
            {
                Destroy(volumeRotateButtonsInstance);
            }
            currentLoadedMr = null;
            currentLoadedSegmentationMr = null;
        }
    }
    [PunRPC]
    private void RPC_DeleteCurrentSegmentViews()
    {
        leftCrossSectionPlane.transform.parent = null;
        var objects = GameObject.FindObjectsOfType<GameObject>();
        foreach (var obj in objects)
        {
            // Check if the object's name contains either "_seg" or "_dseg"
            if (obj.name.Contains("_seg") || obj.name.Contains("_dseg"))
            {
                // Destroy the object
                Destroy(obj);
            }
        }

        loadedSegmentationsMR.Clear();
        loadedSegmentationTexturesMR.Clear();
        currentLoadedSegmentationMr = null;
    }
    
    /// <summary>
    /// Maps 0 to direct volume rendering, 1 to maximum intensity projection and 2 to isosurface;
    /// any other number keeps the direct volume rendering default.
    /// </summary>
    public void ChangeRenderMode(int renderModeNumber)
    {
        if(currentLoadedMr == null){return;}
        
            RenderMode rm = RenderMode.DirectVolumeRendering;
            switch (renderModeNumber)
            {
                case 0:
                    rm = RenderMode.DirectVolumeRendering;
                    break;
                case 1:
                    rm = RenderMode.MaximumIntensityProjectipon;
                    break;
                case 2:
                    rm = RenderMode.IsosurfaceRendering;
                    break;
            }

            currentLoadedMr.SetRenderMode(rm);
            
            // Re-applies the visibility window after a mode change; UpdateVisibleValueRangeLength
            // returns early on non-master clients.
            UpdateVisibleValueRangeLength();

            if (PhotonNetwork.IsConnected)
            {
                try
                {
                    // AllBuffered also sends to this client, so ChangeRenderModeRPC runs here as
                    // well; a late joiner replays the latest buffered mode.
                    photonView.RPC("ChangeRenderModeRPC", RpcTarget.AllBuffered, renderModeNumber);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
    }

    [PunRPC]
    private void ChangeRenderModeRPC(int renderModeNumber)
    {
        if (currentLoadedMr == null)
        {
            return;
        }
        
        RenderMode rm = RenderMode.DirectVolumeRendering;
        switch (renderModeNumber)
        {
            case 0:
                rm = RenderMode.DirectVolumeRendering;
                break;
            case 1:
                rm = RenderMode.MaximumIntensityProjectipon;
                break;
            case 2:
                rm = RenderMode.IsosurfaceRendering;
                break;
        }
        currentLoadedMr.SetRenderMode(rm);
    }
    
    /// <summary>
    /// Only the master client, or a client that is not connected, computes the window. The window
    /// is [start, min(1, start + length)]. Example: start 0.3 and length 0.5 give (0.3, 0.8); start
    /// 0.7 and length 0.5 give (0.7, 1.0).
    /// </summary>
    public void UpdateVisibleValueRangeLength()
    {
        if (PhotonNetwork.IsConnected && !PhotonNetwork.IsMasterClient)
            return;

        if (currentLoadedMr == null)
        {
            return;
        }

        float current = VisibleValueRangeSlider.SliderValue;
        float max = current + VisibleValueRangeLengthSlider.SliderValue;
        max = System.Math.Min(1.0f, max);

        currentLoadedMr.gameObject.GetComponent<VolumeRenderedObject>()
            .SetVisibilityWindow(new Vector2(current, max));
        try
        {
            // Sends the computed bounds, not the slider values, so receivers apply the same window
            // without their own clamping.
            photonView.RPC("UpdateVisibleValueRangeLengthRPC", RpcTarget.OthersBuffered, current, max);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

    }

    /// <summary>
    /// Entry points for the Android UI: each writes one slider and recalculates the window from
    /// both sliders.
    /// </summary>
    public void AndroidUpdateVisibleValueRange(float currentValue)
    {
        VisibleValueRangeSlider.SliderValue = currentValue;
        UpdateVisibleValueRangeLength();
    }

    public void AndroidUpdateVisibleValueRangeLength(float currentValue)
    {
        VisibleValueRangeLengthSlider.SliderValue = currentValue;
        UpdateVisibleValueRangeLength();
    }
    

    [PunRPC]
    private void UpdateVisibleValueRangeLengthRPC(float currentValue, float maxValue)
    {
        if (currentLoadedMr == null) 
        { 
            return;
        }
        currentLoadedMr.gameObject.GetComponent<VolumeRenderedObject>()
            .SetVisibilityWindow(new Vector2(currentValue, maxValue));
    }

    /// <summary>
    /// Chooses between the default (0) and blue (1) transfer functions. Asking again for the one
    /// already shown swaps to the other; any other index falls back to the default, while the raw
    /// index is still sent and stored.
    /// </summary>
    public void ChangeTransferFunction(int index)
    {
        
        if (currentLoadedMr == null)
        {
            return;
        }

        if (lastTransferFunction == index)
        {
            // Example: lastTransferFunction 0 and a request for 0 give (0 + 1) % 2 = 1, so the
            // blue function is applied. It starts at -1, so the first request is used as given.
            index = (index + 1) % 2;
        }
        
        TransferFunction tf = defaultTransferFunction;
        switch (index)
        {
            case 0:
                tf = defaultTransferFunction;
                break;
            case 1:
                tf = blueTransferFunction;
                break;
        }

        Debug.Log("TF dosyası yükleniyor.");
        currentLoadedMr.SetTransferFunction(tf);
        Debug.Log("TF dosyası yüklendi.");
        currentTransferFunction = tf;
        // Pushes the chosen function's texture to the slicing plane materials so the slices use
        // the same colours as the volume.
        SetSlicerTransferFunction();
        
        try
        {
            photonView.RPC("ChangeTransferFunctionRPC", RpcTarget.OthersBuffered, index);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }

        // Stored after the RPC, so only the sender tracks the last choice; receivers keep their
        // own lastTransferFunction unchanged.
        lastTransferFunction = index;
    }

    [PunRPC]
    private void ChangeTransferFunctionRPC(int index)
    {
        if (currentLoadedMr == null) 
        {
            return;
        }
        
        TransferFunction tf = defaultTransferFunction;
        switch (index)
        {
            case 0:
                tf = defaultTransferFunction;
                break;
            case 1:
                tf = blueTransferFunction;
                break;
        }

        Debug.Log("TF dosyası yükleniyor.");
        currentLoadedMr.SetTransferFunction(tf);
        Debug.Log("TF dosyası yüklendi.");
        currentTransferFunction = tf;
        SetSlicerTransferFunction();
        
        Debug.Log("TF dosyası yükleniyor.");
        currentLoadedMr.SetTransferFunction(tf);
        Debug.Log("TF dosyası yüklendi.");
    }

    /// <summary>
    /// Writes the transfer-function texture into _TFTex of all six plane materials that exist. It
    /// uses sharedMaterial, so every renderer sharing one of those materials changes too.
    /// </summary>
    public void SetSlicerTransferFunction()
    {
        Debug.LogError("SET TF CALLED");
        if (currentTransferFunction == null)
        {
            currentTransferFunction = defaultTransferFunction;
        }
        if (xyPlane != null)
            xyPlane.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_TFTex",
                currentTransferFunction.GetTexture());
        if (xzPlane != null)
            xzPlane.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_TFTex",
                currentTransferFunction.GetTexture());
        if (zyPlane != null)
            zyPlane.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_TFTex",
                currentTransferFunction.GetTexture());
        if (xyPlaneCopy != null)
            xyPlaneCopy.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_TFTex",
                currentTransferFunction.GetTexture());
        if (xzPlaneCopy != null)
            xzPlaneCopy.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_TFTex",
                currentTransferFunction.GetTexture());
        if (zyPlaneCopy != null)
            zyPlaneCopy.GetComponent<MeshRenderer>().sharedMaterial.SetTexture("_TFTex",
                currentTransferFunction.GetTexture());
    }

    /// <summary>
    /// Flips cubic interpolation here and sends a flip, not a value, to others, so clients stay
    /// equal only if they started equal.
    /// </summary>
    public async void ToggleInterpolation()
    {
        currentLoadedMr.SetCubicInterpolationEnabled(!currentLoadedMr.GetCubicInterpolationEnabled());
        try
        {
            photonView.RPC("ToggleInterpolationRPC", RpcTarget.OthersBuffered);
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    [PunRPC]
    private async void ToggleInterpolationRPC()
    {
        currentLoadedMr.SetCubicInterpolationEnabled(!currentLoadedMr.GetCubicInterpolationEnabled());
    }

    /// <summary>
    /// Not connected and ready, it applies the choice locally; otherwise a buffered RPC applies it
    /// on every client, this one included.
    /// </summary>
    public void ShowSlicerPlane(int plane)
    {
        if (!PhotonNetwork.IsConnectedAndReady)
        {
            RPC_ShowSlicerPlane(plane);
            return;
        }
        photonView.RPC("RPC_ShowSlicerPlane", RpcTarget.AllBuffered, plane);
    }

    [PunRPC]
    private void RPC_ShowSlicerPlane(int plane)
    {
        SlicerPlane selectedPlane = (SlicerPlane)plane;
        foreach (Transform t in MrSceneContainer.instance.slicerPlanes)
        {
            t.localScale = Vector3.zero;
        }
        switch (selectedPlane)
        {
            case SlicerPlane.axial:
                CenterSlicerPlane(MrSceneContainer.instance.slicerPlanes[0]);
                break;
            case SlicerPlane.coronal:
                CenterSlicerPlane(MrSceneContainer.instance.slicerPlanes[1]);
                break;
            case SlicerPlane.sagittal:
                CenterSlicerPlane(MrSceneContainer.instance.slicerPlanes[2]);
                break;
            case SlicerPlane.all:
                SetSlicerPlanesToOriginalTransform();
                break;
        }
    }

    /// <summary>
    /// Gives the plane its normal scale and copies the shared centre point's position and rotation.
    /// </summary>
    private void CenterSlicerPlane(Transform slicer)
    {
        slicer.localScale = MrSceneContainer.instance.slicerPlaneScale;
        slicer.position = MrSceneContainer.instance.slicerPlaneCenterPoint.position;
        slicer.rotation = MrSceneContainer.instance.slicerPlaneCenterPoint.rotation;
    }

    /// <summary>
    /// Pairs slicerPlanes[i] with slicerPlaneOriginalPoints[i], so both lists need the same order
    /// and at least the same length.
    /// </summary>
    private void SetSlicerPlanesToOriginalTransform()
    {
        for (int i = 0; i < MrSceneContainer.instance.slicerPlanes.Count; i++)
        {
            Transform slicer = MrSceneContainer.instance.slicerPlanes[i];
            slicer.localScale = MrSceneContainer.instance.slicerPlaneScale;
            slicer.position = MrSceneContainer.instance.slicerPlaneOriginalPoints[i].position;
            slicer.rotation = MrSceneContainer.instance.slicerPlaneOriginalPoints[i].rotation;
        }
    }

    /// <summary>
    /// For a main volume it first turns the slicers off and destroys the old volume; segmentation
    /// loads keep it. The load itself is started asynchronously.
    /// </summary>
    public void LoadNifti(string filePath, bool isSegmentation = false, bool isFromWebPortal = false)
    {
        Debug.Log(isSegmentation ? isSegmentationLoading : isMainLoading);
        if (!isSegmentation && currentLoadedMr != null)
        {
            ToggleAllSlicersOff();
            // Detached first because SetCrossSectionPosition parents the plane under the volume,
            // so destroying the volume would take the plane with it.
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            currentLoadedMr = null;
        }

        Debug.LogError("LoadNifti " + filePath);
        StartLoadNifti(filePath, isSegmentation, isFromWebPortal);
    }

    /// <summary>
    /// Loads a main volume from a path relative to StreamingAssets, then tells other clients to
    /// load the same relative name.
    /// </summary>
    public void LoadNiftiFromStreamingAssets(string fileName)
    {
        bool isSegmentation = false;
        Debug.Log(isSegmentation ? isSegmentationLoading : isMainLoading);
        if (!isSegmentation && currentLoadedMr != null)
        {
            ToggleAllSlicersOff();
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            currentLoadedMr = null;
        }

        var filePath = Path.Combine(Application.streamingAssetsPath, fileName);
        Debug.Log("LoadNifti " + filePath);
        StartLoadNifti(filePath, isSegmentation, false); 
        leftCrossSectionPlane.gameObject.SetActive(true);
        // Sent to others only, without buffering, so clients that join later do not replay this
        // load.
        photonView.RPC("RPC_LoadNiftiFromStreamingAssets", RpcTarget.Others, fileName);
    }

    [PunRPC]
    public void RPC_LoadNiftiFromStreamingAssets(string fileName)
    {
        bool isSegmentation = false;
        Debug.Log(isSegmentation ? isSegmentationLoading : isMainLoading);
        if (!isSegmentation && currentLoadedMr != null)
        {
            ToggleAllSlicersOff();
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            currentLoadedMr = null;
        }

        var filePath = Path.Combine(Application.streamingAssetsPath, fileName);
        Debug.Log("LoadNifti " + filePath);
        StartLoadNifti(filePath, isSegmentation, false);
        leftCrossSectionPlane.gameObject.SetActive(true);
        // Receivers load the segmentations in the file's folder.
        photonView.RPC("RPC_LoadNiftiSegmentAll", RpcTarget.Others, Path.GetDirectoryName(fileName));
    }

    /// <summary>
    /// Always loads as a segmentation. On the import path, GetNormalizedPathAsync later keeps only
    /// the file name and looks in StreamingAssets/NiftiFiles, so the persistent-data directory part
    /// does not decide which file is read.
    /// </summary>
    public void LoadNiftiFromPersistenDataPath(string fileName)
    {
        bool isSegmentation = true;
        Debug.Log(isSegmentation ? isSegmentationLoading : isMainLoading);
        var filePath = Path.Combine(Application.persistentDataPath, fileName);
        Debug.Log("LoadNifti " + filePath);
        StartLoadNifti(filePath, isSegmentation, false);
        leftCrossSectionPlane.gameObject.SetActive(true);
    }

    /// <summary>
    /// Loads each non-.meta file in a StreamingAssets folder as a segmentation, then destroys one
    /// scene object with "sub" in its name, then forwards the folder to others.
    /// </summary>
    public void LoadNiftiSegmentAll(string folderPath)
    {
        // Rejects folders that resolve outside StreamingAssets, for example through "..".
        if (!TryGetStreamingAssetsPath(folderPath, out var fullFolderPath))
        {
            Debug.LogError("Folder is outside StreamingAssets: " + folderPath);
            return;
        }
        var files = Directory.GetFiles(fullFolderPath)
            .Where(file => !file.EndsWith(".meta")).ToArray();
        foreach (string file in files)
        {
            // Skips files whose full path contains flair or dseg; every other file starts its own
            // segmentation load.
            if (!file.Contains("flair") && !file.Contains("dseg"))
            {
                StartLoadNifti(file, true, false);
                
            }
            AddSolverToSegmentation();
        }
        var objects = GameObject.FindObjectsOfType<GameObject>();
        // Stops at the first match, so at most one object whose name contains sub is destroyed,
        // and which one depends on FindObjectsOfType order.
        foreach (var obj in objects)
        {
            // Check if the object's name contains "sub"
            if (obj.name.Contains("sub"))
            {
                // Destroy the object
                Destroy(obj);
                break;
            }
        }
        photonView.RPC("RPC_LoadNiftiSegmentAll", RpcTarget.Others, folderPath);
    }

    [PunRPC]
    public void RPC_LoadNiftiSegmentAll(string folderPath)
    {
        if (!TryGetStreamingAssetsPath(folderPath, out var fullFolderPath))
        {
            Debug.LogError("Folder is outside StreamingAssets: " + folderPath);
            return;
        }
        var files = Directory.GetFiles(fullFolderPath)
            .Where(file => !file.EndsWith(".meta")).ToArray();
        foreach (string file in files)
        {
            if (!file.Contains("flair") && !file.Contains("dseg"))
            {
                StartLoadNifti(file, true, false);
            }

            AddSolverToSegmentation();
        }
    }

    /// <summary>
    /// StartLoadNifti only starts the load, so the three slice renderers are rebuilt before the new
    /// segment exists; LoadNiftiCoroutine rebuilds active slicers again once the load finishes.
    /// </summary>
    public void LoadSegmentNiftiFromStreamingAssets(string fileName)
    {
        var filePath = Path.Combine(Application.streamingAssetsPath, fileName);
        StartLoadNifti(filePath, true, false); // it is segmentation
        AddSolverToSegmentation();
        UpdateSliceRenderer("xz");
        UpdateSliceRenderer("xy");
        UpdateSliceRenderer("zy");
        photonView.RPC("RPC_LoadSegmentNiftiFromStreamingAssets", RpcTarget.Others, fileName);
    }

    [PunRPC]
    public void RPC_LoadSegmentNiftiFromStreamingAssets(string fileName)
    {
        var filePath = Path.Combine(Application.streamingAssetsPath, fileName);
        StartLoadNifti(filePath, true, false); // it is segmentation
        AddSolverToSegmentation();
        UpdateSliceRenderer("xz");
        UpdateSliceRenderer("xy");
        UpdateSliceRenderer("zy");
    }
    
    /// <summary>
    /// Expects a StreamingAssets folder holding a source volume and a segmentation; it replaces the
    /// current volume and starts both loads, then forwards the folder name to others.
    /// </summary>
    public void LoadNiftiFromFolder(string folderPath)
    {
        if (!TryGetStreamingAssetsPath(folderPath, out var fullFolderPath))
        {
            Debug.LogError("Folder is outside StreamingAssets: " + folderPath);
            return;
        }

        if (currentLoadedMr != null)
        {
            ToggleAllSlicersOff();
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            currentLoadedMr = null;
        }

        var files = Directory.GetFiles(fullFolderPath)
                     .Where(file => !file.EndsWith(".meta")).ToArray();

        // Needs at least two files other than .meta ones. Example: a folder with brain.nii,
        // brain_seg.nii and their .meta files passes with two files.
        if (files.Length < 2)
        {
            Debug.LogError("Klasörde yeterli dosya bulunamadı (en az 2 dosya olmalı: source ve segmentasyon).");
            return;
        }
        
        string primaryFile = null;
        string segmentationFile = null;

        // Any full path containing seg counts as the segmentation and the rest as the source; with
        // several of either, the last one listed wins. The test runs on the whole path, so a seg
        // in a folder name counts too.
        foreach (var file in files)
        {
            if (file.Contains("seg"))
            {
                segmentationFile = file;
            }
            else
            {
                primaryFile = file;
            }
        }
        if (!string.IsNullOrEmpty(primaryFile))
        {
            Debug.Log("Source dosyası yükleniyor: " + primaryFile);
            // The source load is only started here, so the segmentation below starts before the
            // main volume exists.
            StartLoadNifti(primaryFile);
        }
        else
        {
            Debug.LogError("Source dosyası bulunamadı.");
        }

        if (!string.IsNullOrEmpty(segmentationFile))
        {
            Debug.Log("Segmentasyon dosyası yükleniyor: " + segmentationFile);
            StartLoadNifti(segmentationFile, true);
            AddSolverToSegmentation();
        }
        else
        {
            Debug.LogError("Segmentasyon dosyası bulunamadı.");
        }

        leftCrossSectionPlane.gameObject.SetActive(true);
        photonView.RPC("LoadNiftiFolderPhoton", RpcTarget.Others, folderPath);
    }

    [PunRPC]
    private void LoadNiftiFolderPhoton(string folderPath)
    {
        if (!TryGetStreamingAssetsPath(folderPath, out var fullFolderPath))
        {
            Debug.LogError("Folder is outside StreamingAssets: " + folderPath);
            return;
        }

        if (currentLoadedMr != null)
        {
            ToggleAllSlicersOff();
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            currentLoadedMr = null;
        }

        var files = Directory.GetFiles(fullFolderPath)
            .Where(file => !file.EndsWith(".meta")).ToArray();

        if (files.Length < 2)
        {
            Debug.LogError("Klasörde yeterli dosya bulunamadı (en az 2 dosya olmalı: source ve segmentasyon).");
            return;
        }

        string primaryFile = null;
        string segmentationFile = null;

        foreach (var file in files)
        {
            if (file.Contains("seg"))
            {
                segmentationFile = file;
            }
            else
            {
                primaryFile = file;
            }
        }

        if (!string.IsNullOrEmpty(primaryFile))
        {
            Debug.Log("Source dosyası yükleniyor: " + primaryFile);
            StartLoadNifti(primaryFile);
        }
        else
        {
            Debug.LogError("Source dosyası bulunamadı.");
        }

        if (!string.IsNullOrEmpty(segmentationFile))
        {
            Debug.Log("Segmentasyon dosyası yükleniyor: " + segmentationFile);
            StartLoadNifti(segmentationFile, true);
            AddSolverToSegmentation();
        }
        else
        {
            Debug.LogError("Segmentasyon dosyası bulunamadı.");
        }
        leftCrossSectionPlane.gameObject.SetActive(true);
    }

    public void AddSolverToSegmentation()
    {
    }

    /// <summary>
    /// Resolves relativePath under StreamingAssets and reports whether the result stays inside it.
    /// Example: "NiftiFiles" passes, "../x" fails, and null or "" resolve to StreamingAssets itself
    /// and pass. The comparison is ordinal, so case matters.
    /// </summary>
    private static bool TryGetStreamingAssetsPath(string relativePath, out string fullPath)
    {
        string basePath = Path.GetFullPath(Application.streamingAssetsPath)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        fullPath = Path.GetFullPath(Path.Combine(basePath, relativePath ?? string.Empty));
        string trimmed = fullPath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        // Checking with a separator after basePath keeps a sibling folder such as
        // "StreamingAssetsOld" from passing as a prefix match.
        return string.Equals(trimmed, basePath, StringComparison.Ordinal) ||
               fullPath.StartsWith(basePath + Path.DirectorySeparatorChar, StringComparison.Ordinal) ||
               fullPath.StartsWith(basePath + Path.AltDirectorySeparatorChar, StringComparison.Ordinal);
    }
    
    /// <summary>
    /// A segmentation must already be loaded for the busy check to apply: then a load of the same
    /// kind (main or segmentation) already running makes this call log and return. With no
    /// segmentation loaded, a new coroutine always starts.
    /// </summary>
    public void StartLoadNifti(string filePath, bool isSegmentation = false, bool isFromWebPortal = false)
    {
        Debug.LogError("Start Load Nifti " + filePath);
        if (currentLoadedSegmentationMr != null)
        {
            
            if (isSegmentation ? !isSegmentationLoading : !isMainLoading)
            {
                StartCoroutine(LoadNiftiCoroutine(filePath,isSegmentation,isFromWebPortal));
            }
            else
            {
                Debug.Log("Another loading process is already in progress.");
            }
        }
        else
        {
            StartCoroutine(LoadNiftiCoroutine(filePath, isSegmentation, isFromWebPortal));
        }
        
    }

    /// <summary>
    /// Wraps the async NIfTI load in a coroutine: it raises the matching loading flag, waits for
    /// the Task, logs any failure, clears the flag and rebuilds the active slice renderers.
    /// </summary>
    IEnumerator LoadNiftiCoroutine(string filePath, bool isSegmentation = false, bool isFromWebPortal = false)
    {
        if (isSegmentation)
        {
            isSegmentationLoading = true;
        }
        else
        {
            isMainLoading = true;
        }

        var loadTask = NiftiAsync(filePath, isSegmentation, isFromWebPortal);
        // WaitUntil checks the Task once per frame, so the rest of the coroutine runs on the main
        // thread after the Task ends.
        yield return new WaitUntil(() => loadTask.IsCompleted);

        // A failed Task is only logged; the flag is still cleared below, so the next load is not
        // blocked.
        if (loadTask.Exception != null)
        {
            Debug.LogError($"NIFTI dosyası yüklenirken bir hata oluştu: {loadTask.Exception}");
        }
        if (isSegmentation)
        {
            isSegmentationLoading = false;
        }
        else
        {
            isMainLoading = false;
        }
        ReinstantiateSliceRenderers();
    }

    /// <summary>
    /// Builds one volume object from a path. The prefab path serves WebGL that is not PC, and
    /// Android or Quest segmentations; otherwise the file is imported. Then it wires the object up
    /// as a segment or as the main volume, places it at the spawn point and recreates active
    /// slicers.
    /// </summary>
    private async Task NiftiAsync(string filePath, bool isSegmentation = false, bool isFromWebPortal = false)
    {
        // PC WebGL is handled as a desktop build by clearing both flags for this load; they are
        // set back at the end of the method.
        bool treatAsPc = GlobalVariables.instance.isWebGL && GlobalVariables.instance.isPcWebGL;
        if (treatAsPc)
        {
            GlobalVariables.instance.isPcWebGL = false;
            GlobalVariables.instance.isWebGL = false;
        }
        using (var progressHandler = new ProgressHandler(new EditorProgressView()))
        {
            progressHandler.StartStage(0.2f, "Loading Nifti Async");

            leftCrossSectionPlane.transform.parent = null;

            // The prefab path does not read the file, so only the import path rewrites filePath
            // through GetNormalizedPathAsync, which may return null.
            if ((GlobalVariables.instance.isWebGL && !GlobalVariables.instance.isPcWebGL) ||
                ((GlobalVariables.instance.isAndroid || GlobalVariables.instance.isMetaQuest) && isSegmentation))
            {
            }
            else
            {
                filePath = await GetNormalizedPathAsync(filePath, isFromWebPortal);
            }
            Debug.LogError("Nifti Async " + filePath);
            Debug.LogError("Normalized Path: " + filePath);
            Debug.LogError("Is From Web Portal: " + isFromWebPortal);

            int i = 0;
            VolumeRenderedObject obj = null;
            Texture3D textureWebGL = null;
            if ((GlobalVariables.instance.isWebGL && !GlobalVariables.instance.isPcWebGL) ||
                ((GlobalVariables.instance.isAndroid || GlobalVariables.instance.isMetaQuest) && isSegmentation))
            {
                Debug.LogError("WebGL: " + i++);
                // Takes the last path segment minus its final extension and lowercases it.
                // Example: "NiftiFiles/segment2.nii" gives "segment2", and "ct.nii.gz" gives
                // "ct.nii".
                string pattern = @"([^\\/]+?)(?:\.[^\\./]+)?$";
                var targetName = Regex.Match(filePath, pattern).Groups[1].Value.ToLower();
                Debug.LogError("Target name: " + targetName);
                Debug.LogError("WebGL: " + i++);

                GameObject objWebGL = null;
                Debug.LogError("WebGL: " + i++);
                
                Debug.Log("niftiPrefabsWebGL count : " + niftiPrefabsWebGL.Count);
                
                // Picks the first prefab whose lowercased name contains the target name, so list
                // order decides between prefabs that share a prefix.
                foreach (var prefab in niftiPrefabsWebGL)
                {
                    if (prefab.name.ToLower().Contains(targetName))
                    {
                        objWebGL = prefab.gameObject;
                        break;
                    }
                }

                Debug.LogError("WebGL: " + i++);
                if (objWebGL == null)
                {
                    Debug.LogError("No prefab found in 'niftiPrefabsWebGL' matching '" + targetName + "'");
                    return;
                }

                Debug.LogError("WebGL: " + i++);
                GameObject go = Instantiate(objWebGL, 
                    MrSceneContainer.instance.volumeParent.position, objWebGL.transform.rotation,
                    MrSceneContainer.instance.volumeParent);
                obj = go.GetComponentInChildren<VolumeRenderedObject>();
                Debug.LogError(obj);
                // Segment prefab: it copies the main volume's pose, records the object and its
                // texture in the paired lists, then parents it under the main container with zero
                // local offset and returns. It skips the scale, colour and PhotonView steps of the
                // import path.
                if (isSegmentation)
                {
                    Debug.LogError($"objwebgl: {obj}, currentLoadedMr: {currentLoadedMr}");
                    Debug.LogError($"objwebgl vc: {obj.volumeContainerObject}, currentLoadedMr: {currentLoadedMr.volumeContainerObject}");
                    obj.volumeContainerObject.transform.position = currentLoadedMr.volumeContainerObject.transform.position;
                    obj.volumeContainerObject.transform.rotation = currentLoadedMr.volumeContainerObject.transform.rotation;

                    currentLoadedSegmentationMr = obj;
                    loadedSegmentationsMR.Add(obj);
                
                    Renderer renderer = obj.GetComponent<Renderer>();
                    if (renderer == null)
                    {
                        renderer = go.GetComponentInChildren<Renderer>();
                    }
                    // The texture stays null when the segment has no NiftiTextureContainer, and
                    // that null is still added to the texture list.
                    if (obj.TryGetComponent(out NiftiTextureContainer textureContainer))
                    {
                        textureWebGL = textureContainer.dataTexture;
                    }
                    Debug.Log($"objWebGL rend: {renderer.gameObject} text{textureWebGL} / {renderer.sharedMaterial}");


                    loadedSegmentationTexturesMR.Add(textureWebGL);
                
                    if (currentLoadedMr != null)
                    {
                        go.transform.parent = currentLoadedMr.volumeContainerObject.transform;
                    
                        // Zero out the localPosition of obj.volumeContainerObject.transform
                        obj.volumeContainerObject.transform.localPosition = Vector3.zero;
                
                        // Zero out the localRotation of obj.volumeContainerObject.transform
                        obj.volumeContainerObject.transform.localRotation = Quaternion.identity;
                    
                    }
                    
                    return;
                }
                // Main prefab: it becomes the current volume and the PiP and cross-section
                // targets, then the method returns before the collider, bounds and spawn placement
                // steps.
                currentLoadedMr = obj;
                if (PIPManager.instance != null)
                {
                    PIPManager.instance.SetMRParent(obj.transform.GetChild(0));
                }
                leftCrossSectionPlane.GetComponent<CrossSectionPlane>().SetTargetObject(obj);
                return;
            }
            else
            {
                Debug.LogError("[MrManager] " + i++);
                Debug.LogError("[MrManager] " + i++);
                Debug.LogError("[MrManager] " + i++);
                VolumeDataset dataset;
                if (!(GlobalVariables.instance.isWebGL && !GlobalVariables.instance.isPcWebGL) &&
                    !((GlobalVariables.instance.isAndroid || GlobalVariables.instance.isMetaQuest) && isSegmentation))
                {
                    // Import path: the NIfTI importer reads the normalized file into a
                    // VolumeDataset with dimX, dimY, dimZ and a flat data array.
                    IImageFileImporter importer = ImporterFactory.CreateImageFileImporter(ImageFileFormat.NIFTI);
                    Debug.LogError($"[MrManager] Importer: {importer}, filePath: {filePath}");
                    dataset = await importer.ImportAsync(filePath);
                
                    Debug.LogError("[MrManager] " + i++);
                    Debug.LogError($"[MrManager] Dataset: {dataset.data}");
                    if (File.Exists(filePath))
                    {
                        Debug.Log("File exists at: " + filePath);
                    }
                    else
                    {
                        Debug.Log("File does NOT exist at: " + filePath);
                    }
                
                    // Android builds shrink the dataset before any blur or downsampling.
                    if(MrSceneContainer.instance.isAndroid){
                        dataset.DownScaleData();
                    }
                    Debug.LogError("[MrManager] " + i++);
                    if (isGaussianSplatting)
                    {
                        try
                        {

                            // Segments use a narrower blur. GaussianBlur uses a kernel radius of
                            // ceil(3σ), so σ 2 gives radius 6 (13 taps) and σ 1.5 gives radius 5
                            // (11 taps).
                            var sigma = isSegmentation ? 1.5f : 2f;
                            
                            VolumeUtils.GaussianBlur(
                                ref dataset.data,
                                new Vector3Int(dataset.dimX, dataset.dimY, dataset.dimZ),
                                sigma);
                            Debug.Log("Gaussian blur başarılı");
                        }
                        catch (Exception e)
                        {
                            Debug.LogError($"Gaussian blur failed: {e}");
                        }
                    }
                    Debug.LogError("[MrManager] " + i++);
                    // Keeps one voxel out of every d along each axis: 4 for a main volume and 16
                    // for a segment. Integer division drops the remainder, for example dimZ 155 /
                    // 4 = 38 slices read at z = 0, 4, …, 148.
                    int d = 4;
                    if (isSegmentation)
                    {
                        d = 16;
                    }
                    int newX = dataset.dimX / d;
                    int newY = dataset.dimY / d;
                    int newZ = dataset.dimZ / d;

                    float[] downsampledData = new float[newX * newY * newZ];

                    // Linear downsampling loop (selecting a single voxel)
                    for (int z = 0; z < newZ; z++)
                    {
                        for (int y = 0; y < newY; y++)
                        {
                            for (int x = 0; x < newX; x++)
                            {
                                // Both arrays store x fastest, then y, then z. Example with 256³
                                // data and d 4: output (1, 2, 3) is index 3·4096 + 2·64 + 1 =
                                // 12417 and reads source (4, 8, 12), index 12·65536 + 8·256 + 4 =
                                // 788484.
                                int newIndex = (z * newY * newX) + (y * newX) + x;
                            
                                // Select the voxel at the upscaled position
                                int srcX = x * d;
                                int srcY = y * d;
                                int srcZ = z * d;
                            
                                int originalIndex = (srcZ * dataset.dimY * dataset.dimX) + (srcY * dataset.dimX) + srcX;

                                downsampledData[newIndex] = dataset.data[originalIndex];
                            }
                        }
                    }

                    // RFloat stores one 32-bit float channel per voxel, matching the single float
                    // written per voxel by SetPixelData. The array length must equal
                    // newX*newY*newZ or SetPixelData rejects it.
                    Texture3D blurredTex = new Texture3D(newX, newY, newZ, TextureFormat.RFloat, false);
                    blurredTex.SetPixelData(downsampledData, 0);
                    blurredTex.Apply();
                    
                    Debug.LogError("[MrManager] " + i++);
                    // The object is created from the full dataset, and the downsampled texture
                    // then replaces the data texture in its first child's material, so drawing
                    // uses the smaller texture while obj.dataset keeps full resolution.
                    obj = await VolumeObjectFactory.CreateObjectAsync(dataset);
                    Debug.LogError("[MrManager] " + i++);
                    Renderer objRend = obj.transform.GetChild(0).GetComponent<Renderer>();
                    Debug.LogError("[MrManager] " + i++);
                    
                    // Different volume shaders name the data texture differently; _DataTex is used
                    // when the material has it, _VolumeTex otherwise.
                    var textureName = objRend.material.HasProperty("_DataTex")
                        ? "_DataTex"
                        : "_VolumeTex";
                    Debug.LogError("[MrManager] " + i++);

                    objRend.material.SetTexture(textureName, blurredTex);
                    Debug.LogError("[MrManager] " + i++);
                }
                else
                {
                    dataset = obj.dataset;
                    Debug.LogError("[MrManager] " + i++);
                }
                // The original scale is kept and the object is hidden at zero scale until a branch
                // below gives it the adjusted scale.
                Vector3 scale = obj.transform.localScale;
                obj.transform.localScale = Vector3.zero;
                MrSceneContainer.instance.mrAcceptDeleteBackground.SetActive(true);
                
                // Scale factors multiply. Example: a CT_AVM.nii.gz file at scale 1 on desktop
                // becomes 0.7 × 0.85 = 0.595, and on Android 0.7 × 0.75 = 0.525.
                if (filePath.Contains("CT_AVM.nii.gz"))
                {
                    scale *= 0.7f;
                }
                if (GlobalVariables.instance.isAndroid)
                {
                    scale = (scale * 0.75f);
                }
                else
                {
                    scale = (scale * 0.85f);
                }

                // Segment import: it prunes dead entries, rejects a duplicate name, records the
                // segment, parents it under the main volume and assigns its colour and texture.
                if (isSegmentation)
                {
                    var newObjName = obj.name;
                    // Segments destroyed with an earlier main volume are dropped from both lists
                    // first.
                    for (int s = loadedSegmentationsMR.Count - 1; s >= 0; s--)
                    {
                        if (loadedSegmentationsMR[s] == null)
                        {
                            loadedSegmentationsMR.RemoveAt(s);
                            loadedSegmentationTexturesMR.RemoveAt(s);
                        }
                    }
                    // Names are compared exactly; a segment whose name is already in the list is
                    // destroyed right away and the method returns.
                    if (loadedSegmentationsMR.FirstOrDefault(seg => seg.name == newObjName) != null)
                    {
                        Debug.LogError("Segmentation with name " + newObjName + " already exists. Destroying the newly created one.");
                        Destroy(obj.gameObject);
                        return;
                    }
                    
                    currentLoadedSegmentationMr = obj;

                    if (currentLoadedSegmentationMr != null)
                    {
                        SetMRObjectLayer(currentLoadedSegmentationMr.gameObject);
                    }

                    if (currentLoadedSegmentationMr == null)
                        Debug.Log(" currentLoadedSegmentationMr is null");
                    loadedSegmentationsMR.Add(obj);
                    
                    // Without a main volume, the segment is not parented and keeps the zero scale
                    // set above.
                    if (currentLoadedMr != null)
                    {
                        obj.transform.localScale = scale;
                        obj.transform.parent = currentLoadedMr.volumeContainerObject.transform;
                        // Turns the segment 180° about Y relative to the main volume container it
                        // was just parented to.
                        obj.transform.localRotation *= Quaternion.Euler(0, 180, 0);
                    }
                    else
                    {
                        Debug.LogError("Couldn't find currentLoadedMr");
                    }
                    Renderer currentSegRenderer = currentLoadedSegmentationMr.transform.GetChild(0)
                        .GetComponent<Renderer>();
                    Texture3D newSegText = null;
                    if ((GlobalVariables.instance.isWebGL && !GlobalVariables.instance.isPcWebGL) ||
                        ((GlobalVariables.instance.isAndroid || GlobalVariables.instance.isMetaQuest) && isSegmentation))
                    {
                        newSegText = textureWebGL;
                    }
                    else
                    {
                        newSegText = currentLoadedSegmentationMr.dataset.GetDataTexture();
                    }
                    loadedSegmentationTexturesMR.Add(newSegText);
                    // For each loaded segment, its colour and texture are written to the newest
                    // segment's material. Cases are tested in order and the first digit found in
                    // the name wins; for example "segment3" gives blue (0, 0, 1).
                    for (int segmentIndex = 0; segmentIndex < loadedSegmentationTexturesMR.Count; segmentIndex++)
                    {
                        var tex = loadedSegmentationTexturesMR[segmentIndex];
                        currentSegRenderer.material.SetFloat("_IsSegmented", 1.0f);
                        
                        Debug.LogError(string.Format("setting texture for {0} texture: _SegmentationTex{1}",
                            currentSegRenderer.name, segmentIndex));


                        switch (loadedSegmentationsMR[segmentIndex].name)
                        {
                            case { } n when n.Contains("1"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(1f, 0.0f, 0.0f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex",tex);
                                break;
                            case { } n when n.Contains("2"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(0.0f, 1f, 0f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex",tex);
                                break;
                            case { } n when n.Contains("3"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(0.0f, 0.0f, 1f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex",tex);
                                break;
                            case { } n when n.Contains("4"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(1f, 1.0f, 0f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex",tex);
                                break;
                            case { } n when n.Contains("5"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(0.0f, 1f, 1f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex",tex);
                                break;
                            case { } n when n.Contains("6"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(1f, 0.0f, 1f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex",tex);
                                break;
                            case { } n when n.Contains("7"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(0.71f, 1f, 0.0f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex",tex);
                                break;
                            case { } n when n.Contains("8"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(1.0f, 0.5f, 0.1f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex",tex);
                                break;
                            case { } n when n.Contains("9"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(0.7f, 0.2f, 1f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex",tex);
                                break;
                            case { } n when n.Contains("10"):
                                currentSegRenderer.material.SetColor("_SegmentationColor",
                                    new Color(1.0f, 0.5f, 0.0f, 1f));
                                currentSegRenderer.material.SetTexture("_SegmentationTex", tex);
                                break;
                            default:
                                Debug.LogError("No segmentation color match found.");
                                // Handle the case where none of the conditions are matched.
                                break;
                        }
                        currentSegRenderer.material.enableInstancing = true;
                    }
                    
                    // Recorded so Update can hold this container's rotation each frame.
                    lastInstantiatedSegment = obj.volumeContainerObject;
                }
                else
                {
                    // Main import: the volume becomes current, is tied to the PiP and
                    // cross-section plane, gets its adjusted scale, and is made grabbable and
                    // scalable by hand.
                    currentLoadedMr = obj;

                    if (currentLoadedMr != null)
                    {
                        SetMRObjectLayer(currentLoadedMr.gameObject);
                    }
                    
                    if (currentLoadedMr == null)
                        Debug.Log(" currentLoadedMr is null");
                    if (PIPManager.instance != null)
                    {
                        PIPManager.instance.SetMRParent(obj.transform.GetChild(0));
                    }
                    leftCrossSectionPlane.GetComponent<CrossSectionPlane>().SetTargetObject(obj);
                    obj.transform.localScale = scale;
                    // A trigger BoxCollider on the container is what BoundsControl and
                    // UpdateCurrentLoadedMrColliderState work with later.
                    var collider = obj.volumeContainerObject.AddComponent<BoxCollider>();
                    collider.isTrigger = true;
                    obj.volumeContainerObject.AddComponent<NearInteractionGrabbable>();
                    obj.volumeContainerObject.AddComponent<ObjectManipulator>();
                    currentLoadedMr.SetCubicInterpolationEnabled(true);
                    // Android samples at 0.2× for speed; other import targets use 0.9×.
                    if (MrSceneContainer.instance.isAndroid)
                    {
                        Debug.LogError("Loading volume object with android Parameters");
                        currentLoadedMr.SetSamplingRateMultiplier(0.2f);
                    }
                    else if (!(GlobalVariables.instance.isWebGL && !GlobalVariables.instance.isPcWebGL) &&
                             !((GlobalVariables.instance.isAndroid || GlobalVariables.instance.isMetaQuest) &&
                               isSegmentation))
                    {
                        currentLoadedMr.SetSamplingRateMultiplier(0.9f);
                    }

                    Texture3D volumeTexture;
                    if (!(GlobalVariables.instance.isWebGL && !GlobalVariables.instance.isPcWebGL) &&
                        !((GlobalVariables.instance.isAndroid || GlobalVariables.instance.isMetaQuest) && isSegmentation))
                    {
                        volumeTexture = dataset.GetDataTexture();
                    }
                    else
                    {
                        volumeTexture = textureWebGL;
                    }

                    // Slicer sliders get one tick per depth slice of the data texture; for the
                    // import path that is the full-resolution dataset texture, not the downsampled
                    // one.
                    UpdateTickMarkCounts(volumeTexture.depth);
                    Debug.LogError(
                        $"Nifti texture depth: {volumeTexture.depth}");
                    Debug.LogError(
                        $"Nifti slice width: {volumeTexture.width}");
                    Debug.LogError(
                        $"Nifti slice height: {volumeTexture.height}");
                    Debug.LogError($"currentLoadedMR: {currentLoadedMr}");
                    obj.transform.parent =
                        MrSceneContainer.instance.volumeParent;
                    // Bounds handles appear on proximity or pointer, use the container's collider
                    // as their bounds, and share one material for idle and grabbed handles.
                    var objControl = obj.volumeContainerObject.AddComponent<BoundsControl>();
                    objControl.Target = collider.gameObject;
                    objControl.BoundsOverride = collider;
                    objControl.BoundsControlActivation = BoundsControlActivationType.ActivateByProximityAndPointer;
                    objControl.CalculationMethod = BoundsCalculationMethod.RendererOverCollider;
                    // Handles scale by hand distance: 0.5× when far, 2× within 0.2 m and 4× within
                    // 0.03 m, growing at 0.04 per step.
                    var handleProximityConfig = new ProximityEffectConfiguration
                    {
                        ProximityEffectActive = true,
                        ObjectMediumProximity = 0.2f,
                        ObjectCloseProximity = 0.03f,
                        
                        FarScale = 0.5f,
                        MediumScale = 2f,
                        CloseScale = 4f,
                        FarGrowRate = 0.04f,
                        MediumGrowRate = 0.04f,
                        CloseGrowRate = 0.04f,
                        
                    };
                    objControl.HandleProximityEffectConfig = handleProximityConfig;
                    var handleMaterial = Resources.Load<Material>("BoundsControlMaterial");
                    
                    objControl.ScaleHandlesConfig.HandleMaterial = handleMaterial;
                    objControl.ScaleHandlesConfig.HandleGrabbedMaterial = handleMaterial;
                    objControl.RotationHandlesConfig.HandleMaterial = handleMaterial;
                    objControl.RotationHandlesConfig.HandleGrabbedMaterial = handleMaterial;
                    objControl.BoxDisplayConfig.BoxMaterial = Resources.Load<Material>("Bounds Volume");
                    obj.volumeContainerObject.AddComponent<CursorContextInfo>();
                    obj.volumeContainerObject.AddComponent<CursorContextObjectManipulator>();

                    // Connected, this goes through ChangeRenderMode so other clients switch to
                    // isosurface too; offline, only the local twin runs.
                    if (PhotonNetwork.IsConnected)
                    {
                        ChangeRenderMode(2);
                    }
                    else
                    {
                        ChangeRenderModeRPC(2);
                    }

                    // Opens the visibility window from the current slider start up to 1.
                    UpdateVisibleValueRangeLengthRPC(VisibleValueRangeSlider.SliderValue, 1f);
                }
                // Both kinds of import reach this: the object gets a VolumeRendererOptimization
                // and the network rotation sync from HandleSegmentationSolver.
                obj.volumeContainerObject.AddComponent<VolumeRendererOptimization>().renderedObject = obj;
                HandleSegmentationSolver();
                    
                // 2D mode moves the container to a fixed local position and rotation.
                if (SocketController.is2D)
                {
                    obj.volumeContainerObject.transform.localPosition = new Vector3(185,130,-380);
                    obj.volumeContainerObject.transform.localRotation = new Quaternion(0,0,0,0);
                }
            }
            progressHandler.EndStage();

        // Needs an object named MR Spawn Transform in the scene. While a main volume exists, the
        // object just built, main or segment, is placed there and turned 270° about X.
        var mrSpawn = GameObject.Find("MR Spawn Transform").transform;
        if(currentLoadedMr != null)
        {
            obj.volumeContainerObject.transform.position = mrSpawn.position;
            obj.volumeContainerObject.transform.rotation = Quaternion.Euler(270, 0, 0);

            bool isAndroid = GlobalVariables.instance != null && GlobalVariables.instance.isAndroid;
            if (!isSegmentation && !isAndroid)
            {
                if (volumeRotateButtonsInstance != null)
                {
                    Destroy(volumeRotateButtonsInstance);
                }
                // Only a main volume off Android gets rotate buttons; any previous instance is
                // destroyed first so only one set exists.
                volumeRotateButtonsInstance = Instantiate(volumeRotateButtonsParent);
                var toCamera = Camera.main.transform.position - currentLoadedMr.volumeContainerObject.transform.position;
                volumeRotateButtonsInstance.transform.position = currentLoadedMr.volumeContainerObject.transform.position + (toCamera.normalized * rotateButtonOffset.z) + Vector3.up * rotateButtonOffset.y;

                volumeRotateButtonsInstance.transform.localRotation = Quaternion.identity;
            }
        }
        
        // After placement, it re-enables and re-parents the cross-section plane, then recreates
        // each slicer still flagged active against the new volume.
        leftCrossSectionPlane.SetActive(true);

            SetCrossSectionPosition();

            if (isSlicerActiveXY)
            {
                CreateSliceRenderer("xy");
            }

            if (isSlicerActiveXZ)
            {
                CreateSliceRenderer("xz");
            }

            if (isSlicerActiveZY)
            {
                CreateSliceRenderer("zy");
            }
        }

        // Puts back the PC WebGL flags cleared at the start of the method.
        if (treatAsPc)
        {
            GlobalVariables.instance.isPcWebGL = true;
            GlobalVariables.instance.isWebGL = true;
        }
    }

    /// <summary>
    /// Keeps only the file name and looks for it in StreamingAssets/NiftiFiles. Example:
    /// "any/dir/brain.nii" resolves to the full path of StreamingAssets/NiftiFiles/brain.nii, or
    /// null when that file is absent.
    /// </summary>
    private async Task<string> GetNormalizedPathAsync(string filePath, bool isFromWebPortal = false)
    {
        string fileName = Path.GetFileName(filePath);
        Debug.LogError("Getting Normalized File Path: " + filePath);
        string localPath = Path.Combine(Application.streamingAssetsPath, "NiftiFiles", fileName);
        if (!File.Exists(localPath))
        {
            Debug.LogError("File not found in StreamingAssets: " + localPath);
            return null;
        }

        return Path.GetFullPath(localPath);
    }

    /// <summary>
    /// Rebuilds the three slice renderers, loads the given file as a segmentation, shows the
    /// segment delete button and sends a buffered RPC.
    /// </summary>
    public void SegmentButtonListener(string filePath)
    {
        Debug.LogError("LOCAL SEGMENT CALL: " + filePath);
        
        UpdateSliceRenderer("xz");
        UpdateSliceRenderer("xy");
        UpdateSliceRenderer("zy");
        
        LoadNiftiFromPersistenDataPath(filePath);
        segmentDeleteButton.SetActive(true);

        photonView.RPC("RPC_SegmentButtonListener", RpcTarget.OthersBuffered, filePath);
    }

    [PunRPC]
    public void RPC_SegmentButtonListener(string filePath)
    {
        // The receiver passes the path through FileLoader.UpdatePathWithLocalUsername before
        // loading, then rebuilds the slice renderers after starting the load.
        string result = FileLoader.UpdatePathWithLocalUsername(filePath);

        Debug.LogError("PHOTON SEGMENT CALL " + result);
        LoadNiftiFromPersistenDataPath(result);

        UpdateSliceRenderer("xz");
        UpdateSliceRenderer("xy");
        UpdateSliceRenderer("zy");
    }

    /// <summary>
    /// Connected, it removes locally and sends the index to others; offline, it runs the RPC twin,
    /// which calls RemoveSegment a second time.
    /// </summary>
    public void ToggleSegmentView(int segmentIdx)
    {
        RemoveSegment(segmentIdx);
        if (PhotonNetwork.IsConnected)
        {
            photonView.RPC("RPC_ToggleSegmentView", RpcTarget.OthersBuffered, segmentIdx);
        }
        else
        {
            RPC_ToggleSegmentView(segmentIdx);
        }
    }

    [PunRPC]
    public void RPC_ToggleSegmentView(int segmentIdx)
    {
        RemoveSegment(segmentIdx);
    }

    /// <summary>
    /// Removes segments whose name contains the index as text. Example: 3 matches "segment3" and
    /// also "segment13". The texture and object at the same index are removed together before the
    /// object is destroyed.
    /// </summary>
    public void RemoveSegment(int segmentIdx)
    {
        for (int i = 0; i < loadedSegmentationTexturesMR.Count; i++)
        {
            if (loadedSegmentationsMR[i].name.Contains(segmentIdx.ToString()))
            {
                Debug.LogError("Remove texture and object");
                GameObject segToRemove = loadedSegmentationsMR[i].gameObject;
                loadedSegmentationTexturesMR.RemoveAt(i);
                loadedSegmentationsMR.RemoveAt(i);
                Destroy(segToRemove);
            }
        }
    }
    
    /// <summary>
    /// Destroys every live segment and empties both lists; other clients are told only while
    /// connected.
    /// </summary>
    public void RemoveAllSegments()
    {
        // Clear the segments.
        foreach (VolumeRenderedObject v in loadedSegmentationsMR)
        {
            if (v != null)
            {
                Destroy(v.gameObject);
            }
        }
        loadedSegmentationsMR.Clear();
        loadedSegmentationTexturesMR.Clear();
        if (PhotonNetwork.IsConnected)
        {
            photonView.RPC("RPC_RemoveAllSegments", RpcTarget.OthersBuffered);
        }
    }
    
    [PunRPC]
    public void RPC_RemoveAllSegments()
    {
        foreach (VolumeRenderedObject v in loadedSegmentationsMR)
        {
            if (v != null)
            {
                Destroy(v.gameObject);
            }
        }
        loadedSegmentationsMR.Clear();
        loadedSegmentationTexturesMR.Clear();
    }
    
    /// <summary>
    /// Maps "xy", "xz" or "zy" to its active flag; any other name reads as inactive.
    /// </summary>
    private bool isSlicerActive(string slicer)
    {
        switch (slicer)
        {
            case "xz":
                return isSlicerActiveXZ;
            case "xy":
                return isSlicerActiveXY;
            case "zy":
                return isSlicerActiveZY;
            default:
                return false;
        }
    }
    
    /// <summary>
    /// Writes the texture as &lt;name&gt;.bytes under Assets/Resources in the project data path, in
    /// the layout that Texture3DToByteArrayWithMetadata builds.
    /// </summary>
    public static void SaveTexture3DToResources(Texture3D texture, string filename)
    {
        byte[] textureBytes = Texture3DToByteArrayWithMetadata(texture);
        File.WriteAllBytes((Path.Combine(Application.dataPath, "Resources") + "/" + filename + ".bytes"), textureBytes);
        Debug.LogError("saved tex");
    }
    
    /// <summary>
    /// Layout: three ints (width, height, depth) in 12 bytes, then the red channel as one float per
    /// voxel, in the machine's byte order. Example: a 2×2×2 texture gives 12 + 8·4 = 44 bytes.
    /// </summary>
    private static byte[] Texture3DToByteArrayWithMetadata(Texture3D texture)
    {
        Color[] colorArray = texture.GetPixels();
        int size = texture.width * texture.height * texture.depth;
        float[] floatArray = new float[size];

        // Convert Color array (assuming R channel holds the intensity) to float array
        for (int i = 0; i < size; i++)
        {
            floatArray[i] = colorArray[i].r; // Take just the R channel for density
        }

        // Create a byte array to hold the metadata + data
        byte[] byteArray = new byte[floatArray.Length * 4 + 12]; // 12 bytes for dimensions

        // Store dimensions (3 ints)
        Buffer.BlockCopy(new int[] { texture.width, texture.height, texture.depth }, 0, byteArray, 0, 12);

        // Store density data (floats)
        Buffer.BlockCopy(floatArray, 0, byteArray, 12, floatArray.Length * 4);

        return byteArray;
    }
    
    /// <summary>
    /// Adds rotation-only network sync, in local space and sent only on change, to the main and the
    /// newest segment container, once each, since it skips containers that already have a
    /// PhotonView.
    /// </summary>
    public void HandleSegmentationSolver()
    {
        if (currentLoadedMr != null && currentLoadedMr.volumeContainerObject.GetComponent<PhotonView>() == null)
        {
            try
            {
                PhotonView pv = currentLoadedMr.volumeContainerObject.AddComponent<PhotonView>();
                // The main volume always gets id 1111, so each client's main volume pairs with the
                // same view.
                pv.ViewID = 1111;
                var transformView = currentLoadedMr.volumeContainerObject.AddComponent<PhotonTransformView>();

                transformView.m_SynchronizePosition = false;
                transformView.m_SynchronizeRotation = true;
                transformView.m_SynchronizeScale = false;
                transformView.m_UseLocal = true;

                pv.ObservedComponents = new List<Component> { transformView };
                pv.Synchronization = ViewSynchronization.UnreliableOnChange;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        if (currentLoadedSegmentationMr != null &&
            currentLoadedSegmentationMr.volumeContainerObject.GetComponent<PhotonView>() == null)
        {
            try
            {
                PhotonView pv = currentLoadedSegmentationMr.volumeContainerObject.AddComponent<PhotonView>();
                // Segment ids follow the list count at call time; the first segment added (count
                // 1) gets 1113.
                pv.ViewID = 1112 + loadedSegmentationsMR.Count;
                var transformView = currentLoadedSegmentationMr.volumeContainerObject.AddComponent<PhotonTransformView>();

                transformView.m_SynchronizePosition = false;
                transformView.m_SynchronizeRotation = true;
                transformView.m_SynchronizeScale = false;
                transformView.m_UseLocal = true;

                pv.ObservedComponents = new List<Component> { transformView };
                pv.Synchronization = ViewSynchronization.UnreliableOnChange;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    /// <summary>
    /// Flips one slicer flag, shows the three slider containers to match, and sends all three flags
    /// so receivers set states rather than flip them.
    /// </summary>
    public void ToggleSlicers(string slicerName)
    {
        switch (slicerName)
        {
            case "xy":
                isSlicerActiveXY = !isSlicerActiveXY;
                break;
            case "xz":
                isSlicerActiveXZ = !isSlicerActiveXZ;
                break;
            case "zy":
                isSlicerActiveZY = !isSlicerActiveZY;
                break;
        }
        xySlicerManager.container.SetActive(isSlicerActiveXY);
        xzSlicerManager.container.SetActive(isSlicerActiveXZ);
        zySlicerManager.container.SetActive(isSlicerActiveZY);

        photonView.RPC("RPC_ToggleSlicers", RpcTarget.OthersBuffered, isSlicerActiveXY, isSlicerActiveXZ, isSlicerActiveZY);
    }

    [PunRPC]
    public void RPC_ToggleSlicers(bool isXY, bool isXZ, bool isZY)
    {
        isSlicerActiveXY = isXY; 
        isSlicerActiveXZ = isXZ;
        isSlicerActiveZY = isZY;
        xySlicerManager.container.SetActive(isSlicerActiveXY);
        xzSlicerManager.container.SetActive(isSlicerActiveXZ);
        zySlicerManager.container.SetActive(isSlicerActiveZY);
    }

    /// <summary>
    /// ToggleAllSliceRenderersOff reads the flags to decide which planes to hide, so it must run
    /// before they are cleared.
    /// </summary>
    public void ToggleAllSlicersOff(bool isRPC = true)
    {
        ToggleAllSliceRenderersOff();
        isSlicerActiveXY = false;
        isSlicerActiveXZ = false;
        isSlicerActiveZY = false;
        xySlicerManager.container.SetActive(isSlicerActiveXY);
        xzSlicerManager.container.SetActive(isSlicerActiveXZ);
        zySlicerManager.container.SetActive(isSlicerActiveZY);
        
        if (PhotonNetwork.IsConnected && isRPC)
        {
            photonView.RPC("RPC_ToggleSlicers", RpcTarget.OthersBuffered, false, false, false);
        }
    }

    /// <summary>
    /// Calls ToggleOrCreatePlane for each slicer flagged active; for an existing visible plane this
    /// hides it and shows its copy, and a missing plane is created instead.
    /// </summary>
    public void ToggleAllSliceRenderersOff()
    {
        if (isSlicerActiveXY)
        {
            ToggleOrCreatePlane(ref xyPlane, ref xyPlaneCopy, Quaternion.Euler(0, 0, 0),
                AxisFlags.XAxis, AxisFlags.ZAxis, id_xy, "xy");
        }

        if (isSlicerActiveXZ)
        {
            ToggleOrCreatePlane(ref xzPlane, ref xzPlaneCopy, Quaternion.Euler(90, 0, 0),
                AxisFlags.XAxis, AxisFlags.ZAxis, id_xz, "xz");
        }

        if (isSlicerActiveZY)
        {
            ToggleOrCreatePlane(ref zyPlane, ref zyPlaneCopy, Quaternion.Euler(0, 0, 90),
                AxisFlags.XAxis, AxisFlags.ZAxis, id_zy, "zy");
        }
    }
    
    /// <summary>
    /// Moves a plane along one local axis: xy along Y, xz along Z, zy along X. An unknown name logs
    /// a warning and sends nothing.
    /// </summary>
    public void MoveSlicer(string slicerName, float yPos)
    {
        switch (slicerName)
        {
            case "xy":
                if (xyPlane != null) xyPlane.transform.localPosition = new Vector3(0, yPos, 0);
                break;
            case "xz":
                if (xzPlane != null) xzPlane.transform.localPosition = new Vector3(0, 0, yPos);
                break;
            case "zy":
                if(zyPlane != null) zyPlane.transform.localPosition = new Vector3(yPos, 0, 0);
                break;
            default:
                Debug.LogWarning("Invalid plane specified. Use 'xy', 'xz', or 'zy'.");
                return;
        }
        photonView.RPC("RPC_MoveSlicer", RpcTarget.OthersBuffered, slicerName, yPos);
    }

    [PunRPC]
    public void RPC_MoveSlicer(string slicerName, float yPos)
    {
        switch (slicerName)
        {
            case "xy":
                if (xyPlane != null) xyPlane.transform.localPosition = new Vector3(0, yPos, 0);
                else Debug.LogError("xy plane null");
                break;
            case "xz":
                if (xzPlane != null) xzPlane.transform.localPosition = new Vector3(0, 0, yPos);
                else Debug.LogError("xz plane null");
                break;
            case "zy":
                if(zyPlane != null) zyPlane.transform.localPosition = new Vector3(yPos, 0, 0);
                else Debug.LogError("zy plane null");
                break;
            default:
                Debug.LogWarning("Invalid plane specified. Use 'xy', 'xz', or 'zy'.");
                return;
        }
    }

    /// <summary>
    /// Toggles or creates one plane on the current volume, updates the volume collider, and, on the
    /// master client only, asks others to do the same.
    /// </summary>
    public void CreateSliceRenderer(string plane)
    {
        if (currentLoadedMr == null)
        {
            return;
        }
        switch (plane.ToLower())
        {
            case "xy":
                ToggleOrCreatePlane(ref xyPlane, ref xyPlaneCopy, Quaternion.Euler(0, 0, 0),
                    AxisFlags.XAxis, AxisFlags.ZAxis, id_xy, "xy");
                break;
            case "xz":
                ToggleOrCreatePlane(ref xzPlane, ref xzPlaneCopy, Quaternion.Euler(90, 0, 0),
                    AxisFlags.XAxis, AxisFlags.ZAxis, id_xz, "xz");
                break;
            case "zy":
                ToggleOrCreatePlane(ref zyPlane, ref zyPlaneCopy, Quaternion.Euler(0, 0, 90),
                    AxisFlags.XAxis, AxisFlags.ZAxis, id_zy, "zy");
                break;
            default:
                Debug.LogWarning("Invalid plane specified. Use 'xy', 'xz', or 'zy'.");
                return;
        }

        UpdateCurrentLoadedMrColliderState();
        SyncPlaneAcrossClients(plane);
    }

    /// <summary>
    /// Puts the main volume, and the newest segment if any, 0.5 m below the spawn point at 270°
    /// about X.
    /// </summary>
    public void ResetMrVolumePositionAndRotation()
    {
        var mrSpawn = GameObject.Find("MR Spawn Transform").transform;
        if(currentLoadedMr != null)
        {
            currentLoadedMr.volumeContainerObject.transform.position = mrSpawn.position + Vector3.down * 0.5f;
            currentLoadedMr.volumeContainerObject.transform.rotation = Quaternion.Euler(270, 0, 0);
            if (currentLoadedSegmentationMr != null)
            {
                currentLoadedSegmentationMr.volumeContainerObject.transform.position = mrSpawn.position  + Vector3.down * 0.5f;
                currentLoadedSegmentationMr.volumeContainerObject.transform.rotation = Quaternion.Euler(270, 0, 0);
            }
        }
    }

    private void ReinstantiateSliceRenderers()
    {
        StartCoroutine(ReinstantiateSlicerRoutine());
    }

    /// <summary>
    /// For each active slicer: it clears the flag and toggles the plane, waits 0.1 s, then sets the
    /// flag again and toggles it back, re-applying the transfer function both times. Inactive
    /// slicers are skipped through the case guards.
    /// </summary>
    private IEnumerator ReinstantiateSlicerRoutine()
    {
        // Active slice renderers are deleted after segmentation is loaded.
        // Instantiate once then instantiate again to make it visible on the planes.
        string[] slicers = { "xz", "xy", "zy" };
        foreach (string slicer in slicers)
        {
            switch (slicer)
            {
                case "xz" when !isSlicerActiveXZ:
                case "xy" when !isSlicerActiveXY:
                case "zy" when !isSlicerActiveZY:
                    continue;
            }

            ToggleSlicers(slicer);
            CreateSliceRenderer(slicer);
            SetSlicerTransferFunction();
            yield return new WaitForSeconds(0.1f);
            ToggleSlicers(slicer);
            CreateSliceRenderer(slicer);
            SetSlicerTransferFunction();
        }
    }

    /// <summary>
    /// Moves the volume back to its spawn pose, then destroys or recreates the named plane; on the
    /// master client it asks others to run CreateSliceRenderer for that plane.
    /// </summary>
    public void UpdateSliceRenderer(string plane)
    {
        if (currentLoadedMr == null)
        {
            return;
        }
        var mrSpawn = GameObject.Find("MR Spawn Transform").transform;
        if(currentLoadedMr != null)
        {
            currentLoadedMr.volumeContainerObject.transform.position = mrSpawn.position + Vector3.down * 0.5f;
            currentLoadedMr.volumeContainerObject.transform.rotation = Quaternion.Euler(270, 0, 0);
            if (currentLoadedSegmentationMr != null)
            {
                currentLoadedSegmentationMr.volumeContainerObject.transform.position = mrSpawn.position  + Vector3.down * 0.5f;
                currentLoadedSegmentationMr.volumeContainerObject.transform.rotation = Quaternion.Euler(270, 0, 0);
            }
        }
        switch (plane.ToLower())
        {
            case "xy":
                DeleteAndCreatePlane(ref xyPlane, ref xyPlaneCopy, Quaternion.Euler(0, 0, 0),
                    AxisFlags.XAxis, AxisFlags.ZAxis, id_xy);
                break;
            case "xz":
                DeleteAndCreatePlane(ref xzPlane, ref xzPlaneCopy, Quaternion.Euler(90, 0, 0),
                    AxisFlags.XAxis, AxisFlags.ZAxis, id_xz);
                break;
            case "zy":
                DeleteAndCreatePlane(ref zyPlane, ref zyPlaneCopy, Quaternion.Euler(0, 0, 90),
                    AxisFlags.XAxis, AxisFlags.ZAxis, id_zy);
                break;
            default:
                Debug.LogWarning("Invalid plane specified. Use 'xy', 'xz', or 'zy'.");
                return;
        }

        UpdateCurrentLoadedMrColliderState();
        UpdatePlaneAcrossClients(plane);
    }

    /// <summary>
    /// Alternates on each call. An existing plane is destroyed, with its copy set to the opposite
    /// of the plane's visibility. A missing plane is created hidden, with network sync, a trigger
    /// collider, grabbing, movement limited to local Y and all rotation locked.
    /// </summary>
    private void DeleteAndCreatePlane(ref SlicingPlane plane, ref GameObject planeCopy, Quaternion localRotation,
        AxisFlags axis1, AxisFlags axis2, int photonViewID)
    {
        if (plane != null)
        {
            planeCopy.SetActive(!plane.gameObject.activeSelf);
            // Unity destroys the object at the end of the frame, so the SetActive call below still
            // works, and afterwards the field compares equal to null, so the next call creates a
            // plane.
            Destroy(plane.gameObject);
        }
        else
        {
            plane = currentLoadedMr.CreateSlicingPlane();
            plane.transform.localRotation = localRotation;
            try
            {
                PhotonView pv = plane.gameObject.AddComponent<PhotonView>();
                pv.ViewID = photonViewID;
                var transformView = plane.gameObject.AddComponent<PhotonTransformView>();

                transformView.m_SynchronizePosition = false;
                transformView.m_SynchronizeRotation = true;
                transformView.m_SynchronizeScale = false;
                transformView.m_UseLocal = true;

                pv.ObservedComponents = new List<Component> { transformView };
                pv.Synchronization = ViewSynchronization.UnreliableOnChange;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (planeCopy != null)
            {
                planeCopy.GetComponent<MeshRenderer>().material =
                    plane.GetComponent<MeshRenderer>().material;
                planeCopy.SetActive(true);
            }
            var collider = plane.gameObject.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            plane.gameObject.AddComponent<NearInteractionGrabbable>();
            plane.gameObject
                .AddComponent<ObjectManipulator>();
            // The two move constraints lock local X and Z, so a grabbed plane can only slide along
            // its own Y.
            MoveAxisConstraint firstMoveConstraint = plane.gameObject.AddComponent<MoveAxisConstraint>();
            firstMoveConstraint.ConstraintOnMovement = axis1;
            firstMoveConstraint.UseLocalSpaceForConstraint = true;
            MoveAxisConstraint secondMoveConstraint = plane.gameObject.AddComponent<MoveAxisConstraint>();
            secondMoveConstraint.ConstraintOnMovement = axis2;
            secondMoveConstraint.UseLocalSpaceForConstraint = true;
            RotationAxisConstraint xRotationConstraint = plane.gameObject.AddComponent<RotationAxisConstraint>();
            xRotationConstraint.ConstraintOnRotation = AxisFlags.XAxis;
            RotationAxisConstraint yRotationConstraint = plane.gameObject.AddComponent<RotationAxisConstraint>();
            yRotationConstraint.ConstraintOnRotation = AxisFlags.YAxis;
            RotationAxisConstraint zRotationConstraint = plane.gameObject.AddComponent<RotationAxisConstraint>();
            zRotationConstraint.ConstraintOnRotation = AxisFlags.ZAxis;
        }
        UpdateCurrentLoadedMrColliderState();
        plane.gameObject.SetActive(false);
    }
    
    
    /// <summary>
    /// Only "xz" is accepted; it toggles or creates the separate 2D plane with the same PhotonView
    /// id as the 3D xz plane.
    /// </summary>
    public void CreateSliceRenderer2D(string plane)
    {
        if (currentLoadedMr == null)
        {
            return;
        }

        if (plane.ToLower() == "xz")
        {
            ToggleOrCreatePlane(ref xzPlane2D, ref xzPlane2DCopy, Quaternion.Euler(90, 0, 0),
                AxisFlags.XAxis, AxisFlags.ZAxis, id_xz, "xz");
        }
        else
        {
            Debug.LogWarning("Invalid plane specified. Use 'xy', 'xz', or 'zy'.");
            return;
        }

        UpdateCurrentLoadedMrColliderState();
    }

    /// <summary>
    /// Flips an existing plane and its copy to opposite visibility after refreshing their
    /// segmentation textures. Otherwise it builds a new visible plane like DeleteAndCreatePlane,
    /// adding an MrSlicerUpdateSlider named for the plane.
    /// </summary>
    private void ToggleOrCreatePlane(ref SlicingPlane plane, ref GameObject planeCopy, Quaternion localRotation,
        AxisFlags axis1, AxisFlags axis2, int photonViewID, string planeName)
    {
        if (plane != null)
        {
            if (plane.gameObject.TryGetComponent(out MeshRenderer sliceRenderer))
            {
                UpdateSlicerSegmentationTextures(sliceRenderer.sharedMaterial);
            }
            if (planeCopy.gameObject.TryGetComponent(out MeshRenderer sliceRendererCopy))
            {
                UpdateSlicerSegmentationTextures(sliceRendererCopy.sharedMaterial);
            }
            planeCopy.SetActive(!plane.gameObject.activeSelf);
            plane.gameObject.SetActive(!plane.gameObject.activeSelf);
        }
        else
        {
            plane = currentLoadedMr.CreateSlicingPlane();
            plane.transform.localRotation = localRotation;
            try
            {
                PhotonView pv = plane.gameObject.AddComponent<PhotonView>();
                pv.ViewID = photonViewID;
                var transformView = plane.gameObject.AddComponent<PhotonTransformView>();

                transformView.m_SynchronizePosition = false;
                transformView.m_SynchronizeRotation = true;
                transformView.m_SynchronizeScale = false;
                transformView.m_UseLocal = true;

                pv.ObservedComponents = new List<Component> { transformView };
                pv.Synchronization = ViewSynchronization.UnreliableOnChange;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            if (planeCopy != null)
            {
                planeCopy.GetComponent<MeshRenderer>().material =
                    plane.GetComponent<MeshRenderer>().material;
                planeCopy.SetActive(true);
            }

            var collider = plane.gameObject.AddComponent<BoxCollider>();
            collider.isTrigger = true;
            plane.gameObject.AddComponent<NearInteractionGrabbable>();
            plane.gameObject
                .AddComponent<ObjectManipulator>();
            MoveAxisConstraint firstMoveConstraint = plane.gameObject.AddComponent<MoveAxisConstraint>();
            firstMoveConstraint.ConstraintOnMovement = axis1;
            firstMoveConstraint.UseLocalSpaceForConstraint = true;
            MoveAxisConstraint secondMoveConstraint = plane.gameObject.AddComponent<MoveAxisConstraint>();
            secondMoveConstraint.ConstraintOnMovement = axis2;
            secondMoveConstraint.UseLocalSpaceForConstraint = true;
            RotationAxisConstraint xRotationConstraint = plane.gameObject.AddComponent<RotationAxisConstraint>();
            xRotationConstraint.ConstraintOnRotation = AxisFlags.XAxis;
            RotationAxisConstraint yRotationConstraint = plane.gameObject.AddComponent<RotationAxisConstraint>();
            yRotationConstraint.ConstraintOnRotation = AxisFlags.YAxis;
            RotationAxisConstraint zRotationConstraint = plane.gameObject.AddComponent<RotationAxisConstraint>();
            zRotationConstraint.ConstraintOnRotation = AxisFlags.ZAxis;
            plane.gameObject.AddComponent<MrSlicerUpdateSlider>().slicerName = planeName;
            if (plane.gameObject.TryGetComponent(out MeshRenderer sliceRenderer))
            {
                UpdateSlicerSegmentationTextures(sliceRenderer.sharedMaterial);
            }
            if (planeCopy.gameObject.TryGetComponent(out MeshRenderer sliceRendererCopy))
            {
                UpdateSlicerSegmentationTextures(sliceRendererCopy.sharedMaterial);
            }
        }

        UpdateCurrentLoadedMrColliderState();
    }
    
    /// <summary>
    /// Clears all ten segmentation slots, then puts each loaded segment's texture into a slot
    /// chosen by the first digit found in its name. Example: "segment4" goes to _SegmentationTex4,
    /// and a name containing 1 goes to _SegmentationTex.
    /// </summary>
    private void UpdateSlicerSegmentationTextures(Material sliceMat)
    {
        sliceMat.SetTexture("_SegmentationTex", null);
        sliceMat.SetTexture("_SegmentationTex2", null);
        sliceMat.SetTexture("_SegmentationTex3", null);
        sliceMat.SetTexture("_SegmentationTex4", null);
        sliceMat.SetTexture("_SegmentationTex5", null);
        sliceMat.SetTexture("_SegmentationTex6", null);
        sliceMat.SetTexture("_SegmentationTex7", null);
        sliceMat.SetTexture("_SegmentationTex8", null);
        sliceMat.SetTexture("_SegmentationTex9", null);
        sliceMat.SetTexture("_SegmentationTex10", null);
        
        for (int segmentIndex = 0; segmentIndex < instance.loadedSegmentationTexturesMR.Count; segmentIndex++)
        {
            var tex = instance.loadedSegmentationTexturesMR[segmentIndex];

            switch (instance.loadedSegmentationsMR[segmentIndex].name)
            {
                case { } n when n.Contains("1"):
                    sliceMat.SetTexture("_SegmentationTex",tex);
                    break;
                case { } n when n.Contains("2"):
                    sliceMat.SetTexture("_SegmentationTex2",tex);
                    break;
                case { } n when n.Contains("3"):
                    sliceMat.SetTexture("_SegmentationTex3",tex);
                    break;
                case { } n when n.Contains("4"):
                    sliceMat.SetTexture("_SegmentationTex4",tex);
                    break;
                case { } n when n.Contains("5"):
                    sliceMat.SetTexture("_SegmentationTex5",tex);
                    break;
                case { } n when n.Contains("6"):
                    sliceMat.SetTexture("_SegmentationTex6",tex);
                    break;
                case { } n when n.Contains("7"):
                    sliceMat.SetTexture("_SegmentationTex7",tex);
                    break;
                case { } n when n.Contains("8"):
                    sliceMat.SetTexture("_SegmentationTex8",tex);
                    break;
                case { } n when n.Contains("9"):
                    sliceMat.SetTexture("_SegmentationTex9",tex);
                    break;
                case { } n when n.Contains("10"):
                    sliceMat.SetTexture("_SegmentationTex10", tex);
                    break;
                default:
                    Debug.LogError("No segmentation color match found.");
                    // Handle the case where none of the conditions are matched.
                    break;
            }
            Debug.LogError(string.Format("setting texture for {0} texture: _SegmentationTex{1}",
                sliceMat.name, segmentIndex));
        }
    }

    /// <summary>
    /// While any slicing plane is visible, the volume's own collider is disabled and the
    /// cross-section plane is hidden; with none visible both come back.
    /// </summary>
    private void UpdateCurrentLoadedMrColliderState()
    {
        Debug.Log("UpdateCurrentLoadedMrColliderState");
        bool isPlaneActive = (xyPlane != null && xyPlane.gameObject.activeSelf) ||
                             (xzPlane != null && xzPlane.gameObject.activeSelf) ||
                             (zyPlane != null && zyPlane.gameObject.activeSelf);
        
        BoxCollider containerCollider = currentLoadedMr.volumeContainerObject.GetComponent<BoxCollider>();
        if (containerCollider != null)
        {
            containerCollider.enabled = !isPlaneActive;
        }
        if (leftCrossSectionPlane != null)
        {
            leftCrossSectionPlane.SetActive(!isPlaneActive);
        }
    }

    /// <summary>
    /// Only the master client sends, so a receiver running CreateSliceRenderer does not send the
    /// call again.
    /// </summary>
    private void SyncPlaneAcrossClients(string plane)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("RPC_SyncPlane", RpcTarget.Others, plane);
        }
    }

    [PunRPC]
    private void RPC_SyncPlane(string plane)
    {
        CreateSliceRenderer(plane);
    }

    /// <summary>
    /// Also master-only; the receiver runs CreateSliceRenderer, the toggle-or-create path, not the
    /// delete-and-create path.
    /// </summary>
    private void UpdatePlaneAcrossClients(string plane)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            photonView.RPC("RPC_UpdatePlane", RpcTarget.Others, plane);
        }
    }

    [PunRPC]
    private void RPC_UpdatePlane(string plane)
    {
        CreateSliceRenderer(plane);
    }
    
    [HideInInspector]
    public bool IsMovingSlicerWithHand { get; private set; }

    public void UpdateIsMovingSlicerWithHand(bool val)
    {
        IsMovingSlicerWithHand = val;
        photonView.RPC("RPC_UpdateIsMovingSlicerWithHand", RpcTarget.Others, val);
    }

    [PunRPC]
    public void RPC_UpdateIsMovingSlicerWithHand(bool val)
    {
        IsMovingSlicerWithHand = val;
    }

    /// <summary>
    /// Gives all three slicer sliders the same tick count (NiftiAsync passes the texture depth) and
    /// sends it to others unbuffered.
    /// </summary>
    public void UpdateTickMarkCounts(int count)
    {
        xySlicerManager.UpdateTickMarkCount(count);
        xzSlicerManager.UpdateTickMarkCount(count);
        zySlicerManager.UpdateTickMarkCount(count);
        photonView.RPC("RPC_UpdateTickMarkCounts", RpcTarget.Others, count);
    }

    [PunRPC]
    public void RPC_UpdateTickMarkCounts(int count)
    {
        xySlicerManager.UpdateTickMarkCount(count);
        xzSlicerManager.UpdateTickMarkCount(count);
        zySlicerManager.UpdateTickMarkCount(count);
    }
    
    /// <summary>
    /// Maps a plane offset to the slider. Example: 0.2 gives SliderValue 0.7 and a thumb x of 0.05;
    /// 0.6 gives 1 (clamped from 1.1) and 0.125 (clamped from 0.15).
    /// </summary>
    public void UpdateSliderValues(string slicerName, float val)
    {
        float sliderVal = Mathf.Clamp(val + 0.5f, 0, 1);
        float initialSliderPos = Mathf.Clamp(0.25f * val, -0.125f, 0.125f);
        switch (slicerName)
        {
            case "xy":
                xySlider.SliderValue = sliderVal;
                xySlider.ThumbRoot.transform.localPosition = new Vector3(initialSliderPos, 0, 0);
                break;
            case "xz":
                xzSlider.SliderValue = sliderVal;
                xzSlider.ThumbRoot.transform.localPosition = new Vector3(initialSliderPos, 0, 0);
                break;
            case "zy":
                zySlider.SliderValue = sliderVal;
                zySlider.ThumbRoot.transform.localPosition = new Vector3(initialSliderPos, 0, 0);
                break;
        }

        photonView.RPC("RPC_UpdateSliderValues", RpcTarget.OthersBuffered, slicerName, val);
    }

    [PunRPC]
    private void RPC_UpdateSliderValues(string slicerName, float val)
    {
        float sliderVal = Mathf.Clamp(val + 0.5f, 0, 1);
        float initialSliderPos = Mathf.Clamp(0.25f * val, -0.125f, 0.125f);
        switch (slicerName)
        {
            case "xy":
                xySlider.SliderValue = sliderVal;
                xySlider.ThumbRoot.transform.localPosition = new Vector3(initialSliderPos, 0, 0);
                break;
            case "xz":
                xzSlider.SliderValue = sliderVal;
                xzSlider.ThumbRoot.transform.localPosition = new Vector3(initialSliderPos, 0, 0);
                break;
            case "zy":
                zySlider.SliderValue = sliderVal;
                zySlider.ThumbRoot.transform.localPosition = new Vector3(initialSliderPos, 0, 0);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// DICOM counterpart of LoadNifti: it clears the old main volume for a non-segmentation load,
    /// then starts the folder load.
    /// </summary>
    public void LoadDicom(string folderPath, bool isSegmentation = false)
    {
        Debug.Log(isSegmentation ? isSegmentationLoading : isMainLoading);
        if (!isSegmentation && currentLoadedMr != null)
        {
            ToggleAllSlicersOff();
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            currentLoadedMr = null;
        }

        Debug.Log("LoadNifti " + folderPath);
        StartLoadDicom(folderPath, isSegmentation);
    }
    /// <summary>
    /// Like LoadDicom but limited to StreamingAssets folders, and it forwards the relative folder
    /// name to others unbuffered.
    /// </summary>
    public void LoadDicomFromStreamingAssets(string folderName)
    {
        if (!TryGetStreamingAssetsPath(folderName, out var folderPath))
        {
            Debug.LogError("Folder is outside StreamingAssets: " + folderName);
            return;
        }
        bool isSegmentation = false;
        Debug.Log(isSegmentation ? isSegmentationLoading : isMainLoading);
        if (!isSegmentation && currentLoadedMr != null)
        {
            ToggleAllSlicersOff();
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            currentLoadedMr = null;
        }

        Debug.Log("LoadDicomFromStreamingAssets " + folderPath);
        StartLoadDicom(folderPath, isSegmentation);
        leftCrossSectionPlane.gameObject.SetActive(true);
        photonView.RPC("LoadDicomStreamingAssetsPhoton", RpcTarget.Others, folderName);
    }

    [PunRPC]
    private void LoadDicomStreamingAssetsPhoton(string folderName)
    {
        if (!TryGetStreamingAssetsPath(folderName, out var folderPath))
        {
            Debug.LogError("Folder is outside StreamingAssets: " + folderName);
            return;
        }
        bool isSegmentation = false;
        Debug.Log(isSegmentation ? isSegmentationLoading : isMainLoading);
        if (!isSegmentation && currentLoadedMr != null)
        {
            ToggleAllSlicersOff();
            leftCrossSectionPlane.transform.parent = null;
            Destroy(currentLoadedMr.gameObject);
            currentLoadedMr = null;
        }

        Debug.Log("LoadDicomFromStreamingAssets " + folderPath);
        StartLoadDicom(folderPath, isSegmentation);
        leftCrossSectionPlane.gameObject.SetActive(true);
    }

    
    /// <summary>
    /// Same busy check as StartLoadNifti: only while a segmentation exists does a running load of
    /// the same kind block a new one.
    /// </summary>
    public void StartLoadDicom(string filePath, bool isSegmentation = false)
    {
        if (currentLoadedSegmentationMr != null)
        {
            if (isSegmentation ? !isSegmentationLoading : !isMainLoading)
            {
                StartCoroutine(LoadDicomCoroutine(filePath, isSegmentation));
            }
            else
            {
                Debug.Log("Another loading process is already in progress.");
            }
        }
        else
        {
            StartCoroutine(LoadDicomCoroutine(filePath, isSegmentation));
        }
    }

    /// <summary>
    /// Finds every .dcm file under the folder, waits for DicomAsync to finish, logs any failure and
    /// clears the loading flag. Unlike the NIfTI coroutine, it does not rebuild slice renderers.
    /// </summary>
    IEnumerator LoadDicomCoroutine(string filePath, bool isSegmentation = false)
    {
        if (isSegmentation)
        {
            isSegmentationLoading = true;
        }
        else
        {
            isMainLoading = true;
        }
        // Paths are converted to the platform's separator before listing, and only .dcm files in
        // any subfolder are used.
        filePath = filePath.Replace('/', Path.DirectorySeparatorChar);
        // GetFiles reads the disk once; the case-insensitive .dcm filter is lazy and runs over
        // that array again each time it is enumerated, once for the log loop and again in the
        // importer.
        var files = Directory.GetFiles(filePath, "*.*", SearchOption.AllDirectories)
            .Where(f => f.EndsWith(".dcm", StringComparison.OrdinalIgnoreCase));
        foreach (var file in files)
        {
            Debug.LogError(file);
        }

        var loadTask = DicomAsync(files, isSegmentation);
        yield return new WaitUntil(() => loadTask.IsCompleted);
        if (loadTask.Exception != null)
        {
            Debug.LogError($"DicomAsync dosyası yüklenirken bir hata oluştu: {loadTask.Exception}");
        }

        if (isSegmentation)
        {
            isSegmentationLoading = false;
        }
        else
        {
            isMainLoading = false;
        }
    }

    /// <summary>
    /// Loads DICOM series from the file list and makes one volume object per series; for a main
    /// load, the last series ends up as currentLoadedMr.
    /// </summary>
    private async Task DicomAsync(IEnumerable<string> files, bool isSegmentation = false)
    {
        using (var progressHandler = new ProgressHandler(new EditorProgressView()))
        {
            progressHandler.StartStage(0.2f, "Loading DICOM series");

            IImageSequenceImporter importer = ImporterFactory.CreateImageSequenceImporter(ImageSequenceFormat.DICOM);
            var series = await importer.LoadSeriesAsync(files,
                new ImageSequenceImportSettings { progressHandler = progressHandler });

            progressHandler.EndStage();
            progressHandler.StartStage(0.8f);

            int seriesIndex = 0;
            int numSeries = series.Count();

            foreach (var s in series)
            {
                // Each series gets an equal share of the 0.8 stage; with 4 series each gets 0.25
                // of it. With no series, the loop does not run and no division happens.
                progressHandler.StartStage(1.0f / numSeries, $"Importing series {seriesIndex + 1} of {numSeries}");
                var obj = await VolumeObjectFactory.CreateObjectAsync(
                    await importer.ImportSeriesAsync(s,
                        new ImageSequenceImportSettings { progressHandler = progressHandler }));

                if (isSegmentation)
                {
                    currentLoadedSegmentationMr = obj;
                    loadedSegmentationsMR.Add(obj);
                    leftCrossSectionPlaneSegmentation.GetComponent<CrossSectionPlane>().SetTargetObject(obj);
                }
                else
                {
                    currentLoadedMr = obj;
                    
                    if (PIPManager.instance != null)
                    {
                        PIPManager.instance.SetMRParent(obj.transform.GetChild(0));
                    }
                    leftCrossSectionPlane.GetComponent<CrossSectionPlane>().SetTargetObject(obj);
                    var collider = obj.volumeContainerObject.AddComponent<BoxCollider>();
                    collider.isTrigger = true;
                    obj.volumeContainerObject.AddComponent<NearInteractionGrabbable>();
                    obj.volumeContainerObject.AddComponent<ObjectManipulator>();
                    currentLoadedMr.SetCubicInterpolationEnabled(true);
                    if (MrSceneContainer.instance.isAndroid)
                    {
                        Debug.LogError("Loading volume object with android Parameters");
                        // DICOM on Android samples at 0.3×, higher than the 0.2× used for NIfTI
                        // imports.
                        currentLoadedMr.SetSamplingRateMultiplier(0.3f);
                    }
                    else
                    {
                        currentLoadedMr.SetSamplingRateMultiplier(0.9f);
                    }
                }
                obj.transform.parent = MrSceneContainer.instance.volumeParent;
                
                HandleSegmentationSolver();
                    
                if (SocketController.is2D)
                {
                    obj.volumeContainerObject.transform.localPosition = new Vector3(185,130,-380);
                    obj.volumeContainerObject.transform.localRotation = new Quaternion(0,0,0,0);
                }
                
                progressHandler.EndStage();
            }
            progressHandler.EndStage();
        }
    }
    
    /// <summary>
    /// Flips the collider on the volume's first child. On WebGL that is not PC, isTrigger is set to
    /// the opposite of the new state, for example disabled gives a trigger.
    /// </summary>
    public void ToggleMoveVolume()
    {
        if (currentLoadedMr.transform.GetChild(0).TryGetComponent(out Collider col))
        {
            Debug.LogError($"col toggle: {!col.enabled}");
            col.enabled = !col.enabled;
            if (GlobalVariables.instance.isWebGL && !GlobalVariables.instance.isPcWebGL)
            {
                col.isTrigger = !col.enabled;
            }
        }
        else
        {
            Debug.LogError("Couldn't find loaded mr");
        }
    }
    
    /// <summary>
    /// Sets the first child's collider to the given state without touching isTrigger.
    /// </summary>
    public void ToggleMoveVolume(bool isToggled)
    {
        if (currentLoadedMr.transform.GetChild(0).TryGetComponent(out Collider col))
        {
            Debug.LogError($"col toggle: {isToggled} child: {currentLoadedMr.transform.GetChild(0)}");
            col.enabled = isToggled;
        }
        else
        {
            Debug.LogError("Couldn't find loaded mr");
        }
    }

    /// <summary>
    /// In a room the rotation goes to every client, this one included, through
    /// RPC_RotateVolumeContainer; outside a room it is applied locally.
    /// </summary>
    internal void RotateVolumeContainer(float rotateValue, RotationAxis axis)
    {
        if (currentLoadedMr != null)
        {
            if (PhotonNetwork.InRoom)
            {
                photonView.RPC("RPC_RotateVolumeContainer", RpcTarget.All, rotateValue, axis);
            }
            else
            {
                RPC_RotateVolumeContainer(rotateValue, axis);
            }
        }
    }

    [PunRPC]
    private void RPC_RotateVolumeContainer(float rotateValue, RotationAxis axis)
    {
        if (currentLoadedMr != null)
        {
            GameObject targetObject = currentLoadedMr.volumeContainerObject;
            Vector3 currentEulerAngles = targetObject.transform.eulerAngles;
            switch (axis)
            {
                case RotationAxis.X:
                    // Apply the rotation incrementally
                    Quaternion currentRotation = targetObject.transform.rotation;
                    // Multiplying on the right applies the turn in the container's local frame
                    // before it is converted to Euler angles for the tween.
                    currentRotation *= Quaternion.Euler(rotateValue, 0, 0);
                    LeanTween.rotate(targetObject, currentRotation.eulerAngles, 0.25f).setEase(LeanTweenType.easeOutQuad);
                    break;

                case RotationAxis.Y:
                    currentEulerAngles.y += rotateValue;
                    LeanTween.rotateY(targetObject, currentEulerAngles.y, 0.25f).setEase(LeanTweenType.easeOutQuad);
                    break;

                case RotationAxis.Z:
                    currentEulerAngles.z += rotateValue;
                    LeanTween.rotateZ(targetObject, currentEulerAngles.z, 0.25f).setEase(LeanTweenType.easeOutQuad);
                    break;

                default:
                    break;
            }
        }
    }

    /// <summary>
    /// The volume collider is enabled only while the cross-section plane is inactive. The plane is
    /// then parented under the volume container, placed 0.3 m above its centre and aligned with it.
    /// </summary>
    internal void SetCrossSectionPosition()
    {
        ToggleMoveVolume(!leftCrossSectionPlane.activeSelf);
        leftCrossSectionPlane.transform.parent = currentLoadedMr.volumeContainerObject.transform;
        leftCrossSectionPlane.transform.position = currentLoadedMr.volumeContainerObject.transform.position + (Vector3.up * 0.3f);
        leftCrossSectionPlane.transform.localRotation = Quaternion.identity;
    }

    /// <summary>
    /// -1 means no transfer function has been chosen yet, so the first ChangeTransferFunction call
    /// uses its index as given.
    /// </summary>
    private int lastTransferFunction = -1;


    /// <summary>
    /// Static helpers for smoothing a flat voxel array in place.
    /// </summary>
    public static class VolumeUtils
    {
    /// <summary>
    /// Separable 3D Gaussian blur: one 1D pass per axis, X into buffer, Y back into data, Z into
    /// buffer, then a copy back. Three passes give the same result as a full 3D kernel at much
    /// lower cost. data must hold dim.x·dim.y·dim.z floats laid out x fastest.
    /// </summary>
    public static void GaussianBlur(ref float[] data, Vector3Int dim, float sigma = 0.8f)
    {
        var r = Mathf.CeilToInt(3f * sigma);               // kernel yarı-genişliği
        var kernel = BuildKernel(r, sigma);

        var buffer = new float[data.Length];

        // X ➡ buffer
        Convolve1D(data,  buffer, dim, kernel, axis: 0, r);
        // Y ➡ data (swap)
        Convolve1D(buffer, data,  dim, kernel, axis: 1, r);
        // Z ➡ buffer (tekrar kopya)
        Convolve1D(data,  buffer, dim, kernel, axis: 2, r);

        Array.Copy(buffer, data, data.Length);   // sonucu orijinale aktar
    }

    // --- helpers ---------------------------------------------------------

    static float[] BuildKernel(int r, float sigma)
    {
        // Builds 2r+1 weights exp(-x²/2σ²) for x from -r to r, then divides by their sum so the
        // weights add to 1 and flat regions keep their value. Example: r 6 with σ 2 gives 13
        // weights, the centre weighing most.
        int size  = r * 2 + 1;
        var k     = new float[size];
        float twoSigma2 = 2f * sigma * sigma;
        float sum = 0;
        for (int i = 0; i < size; ++i)
        {
            int x = i - r;
            k[i] = Mathf.Exp(-(x * x) / twoSigma2);
            sum += k[i];
        }
        // normalize
        for (int i = 0; i < size; ++i) k[i] /= sum;
        return k;
    }

    /// <summary>
    /// Convolves along one axis, writing every voxel of dst from src. The two arrays must differ,
    /// because each output voxel reads neighbours that a write in place would already have changed.
    /// </summary>
    static void Convolve1D(
        float[]     src,
        float[]     dst,
        Vector3Int  d,
        float[]     k,
        int         axis,      // 0 = X, 1 = Y, 2 = Z
        int         r)
    {
        int dx = d.x, dy = d.y, dz = d.z;

        for (int z = 0; z < dz; ++z)
        for (int y = 0; y < dy; ++y)
        for (int x = 0; x < dx; ++x)
        {
            double acc = 0;

            for (int i = -r; i <= r; ++i)
            {
                int nx = x + (axis == 0 ? i : 0);
                int ny = y + (axis == 1 ? i : 0);
                int nz = z + (axis == 2 ? i : 0);

                // Neighbours past an edge are clamped to the edge voxel, so border values are
                // repeated rather than treated as zero.
                nx = Mathf.Clamp(nx, 0, dx - 1);
                ny = Mathf.Clamp(ny, 0, dy - 1);
                nz = Mathf.Clamp(nz, 0, dz - 1);

                // Same x-fastest layout as the downsampling in NiftiAsync; the accumulator is a
                // double to limit rounding over the kernel taps.
                int idx = nz * (dx * dy) + ny * dx + nx;
                acc += src[idx] * k[i + r];
            }

            dst[z * (dx * dy) + y * dx + x] = (float)acc;
        }
    }
    }
}
