/*
 * Checks the picture-in-picture inset: its camera frames a grabbed model, locally or by a remote
 * RPC, and a pin point can move it to the class video. It can follow the teacher's avatar, be
 * toggled and resized, and be pushed away by nearby objects. Each test starts from
 * Player.TeacherInClass and reads shared state on PIPManager.instance. A remote player is played
 * through PhotonStandIn.Rpc, and each local action is checked both on screen and in the list of
 * sent RPCs.
 */
using System;
using System.Linq;
using Photon.Pun;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class PipTests
    {
        static int ViewId(string name)
        {
            return Device.Find(name).GetComponent<PhotonView>().ViewID;
        }

        static void Grab(string model, string onto)
        {
            // The drag must report "dragged"; half a second then lets the inset camera settle on
            // the model.
            Assert.StartsWith("dragged", Device.Drag(model, onto));
            Engine.Run(0.5f);
        }

        [Fact]
        public void AGrabFramesTheModelForEveryoneAndPinThreeTurnsToTheClassVideo()
        {
            Player.TeacherInClass();
            Device.Head("0 1.6 -2");
            PIPManager pip = PIPManager.instance;
            Transform camera = pip.pipCamera.transform;

            // Another player's grab of the heart reaches this client.
            PhotonStandIn.Rpc("ada", pip.pw, "RPC_CreateFollowPoint", ViewId("HeartModel"), "HeartModel", 0.75f);
            Engine.Run(0.5f);
            Assert.True(pip.content.activeSelf && camera.gameObject.activeSelf);
            Assert.Equal(0.75f, Vector3.Distance(Device.Find("HeartModel").transform.position, camera.position), 2);

            Grab("SkullModel", "PIPpin:1");
            // The local grab broadcasts the model's view ID, name and distance to all, buffered.
            Assert.Contains($"RPC_CreateFollowPoint({ViewId("SkullModel")}, SkullModel, 0.75) to AllBuffered", PhotonStandIn.Sent);
            Assert.Equal(0.75f, Vector3.Distance(pip.pipPinPoints[1].position, camera.position), 2);

            VideoPlayer video = VideoPlayerControl.instance.videoPlayer;
            // Waits until the video list has loaded before choosing the video pin.
            Assert.True(Player.Until(() => Engine.SceneObjects().First(g => g.name == "VideoCountText").GetComponent<TMP_Text>().text == "1/2"));
            Player.Press("PIPPinButton3");
            Assert.Contains("RPC_SetCameraToPinPoint(3) to AllBuffered", PhotonStandIn.Sent);
            Assert.True(pip.content.activeSelf && camera.gameObject.activeSelf);
            Assert.True(Player.Until(() => video.isPlaying));
            Engine.Run(0.5f);
            // Pin 3 shows the class video: playback starts and the camera moves onto that pin
            // point.
            Assert.True(Vector3.Distance(pip.pipPinPoints[3].position, camera.position) < 0.01f);

            // While on the TV, a grab does not take the camera away.
            Grab("HeartModel", "PIPpin:0");
            // A grab while on pin 3 leaves the camera there.
            Assert.True(Vector3.Distance(pip.pipPinPoints[3].position, camera.position) < 0.01f);
        }

        [Fact]
        public void TheTeachersAvatarIsFollowedAndTheInsetTogglesAndResizes()
        {
            Player.TeacherInClass();
            PIPManager pip = PIPManager.instance;
            Assert.True(Player.Until(() => pip.avatarPW != null));
            Player.Press("FollowTeacherButton");
            // Following the teacher sends the avatar's view ID with the offset (0, 1.5, -1).
            Assert.Contains($"RPC_SetOthersCameraToAvatar({pip.avatarPW.ViewID}, (0.00, 1.50, -1.00)) to OthersBuffered", PhotonStandIn.Sent);

            // On a student's client the camera goes behind the teacher's avatar.
            GameObject teacher = PhotonStandIn.Instantiate("ada", "Player", new Vector3(1f, 0f, 3f), Quaternion.identity);
            Player.Frames(2);
            PhotonStandIn.Rpc("ada", pip.pw, "RPC_SetOthersCameraToAvatar", teacher.GetComponent<PhotonView>().ViewID, new Vector3(0f, 1.5f, -1f));
            Player.Frames(2);
            Assert.Equal(teacher.transform, pip.pipCamera.transform.parent);
            // The camera is parented to the avatar at its position plus the offset: (1,0,3) +
            // (0,1.5,-1) = (1,1.5,2).
            Assert.True(Vector3.Distance(new Vector3(1f, 1.5f, 2f), pip.pipCamera.transform.position) < 0.01f);

            Player.Press("PIPButtonAndroid");
            Assert.False(pip.pipCamera.gameObject.activeSelf || pip.content.activeSelf);
            Assert.Equal(pip.pipInactiveColor, pip.pipButtonAndroid.image.color);
            // Turning the inset off hides both camera and content, greys the button and tells all
            // players.
            Assert.Contains("RPC_TogglePIP(False) to All", PhotonStandIn.Sent);
            Player.Press("PIPButtonAndroid");
            Assert.True(pip.pipCamera.gameObject.activeSelf && pip.content.activeSelf);

            Player.Press("PIPSizeButton");
            Engine.Run(0.5f);
            // The size button enlarges the inset to 1920 by 1080, and a second press restores 576
            // by 324.
            Assert.Equal(new Vector2(1920f, 1080f), pip.pipRect.sizeDelta);
            Assert.Equal("Shrink", pip.sizeChangeIcon.sprite.texture.name);
            Player.Press("PIPSizeButton");
            Engine.Run(0.5f);
            Assert.Equal(new Vector2(576f, 324f), pip.pipRect.sizeDelta);
        }

        [Fact]
        public void TheFramedModelTurnsAndTheCameraIsPushedOffWhatComesCloseThenEasesBack()
        {
            Player.TeacherInClass();
            Device.Head("0 1.6 -2");
            PIPManager pip = PIPManager.instance;
            Grab("SkullModel", "PIPpin:1");
            Player.Press("RotateLeftButton");
            Engine.Run(0.5f);
            Player.Press("RotateLeftButton");
            Engine.Run(0.5f);
            Transform skull = Device.Find("SkullModel").transform;
            Assert.Equal("ROTATE PARENT", skull.parent.name);
            Assert.Null(skull.parent.parent);
            // Two presses wrap the skull in a root "ROTATE PARENT" turned 30 degrees, 15 per
            // press, matching the RPC's angle.
            Assert.Equal(30f, skull.parent.eulerAngles.y, 1);
            Assert.Contains("RPC_RotateVolumeContainer(15, Y) to All", PhotonStandIn.Sent);

            Vector3 framed = pip.pipCamera.transform.position;
            // Places the heart 0.1 to the side of the camera, printed with the invariant culture
            // so the command parses.
            Device.Move("HeartModel", FormattableString.Invariant($"{framed.x + 0.1f} {framed.y} {framed.z}"));
            Engine.Run(1f);
            float pushed = pip.pipCameraRepel.x;
            // A close object pushes the camera more than 0.3 along negative x, and the push holds
            // unchanged while the object stays.
            Assert.True(pushed < -0.3f);
            // The push holds while the model stays close.
            Player.Frames(10);
            Assert.Equal(pushed, pip.pipCameraRepel.x, 3);
            Device.Move("HeartModel", "-3 1 3");
            Engine.Run(3f);
            // With the heart moved away, the push eases back to nothing within three seconds.
            Assert.True(pip.pipCameraRepel.magnitude < 0.01f);

            // A framed object without a collider turns itself.
            GameObject bust = new GameObject("Bust");
            // View ID 0 with the name "Bust", and the object has no collider; the test expects it
            // to turn itself by 15 degrees.
            PhotonStandIn.Rpc("ada", pip.pw, "RPC_CreateFollowPoint", 0, "Bust", 0.75f);
            Player.Press("RotateLeftButton");
            Engine.Run(0.5f);
            Assert.Equal(15f, bust.transform.eulerAngles.y, 1);
        }

        [Fact]
        public void TheSeatedMenuAsksToSpeakAndTogglesThePipAndTheViewOnlyMenuShowsOnlyToItsAccount()
        {
            Player.TeacherInClass();
            PIPManager pip = PIPManager.instance;
            Assert.True(Player.Until(() => AvatarManager.instance.playerInstance != null));
            Player.Press("SittingRequestToSpeakButton");
            // The request-to-speak press shows the icon on this player's own avatar and is sent to
            // all.
            Assert.True(AvatarManager.instance.playerInstance.transform.Find("RequestIcon").gameObject.activeSelf);
            Assert.Contains("RequestSpeechRpc() to All", PhotonStandIn.Sent);
            Player.Press("SittingClosePipButton");
            Assert.True(pip.pipCamera.gameObject.activeSelf);
            Assert.Contains("RPC_TogglePIP(True) to All", PhotonStandIn.Sent);

            // The demo student's avatar brings the view-only hand menu, shown only to "Jordan Sample".
            PhotonStandIn.Join("Demo Tester");
            PhotonStandIn.Instantiate("Demo Tester", "Player", new Vector3(1f, 0f, 3f), Quaternion.identity);
            Player.Frames(2);
            // The view-only hand menu spawns with the demo player's avatar. Its first child is the
            // panel, whose visibility is checked.
            GameObject panel = Device.Find("HandMenuClassViewOnly(Clone)").transform.GetChild(0).gameObject;
            Player.Press("ViewOnlyMenuToggle");
            Assert.True(Player.Active("ViewOnlyMenuContent"));
            Assert.False(panel.activeSelf);
            Assert.Contains("RPC_SetViewOnlyContentActive(True) to All", PhotonStandIn.Sent);
            PhotonNetwork.NickName = "Jordan Sample";
            Player.Press("ViewOnlyMenuToggle");
            // Under the account nickname the menu expects, the toggle now hides the content and
            // the panel together, and a second press shows the panel.
            Assert.False(Player.Active("ViewOnlyMenuContent") || panel.activeSelf);
            Player.Press("ViewOnlyMenuToggle");
            Assert.True(panel.activeSelf);
        }
    }
}
