using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using StandIn.Server;
using Start;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class BoardsTests
    {
        static string Text(string name)
        {
            // First throws if no scene object has this name, so a missing label fails the test
            // instead of reading as empty.
            return Engine.SceneObjects().First(g => g.name == name).GetComponent<TMP_Text>().text;
        }

        static T Find<T>() where T : Object
        {
            // Object resolves to UnityEngine.Object here because System is not imported. The tests
            // assume a scene holds one instance of each type they look up.
            return Object.FindObjectOfType<T>();
        }

        // The course's slide decks and videos have arrived from the server.
        static void BoardsLoaded()
        {
            // Two image-URL lists mean two slide decks, and "1/2" means the first of two videos is
            // selected. The Until result is asserted, so a timeout fails here rather than in a
            // later step.
            Assert.True(Player.Until(() => Find<PDFViewer>().imageURLs.Count == 2 && Text("VideoCountText") == "1/2"));
        }

        static void TeacherInDemoClass()
        {
            // demo: true opens the room that InDemoModeTheBoardsUseTheirOwnPagesAndVideo relies
            // on.
            Player.TeacherOpensRoom(demo: true);
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));
        }

        // The local player's avatar, which the avatar area spawns in the class.
        static GameObject Avatar()
        {
            // The object is tagged Player and its PhotonView is owned by the local player. Callers
            // can move it to set the position that the teacher's Teleport sends.
            var avatar = new GameObject("LocalAvatar") { tag = "Player" };
            avatar.AddComponent<PhotonView>().TransferOwnership(PhotonNetwork.LocalPlayer);
            return avatar;
        }

        [Fact]
        public void AStudentIsPlacedAtASpawnKeepsTheCourseAndIsStoppedFreedAndTeleportedByTheTeacher()
        {
            Player.StudentInClass();
            ClassRoomController controller = Find<ClassRoomController>();
            Vector3 placed = MixedRealityPlayspace.Transform.position;
            // Skip(1) leaves out the first spawn point, so the student must land on a later one.
            Assert.Contains(controller.spawnPositions.Skip(1), s => s.position == placed);
            // Scaling by (1,0,1) drops the height, so only the camera's ground position is
            // compared. For example, a camera at (2,1.6,3) becomes (2,0,3), which must equal the
            // playspace's x and z.
            Assert.Equal(new Vector3(placed.x, 0f, placed.z), Vector3.Scale(Camera.main.transform.position, new Vector3(1f, 0f, 1f)));
            // roomName is private, so it is read through reflection. It must hold the course id
            // that the class was joined with.
            Assert.Equal("course-1", typeof(ClassRoomController).GetField("roomName", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(controller));

            Avatar();
            PhotonStandIn.Rpc("teacher", Player.View("ClassRoomController"), "StopUsers");
            // The left stick is held forward (0 1) for the next frames. While movement is stopped
            // the playspace must not move.
            Device.Controller("left", "stick 0 1");
            Player.Frames(10);
            Assert.Equal(placed, MixedRealityPlayspace.Transform.position);
            PhotonStandIn.Rpc("teacher", Player.View("ClassRoomController"), "AllowMoveUsers");
            Player.Frames(10);
            // The same held stick now moves the playspace away from its spawn. It is released
            // before the check.
            Device.Controller("left", "off");
            Assert.NotEqual(placed, MixedRealityPlayspace.Transform.position);
            PhotonStandIn.Rpc("teacher", Player.View("ClassRoomController"), "Teleport", new Vector3(1f, 0f, 2f));
            Assert.Equal(new Vector3(1f, 0f, 2f), MixedRealityPlayspace.Transform.position);
            // After the teleport the camera's ground position follows the playspace to (1,0,2).
            Assert.Equal(new Vector3(1f, 0f, 2f), Vector3.Scale(Camera.main.transform.position, new Vector3(1f, 0f, 1f)));
        }

        [Fact]
        public void TheTeacherStopsFreesAndCallsTheStudentsToHim()
        {
            Player.TeacherInClass();
            // The teacher's avatar is put at (0,0,2), and the Teleport RPC must carry exactly that
            // position, formatted with two decimals.
            Avatar().transform.position = new Vector3(0f, 0f, 2f);
            Player.Press("StopUsersButton");
            Player.Press("AllowMoveUsersButton");
            Player.Press("TeleportUsersButton");

            // All three go to OthersBuffered, so a student who joins later gets them replayed. The
            // teacher's own flag ends with movement allowed.
            Assert.True(Player.WasSentExactly("StopUsers() to OthersBuffered") && Player.WasSentExactly("AllowMoveUsers() to OthersBuffered"));
            Assert.True(Player.WasSentExactly("Teleport((0.00, 0.00, 2.00)) to OthersBuffered"));
            Assert.True(Find<ClassRoomController>().isMovementAllowed);
        }

        [Fact]
        public void PostersAreFilteredByShapePagedAndTheChosenOneShowsForEveryone()
        {
            Player.TeacherInClass();
            Transform grid = Device.Find("PosterGrid").transform;
            // Seven posters of the tested shape give six on the first page and one on the second,
            // so Previous is disabled on page one and Next is disabled on page two.
            Assert.True(Player.Until(() => grid.childCount == 6));
            Assert.False(Device.Find("PreviousPosterPageButton").GetComponent<Interactable>().IsEnabled);
            Player.Press("NextPosterPageButton");
            Assert.True(Player.Until(() => grid.childCount == 1));
            Assert.False(Device.Find("NextPosterPageButton").GetComponent<Interactable>().IsEnabled);
            Player.Press("PreviousPosterPageButton");
            // The third thumbnail's 90-pixel height is the portrait poster that is picked next.
            Assert.True(Player.Until(() => grid.childCount == 6 && grid.GetChild(2).GetComponentInChildren<RawImage>().texture.height == 90));

            grid.GetChild(2).GetComponent<Interactable>().TriggerOnClick();
            Image frame = Device.Find("PosterFrame").GetComponent<Image>();
            // The choice goes to All, including the sender, so the teacher's own frame updates
            // through the same RPC. The frame then shows the 60×90 poster.
            Assert.True(Player.WasSentExactly("ImageSelectedByIndexClient(2) to All"));
            Assert.True(Player.Until(() => frame.sprite != null && frame.sprite.texture.width == 60 && frame.sprite.texture.height == 90));
            Sprite chosen = frame.sprite;
            // Another user picks index 6, which is on the page the teacher is not viewing. The
            // frame must still change.
            PhotonStandIn.Rpc("ada", Player.View("PosterPicker"), "ImageSelectedByIndexClient", 6);
            Assert.True(Player.Until(() => frame.sprite != chosen));

            Player.Press("ShowPostersButton");
            Assert.Equal(Vector3.one, Device.Find("PosterPicker").transform.localScale);
            // Each of the three portrait holders shows a 90-pixel-high poster. The landscape and
            // square holders stay inactive because only portrait posters were filtered in.
            for (int i = 0; i < 3; i++)
                Assert.Equal(90, Device.Find("PortraitHolder" + i).GetComponent<Image>().sprite.texture.height);
            Assert.False(Player.Active("LandscapeHolder0") || Player.Active("SquareHolder0"));
        }

        [Fact]
        public void TheMasterPagesThroughTheCoursesSlideDecks()
        {
            Player.TeacherInClass();
            BoardsLoaded();
            Player.Press("ShowSlidesButton");
            RawImage page = Device.Find("PdfPage").GetComponent<RawImage>();
            Assert.True(Player.WasSentExactly("LoadPdfRPC() to OthersBuffered"));
            // The first page's texture is 32 pixels wide, and "1/3" shows that the first deck has
            // three pages.
            Assert.True(Player.Until(() => page.texture != null && page.texture.width == 32));
            Assert.Equal("1/3", Text("SlideCountText"));

            Texture first = page.texture;
            Player.Press("NextPageButton");
            // The second argument is the page now shown, as in "2/3".
            Assert.True(Player.WasSentExactly("RPC_NextPageToPdf(1, 2) to OthersBuffered"));
            Assert.Equal("2/3", Text("SlideCountText"));
            Assert.True(Player.Until(() => page.texture != first));
            Engine.Run(1f);
            Player.Press("NextDeckButton");
            // The next deck starts at page 1, and "1/2" shows that the second deck has two pages.
            Assert.True(Player.WasSentExactly("RPC_NextPdf(2, 1) to OthersBuffered"));
            Assert.Equal("1/2", Text("SlideCountText"));
        }

        [Fact]
        public void AStudentFollowsTheSlidesAndTheVideos()
        {
            Player.StudentInClass();
            BoardsLoaded();
            // Students get no board controls and only follow the teacher's RPCs.
            Assert.False(Player.Active("BoardControls"));
            PhotonView board = Player.View("Board");
            RawImage page = Device.Find("Board").GetComponent<PDFViewer>().pdfPage;
            PhotonStandIn.Rpc("teacher", board, "LoadPdfRPC");
            Assert.True(Player.Until(() => page.texture != null) && Player.Active("PdfPage"));
            PhotonStandIn.Rpc("teacher", board, "RPC_NextPageToPdf", 1, 3);
            // Jumping straight to page 3 sets the counter to "3/3" without stepping through page
            // 2.
            Assert.Equal("3/3", Text("SlideCountText"));

            VideoPlayer video = Find<VideoPlayerControl>().videoPlayer;
            PhotonStandIn.Rpc("teacher", board, "RPC_StartVideoLoad", 0);
            Assert.True(Player.Until(() => video.isPlaying && video.url.EndsWith("heart.mp4")));
            // Starting a video swaps the slide panel for the video panel.
            Assert.True(Player.Active("VideoPanel") && !Player.Active("PdfPanel"));
            PhotonStandIn.Rpc("teacher", board, "RPC_PauseVideoLoad");
            Assert.False(video.isPlaying);
            PhotonStandIn.Rpc("teacher", board, "RPC_NextVideo", 1);
            PhotonStandIn.Rpc("teacher", board, "RPC_PlayVideo", 1);
            // NextVideo only selects index 1. PlayVideo then starts lungs.mp4 at once, without a
            // wait.
            Assert.True(video.isPlaying && video.url.EndsWith("lungs.mp4"));
        }

        [Fact]
        public void InDemoModeTheBoardsUseTheirOwnPagesAndVideo()
        {
            TeacherInDemoClass();
            Player.Press("ShowSlidesButton");
            RawImage page = Device.Find("PdfPage").GetComponent<RawImage>();
            Assert.True(Player.Until(() => page.texture != null && page.texture.width == 32));
            // Demo mode loads a single deck, and its first page comes from the demo upload path
            // rather than the course's slides.
            Assert.Equal("https://slides.example/uploads/demo/slideImages/sample.pdf/page.1.png", Find<PDFViewer>().imageURLs.Single()[0]);

            Player.Press("OpenVideosButton");
            Player.Press("PlayVideoButton");
            VideoPlayer video = Find<VideoPlayerControl>().videoPlayer;
            Assert.True(Player.Until(() => video.isPlaying && video.url == "https://media.example/uploads/videos/demo-video.mp4"));
        }

        [Fact]
        public void TheMasterPlaysPausesAndMovesOnThroughTheVideosAndTogglesTheChalkboard()
        {
            Player.TeacherInClass();
            BoardsLoaded();
            Player.Press("OpenVideosButton");
            // Opening the videos is sent to the others and hides the slide bar on the teacher's
            // side.
            Assert.True(Player.WasSentExactly("OpenVideoPhoton() to OthersBuffered") && !Player.Active("SlideBar"));
            Player.Press("PlayVideoButton");
            VideoPlayer video = Find<VideoPlayerControl>().videoPlayer;
            Assert.True(Player.WasSentExactly("RPC_StartVideoLoad(0) to OthersBuffered"));
            // Playback counts as started only once the loading panel has gone.
            Assert.True(Player.Until(() => video.isPlaying && video.url.EndsWith("heart.mp4") && !Player.Active("LoadingPanel")));
            Player.Press("PauseVideoButton");
            Assert.True(video.isPaused && Player.WasSentExactly("RPC_PauseVideoLoad() to OthersBuffered"));
            Player.Press("NextVideoButton");
            // NextVideo both selects and plays, so the teacher sends two RPCs and the counter
            // reads "2/2".
            Assert.True(video.isPlaying && video.url.EndsWith("lungs.mp4"));
            Assert.True(Player.WasSentExactly("RPC_NextVideo(1) to OthersBuffered") && Player.WasSentExactly("RPC_PlayVideo(1) to OthersBuffered"));
            Assert.Equal("2/2", Text("VideoCountText"));

            Player.Press("ChalkboardButton");
            // AllBuffered includes the teacher, so the teacher's own chalkboard is toggled off.
            // The board's ObjectManipulator is enabled afterwards.
            Assert.True(Player.WasSentExactly("RPC_ToggleChalkboard() to AllBuffered") && !Player.Active("Chalkboard"));
            Assert.True(Device.Find("Board").GetComponent<ObjectManipulator>().enabled);
        }

        [Fact]
        public void FreeUsesAreCountedAndKeptThenAnUnpaidUserIsAskedToPayAndAPaidOneGoesOn()
        {
            Player.TeacherInClass();
            BoardsLoaded();
            Player.Press("OpenVideosButton");
            VideoPlayer video = Find<VideoPlayerControl>().videoPlayer;
            for (int i = 0; i < 3; i++)
            {
                Player.Press("PlayVideoButton");
                Assert.True(Player.Until(() => video.isPlaying));
                // Pausing after each play lets the next press start a new counted use. Three uses
                // reach the free limit.
                video.Pause();
            }
            ActivityLimitManager.Activity videos = ActivityLimitManager.instance.activities.Single(a => a.name == ActivityLimitManager.ActivityName.videoPlayer);
            Assert.Equal(3, videos.currentUsage);
            string saved = File.ReadAllText(Application.persistentDataPath + "/activityStates.json");
            // The saved state file holds no usage count, so the restart below must get the count
            // from somewhere else.
            Assert.DoesNotContain("currentUsage", saved);

            Player.Press("PlayVideoButton");
            Assert.Equal("Cannot perform activity: videoPlayer. Limit reached.", Player.Notice);
            Assert.True(UserNotification.instance.paymentButton.activeSelf);
            Player.Frames(10);
            Assert.False(video.isPlaying);
            // The refused fourth press sent no RPC, so there are still only three loads.
            Assert.Equal(3, PhotonStandIn.Sent.Count(s => s.StartsWith("RPC_StartVideoLoad(")));

            UsersInRoomServerSync.instance.isPaid = true;
            Player.Press("PlayVideoButton");
            // A paid user plays past the limit, and the use is still counted, which gives 4.
            Assert.True(Player.Until(() => video.isPlaying) && videos.currentUsage == 4);

            Host.Boot();
            Player.Frames(2);
            Assert.Equal(4, ActivityLimitManager.instance.activities.Single(a => a.name == ActivityLimitManager.ActivityName.videoPlayer).currentUsage);
            // After the restart the count is 4 again and the limit applies.
            Assert.False(ActivityLimitManager.instance.CanPerformActivity(ActivityLimitManager.ActivityName.videoPlayer));
        }

        [Fact]
        public void TheSinglePlayerClassPagesItsOwnSlidesAndPlaysTheDefaultCoursesVideoAlone()
        {
            Player.Boot("ServerlessLoginScene");
            Player.Type("NicknameInput", "Ada");
            Player.Press("ServerlessLoginButton");
            Assert.True(Player.InScene("GameManager"));
            Player.Press("SessionLoginButton");
            Player.Press("Yes");
            Assert.True(Player.InScene("MainPage"));
            Player.Press("Class1SinglePlayerButton");
            Assert.True(Player.InScene("Class1SinglePlayer"));
            // The single-player class uses course "8", which has one video ("1/1").
            Assert.Equal("8", UsersInRoomServerSync.instance.courseID);
            Assert.True(Player.Until(() => Text("VideoCountText") == "1/1"));

            Player.Press("NextPageButton");
            // The counter moves at once, and the page texture is loaded afterwards.
            Assert.Equal("2/3", Text("SlideCountText"));
            Assert.True(Player.Until(() => Find<PDFViewer>().pdfPage.texture != null) && Player.Active("PdfPage"));
            Player.Press("OpenVideosButton");
            Player.Press("PlayVideoButton");
            VideoPlayer video = Find<VideoPlayerControl>().videoPlayer;
            Assert.True(Player.Until(() => video.isPlaying && video.url.EndsWith("heart.mp4")));
            // Playing alone sends no video RPC.
            Assert.DoesNotContain(PhotonStandIn.Sent, s => s.StartsWith("RPC_StartVideoLoad("));
        }

        [Fact]
        public void WithoutTheCoursesSlidesAndVideosTheBoardsButtonsDoNothing()
        {
            Player.TeacherOpensRoom();
            CourseBoards course = ServerStandIn.Store.Locked(() => ServerStandIn.Store.Boards.First(b => b.course == "course-1"));
            course.slides.Clear();
            // The course's decks and videos are emptied in the store before anyone enters the
            // class, so the boards load with nothing.
            course.videos.Clear();
            PhotonStandIn.Join("ada");
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));
            // "1/0" means index 1 of zero videos.
            Assert.True(Player.Until(() => Text("VideoCountText") == "1/0"));

            Player.Press("NextPageButton");
            Player.Press("OpenVideosButton");
            Player.Press("PlayVideoButton");
            Player.Frames(5);
            Assert.False(Player.Active("LoadingPanel"));
            // With no content, paging and playing neither show the loading panel nor send RPCs.
            Assert.False(Player.WasSent("RPC_NextPageToPdf") || Player.WasSent("RPC_StartVideoLoad"));
        }

        [Fact]
        public void ALateJoinersReplayShowsTheLastPageAndDestroysTheOnesBefore()
        {
            Player.StudentInClass();
            BoardsLoaded();
            // Page 3 gets a height of 24 so that its texture can be told apart from the others.
            ServerStandIn.Store.Locked(() => ServerStandIn.Store.Files.First(f => f.url.EndsWith("anatomy.pdf/page.3.png"))).height = 24;
            PhotonView board = Player.View("Board");
            RawImage page = Find<PDFViewer>().pdfPage;
            PhotonStandIn.Rpc("teacher", board, "LoadPdfRPC");
            // Loads interleaved with page changes, as in a buffered replay to a late joiner.
            for (int i = 2; i <= 3; i++)
            {
                PhotonStandIn.Rpc("teacher", board, "RPC_NextPageToPdf", 1, i);
                PhotonStandIn.Rpc("teacher", board, "LoadPdfRPC");
            }
            Assert.True(Player.Until(() => page.texture != null));
            Texture first = page.texture;
            // A destroyed Unity object compares equal to null, so the first texture seen must be
            // destroyed once page 3's 24-pixel-high texture shows.
            Assert.True(Player.Until(() => page.texture.height == 24) && first == null);
            Assert.Equal("3/3", Text("SlideCountText"));
        }

        [Fact]
        public void AStudentBackInTheClassStartsAtTheFirstVideoAndPage()
        {
            Player.StudentInClass();
            BoardsLoaded();
            PhotonView board = Player.View("Board");
            PhotonStandIn.Rpc("teacher", board, "RPC_NextVideo", 1);
            PhotonStandIn.Rpc("teacher", board, "RPC_NextPageToPdf", 1, 3);
            PhotonStandIn.Rpc("teacher", Player.View("SceneMenu"), "RPC_LoadLevel", "Meeting");
            Assert.True(Player.InScene("Meeting"));
            PhotonStandIn.Rpc("teacher", Player.View("SceneMenu"), "RPC_LoadLevel", "Class 1");
            Assert.True(Player.InScene("Class 1"));
            BoardsLoaded();
            PhotonStandIn.Rpc("teacher", Player.View("Board"), "LoadPdfRPC");
            // After leaving and coming back, the video is first again ("1/2" in BoardsLoaded) and
            // the slides restart at "1/3".
            Assert.Equal("1/3", Text("SlideCountText"));
        }

        [Fact]
        public void PagingAndChoosingPostersDestroysTheTexturesTheyReplace()
        {
            Player.TeacherInClass();
            Transform grid = Device.Find("PosterGrid").transform;
            Assert.True(Player.Until(() => grid.childCount == 6));
            Texture button = grid.GetChild(0).GetComponentInChildren<RawImage>().texture;
            Player.Press("NextPosterPageButton");
            // Paging away destroys the first page's thumbnail textures, which then compare equal
            // to null.
            Assert.True(Player.Until(() => grid.childCount == 1) && button == null);

            Image frame = Device.Find("PosterFrame").GetComponent<Image>();
            PhotonStandIn.Rpc("ada", Player.View("PosterPicker"), "ImageSelectedByIndexClient", 6);
            Assert.True(Player.Until(() => frame.sprite != null));
            Sprite chosen = frame.sprite;
            Texture2D shown = chosen.texture;
            PhotonStandIn.Rpc("ada", Player.View("PosterPicker"), "ImageSelectedByIndexClient", 0);
            // Replacing the chosen poster destroys both its sprite and that sprite's texture.
            Assert.True(Player.Until(() => frame.sprite != chosen) && chosen == null && shown == null);
        }
    }
}
