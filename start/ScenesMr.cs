/*
 * Builds the MR imaging viewer and two smaller imaging pages by creating objects and filling
 * component fields in code. MrTestScene gathers the menus, slicers, plane picker and 2-D controls
 * under one MrSceneContainer, whose buttons call its methods or the shared SocketController, and
 * whose MrManager and segment-button prefabs come from the factories MrPrefabs registers.
 * PinchSliderChild and SocketControllerRoot are helpers also used by the class scenes'
 * MrClassParts. SliderExample and Rontgen build the slice and X-ray pages, and each scene calls
 * ActivateRoots once its objects exist.
 */
using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using UnityVolumeRendering;

namespace Start
{
    // The MR imaging viewer (MrTestScene), the 2-D slice viewer (SliderExample), the X-ray
    // viewer (Rontgen) and the portal's socket.io client in the class scenes.
    public static partial class Scenes
    {
        static void MrTestScene()
        {
            Camera();
            // mr is the hub: the fields below hand it the menus and panels built under its own
            // transform, held here as ui.
            MrSceneContainer mr = Root("MrSceneContainer").AddComponent<MrSceneContainer>();
            Transform ui = mr.transform;
            // Loads the object registered as "MrManager" in MrPrefabs; the spawn transform and
            // volume parent made next go with it.
            mr.mrManagerPrefab = Resources.Load<GameObject>("MrManager");
            Root("MR Spawn Transform").transform.position = new Vector3(0f, 1.2f, 1.5f);
            mr.volumeParent = Root("VolumeParent").transform;

            // The download request the socket events raise on the master, and the scene's socket.io client.
            SocketController socket = SocketControllerRoot();
            // The container keeps the socket's GameObject, while the delete handler below calls
            // the SocketController itself through the captured local.
            mr.socketController = socket.gameObject;
            mr.requestGameobject = Child(ui, "DownloadRequest", false);
            mr.requestGameobject.AddComponent<AudioSource>();
            Child<TextMeshPro>(mr.requestGameobject.transform, "TextMeshPro (1)");
            mr.requestButton = Clickable(mr.requestGameobject.transform, "AcceptRequestButton").gameObject.AddComponent<PressableButtonHoloLens2>();
            // Closing only hides the request object; the accept button is kept on mr.requestButton
            // for the container.
            Clickable(mr.requestGameobject.transform, "CloseRequestButton", () => mr.requestGameobject.SetActive(false));
            mr.mrAcceptDeleteBackground = Child(ui, "MrAcceptDeleteBackground", false);
            // On each click the current view is deleted first and the socket's delete button
            // closed after.
            mr.deleteExistViewBtn = Clickable(mr.mrAcceptDeleteBackground.transform, "DeleteExistingView", () =>
            {
                mr.DeleteCurrentView();
                socket.CloseDeleteBtn();
            }).gameObject;

            // The volume's menus.
            mr.MRSelections = Child(ui, "MRSelections");
            Transform menu = mr.MRSelections.transform;
            Clickable(menu, "LoadHeadButton", () => mr.LoadNiftiFromStreamingAssets("NiftiFiles/head.nii.gz"));
            string[] modes = { "DvrModeButton", "MipModeButton", "SurfaceModeButton" };
            for (int i = 0; i < modes.Length; i++)
            {
                // Copies the index for the lambda: DvrModeButton passes 0, MipModeButton 1 and
                // SurfaceModeButton 2, their positions in modes.
                int mode = i;
                Clickable(menu, modes[i], () => mr.SetRenderMode(mode));
            }
            Clickable(menu, "TransferFunctionButton", () => mr.ChangeTransferFunction(0));
            Clickable(menu, "BlueTransferFunctionButton", () => mr.ChangeTransferFunction(1));
            Clickable(menu, "InterpolationButton", mr.ToggleInterpolation);
            Clickable(menu, "MoveVolumeButton", mr.ToggleMoveVolume);
            mr.renderMode3 = Child(menu, "RenderMode3");
            mr.splattingButton = Clickable(menu, "GaussianSplattingButton", mr.ToggleGaussianSplatting).gameObject.AddComponent<MeshRenderer>();
            // Both materials are built with a null shader and differ only by name; splattingButton
            // is the MeshRenderer added to the splatting button.
            mr.splattingButtonEnabled = new Material((Shader)null) { name = "SplattingEnabled" };
            mr.splattingButtonDisabled = new Material((Shader)null) { name = "SplattingDisabled" };
            // Both visibility sliders call the same update, so moving either recomputes from both;
            // the range slider starts at 0 and the length slider at 1.
            mr.visibleValueRangeSlider = PinchSliderChild(menu, "VisibleValueRangeSlider", 0f, _ => mr.UpdateVisibleValueRangeLength());
            mr.visibleValueRangeLengthSlider = PinchSliderChild(menu, "VisibleValueRangeLengthSlider", 1f, _ => mr.UpdateVisibleValueRangeLength());
            // Two TransferFunction instances are created at runtime for the default and blue
            // slots, the two the buttons above pick by indexes 0 and 1.
            mr.defaultTransferFunction = ScriptableObject.CreateInstance<TransferFunction>();
            mr.blueTransferFunction = ScriptableObject.CreateInstance<TransferFunction>();
            mr.segmentButtonPanel = Child(ui, "SegmentButtonPanel");
            mr.segmentDeleteButton = Clickable(mr.segmentButtonPanel.transform, "DeleteSegmentsButton", mr.DeleteSegments).gameObject;
            // The delete-segments button starts hidden.
            mr.segmentDeleteButton.SetActive(false);
            // The FileLoader sits on the container's own object and is also stored in fileLoader;
            // its buttons come from the "SegmentButton" prefab and go under ButtonContainer.
            FileLoader files = mr.fileLoader = mr.gameObject.AddComponent<FileLoader>();
            files.buttonPrefab = Resources.Load<GameObject>("SegmentButton");
            files.buttonContainer = Child<GridObjectCollection>(mr.segmentButtonPanel.transform, "ButtonContainer").transform;
            files.ContainerBG = Child(mr.segmentButtonPanel.transform, "ContainerBG", false).transform;

            // Slicers: each plane's toggle, its pinch slider with ticks and its UI slider.
            mr.sliceRenderer = Child(ui, "SliceRenderer");
            mr.sliceRendererParent = Child(mr.sliceRenderer.transform, "SliceRendererParent");
            // ObjectManipulator lets the slice renderers' parent be grabbed and moved as one.
            mr.sliceRendererParent.AddComponent<ObjectManipulator>();
            mr.xyPlaneCopy = Child<MeshRenderer>(mr.sliceRendererParent.transform, "XYPlaneCopy", false).gameObject;
            mr.xzPlaneCopy = Child<MeshRenderer>(mr.sliceRendererParent.transform, "XZPlaneCopy", false).gameObject;
            mr.zyPlaneCopy = Child<MeshRenderer>(mr.sliceRendererParent.transform, "ZYPlaneCopy", false).gameObject;
            mr.CrossSection = Child(ui, "CrossSection");
            // Each plane's lowercase name goes to the calls and its uppercase form into object
            // names: "xy" gives XYSlicerButton, XYSlicer, XYSlicerContainer, XYSlicerSlider,
            // XYTick0 to XYTick2 and XYSlicerUISlider.
            foreach (string plane in new[] { "xy", "xz", "zy" })
            {
                string name = plane.ToUpperInvariant();
                // The foreach variable is fresh each iteration, so every button keeps its own
                // plane; a click toggles that slicer, creates its slice renderer and then applies
                // the transfer function, in that order.
                Clickable(mr.CrossSection.transform, name + "SlicerButton", () =>
                {
                    mr.ToggleSlicers(plane);
                    mr.CreateSliceRenderer(plane);
                    mr.SetSlicerTransferFunction();
                });
                MrSlicerSlider slicer = Child<MrSlicerSlider>(mr.CrossSection.transform, name + "Slicer");
                slicer.plane = plane;
                slicer.container = Child(slicer.transform, name + "SlicerContainer");
                // The pinch slider starts at 0.5, the middle of 0 to 1, matching the UI slider set
                // below.
                slicer.pinchSlider = PinchSliderChild(slicer.container.transform, name + "SlicerSlider", 0.5f, slicer.OnSliderMove);
                slicer.pinchSlider.ThumbRoot = Child(slicer.pinchSlider.transform, "ThumbRoot");
                slicer.tickMarks = new List<GameObject>();
                slicer.tickLabels = new List<TextMeshPro>();
                // Three ticks per plane; tickMarks[i] and tickLabels[i] come from the same tick
                // object.
                for (int i = 0; i < 3; i++)
                {
                    Transform tick = Child(slicer.container.transform, name + "Tick" + i, false).transform;
                    slicer.tickMarks.Add(Child(tick, "Mark"));
                    slicer.tickLabels.Add(Child<TextMeshPro>(tick, "Label"));
                }
                MrSlicerSliderUI slicerUI = slicer.gameObject.AddComponent<MrSlicerSliderUI>();
                slicerUI.plane = plane;
                slicer.uiSlider = Child<UnityEngine.UI.Slider>(slicer.container.transform, name + "SlicerUISlider");
                // The value is set before the listener is added, so setting it doesn't call
                // OnSliderMove.
                slicer.uiSlider.value = 0.5f;
                slicer.uiSlider.onValueChanged.AddListener(slicerUI.OnSliderMove);
                // Routes the slicer to the container's per-plane fields; the final else takes
                // "zy", the only other value the loop gives.
                if (plane == "xy")
                {
                    mr.xySlider = slicer.pinchSlider;
                    mr.xySlicerManager = slicer;
                }
                else if (plane == "xz")
                {
                    mr.xzSlider = slicer.pinchSlider;
                    mr.xzSlicerManager = slicer;
                }
                else
                {
                    mr.zySlider = slicer.pinchSlider;
                    mr.zySlicerManager = slicer;
                }
            }
            Clickable(mr.CrossSection.transform, "AllSlicersOffButton", mr.ToggleAllSlicersOff);
            mr.controlPlane = Child(ui, "ControlPlane");
            mr.leftCrossSectionPlane = Root("CrossSectionPlane");
            // The cross-section toggle is wired by ToggleTarget like the GPT board's, aimed at the
            // left plane, then flagged with isCrossSection.
            ToggleButton clipping = Clickable(mr.CrossSection.transform, "CrossSectionToggleButton").gameObject.AddComponent<ToggleButton>();
            ToggleTarget(clipping, mr.leftCrossSectionPlane);
            clipping.isCrossSection = true;
            mr.leftCrossSectionPlane.AddComponent<CrossSectionPlane>();
            mr.rightCrossSectionPlane = Root("RightCrossSectionPlane");
            mr.leftCrossSectionPlaneSegmentation = Root("CrossSectionPlaneSegmentation");
            mr.leftCrossSectionPlaneSegmentation.AddComponent<CrossSectionPlane>();

            // The slicer plane picker: one plane centred, or all three in place.
            GameObject picker = Child(ui, "SlicerPlanePicker");
            mr.slicerPlanes = new List<Transform>();
            mr.slicerPlaneOriginalPoints = new List<Transform>();
            // slicerPlanes and slicerPlaneOriginalPoints are filled in the same order, so index 0
            // is Axial, 1 Coronal and 2 Sagittal in both.
            foreach (string plane in new[] { "Axial", "Coronal", "Sagittal" })
            {
                mr.slicerPlanes.Add(Child(picker.transform, plane + "Plane").transform);
                mr.slicerPlaneOriginalPoints.Add(Child(picker.transform, plane + "PlanePoint").transform);
            }
            mr.slicerPlaneCenterPoint = Child(picker.transform, "SlicerPlaneCenterPoint").transform;
            // Scales each axis by 0.3.
            mr.slicerPlaneScale = Vector3.one * 0.3f;
            mr.nextSlicerText = Child<TextMeshPro>(picker.transform, "NextSlicerText");
            mr.previousSlicerText = Child<TextMeshPro>(picker.transform, "PreviousSlicerText");
            Clickable(picker.transform, "NextSlicerButton", mr.ShowNextSlicer);
            Clickable(picker.transform, "PreviousSlicerButton", mr.ShowPreviousSlicer);
            // Index 3 is one past the last plane index; with it ShowSlicerPlane shows all three
            // planes.
            Clickable(picker.transform, "AllSlicerPlanesButton", () => mr.ShowSlicerPlane(3));

            // The 2-D view: the xz slice on a screen and the MRI slices by slider.
            mr.MrControl = Child(ui, "MrControl");
            // Switching between 2-D and 3-D goes through the SocketController rather than the
            // container.
            Clickable(mr.MrControl.transform, "Activate2DButton", socket.Activate2DMode);
            mr.viewing2DMode = Child(ui, "Viewing2DMode", false);
            Clickable(mr.viewing2DMode.transform, "Activate3DButton", socket.Activate3DMode);
            mr.xzPlane2DCopy = Child<MeshRenderer>(mr.viewing2DMode.transform, "XZPlane2DCopy", false).gameObject;
            // MrManager.instance is read when the button is clicked, not while the scene is built,
            // so a manager has to exist by then.
            mr.show2DScreenBtn = Clickable(mr.viewing2DMode.transform, "Show2DScreenButton", () => MrManager.instance.CreateSliceRenderer2D("xz")).gameObject;
            DisplayMRIImageMRTK slices = Child<MeshRenderer>(mr.viewing2DMode.transform, "MRISliceQuad").gameObject.AddComponent<DisplayMRIImageMRTK>();
            // Passing null skips the listener in PinchSliderChild; DisplayMRIImageMRTK is only
            // handed the slider.
            slices.slider = PinchSliderChild(mr.viewing2DMode.transform, "MRISliceSlider", 0f, null);
            SceneMenu();
            ActivateRoots();
        }

        // Each plane's slider and the visibility window's, from 0 to 1.
        static PinchSlider PinchSliderChild(Transform parent, string name, float value, UnityEngine.Events.UnityAction<SliderEventData> onUpdated)
        {
            PinchSlider slider = Child<PinchSlider>(parent, name);
            // SliderValue is assigned before onUpdated is added, so any update the assignment
            // raises never reaches the new handler.
            slider.SliderValue = value;
            // A null handler leaves the slider without a new listener, as with the MRI slice
            // slider.
            if (onUpdated != null)
                slider.OnValueUpdated.AddListener(onUpdated);
            return slider;
        }

        static SocketController SocketControllerRoot()
        {
            GameObject go = Root("SocketController");
            // The PhotonView is added before the SocketController on the same object.
            go.AddComponent<PhotonView>();
            SocketController socket = go.AddComponent<SocketController>();
            // Each call makes a new SocketController object with its own close-room button as a
            // child.
            Clickable(go.transform, "CloseLessonRoomButton", socket.closeRoom);
            return socket;
        }

        // The class scenes' socket.io client (the portal's mute and kick reach their player list)
        // and their switch to the X-ray viewer.
        static void MrClassParts(DisplayName switcher)
        {
            // The returned controller isn't kept; only the object it creates matters here.
            SocketControllerRoot();
            // The switcher's child button calls ChangeToXrayScene on click.
            Clickable(switcher.transform, "XraySceneButton", switcher.ChangeToXrayScene);
        }

        // The radiological imaging page: MRI slices by a UI slider and a NumPy volume.
        static void SliderExample()
        {
            Camera();
            DisplayMRIImage slices = Root("MRIImageQuad").AddComponent<DisplayMRIImage>();
            slices.gameObject.AddComponent<MeshRenderer>();
            slices.slider = Child<UnityEngine.UI.Slider>(slices.transform, "MRISlider");
            GameObject volume = Root("NPYVolume");
            volume.AddComponent<MeshRenderer>();
            Set(volume.AddComponent<NPYLoader>(), "material", new Material(Shader.Find("Unlit/Volume")));
            ActivateRoots();
        }

        static void Rontgen()
        {
            Camera();
            GameObject xray = Root("XRayViewer");
            GameObject image = Child(xray.transform, "XRayImage");
            image.AddComponent<MeshRenderer>();
            XRayPngManager manager = xray.AddComponent<XRayPngManager>();
            // The image object and the brightness and contrast sliders are handed to
            // XRayPngManager by field name through Set.
            Set(manager, "materialObject", image);
            Set(manager, "brightnessSlider", Child<PinchSlider>(xray.transform, "BrightnessSlider"));
            Set(manager, "contrastSlider", Child<PinchSlider>(xray.transform, "ContrastSlider"));
            ActivateRoots();
        }

        static void MrPrefabs()
        {
            // Each factory body runs only when its prefab is built, so the "VolumeRotateButtons"
            // factory registered later in this method is in place by the time an MrManager loads
            // it.
            Engine.Prefabs["MrManager"] = () =>
            {
                var go = new GameObject("MrManager");
                PhotonView view = go.AddComponent<PhotonView>();
                MrManager manager = go.AddComponent<MrManager>();
                // The PhotonView made above is handed to the manager by field name.
                Set(manager, "photonView", view);
                go.AddComponent<ObjectManipulator>();
                manager.volumeRotateButtonsParent = Resources.Load<GameObject>("VolumeRotateButtons");
                manager.rotateButtonOffset = new Vector3(0f, 0.3f, 0.4f);
                manager.niftiPrefabsWebGL = new List<GameObject>();
                return go;
            };
            Engine.Prefabs["SegmentButton"] = () =>
            {
                GameObject button = Clickable(null, "SegmentButton").gameObject;
                SegmentButtonChangeGraphics graphics = button.AddComponent<SegmentButtonChangeGraphics>();
                graphics.holographic = Child<MeshRenderer>(button.transform, "BackPlate");
                graphics.spriteRenderer = Child<SpriteRenderer>(button.transform, "Icon");
                graphics.materials = new List<Material>();
                // Three materials, Segment1 to Segment3, and three sprites on blank 1×1 textures,
                // paired by index 0 to 2.
                graphics.sprites = new Sprite[3];
                for (int i = 0; i < 3; i++)
                {
                    graphics.materials.Add(new Material((Shader)null) { name = "Segment" + (i + 1) });
                    graphics.sprites[i] = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);
                }
                Child<TextMeshPro>(Child(button.transform, "IconAndText").transform, "TextMeshPro");
                return button;
            };
            Engine.Prefabs["VolumeRotateButtons"] = () =>
            {
                var buttons = new GameObject("VolumeRotateButtons");
                // Each tuple names a button, its axis and step: left and right turn ±15° about Y,
                // up and down ±15° about X, so each pair undoes the other.
                foreach (var (name, axis, degrees) in new[] { ("RotateLeftButton", RotationAxis.Y, 15f), ("RotateRightButton", RotationAxis.Y, -15f),
                    ("RotateUpButton", RotationAxis.X, 15f), ("RotateDownButton", RotationAxis.X, -15f) })
                {
                    Interactable press = Clickable(buttons.transform, name);
                    VolumeRotateButton rotate = press.gameObject.AddComponent<VolumeRotateButton>();
                    rotate.axis = axis;
                    rotate.rotateValue = degrees;
                    // The click calls OnRotate on the VolumeRotateButton that holds this tuple's
                    // axis and angle.
                    press.OnClick.AddListener(rotate.OnRotate);
                }
                return buttons;
            };
        }
    }
}
