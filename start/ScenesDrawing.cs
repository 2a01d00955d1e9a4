/*
 * Builds class 1's drawing setup as scene objects wired together in code: a chalkboard on layer 8
 * with a collider, a trigger marker whose tip probes that layer, a hand-tracked brush controller,
 * and the tool, palette, colour-picker and size-slider objects whose buttons call into the
 * controller, eraser and palette. ClassDrawing creates each object, adds its components, and links
 * them by assigning fields and adding click and slider listeners, so later components get
 * references to objects made earlier; it returns the board. DrawingPrefabs registers a factory in
 * Engine.Prefabs under "Brush", the same name ClassDrawing loads for the controller's brushPrefab.
 */
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using Photon.Pun;
using UnityEngine;
using UnityStandIn;

namespace Start
{
    public static partial class Scenes
    {
        /// <summary>
        /// Unity layer index of the board; the masks below use 1 &lt;&lt; 8 = 256, a bitmask whose
        /// only set bit is layer 8, so raycasts with it hit objects on this layer alone.
        /// </summary>
        const int ChalkboardLayer = 8;

        // Class 1's chalkboard: the board, the marker that draws on it (a touch on Android), the
        // brush controller whose strokes every client gets, the palette, the colour picker, the
        // size slider and the eraser.
        static GameObject ClassDrawing()
        {
            GameObject board = Root("Chalkboard");
            board.tag = "Chalkboard";
            board.layer = ChalkboardLayer;
            board.transform.position = new Vector3(0f, 0f, 2f);
            // A thin box 2 m wide, 1.2 m high and 2 cm deep, centred 2 m in front of the origin;
            // it is what the layer-8 raycasts strike.
            board.AddComponent<BoxCollider>().size = new Vector3(2f, 1.2f, 0.02f);
            board.AddComponent<ChalkboardTrailFollow>();
            board.AddComponent<BrushMarkerTouch>().chalkboardLayer = 1 << ChalkboardLayer;

            GameObject marker = Root("Marker");
            marker.transform.position = new Vector3(0.5f, -0.4f, 0.6f);
            // The marker's body is a trigger, so it reports contact without pushing; Unity raises
            // trigger events only when one of the pair has a Rigidbody, and making it kinematic
            // keeps physics from moving the marker.
            BoxCollider body = marker.AddComponent<BoxCollider>();
            body.isTrigger = true;
            body.center = new Vector3(0f, 0f, 0.05f);
            body.size = new Vector3(0.02f, 0.02f, 0.12f);
            marker.AddComponent<Rigidbody>().isKinematic = true;
            BrushMarkerTrigger trigger = marker.AddComponent<BrushMarkerTrigger>();
            trigger.tip = Child(marker.transform, "Tip").transform;
            // The box spans z from -0.01 to 0.11 (centre 0.05, depth 0.12), so the tip at z 0.1
            // sits just inside its front end and casts 0.1 m further toward the board.
            trigger.tip.localPosition = new Vector3(0f, 0f, 0.1f);
            trigger.tipRaycastDistance = 0.1f;
            trigger.chalkboardLayer = 1 << ChalkboardLayer;

            GameObject controller = Root("BrushController");
            controller.tag = "BrushController";
            PaintBrushController brush = controller.AddComponent<PaintBrushController>();
            brush.view = controller.AddComponent<PhotonView>();
            // The controller tracks the right hand's joint through MRTK's SolverHandler, with an
            // Orbital solver added to place it relative to that target.
            brush.solverHandler = controller.AddComponent<SolverHandler>();
            brush.solverHandler.TrackedTargetType = TrackedObjectType.HandJoint;
            brush.solverHandler.TrackedHandedness = Handedness.Right;
            controller.AddComponent<Orbital>();
            brush.brushPrefab = Resources.Load<GameObject>("Brush");
            brush.pencilMaterial = new Material((Shader)null);
            brush.handMenu = Child(controller.transform, "BrushHandMenu");
            brush.chalkboard = board.transform;

            GameObject tools = Root("DrawingTools");
            // Each listener binds a method on an instance created above; the eraser is made before
            // its own button and sits at z 1.5, half a metre in front of the board.
            Clickable(tools.transform, "ChalkboardModeButton", brush.ChangeChalkboardMode);
            Clickable(tools.transform, "PaintModeButton", brush.ChangePaintMode);
            Clickable(tools.transform, "DeleteAllBrushesButton", brush.DeleteAllBrushes);
            EraserController eraser = Root("Eraser").AddComponent<EraserController>();
            eraser.transform.position = new Vector3(0f, 0f, 1.5f);
            Clickable(tools.transform, "EraseAllButton", eraser.EraseAllTrails);

            ButtonColorChanger palette = Root("Palette").AddComponent<ButtonColorChanger>();
            palette.view = palette.gameObject.AddComponent<PhotonView>();
            palette.brushController = brush;
            palette.colors = new[] { Color.white, Color.red, Color.green, Color.blue, Color.yellow };
            string[] names = { "White", "Red", "Green", "Blue", "Yellow" };
            // colorButtons, colors and names are parallel arrays of five: entry i of each
            // describes the same button.
            palette.colorButtons = new PressableButton[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                // Copies the loop counter, since the lambdas would otherwise share one variable
                // and every button would pass 5, the value i ends at; the "PaletteRed" button
                // passes 1, matching Color.red's place in colors.
                int index = i;
                palette.colorButtons[i] = Child<PressableButtonHoloLens2>(palette.transform, "Palette" + names[i]);
                palette.colorButtons[i].ButtonPressed.AddListener(() => palette.ChangetheColor(index));
            }

            GameObject pickerObject = Root("ColorPicker");
            ColorPicker picker = pickerObject.AddComponent<ColorPicker>();
            picker.redSlider = Child<PinchSlider>(pickerObject.transform, "ColorPickerRed");
            picker.greenSlider = Child<PinchSlider>(pickerObject.transform, "ColorPickerGreen");
            picker.blueSlider = Child<PinchSlider>(pickerObject.transform, "ColorPickerBlue");
            ColorPreview preview = pickerObject.AddComponent<ColorPreview>();
            preview.colorPicker = picker;
            preview.view = pickerObject.AddComponent<PhotonView>();

            SphereResizer resizer = Root("BrushSize").AddComponent<SphereResizer>();
            resizer.slider = Child<PinchSlider>(resizer.transform, "BrushSizeSlider");
            // The slider's event data is ignored; ResizeSphere runs on every value update.
            resizer.slider.OnValueUpdated.AddListener(_ => resizer.ResizeSphere());
            return board;
        }

        // A stroke: its trail follows the brush controller until the stroke ends.
        static void DrawingPrefabs()
        {
            // The factory body runs each time a "Brush" is built, so every stroke gets its own
            // trail, 2 cm trigger box and follower.
            Engine.Prefabs["Brush"] = () =>
            {
                var brush = new GameObject("Brush");
                brush.tag = "BrushPrefab";
                brush.AddComponent<TrailRenderer>();
                BoxCollider box = brush.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(0.02f, 0.02f, 0.02f);
                brush.AddComponent<FollowBrushController>();
                return brush;
            };
        }
    }
}
