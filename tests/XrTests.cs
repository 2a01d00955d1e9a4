using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.UI.BoundsControlTypes;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using Start;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class XrTests : IDisposable
    {
        /// <summary>
        /// Every line Engine.Logged reports during one test, in order; tests search it with
        /// Contains, Any and Single.
        /// </summary>
        readonly List<string> logged = new List<string>();

        public XrTests()
        {
            // xUnit makes a new instance for each test, so each test gets a fresh list, subscribed
            // here and removed in Dispose.
            Engine.Logged += logged.Add;
        }

        // The hands, curls, controllers and settings are the device's, kept across boots.
        public void Dispose()
        {
            // Because Logged is static, unsubscribing keeps this test's list from collecting lines
            // logged by later tests.
            Engine.Logged -= logged.Add;
            foreach (string hand in new[] { "left", "right" })
            {
                // Each hand's curls are zeroed before it is switched off, and its controller is
                // switched off too, so the next test starts from an open, absent hand.
                Device.Hand(hand, "curl 0 0 0 0 0 0");
                Device.Hand(hand, "off");
                Device.Controller(hand, "off");
            }
            // The pinch test turns on paint mode through PaintModeButton. Clearing this static
            // field keeps later tests from starting with the brush active.
            PaintBrushController.paintMode = false;
            // Setting the variable to null removes it, so the next Player.Boot runs the default
            // build, not the one a test picked.
            Environment.SetEnvironmentVariable("STANDIN_BUILD", null);
        }

        static Transform Playspace
        {
            get { return MixedRealityPlayspace.Transform; }
        }

        static T Find<T>(string name) where T : Component
        {
            return Device.Find(name).GetComponent<T>();
        }

        /// <summary>
        /// Presses and releases at one screen point. The move, the down and the up each land before
        /// a frame advances, so press and release fall in separate frames. The empty button
        /// argument differs from the "right" button used for mouse look.
        /// </summary>
        static void Click(float x, float y)
        {
            Device.Mouse(x.ToString(), y.ToString());
            Device.Mouse("down", "");
            Player.Frames(1);
            Device.Mouse("up", "");
            Player.Frames(1);
        }

        [Fact]
        public void APinchDrawsWithTheBrushAndTheHandPoseReachesTheOthers()
        {
            Player.TeacherInClass();
            GameObject ada = PhotonStandIn.Instantiate("ada", "Player", new Vector3(0f, 0f, 2f), Quaternion.identity);
            Player.Press("PaintModeButton");
            // In the six-value curl string, this pose is the one after which the test expects a
            // Right Hand Value of 0.5 on the local animator, and a pinch that makes the brush
            // follow.
            Device.Hand("right", "curl 0.5 0.5 0 0 0 1");
            Device.Hand("right", "0.2 0 1");
            Player.Frames(6);

            Animator mine = AvatarManager.instance.playerInstance.GetComponent<Animator>();
            Assert.Equal(0.5f, mine.GetFloat("Right Hand Value"));
            // The local pose also has to reach the other players as an UpdateAnimations RPC
            // carrying the same 0.5.
            Assert.Contains(PhotonStandIn.Sent, s => s.StartsWith("UpdateAnimations(Right Hand Value, 0.5)"));
            FollowBrushController brush = Assert.Single(UnityEngine.Object.FindObjectsOfType<FollowBrushController>());
            Assert.True(brush.CanFollow);
            Device.Hand("right", "0.6 0.4 1");
            Player.Frames(3);
            TrailRenderer trail = brush.GetComponent<TrailRenderer>();
            // The trail holds two points after one move, and its second point is exactly the new
            // hand position (0.6, 0.4, 1).
            Assert.Equal(2, trail.positionCount);
            Assert.Equal(new Vector3(0.6f, 0.4f, 1f), trail.GetPosition(1));

            Device.Hand("right", "curl 0 0 0 0 0 0");
            Player.Frames(6);
            Assert.False(brush.CanFollow);
            Assert.Equal(0f, mine.GetFloat("Right Hand Value"));
            // Ada's view receives an RPC as if from her client, showing that incoming
            // UpdateAnimations sets the float on her avatar's animator.
            PhotonStandIn.Rpc("ada", ada.GetComponent<PhotonView>(), "UpdateAnimations", "Left Hand Value", 0.75f);
            Assert.Equal(0.75f, ada.GetComponent<Animator>().GetFloat("Left Hand Value"));
        }

        [Fact]
        public void TheVictorySignTeleportsOntoTheFoundFloorAndTheHandsAreFollowed()
        {
            Player.TeacherInClass();
            Device.Head("0 1.6 0");
            // Run strips Device's two-character prefix from the output. The "plane -1" command
            // must report one plane manager, lower ARContent to y = -1, and reset the AR session.
            Assert.Equal("plane at -1 found by 1 plane managers", Run("plane -1"));
            Assert.Equal(-1f, Device.Find("ARContent").transform.position.y);
            Assert.Contains("ARSession.Reset", logged);

            // This curl pattern is the victory sign that brings up the teleport indicator.
            Device.Hand("right", "curl 1 0 0 1 1 0");
            Device.Hand("right", "0.2 1.2 0.5");
            Player.Frames(2);
            Assert.Equal(new Vector3(0.2f, 1.2f, 0.5f), Device.Find("RightHandFollower").transform.position);
            // PinchPoint sits at a fixed offset from the hand follower: 1.24 - 1.2 = 0.04 up and
            // 0.515 - 0.5 = 0.015 forward.
            Assert.Equal(new Vector3(0.2f, 1.24f, 0.515f), Device.Find("PinchPoint").transform.position);
            GameObject indicator = Device.Find("TeleportIndicator(Clone)");
            Assert.NotNull(indicator);
            Player.Frames(30);
            // After 30 frames, FloatingSign is at y ≈ -0.5 to one decimal, 0.5 above the found
            // floor at -1.
            Assert.Equal(-0.5f, Device.Find("FloatingSign").transform.position.y, 1);

            // Opening the hand ends the sign; the indicator hides, and the playspace ends up at
            // its x and z, which lie beyond z = 1.
            Device.Hand("right", "curl 0 0 0 0 0 0");
            Player.Frames(30);
            Assert.False(indicator.activeSelf);
            Assert.Equal(indicator.transform.position.x, Playspace.position.x, 3);
            Assert.Equal(indicator.transform.position.z, Playspace.position.z, 3);
            Assert.True(Playspace.position.z > 1f);
        }

        [Fact]
        public void AThumbsUpOffersToQuitTheHub()
        {
            Player.Boot();
            Player.TeacherLogin();
            // Without isMetaQuest set, the hand menu gets no Meta Quest handler.
            Assert.Null(Device.Find("HandMenu").GetComponent<MetaQuestHandMenuHandler>());
            // This pose, with all six curl values 1, must not open the quit panel. The hand is
            // then switched off for a frame, so the next pose, which differs only in the first
            // value, starts as a fresh detection.
            Device.Hand("left", "curl 1 1 1 1 1 0");
            Device.Hand("left", "-0.2 1.2 0.4");
            Player.Frames(2);
            Assert.False(Player.Active("ThumbsUpQuitPanel"));
            Device.Hand("left", "off");
            Player.Frames(1);
            Device.Hand("left", "curl 0 1 1 1 1 0");
            Device.Hand("left", "-0.2 1.2 0.4");
            Player.Frames(2);
            Player.Press("ThumbsUpQuitButton");
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void OnTheQuestTheSticksTurnAndMoveThePlayspaceAndXTogglesTheHandMenu()
        {
            Player.Boot();
            // The flag is set after boot and before login, so the login path runs with the Quest
            // behaviour.
            GlobalVariables.instance.isMetaQuest = true;
            Player.TeacherLogin();
            Device.Head("0 1.6 0");
            // Five frames of full right stick turn the playspace to a 45° yaw.
            Device.Controller("right", "stick 1 0");
            Player.Frames(5);
            Assert.Equal(45f, Playspace.eulerAngles.y, 3);
            Device.Controller("right", "stick 0 0");
            // With the yaw at 45°, 30 frames of forward stick move the playspace a total of 1.5
            // split between x and z, so z ≈ 1.5 × cos 45° ≈ 1.06, checked to one decimal.
            Device.Controller("left", "stick 0 1");
            Player.Frames(30);
            Device.Controller("left", "stick 0 0");
            Assert.Equal(1.5f * Mathf.Cos(Mathf.PI / 4f), Playspace.position.z, 1);
            // The main camera's x must match the playspace's x after the move.
            Assert.Equal(Playspace.position.x, UnityEngine.Camera.main.transform.position.x, 3);

            // A bare "X" event leaves the menu closed. Holding X down ("X 1") over frames and then
            // releasing it ("X 0") opens the menu.
            Device.Controller("left", "X");
            Player.Frames(2);
            Assert.False(Player.Active("HandMenu"));
            Device.Controller("left", "X 1");
            Player.Frames(3);
            Device.Controller("left", "X 0");
            Player.Frames(1);
            Assert.True(Player.Active("HandMenu"));

            Device.Controller("right", "A");
            Device.Controller("left", "trigger 0.8");
            Player.Frames(1);
            // The right A button is checked only through its Turkish log line.
            Assert.Contains("Sağ el A butonu çalıştı", logged);
            Assert.Equal(0.8f, Find<Animator>("LeftController").GetFloat("Trigger"));
        }

        [Fact]
        public void TheKeyboardsTypeIntoTheChosenField()
        {
            Player.Boot();
            Player.Press("UsernameInput");
            Assert.True(Player.Active("NonNativeKeyboard"));
            // Typing a, d, x, backspace (removes x), a and @ leaves "ada@" in the focused field.
            foreach (string key in new[] { "KeyA", "KeyD", "KeyX", "KeyBackspace", "KeyA", "KeyAt" })
                Player.Press(key);
            TMP_InputField username = Find<TMP_InputField>("UsernameInput");
            Assert.Equal("ada@", username.text);
            // Typing into KeyboardInput replaces the whole field text, not just appending to
            // "ada@".
            Player.Type("KeyboardInput", "teacher@school.example");
            Assert.Equal("teacher@school.example", username.text);
            Player.Press("KeyboardEnterButton");
            Assert.False(Player.Active("NonNativeKeyboard"));

            Player.Press("OldUsernameInput");
            Player.Type("KeyboardInput", "ada");
            // Closing the keyboard, and not only pressing enter, keeps what was typed in
            // OldUsernameInput.
            Player.Press("KeyboardCloseButton");
            Assert.Equal("ada", Find<TMP_InputField>("OldUsernameInput").text);

            Player.TeacherLogin();
            // The keyboard is checked again on the room password field, which lives in a later
            // scene.
            Player.ThroughMainPage("StartButton", "HandMenuLayoutExamples");
            Assert.True(Player.Until(() => Player.Active("Anatomy 101")));
            Player.Press("Anatomy 101");
            Player.Press("RoomPasswordInput");
            Player.Type("KeyboardInput", "secret");
            Player.Press("KeyboardEnterButton");
            Assert.Equal("secret", Find<TMP_InputField>("RoomPasswordInput").text);
        }

        // The WebGL and Android builds log in through the login screen's Android fields.
        static void LoginOn(string build)
        {
            // STANDIN_BUILD must be set before Player.Boot; Dispose clears it.
            Environment.SetEnvironmentVariable("STANDIN_BUILD", build);
            Player.Boot();
            Player.Type("UsernameInputAndroid", "teacher@school.example");
            Player.Type("PasswordInputAndroid", "teacher123");
            Player.Press("LoginButton");
            Assert.True(Player.InScene("GameManager"));
        }

        [Fact]
        public void OnTheDesktopKeysWalkTheMouseLooksClicksSetsTheSliderAndDrags()
        {
            LoginOn("webgl");
            Transform head = UnityEngine.Camera.main.transform;
            Device.Head("0 1.6 0");
            // In the scene after login, holding W for 30 frames leaves the head at z = 0, so
            // walking only takes effect in the class.
            Run("key W 1");
            Player.Frames(30);
            Assert.Equal(0f, head.position.z);

            Player.OpenLessons();
            Player.Press("Anatomy 101");
            Player.Press("CreateButton");
            Assert.True(Player.InScene("Lobby"));
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));
            // Two simulated seconds pass before walking in the class, and Camera.main is read
            // again after the scene change.
            Engine.Run(2.1f);
            head = UnityEngine.Camera.main.transform;
            Device.Head("0 1.6 0");
            Run("key W 2");
            Player.Frames(60);
            // Holding W for two seconds over 60 frames brings the head from z = 0 to exactly z =
            // 5.
            Assert.Equal(new Vector3(0f, 1.6f, 5f), head.position);
            float yaw = WebGLController.instance.yaw;
            Device.Mouse("960", "540");
            Player.Frames(1);
            Device.Mouse("down", "right");
            Player.Frames(1);
            Device.Mouse("1060", "540");
            Player.Frames(1);
            Device.Mouse("up", "right");
            // Dragging with the right button by 100 pixels (960 to 1060) adds 20° of yaw. The sum
            // is taken mod 360 because eulerAngles.y stays in [0, 360).
            Assert.Equal((yaw + 20f) % 360f, head.eulerAngles.y, 3);

            Device.Head("-1.7 0.7 0");
            Click(960, 540);
            // The slider's value maps to the cube's depth at one tenth: 0.3 gives a z scale of
            // 0.03, matching 0.5 giving 0.05 in the class-tools test.
            Assert.Equal(0.3f, Find<PinchSlider>("CubeSizeSlider").SliderValue, 3);
            Assert.Equal(0.03f, Device.Find("Cube").transform.localScale.z, 3);
            Device.Head("-1.2 1.3 0");
            Click(960, 540);
            Player.Frames(10);
            Assert.Equal("Green", Find<MeshRenderer>("CubeResizer").material.name);

            // The left button is held while D moves the head for 20 frames, dragging the cube to
            // the right of x = -1.3.
            Device.Head("-1.5 1 0");
            Device.Mouse("down", "");
            Player.Frames(1);
            Run("key D 0.5");
            Player.Frames(20);
            Device.Mouse("up", "");
            Player.Frames(1);
            Assert.True(Device.Find("Cube").transform.position.x > -1.3f);
        }

        // An Android build's teacher creates a lesson's room and goes into the class.
        static void ClassOnPhone()
        {
            LoginOn("android");
            Player.OpenLessons();
            Player.Press("Anatomy 101");
            // The Android build takes the room password in its own field and creates the room with
            // the "Create Room" button.
            Player.Type("RoomPasswordInputAndroid", "secret");
            Player.Press("Create Room");
            Assert.True(Player.InScene("Lobby"));
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));
            // A short run lets the class scene settle before the phone tests press anything.
            Engine.Run(0.2f);
        }

        [Fact]
        public void OnAPhoneTheMenuSwipesBetweenPanelsAndResetsThePosition()
        {
            ClassOnPhone();
            Player.Press("AndroidMenuButton");
            Assert.True(Player.Active("AndroidPanel0"));
            Player.Press("AndroidPanel3Button");
            // Opening panel 3 shows the back button and hides panel 0, and back reverses it; a
            // click sound is logged along the way.
            Assert.True(Player.Active("AndroidPanel3") && Player.Active("AndroidBackButton") && !Player.Active("AndroidPanel0"));
            Player.Press("AndroidBackButton");
            Assert.True(Player.Active("AndroidPanel0") && !Player.Active("AndroidPanel3"));
            Assert.Contains(logged, l => l.Contains("plays ButtonClick"));

            Device.Head("1 1.6 1");
            // After the reset, the camera is at the origin and stays there even when the head pose
            // moves to x = 3 on the next frame.
            Player.Press("AndroidResetPositionButton");
            Assert.Equal(Vector3.zero, UnityEngine.Camera.main.transform.position);
            Device.Head("3 1.6 0");
            Player.Frames(1);
            Assert.Equal(Vector3.zero, UnityEngine.Camera.main.transform.position);
            // The AR session reset is logged only after about a second has passed.
            Engine.Run(1.1f);
            Assert.Contains("ARSession.Reset", logged);
        }

        [Fact]
        public void TheHoloLensBuildsRemotingPanelConnectsAgainstItsStandIn()
        {
            Environment.SetEnvironmentVariable("STANDIN_BUILD", "hololens");
            Player.Boot();
            Player.Press("Connect");
            Player.Frames(2);
            Assert.Contains("Cannot reach the handshake endpoint", Player.Notice);
            Player.TeacherLogin();
            Assert.Equal("Hololens", Find<UnityEngine.UI.Text>("DeviceTypeText").text);
        }

        [Fact]
        public void TheGazeHighlightsAPressShowsTheLoadingMarkerAndDwellingCounts()
        {
            Player.Boot();
            Player.TeacherLogin();
            Assert.Equal("Desktop", Find<UnityEngine.UI.Text>("DeviceTypeText").text);
            // A button counts as highlighted when its HoverQuad child is active.
            Func<string, bool> highlighted = button => Device.Find(button).transform.Find("HoverQuad").gameObject.activeSelf;
            Device.Look("DemoModeButton");
            Engine.Run(0.6f);
            Assert.True(highlighted("DemoModeButton"));
            Device.Look("SceneDesignerModeButton");
            Engine.Run(0.6f);
            // Moving the gaze moves the highlight: only the last button looked at keeps it.
            Assert.True(highlighted("SceneDesignerModeButton") && !highlighted("DemoModeButton"));

            Player.Press("DemoModeButton");
            // While loading, a spinner is shown and the button's mesh renderer is off, and
            // pressing it again is refused. After 3.1 seconds, both return to normal.
            Assert.True(Player.Active("LoadingSpinner(Clone)"));
            MeshRenderer plate = Device.Find("DemoModeButton").GetComponentInChildren<MeshRenderer>();
            Assert.False(plate.enabled);
            Assert.Equal("DemoModeButton is disabled", Device.Press("DemoModeButton"));
            Engine.Run(3.1f);
            Assert.False(Player.Active("LoadingSpinner(Clone)"));
            Assert.True(plate.enabled);

            Device.Look("InstantDwellButton");
            Engine.Run(1f);
            // After one second of dwelling, the progress bar's x scale is 0.5. About 2.1 seconds
            // in all makes every entry in DwellList read "5".
            Assert.Equal(0.5f, Device.Find("DwellProgress").transform.localScale.x, 1);
            Engine.Run(1.1f);
            Assert.All(Device.Find("DwellList").GetComponentsInChildren<TextMeshProUGUI>(), t => Assert.Equal("5", t.text));
        }

        [Fact]
        public void TheClassSignsAndToolsFollowTheCameraAndTheirControls()
        {
            Player.TeacherInClass();
            Device.Head("3 1.6 0");
            Player.Frames(1);
            // With the head at x = 3, the camera's field of view is 50, and both facing signs turn
            // to a 90° yaw.
            Assert.Equal(50f, UnityEngine.Camera.main.fieldOfView);
            Assert.Equal(90f, Device.Find("FacingSign").transform.eulerAngles.y, 3);
            Assert.Equal(90f, Device.Find("CameraSign").transform.eulerAngles.y, 3);
            Assert.Equal(1.75f, Device.Find("DistanceSign").transform.localScale.x, 2);
            Assert.False(Player.Active("ProximityHint"));
            Device.Head("-3 1.4 0");
            Player.Frames(1);
            // The proximity hint shows only when the head is at (-3, 1.4, 0), not at (3, 1.6, 0).
            Assert.True(Player.Active("ProximityHint"));
            Device.Head("9 1.6 0");
            Player.Frames(1);
            // A head pose at x = 9 leaves the camera at x = 5.
            Assert.Equal(5f, UnityEngine.Camera.main.transform.position.x);

            Device.Move("Anchor3", "4 1 1");
            Player.Frames(2);
            // GetComponentsInChildren includes the Anchors root itself, so Skip(1) keeps only the
            // anchors. Moving one anchor must keep neighbouring anchors within 1 unit of each
            // other, with 0.001 of slack.
            Vector3[] anchors = Device.Find("Anchors").GetComponentsInChildren<Transform>().Skip(1).Select(t => t.position).ToArray();
            Assert.True(Vector3.Distance(anchors[1], anchors[2]) <= 1.001f && Vector3.Distance(anchors[0], anchors[1]) <= 1.001f);

            Player.Press("ChecklistItem1");
            // A pressed checklist item gets strikethrough, tested as a bit of its font style
            // flags.
            Assert.True((Device.Find("ChecklistItem1").GetComponentInChildren<TMP_Text>().fontStyle & FontStyles.Strikethrough) != 0);
            Device.Set("CubeSizeSlider", "0.5");
            // Slider 0.5 sets the cube scale to (0.1, 0.05, 0.05).
            Assert.Equal(new Vector3(0.1f, 0.05f, 0.05f), Device.Find("Cube").transform.localScale);
            Player.Press("CubeRedButton");
            Assert.Equal("Red", Find<MeshRenderer>("CubeResizer").material.name);
            Player.Press("CubeColliderButton");
            Assert.False(Find<BoxCollider>("Cube").enabled);
            Assert.Equal(BoundsControlActivationType.ActivateByProximityAndPointer, Find<Microsoft.MixedReality.Toolkit.UI.BoundsControl.BoundsControl>("Cube").BoundsControlActivation);
            Player.Press("LogFollowButton");
            Assert.True(Find<Microsoft.MixedReality.Toolkit.Utilities.Solvers.SolverHandler>("LogPanel").enabled);

            // The label follows the shared model's position and hides two frames after the model
            // is destroyed.
            Assert.Equal("SharedModelLabel", Find<TextMeshPro>("NameText").text);
            Device.Move("SharedModel", "1 1 1");
            Player.Frames(1);
            Assert.Equal(new Vector3(1f, 1f, 1f), Device.Find("SharedModelLabel").transform.position);
            UnityEngine.Object.Destroy(Device.Find("SharedModel"));
            Player.Frames(2);
            Assert.False(Player.Active("SharedModelLabel"));
        }

        static string Run(string command)
        {
            // Device writes into this StringWriter. Trimming and then Substring(2) drops a
            // two-character prefix, and throws if the trimmed output is shorter than two
            // characters.
            var output = new System.IO.StringWriter();
            new Device(output).Run(command);
            return output.ToString().Trim().Substring(2);
        }

        [Fact]
        public void AHandFarFromEveryGestureIsNoneAndASignHidingItselfComesBack()
        {
            Player.TeacherInClass();
            // A yenigesture is added with the same gestures list as GestureTeleport, so both judge
            // the pose against one set of gestures.
            new GameObject("GestureDetector").AddComponent<yenigesture>().gestures = Find<GestureTeleport>("GestureTeleport").gestures;
            // This pose is meant to lie near no gesture. It must show no teleport indicator, send
            // no hand animation and log no new right-hand gesture.
            Device.Hand("right", "curl 1 0 0 0 0 0");
            Device.Hand("right", "0.2 1.2 0.5");
            Player.Frames(6);
            Assert.False(Player.Active("TeleportIndicator(Clone)"));
            Assert.False(Player.WasSent("UpdateAnimations(Right Hand Value"));
            Assert.DoesNotContain(logged, l => l.Contains("New Gesture Found Right"));

            Transform beacon = Device.Find("ClassSigns").transform.Find("ProximityBeacon");
            Device.Head("-3 1.4 0");
            Player.Frames(1);
            // The beacon's renderer is on at (-3, 1.4, 0) and off again at (3, 1.6, 0).
            Assert.True(beacon.gameObject.activeSelf && beacon.GetComponent<MeshRenderer>().enabled);
            Device.Head("3 1.6 0");
            Player.Frames(1);
            Assert.False(beacon.GetComponent<MeshRenderer>().enabled);
        }

        [Fact]
        public void OnAPhoneTheMenuButtonClosesTheOpenPanelAndLeavingTheBoxResetsOnce()
        {
            ClassOnPhone();
            Player.Press("AndroidMenuButton");
            Player.Press("AndroidPanel3Button");
            Player.Press("AndroidMenuButton");
            Assert.False(Player.Active("AndroidPanel3") || Player.Active("AndroidBackButton"));

            // The head is left outside the box for five frames in a row, yet exactly one AR
            // session reset must be logged.
            for (int i = 0; i < 5; i++)
            {
                Device.Head("3 1.6 0");
                Player.Frames(1);
            }
            Engine.Run(1.1f);
            Assert.Single(logged, l => l == "ARSession.Reset");
        }

        [Fact]
        public void OnTheDesktopAModelGrabbedByAPartMovesWholeAtItsDistance()
        {
            LoginOn("webgl");
            var model = new GameObject("Model");
            model.AddComponent<ObjectManipulator>();
            model.transform.position = new Vector3(10f, 1.6f, 1f);
            var part = new GameObject("ModelPart");
            // The collider sits on a child only, so the mouse grabs the model through its part,
            // which has to stay parented to the model.
            part.AddComponent<BoxCollider>().size = Vector3.one * 0.2f;
            part.transform.SetParent(model.transform, false);
            Device.Head("10 1.6 0");
            Device.Mouse("960", "540");
            Device.Mouse("down", "");
            Player.Frames(1);
            // Five moves of 5 pixels each (965 to 985) drag the model sideways. Its z stays at 1,
            // its starting distance from the head at z = 0.
            for (int x = 965; x <= 985; x += 5)
            {
                Device.Mouse(x.ToString(), "540");
                Player.Frames(1);
            }
            Device.Mouse("up", "");
            Player.Frames(1);
            Assert.Same(model.transform, part.transform.parent);
            Assert.Equal(1f, model.transform.position.z, 1);
        }

        [Fact]
        public void TheRemotingPanelsTimeoutReportFindsTheClosedPort()
        {
            Environment.SetEnvironmentVariable("STANDIN_BUILD", "hololens");
            Player.Boot();
            Player.Press("Listen Mode");
            Player.Frames(1);
            Player.Press("Listen");
            // Listen mode is left to run past 4.5 seconds. RunUntil then waits for the disconnect
            // log, after which the port report line must be present.
            Engine.Run(4.5f);
            Assert.True(Engine.RunUntil(() => logged.Any(l => l.Contains("[Holographic Remoting] Disconnected."))));
            Assert.Contains(logged, l => l.Contains("Port 8265 status: Closed/Blocked"));
        }
    }
}
