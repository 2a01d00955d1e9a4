/*
 * Scene-level hub for the mixed reality volume viewer. At Start it places the MRTK playspace or
 * the camera at a spawn point, instantiates the MrManager prefab and hands it the scene objects
 * listed under the header below, then shows the first slicer plane. Most public methods are thin
 * forwards for UI events to MrManager.instance, so they need Start to have run first. The two
 * NIfTI load methods do nothing for a non-master client inside a Photon room. The class also
 * tracks which slicer plane is shown and keeps the next and previous labels in step with it.
 */
using Photon.Pun;
using UnityEngine;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using SocketIOClient;

public class MrSceneContainer : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, not Awake, so a script that reads it earlier sees null or a previous
    /// value.
    /// </summary>
    public static MrSceneContainer instance;
    public GameObject mrManagerPrefab;

    [Space]
    public SocketIOUnity socket;
    public FileLoader fileLoader;
    public PressableButtonHoloLens2 requestButton;

    public GameObject requestGameobject;
    public GameObject mrAcceptDeleteBackground;
    public GameObject viewing2DMode;
    public GameObject sliceRenderer;
    public GameObject MRSelections;
    public GameObject MrControl;
    public GameObject CrossSection;
    public GameObject show2DScreenBtn;
    public GameObject deleteExistViewBtn;
    public GameObject socketController;
    public GameObject segmentButtonPanel;


    [Header("Variables to pass to MrManager")]
    public GameObject controlPlane;
    public GameObject leftCrossSectionPlane;
    public GameObject rightCrossSectionPlane;
    public GameObject leftCrossSectionPlaneSegmentation;

    public PinchSlider visibleValueRangeSlider;
    public PinchSlider visibleValueRangeLengthSlider;
    public GameObject xyPlaneCopy;
    public GameObject xzPlaneCopy;
    public GameObject zyPlaneCopy;
    public GameObject xzPlane2DCopy;
    public GameObject sliceRendererParent;
    public GameObject renderMode3;
    public GameObject segmentDeleteButton;
    public UnityVolumeRendering.TransferFunction defaultTransferFunction;
    public UnityVolumeRendering.TransferFunction blueTransferFunction;
    public PinchSlider xySlider;
    public PinchSlider xzSlider;
    public PinchSlider zySlider;
    public MrSlicerSlider xySlicerManager;
    public MrSlicerSlider xzSlicerManager;
    public MrSlicerSlider zySlicerManager;

    public Transform volumeParent;

    [Space]
    public bool isAndroid = false;
    public List<Transform> spawnPositions;

    public MeshRenderer splattingButton;
    public Material splattingButtonEnabled;
    public Material splattingButtonDisabled;

    [Header("Slicer Plane Toggle")]
    public List<Transform> slicerPlanes;
    public List<Transform> slicerPlaneOriginalPoints;
    public Transform slicerPlaneCenterPoint;
    public Vector3 slicerPlaneScale;

    public TextMeshPro nextSlicerText;
    public TextMeshPro previousSlicerText;
    /// <summary>
    /// 0 to 2 select the coronal, sagittal and axial planes. ShowSlicerPlane also accepts 3, which
    /// blanks both labels.
    /// </summary>
    private int currentSlicerIDX = 0;

    private void Start()
    {
        if (spawnPositions != null && spawnPositions.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound. With more than one spawn
            // point the lower bound of 1 skips index 0, so 4 points give an index from 1 to 3. A
            // single point gives index 0.
            var randomIndex = UnityEngine.Random.Range(spawnPositions.Count > 1 ? 1 : 0, spawnPositions.Count);
            var randomSpawnPosition = spawnPositions[randomIndex];

            if (GlobalVariables.instance.isHololens)
            {
                // On HoloLens the random choice is discarded and the first spawn point is always
                // used.
                randomSpawnPosition = spawnPositions[0];
            }

            

            // Only x and z come from the spawn point. Height is forced to 0.
            MixedRealityPlayspace.Transform.position = new Vector3(
                randomSpawnPosition.position.x,
                0,
                randomSpawnPosition.position.z
            );
            
            // Only the spawn point's yaw is kept, so the playspace stays level.
            MixedRealityPlayspace.Transform.rotation = Quaternion.Euler(
                0,
                randomSpawnPosition.rotation.eulerAngles.y,
                0
            );

              if (WebGLController.instance != null)
            {
                // Runs after the playspace has moved, so the camera state starts from the new
                // spawn pose.
                WebGLController.instance.InitializeCameraState();
            }
        } else if(!GlobalVariables.instance.isHololens) {
            Debug.LogWarning("No spawn positions assigned! Using default random position.");
        
        // With no spawn points on a non-HoloLens device, the camera is placed at a random x and z
        // between -1.5 and 1.5, at height 0.
        Camera.main.transform.position = new Vector3(
            UnityEngine.Random.Range(-1.5f, 1.5f),
            0,
            UnityEngine.Random.Range(-1.5f, 1.5f)
        );
        }

        instance = this;
        if (GlobalVariables.instance != null){
            isAndroid = GlobalVariables.instance.isAndroid;  
        } 
    

        // The manager must be created and wired before ShowSlicerPlane runs, because that call
        // goes through MrManager.instance.
        var mrManager = Instantiate(mrManagerPrefab).GetComponent<MrManager>();
        mrManager.GetComponent<PhotonView>().ViewID = 5;
        InitializeMrManager(mrManager);

        ShowSlicerPlane(currentSlicerIDX);
    }

    void InitializeMrManager(MrManager mrManager){
        // Registers the new manager as the singleton every forwarding method uses. It then copies
        // in the scene references, clears the file path and name, and turns hand following off.
        MrManager.instance = mrManager;
        mrManager.controlPlane = controlPlane;
        mrManager.filePath = "";
        mrManager.fileName = "";
        mrManager.followLeftHand = false;
        mrManager.followRightHand = false;
        mrManager.leftCrossSectionPlane = leftCrossSectionPlane;
        mrManager.rightCrossSectionPlane = rightCrossSectionPlane;
        mrManager.leftCrossSectionPlaneSegmentation = leftCrossSectionPlaneSegmentation;
        mrManager.VisibleValueRangeSlider = visibleValueRangeSlider;
        mrManager.VisibleValueRangeLengthSlider = visibleValueRangeLengthSlider;
        mrManager.xyPlaneCopy = xyPlaneCopy;
        mrManager.xzPlaneCopy = xzPlaneCopy;
        mrManager.zyPlaneCopy = zyPlaneCopy;
        mrManager.xzPlane2DCopy = xzPlane2DCopy;
        mrManager.sliceRendererParent = sliceRendererParent;
        mrManager.renderMode3 = renderMode3;
        mrManager.segmentDeleteButton = segmentDeleteButton;
        mrManager.defaultTransferFunction = defaultTransferFunction;
        mrManager.blueTransferFunction = blueTransferFunction;
        mrManager.xySlider = xySlider;
        mrManager.xzSlider = xzSlider;
        mrManager.zySlider = zySlider;
        mrManager.xySlicerManager = xySlicerManager;
        mrManager.xzSlicerManager = xzSlicerManager;
        mrManager.zySlicerManager = zySlicerManager;
        // Starts each session with fresh, empty lists of loaded segmentation objects and textures.
        mrManager.loadedSegmentationsMR = new List<UnityVolumeRendering.VolumeRenderedObject>();
        mrManager.loadedSegmentationTexturesMR = new List<Texture3D>();
    }

    public void LoadNiftiFromStreamingAssets(string fileName){
        // Offline, or as the room's master client, the load goes ahead. Any other client in a room
        // returns silently without loading.
        if(PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient) return;
        Debug.LogError(MrManager.instance);
        MrManager.instance.LoadNiftiFromStreamingAssets(fileName);
    }

    public void DeleteSegments(){
        MrManager.instance.DeleteCurrentSegments();
    }

    public void DeleteCurrentView(){
        // Removes the main view first, then the segments, then the segment views.
        MrManager.instance.DeleteCurrentView();
        MrManager.instance.DeleteCurrentSegments();
        MrManager.instance.DeleteCurrentSegmentViews();
    }

    public void DeleteCurrentSegmentViews(){
        MrManager.instance.DeleteCurrentSegmentViews();
    }

    public void ToggleAllSegments(bool isWeb){
        MrManager.instance.ToggleAllSegments(isWeb);
        // The delete button is shown after every toggle, whether segments were turned on or off.
        segmentDeleteButton.SetActive(true);
    }

    public void ToggleGaussianSplatting()
    {
        MrManager.instance.ToggleGaussianSplatting();
        // The flag is read after the toggle, so the button material reflects the new state.
        splattingButton.sharedMaterial = MrManager.instance.isGaussianSplatting 
            ? splattingButtonEnabled 
            : splattingButtonDisabled;
    }

    public void ToggleSlicers(string plane){
        MrManager.instance.ToggleSlicers(plane);
    }

    public void CreateSliceRenderer(string plane){
        MrManager.instance.CreateSliceRenderer(plane);
    }

    public void SetSlicerTransferFunction(){
        MrManager.instance.SetSlicerTransferFunction();
    }

    public void ToggleInterpolation(){
        MrManager.instance.ToggleInterpolation();
    }

    public void SetRenderMode(int mode){
        MrManager.instance.ChangeRenderMode(mode);
    }

    public void ToggleAllSlicersOff(){
        MrManager.instance.ToggleAllSlicersOff(true);
    }

    public void ChangeTransferFunction(int index){
        MrManager.instance.ChangeTransferFunction(index);
    }

    public void LoadSegmentNiftiFromStreamingAssets(string fileName){
        if(PhotonNetwork.InRoom && !PhotonNetwork.IsMasterClient) return;
        MrManager.instance.LoadSegmentNiftiFromStreamingAssets(fileName);
    }

    public void UpdateVisibleValueRangeLength(){
        MrManager.instance.UpdateVisibleValueRangeLength();
    }
    
    public void AndroidUpdateVisibleValueRange(float value){
        MrManager.instance.AndroidUpdateVisibleValueRange(value);
    }

    public void AndroidUpdateVisibleValueRangeLength(float value){
        MrManager.instance.AndroidUpdateVisibleValueRangeLength(value);
    }

    public void ToggleMoveVolume(){
        MrManager.instance.ToggleMoveVolume();
    }

    public void ShowSlicerPlane(int plane)
    {
        // Asking for 3 while 3 is already shown wraps back to plane 0.
        if(currentSlicerIDX == 3 && plane == 3) {
            plane = 0;
        }

        // The next label names the selected plane. The previous label names the plane after it in
        // the order 0, 1, 2, 0. Any other value clears both labels.
        switch (plane)
        {
            case 0:
                //Coronal Plane
                nextSlicerText.text = "Coronal";
                previousSlicerText.text = "Sagittal";
                break;
            case 1:
                //Sagittal Plane
                nextSlicerText.text = "Sagittal";
                previousSlicerText.text = "Axial";
                break;
            case 2:
                //Axial Plane
                nextSlicerText.text = "Axial";
                previousSlicerText.text = "Coronal";
                break;
            default:
                nextSlicerText.text = "";
                previousSlicerText.text = "";
                break;
        }
        // Stores the value after mapping, which may be 3 if it was requested while another plane
        // was shown.
        currentSlicerIDX = plane;

        MrManager.instance.ShowSlicerPlane(plane);
    }

    public void ShowNextSlicer()
    {
        // Steps forward and wraps after 2. For example, 2 becomes 3, which is reset to 0, and
        // plane 0 is shown.
        currentSlicerIDX = currentSlicerIDX + 1;
        if (currentSlicerIDX == 3)
        {
            currentSlicerIDX = 0;
        }
        ShowSlicerPlane(currentSlicerIDX);
    }

    public void ShowPreviousSlicer()
    {
        // Steps back and wraps below 0. For example, 0 becomes -1, which is reset to 2, and plane
        // 2 is shown.
        currentSlicerIDX = currentSlicerIDX - 1;
        if (currentSlicerIDX == -1)
        {
            currentSlicerIDX = 2;
        }
        ShowSlicerPlane(currentSlicerIDX);
    }
}
