/*
 * Wires the mixed-reality side of the start's scenes. Build turns the STANDIN_BUILD setting into
 * the platform flags on GlobalVariables and into Application.platform. XrPrefabs registers three
 * prefab builders under the names that HubXr and ClassXr later pass to Resources.Load. The
 * remaining methods create named root and child objects, add components to them, fill in their
 * fields and connect their events, so that each behaviour reaches the objects and the other
 * components it works with. LoginXr, LessonKeyboard, HubXr and ClassXr each cover one scene and
 * call the smaller builders, Keyboard, QuestHandMenu, WebGL and Gestures.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MixedReality.Toolkit.Dwell;
using Microsoft.MixedReality.Toolkit.Experimental.UI;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControl;
using Microsoft.MixedReality.Toolkit.Utilities;
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using Photon.Pun;
using TMPro;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.XR.ARFoundation;
using UnityStandIn;

namespace Start
{
    // Area P: the build the start plays, the hand gestures, the Quest rig and hand menu, the
    // keyboards, the desktop and phone controls, pointer feedback and the small behaviours of the
    // hub and the class scenes.
    public static partial class Scenes
    {
        // The platform flags of the build, from the setting STANDIN_BUILD: quest, android, webgl
        // or hololens; else a Windows desktop build.
        static void Build(GlobalVariables globals)
        {
            // An unset variable becomes "" through ??, so all four flags stay false and the
            // platform is WindowsPlayer. Lower-casing lets "Quest" match too: STANDIN_BUILD=Quest
            // sets isMetaQuest true, the other flags false, and the platform Android.
            string build = (Environment.GetEnvironmentVariable("STANDIN_BUILD") ?? "").ToLowerInvariant();
            globals.isMetaQuest = build == "quest";
            globals.isAndroid = build == "android";
            globals.isWebGL = build == "webgl";
            globals.isHololens = build == "hololens";
            // Quest and Android both map to RuntimePlatform.Android, so only the flags tell those
            // two builds apart.
            Application.platform = build == "quest" || build == "android" ? RuntimePlatform.Android
                : build == "webgl" ? RuntimePlatform.WebGLPlayer : build == "hololens" ? RuntimePlatform.WSAPlayerX64 : RuntimePlatform.WindowsPlayer;
        }

        // The recorded hand poses: pinch, thumb, index, middle, ring and pinky curls, and the
        // avatar's hand blend value.
        static List<GestureData> Gestures()
        {
            // A new list is built on each call, so every caller gets its own GestureData objects.
            var gestures = new List<GestureData>();
            // Each array holds seven values in the order the initializer reads them. Victory, for
            // example, gives pinch 0, thumb 1, index 0, middle 0, ring 1, pinky 1 and blend 0.75,
            // so index and middle are straight and the rest are curled.
            foreach (var (name, values) in new[]
            {
                ("Open", new[] { 0f, 0f, 0f, 0f, 0f, 0f, 0f }), ("Pinch", new[] { 1f, 0.5f, 0.5f, 0f, 0f, 0f, 0.5f }),
                ("Victory", new[] { 0f, 1f, 0f, 0f, 1f, 1f, 0.75f }), ("ThumbsUp", new[] { 0f, 0f, 1f, 1f, 1f, 1f, 0.25f }),
                ("Fist", new[] { 0f, 1f, 1f, 1f, 1f, 1f, 1f }), ("Projection", new[] { 0f, 1f, 0f, 1f, 1f, 1f, 0f })
            })
                gestures.Add(new GestureData { name = name, indexPinch = values[0], thumbFingerCurl = values[1], indexFingerCurl = values[2],
                    middleFingerCurl = values[3], ringFingerCurl = values[4], pinkyFingerCurl = values[5], blendTreeValue = values[6] });
            return gestures;
        }

        static void XrPrefabs()
        {
            // Each entry is a factory, so every call builds a fresh object tree rather than
            // sharing one instance.
            Engine.Prefabs["LoadingSpinner"] = () =>
            {
                var spinner = new GameObject("LoadingSpinner");
                RotateAndDestroy rotate = Child<RotateAndDestroy>(spinner.transform, "Spinner");
                // The rotator gets the root spinner as its parentObject, not the Spinner child it
                // sits on.
                rotate.parentObject = spinner;
                rotate.gameObject.AddComponent<MeshRenderer>();
                return spinner;
            };
            Engine.Prefabs["TeleportIndicator"] = () =>
            {
                var indicator = new GameObject("TeleportIndicator");
                Child<MeshRenderer>(indicator.transform, "Arrow").gameObject.AddComponent<ArrowBobbingAnimation>();
                return indicator;
            };
            Engine.Prefabs["ARFloorPlane"] = () =>
            {
                var plane = new GameObject("ARFloorPlane");
                plane.AddComponent<ARPlane>();
                // The collider is a flat slab 10 by 10 units and 0.01 thick, so the plane can be
                // hit across a wide floor area.
                plane.AddComponent<BoxCollider>().size = new Vector3(10f, 0.01f, 10f);
                return plane;
            };
        }

        // The non-native keyboard: its own field, Enter and Close.
        static NonNativeKeyboard Keyboard(Transform parent)
        {
            // A null parent makes the keyboard a root object; otherwise it becomes a child of the
            // given parent.
            GameObject go = parent == null ? Root("NonNativeKeyboard") : Child(parent, "NonNativeKeyboard", false);
            NonNativeKeyboard keyboard = go.AddComponent<NonNativeKeyboard>();
            keyboard.InputField = Field(go.transform, "KeyboardInput");
            Clickable(go.transform, "KeyboardEnterButton", keyboard.Enter);
            Clickable(go.transform, "KeyboardCloseButton", keyboard.Close);
            return keyboard;
        }

        // The login screen's keyboards: a click on the username or password field opens the
        // non-native keyboard, and the on-screen keys type into the field; the old form's fields
        // open it on pointer down. The desktop's remoting panel for a HoloLens.
        static void LoginXr(LoginRegisterNormalManager login, LoginSceneManager oldLogin)
        {
            // This keyboard is used only by the old form's two fields further down; the new form's
            // fields go through the on-screen pad instead.
            NonNativeKeyboard keyboard = Keyboard(null);
            GameObject pad = Root("VirtualKeyboard");
            KeyboardInputFieldHandler fields = pad.AddComponent<KeyboardInputFieldHandler>();
            // One button is made for each VirtualKey value except None, named "Key" plus the enum
            // name. Each button's handler keeps its key in vKey, so HandleVirtualKeyPress knows
            // which key was pressed.
            foreach (KeyboardEnumHandler.VirtualKey key in Enum.GetValues(typeof(KeyboardEnumHandler.VirtualKey)))
            {
                if (key == KeyboardEnumHandler.VirtualKey.None)
                    continue;
                Interactable button = Clickable(pad.transform, "Key" + key);
                KeyboardEnumHandler handler = button.gameObject.AddComponent<KeyboardEnumHandler>();
                handler.vKey = key;
                button.OnClick.AddListener(handler.HandleVirtualKeyPress);
            }
            // The foreach variable is fresh on each pass, so each listener captures its own field.
            // Inside the listener the field is recorded as the last input field before
            // OnClickInputField runs.
            foreach (TMP_InputField field in new[] { login.usernameInput, login.passwordInput })
                field.gameObject.AddComponent<Interactable>().OnClick.AddListener(() =>
                {
                    fields.UpdateLastInputField(field);
                    field.Select();
                    fields.OnClickInputField();
                });
            // The KeyboardTest member is named by a string here, so renaming that member is not
            // checked at compile time.
            foreach (TMP_InputField field in new[] { oldLogin.Input, oldLogin.KeyboardInput })
                Set(field.gameObject.AddComponent<KeyboardTest>(), "keyboard", keyboard);

            HolographicRemoteManager remoting = Root("HolographicRemoting").AddComponent<HolographicRemoteManager>();
            // The remoting address is the loopback address, which points at the local machine.
            Set(remoting, "IP", "127.0.0.1");
        }

        // The lesson list's password field opens the hub's keyboard.
        static void LessonKeyboard(TMP_InputField password)
        {
            KeyboardOpen open = password.gameObject.AddComponent<KeyboardOpen>();
            open.tmpInputFieldNormal = password;
            password.gameObject.AddComponent<Interactable>().OnClick.AddListener(() =>
            {
                password.Select();
                open.OnClickInputField();
            });
        }

        // A hand menu shown by the palm; on the Quest it follows the head and X shows or hides it.
        static HandConstraintPalmUp QuestHandMenu(GameObject menu)
        {
            // Follow is added but starts disabled, which leaves the palm constraint to place the
            // menu. The palm constraint is returned so the caller can hook its activate and
            // deactivate events.
            MetaQuestHandMenuHandler quest = menu.AddComponent<MetaQuestHandMenuHandler>();
            quest.handMenuObject = menu;
            quest.solverHandler = menu.AddComponent<SolverHandler>();
            quest.handConstraintPalmUp = menu.AddComponent<HandConstraintPalmUp>();
            quest.follow = menu.AddComponent<Follow>();
            quest.follow.enabled = false;
            return quest.handConstraintPalmUp;
        }

        // The hub: the hand menu's Quest and thumbs-up parts, the rig kept across scenes (Quest
        // controls, controller buttons and models, pointer feedback, loading markers, the desktop
        // controller), the device label and the dwell sample.
        // The WebGL build's keyboard and mouse controls, with the point a held object follows.
        static WebGLController WebGL()
        {
            GameObject web = Root("WebGLController");
            WebGLController controller = web.AddComponent<WebGLController>();
            // A held object follows the transform of this ObjectFollow child.
            controller.objectFollowTransform = Child(web.transform, "ObjectFollow").transform;
            return controller;
        }

        static void HubXr(GameObject menu, GridObjectCollection modeButtons)
        {
            HandConstraintPalmUp palm = QuestHandMenu(menu);
            ThumbsUpDetector thumbs = menu.AddComponent<ThumbsUpDetector>();
            thumbs.objectToActivate = Child(menu.transform, "ThumbsUpQuitPanel", false);
            Clickable(thumbs.objectToActivate.transform, "ThumbsUpQuitButton", thumbs.Quit);
            // The thumbs-up state follows the palm constraint: activation passes true and
            // deactivation passes false.
            palm.OnHandActivate.AddListener(() => thumbs.OnLeftHandThumbsUp(true));
            palm.OnHandDeactivate.AddListener(() => thumbs.OnLeftHandThumbsUp(false));

            GameObject rig = Root("QuestRig");
            rig.AddComponent<MetaQuestControls>();
            XRControllerInputDebugger debug = rig.AddComponent<XRControllerInputDebugger>();
            // The four controller face buttons, each paired with the debugger method that logs it.
            var buttons = new (string path, UnityAction log)[]
            {
                ("{RightHand}/primaryButton", debug.DebugRightHandA), ("{RightHand}/secondaryButton", debug.DebugRightHandB),
                ("{LeftHand}/primaryButton", debug.DebugLeftHandX), ("{LeftHand}/secondaryButton", debug.DebugLeftHandY)
            };
            // ToArray runs the lazy Select once, so the field receives one fixed set of configs.
            // Each config has its own UnityEvent with one listener.
            Set(rig.AddComponent<QuestInputManager>(), "inputConfigs", buttons.Select(b =>
            {
                // The path serves as both action name and binding suffix. For example,
                // "{RightHand}/primaryButton" binds as "<XRController>{RightHand}/primaryButton".
                var config = new QuestInputManager.InputConfig { inputAction = InputActionReference.Create(new InputAction(b.path, "<XRController>" + b.path)), onInputTriggered = new UnityEvent() };
                config.onInputTriggered.AddListener(b.log);
                return config;
            }).ToArray());
            foreach (string hand in new[] { "Left", "Right" })
            {
                AnimateOnInput animate = Child<AnimateOnInput>(rig.transform, hand + "Controller");
                animate.animator = animate.gameObject.AddComponent<Animator>();
                // In the interpolated binding, the tripled braces produce literal braces around
                // the hand name. For "Left" and "Trigger" this gives
                // "<XRController>{LeftHand}/trigger", and the control name is lower-cased only in
                // the binding.
                animate.animationInputs = new[] { "Trigger", "Grip" }.Select(control => new AnimationInput
                {
                    animationPropertyName = control,
                    action = new InputActionProperty(new InputAction(control, $"<XRController>{{{hand}Hand}}/{control.ToLowerInvariant()}"))
                }).ToList();
            }

            Root("PointerDebugger").AddComponent<PointerDebugger>().debugRaycast = true;
            Root("LoadingButtonSpawner").AddComponent<LoadingButtonSpawner>().loadingPrefab = Resources.Load<GameObject>("LoadingSpinner");
            // Passing true to GetComponentsInChildren includes inactive objects, and the parent
            // check keeps only direct children of the grid, so nested Interactables are left
            // alone.
            foreach (Interactable button in modeButtons.GetComponentsInChildren<Interactable>(true).Where(b => b.transform.parent == modeButtons.transform))
            {
                button.gameObject.tag = "Interactable";
                button.gameObject.AddComponent<LoadingButtonTag>();
                button.gameObject.AddComponent<QuadTransformActivate>().targetTransform = Child(button.transform, "HoverQuad", false).transform;
                Child<MeshRenderer>(button.transform, "FrontPlate");
            }

            WebGLController controller = WebGL();
            // ~0 sets every bit, which covers all interaction layers. A multiplier of 1 and an
            // adjust value of 0 leave slider input unscaled and unshifted.
            controller.interactionLayers = ~0;
            controller.sliderMult = 1f;
            controller.sliderAdjustValue = 0f;
            // FreezeRig receives the same controller instance that was just configured.
            Root("FreezeRig").AddComponent<FreezeRig>().webglcontroller = controller;

            GameObject label = Root("DeviceLabel");
            label.AddComponent<DeviceDetect>().deviceTypeText = Child<Text>(label.transform, "DeviceTypeText");

            GameObject dwell = Root("InstantDwellButton");
            DwellHandler dweller = dwell.AddComponent<DwellHandler>();
            InstantDwellSample sample = dwell.AddComponent<InstantDwellSample>();
            Set(sample, "dwellVisualImage", Child<Image>(dwell.transform, "DwellProgress"));
            Transform items = Child(dwell.transform, "DwellList").transform;
            // This creates three list entries, DwellItem1 to DwellItem3, each starting with the
            // text "0".
            for (int i = 1; i <= 3; i++)
                Child<TextMeshProUGUI>(items, "DwellItem" + i).text = "0";
            Set(sample, "listItems", items);
            // The handler's start, complete and cancel events are routed to the sample's matching
            // methods.
            dweller.DwellStarted.AddListener(sample.DwellStarted);
            dweller.DwellCompleted.AddListener(sample.DwellCompleted);
            dweller.DwellCanceled.AddListener(sample.DwellCanceled);
        }

        // The class scenes: wrist followers and the pinch point, the victory-sign teleport, the AR
        // floor, the phone's menu, a camera kept in the room, and the small behaviours.
        static void ClassXr(GameObject model)
        {
            Root("RightHandFollower").AddComponent<FollowHand>();
            Root("LeftHandFollower").AddComponent<FollowHandLeft>();
            PinchFollowFixedRotation pinch = Root("PinchPoint").AddComponent<PinchFollowFixedRotation>();
            pinch.modelToToggle = Child(pinch.transform, "TransparentModel", false);
            Clickable(pinch.transform, "TransparentModelButton", pinch.ToggleModel);
            GestureTeleport teleport = Root("GestureTeleport").AddComponent<GestureTeleport>();
            // The teleport receives its own gesture list from Gestures.
            teleport.gestures = Gestures();
            teleport.teleportDistanceMult = 1f;
            teleport.teleportIndicatorPrefab = Resources.Load<GameObject>("TeleportIndicator");

            ARSession session = Root("ARSession").AddComponent<ARSession>();
            GameObject origin = Root("XROrigin");
            XROrigin xrOrigin = origin.AddComponent<XROrigin>();
            // Camera.main must exist before this runs, or reading its gameObject throws. That
            // camera becomes the origin's camera and also gets the bounds limiter.
            xrOrigin.Camera = UnityEngine.Camera.main.gameObject;
            xrOrigin.Camera.AddComponent<CameraBoundsLimiter>();
            ARPlaneManager planes = origin.AddComponent<ARPlaneManager>();
            // "ARFloorPlane" is one of the names XrPrefabs registers.
            planes.planePrefab = Resources.Load<GameObject>("ARFloorPlane");
            // The floor selector shares the same plane manager and session as the rest of this
            // setup, and moves content under ARContent.
            XRFloorSelector floor = origin.AddComponent<XRFloorSelector>();
            floor.contentRoot = Root("ARContent").transform;
            floor.arPlaneManager = planes;
            floor.arSession = session;

            AndroidUIManager android = Root("AndroidMenu").AddComponent<AndroidUIManager>();
            // The reset component uses the same session and origin that the floor selector uses.
            ResetUserPosition reset = android.gameObject.AddComponent<ResetUserPosition>();
            reset.arSession = session;
            reset.xrOrigin = xrOrigin;
            AudioSource click = android.gameObject.AddComponent<AudioSource>();
            // 4410 samples, mono, at 44100 Hz make a 0.1-second clip.
            click.clip = AudioClip.Create("ButtonClick", 4410, 1, 44100, false);
            Transform menu = android.transform;
            // Each menu button also gets an AudioSource of its own, but its ButtonSFX plays
            // through the menu's shared click source.
            Func<Transform, string, UnityAction, Button> sfx = (parent, name, action) =>
            {
                Button button = Button(parent, name, action);
                button.gameObject.AddComponent<AudioSource>();
                button.gameObject.AddComponent<ButtonSFX>().audioSource = click;
                return button;
            };
            // Nine panels are created, AndroidPanel0 to AndroidPanel8. Panel 0 holds the buttons
            // that open panels 1 to 8.
            android.menuPanels = Enumerable.Range(0, 9).Select(i => Child(menu, "AndroidPanel" + i)).ToList();
            for (int i = 1; i < 9; i++)
            {
                // A for loop captures a single shared variable, so this per-pass copy is needed.
                // Without it, every button would call ToggleMenu with the value i has once the
                // loop ends, which is 9.
                int panel = i;
                sfx(android.menuPanels[0].transform, $"AndroidPanel{i}Button", () => android.ToggleMenu(panel));
            }
            sfx(menu, "AndroidMenuButton", android.ToggleLastMenu);
            // The back button's GameObject is stored, not its Button component.
            android.goBackButton = sfx(menu, "AndroidBackButton", android.GoBack).gameObject;
            android.logoutPanel = Child(menu, "AndroidLogoutPanel");
            sfx(menu, "AndroidLogoutButton", () => android.ToggleLogoutMenu(true));
            sfx(android.logoutPanel.transform, "AndroidLogoutCancelButton", () => android.ToggleLogoutMenu(false));
            android.loadLevelPanel = Child(menu, "AndroidLevelPanel");
            sfx(menu, "AndroidLevelButton", android.ToggleLevelLoadMenu);
            sfx(menu, "AndroidResetPositionButton", android.CallResetUserPosition);
            Root("CameraManager").AddComponent<CameraManager>();

            // The room's signs and tools.
            GameObject signs = Root("ClassSigns");
            Child<LookAtController>(signs.transform, "FacingSign").lookMode = LookMode.FaceCamera;
            Child<ObjectLookAtCamera>(signs.transform, "CameraSign");
            DistanceScaler far = Child<DistanceScaler>(signs.transform, "DistanceSign");
            far.minDistance = 2f;
            // The scaler works between 2 and 6 units. The sign sits 4 units forward and 2 up,
            // inside that range.
            far.maxDistance = 6f;
            far.transform.position = new Vector3(0f, 2f, 4f);
            ProximityObjectActivator near = Child<ProximityObjectActivator>(signs.transform, "ProximitySign");
            near.objectToHide = Child(near.transform, "ProximityHint");
            // The hint and the beacon below are both placed at (-3, 1, 0).
            near.objectToHide.transform.position = new Vector3(-3f, 1f, 0f);
            ProximityObjectActivator beacon = Child<ProximityObjectActivator>(signs.transform, "ProximityBeacon");
            // The beacon hides itself rather than a separate object.
            beacon.objectToHide = beacon.gameObject;
            beacon.gameObject.AddComponent<MeshRenderer>();
            beacon.transform.position = new Vector3(-3f, 1f, 0f);
            Child<ObjectRotator>(signs.transform, "SpinningLogo");
            Child<HeartbeatScaler>(signs.transform, "HeartbeatIcon");
            Child<GroundDistanceController>(signs.transform, "FloatingSign").transform.position = new Vector3(2f, 1f, 2f);
            GameObject modelLabel = Child(signs.transform, "SharedModelLabel");
            // The label follows the model's transform, and its tracker watches for an object named
            // "SharedModel".
            modelLabel.AddComponent<ObjectTransformFollow>().transformToFollow = model.transform;
            modelLabel.AddComponent<ObjectDestroyTracker>().targetObjectName = "SharedModel";
            // The name text sits three levels down, at Frame, Panel, NameText, and gets a
            // TextMeshPro together with the component that sets it.
            Child(Child(Child(modelLabel.transform, "Frame").transform, "Panel").transform, "NameText").AddComponent<TextMeshPro>().gameObject.AddComponent<SetParentNameText>();
            GameObject logPanel = Child(signs.transform, "LogPanel");
            // The solver starts disabled. The follow button calls ObjectActiveSwitch, and the same
            // button's object is stored as pauseButton.
            logPanel.AddComponent<SolverHandler>().enabled = false;
            LogManagerController log = logPanel.AddComponent<LogManagerController>();
            log.pauseButton = Clickable(logPanel.transform, "LogFollowButton", log.ObjectActiveSwitch).gameObject;

            GameObject band = Root("ElasticBand");
            band.AddComponent<PhotonView>();
            band.AddComponent<LineRenderer>();
            Transform anchors = Child(band.transform, "Anchors").transform;
            // This places three anchors at local x 0, 0.5 and 1, all at y 1 and z 1.
            for (int i = 0; i < 3; i++)
                Child(anchors, "Anchor" + (i + 1)).transform.localPosition = new Vector3(i * 0.5f, 1f, 1f);
            // The controller is added after the PhotonView, the LineRenderer and the anchors
            // already exist.
            band.AddComponent<ElasticSystemController>();

            GameObject checklist = Root("Checklist");
            // The checklist items are labelled "Step 1" to "Step 3".
            for (int i = 1; i <= 3; i++)
            {
                Toggle item = Child<Toggle>(checklist.transform, "ChecklistItem" + i);
                Child<TextMeshProUGUI>(item.transform, "Text").text = "Step " + i;
                item.gameObject.AddComponent<ChecklistItem>();
            }

            // A cube the pinch slider resizes, coloured and made solid or not by its buttons; on the
            // desktop the mouse clicks them, sets the slider and drags the cube.
            GameObject resizer = Root("CubeResizer");
            resizer.transform.position = new Vector3(-1.5f, 1f, 1.5f);
            CubeResizer cubes = resizer.AddComponent<CubeResizer>();
            resizer.AddComponent<MeshRenderer>();
            // The three materials have a null shader and differ only by name.
            cubes.white = new Material((Shader)null) { name = "White" };
            cubes.red = new Material((Shader)null) { name = "Red" };
            cubes.green = new Material((Shader)null) { name = "Green" };
            cubes.cube = Child(resizer.transform, "Cube");
            cubes.cube.transform.localScale = new Vector3(0.1f, 0.05f, 0.05f);
            cubes.cube.AddComponent<MeshRenderer>();
            cubes.cube.AddComponent<ObjectManipulator>();
            // This collider is kept so the collider toggle below can switch it.
            BoxCollider solid = cubes.cube.AddComponent<BoxCollider>();
            cubes.cube.AddComponent<BoundsControl>();
            cubes.cube.AddComponent<SetBoundsControlSettings>();
            cubes.slider = Child<PinchSlider>(resizer.transform, "CubeSizeSlider");
            cubes.slider.transform.localPosition = new Vector3(0f, -0.3f, 0f);
            cubes.slider.gameObject.tag = "PinchSlider";
            // The slider's collider is 1 unit long and 0.05 thick, along its length.
            cubes.slider.gameObject.AddComponent<BoxCollider>().size = new Vector3(1f, 0.05f, 0.05f);
            cubes.slider.gameObject.AddComponent<WebGLPinchSliderHolder>().pinchSlider = cubes.slider;
            // Every value update calls ResizeCube, and the event data is ignored.
            cubes.slider.OnValueUpdated.AddListener(_ => cubes.ResizeCube());
            string[] colours = { "white", "red", "green" };
            // colour is declared inside the loop body, so each lambda gets its own copy. "white"
            // makes "CubeWhiteButton", and i * 0.3 - 0.3 places the three buttons at x -0.3, 0 and
            // 0.3.
            for (int i = 0; i < colours.Length; i++)
            {
                string colour = colours[i];
                Interactable button = Clickable(resizer.transform, "Cube" + char.ToUpper(colour[0]) + colour.Substring(1) + "Button", () => cubes.ChangeColor(colour), "WebGLIgnoreMove");
                button.transform.localPosition = new Vector3(i * 0.3f - 0.3f, 0.3f, 0f);
                button.gameObject.AddComponent<BoxCollider>().size = new Vector3(0.1f, 0.1f, 0.02f);
            }
            ToggleCollider toggle = Child<ToggleCollider>(resizer.transform, "CubeColliderButton");
            toggle.collider = solid;
            // Green marks the toggled state and red the untoggled one, both taken from the
            // resizer's materials.
            toggle.toggledMaterial = cubes.green;
            toggle.untoggledMaterial = cubes.red;
            toggle.buttonRenderer = toggle.gameObject.AddComponent<MeshRenderer>();
            toggle.gameObject.AddComponent<Interactable>().OnClick.AddListener(toggle.OnToggle);
        }
    }
}
