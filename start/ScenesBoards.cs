/*
 * Builds the classroom's board area. ClassBoards adds the class controller with four spawn
 * transforms and three teacher buttons, then calls Boards with the class's chalkboard. Boards
 * builds the poster picker, three wall poster groups and one board object that carries both
 * VideoPlayerControl and PDFViewer, and gives both components the same video and slide panels. The
 * slide and video start buttons go through Limited, which puts an ActivityPerformer on the button
 * itself. Class1SinglePlayer builds the same boards without a class controller or chalkboard, and
 * BoardPrefabs registers the poster button factory that the picker loads.
 */
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using UnityStandIn;

namespace Start
{
    // The classroom boards: the class controller with the teacher's controls, the posters, and
    // the slide and video board, which shows and hides the class's chalkboard, under one
    // "VideosAndSlides" module.
    public static partial class Scenes
    {
        static void ClassBoards(GameObject chalkboard)
        {
            GameObject room = Root("ClassRoomController");
            ClassRoomController controller = room.AddComponent<ClassRoomController>();
            // The controller keeps this PhotonView as its temporaryMasterClient view.
            controller.temporaryMasterClient = room.AddComponent<PhotonView>();
            // Camera.main is read now, at build time; Unity returns null if no enabled camera is
            // tagged MainCamera at this point.
            controller.mainCamera = UnityEngine.Camera.main;
            GameObject spawns = Root("ClassSpawnPositions");
            for (int i = 0; i < 4; i++)
            {
                Transform spawn = Child(spawns.transform, "ClassSpawn" + i).transform;
                // ClassSpawn0 stands at (0, 0, 2); the others line up at z = -1 with x = 1.5 * (i
                // - 2), so i = 1, 2, 3 give x = -1.5, 0 and 1.5.
                spawn.position = new Vector3(i == 0 ? 0f : 1.5f * (i - 2), 0f, i == 0 ? 2f : -1f);
                // Added in index order, so spawnPositions[0] is the one at (0, 0, 2).
                controller.spawnPositions.Add(spawn);
            }
            Clickable(room.transform, "StopUsersButton", controller.AdminStopUsers);
            Clickable(room.transform, "AllowMoveUsersButton", controller.AdmminAllowMoveUsers);
            Clickable(room.transform, "TeleportUsersButton", controller.TeleportUserToAdmin);
            // The class's own chalkboard is passed on, so the board's toggle acts on that one
            // instead of building its own.
            Boards(chalkboard);
        }

        static void Class1SinglePlayer()
        {
            Camera();
            // No chalkboard is passed, so Boards builds one under the board.
            Boards();
            ActivateRoots();
        }

        // The posters come first: their picker gives an empty course its default before the
        // slide and video boards read it in their Start.
        static void Boards(GameObject chalkboard = null)
        {
            GameObject posters = Root("PosterPicker");
            CustomPoster picker = posters.AddComponent<CustomPoster>();
            Set(picker, "pw", posters.AddComponent<PhotonView>());
            picker.imageButtonPrefab = Resources.Load<GameObject>("PosterImageButton");
            picker.imageGridParent = Child<GridObjectCollection>(posters.transform, "PosterGrid").transform;
            picker.nextPageButton = Clickable(posters.transform, "NextPosterPageButton");
            picker.previousPageButton = Clickable(posters.transform, "PreviousPosterPageButton");
            // Close and show call SetScale(false) and SetScale(true) on the one picker; the show
            // button lives on its own PosterMenu root.
            Clickable(posters.transform, "ClosePostersButton", () => picker.SetScale(false));
            Clickable(Root("PosterMenu").transform, "ShowPostersButton", () => picker.SetScale(true));
            GameObject frame = Root("PosterFrame");
            // The RectTransform goes on before the Image, so the poster Image sits on a UI-shaped
            // object.
            frame.AddComponent<RectTransform>();
            picker.posterHolder = frame.AddComponent<Image>();

            GameObject walls = Root("PosterHolders");
            PosterAutoLoader loader = walls.AddComponent<PosterAutoLoader>();
            // Three groups; group i gets PortraitHolder i, LandscapeHolder i and SquareHolder i,
            // one holder per poster shape.
            loader.posterHolders = new PosterAutoLoader.PosterHolderGroup[3];
            for (int i = 0; i < loader.posterHolders.Length; i++)
            {
                loader.posterHolders[i] = new PosterAutoLoader.PosterHolderGroup
                {
                    portraitHolder = Child<Image>(walls.transform, "PortraitHolder" + i).gameObject,
                    landscapeHolder = Child<Image>(walls.transform, "LandscapeHolder" + i).gameObject,
                    squareHolder = Child<Image>(walls.transform, "SquareHolder" + i).gameObject
                };
            }

            // The board is a child of the VideosAndSlides root, the name the layout modules look
            // up.
            GameObject board = Child(Root("VideosAndSlides").transform, "Board");
            VideoPlayerControl video = board.AddComponent<VideoPlayerControl>();
            PDFViewer slides = board.AddComponent<PDFViewer>();
            Set(slides, "view", board.AddComponent<PhotonView>());
            video.objectManipulator = board.AddComponent<ObjectManipulator>();
            // Both components get the same panel objects, so whichever one switches panels acts on
            // the one shared panel.
            video.videopanel = slides.videopanel = Child(board.transform, "VideoPanel", false);
            video.videoPlayer = Child<VideoPlayer>(video.videopanel.transform, "VideoScreen");
            video.audioSource = video.videoPlayer.gameObject.AddComponent<AudioSource>();
            Set(video, "videoCountText", Child<TextMeshPro>(video.videopanel.transform, "VideoCountText"));
            video.pdfpanel = slides.pdfpanel = Child(board.transform, "PdfPanel", false);
            slides.pdfPage = Child<RawImage>(slides.pdfpanel.transform, "PdfPage");
            Set(slides, "imageCountText", Child<TextMeshPro>(slides.pdfpanel.transform, "SlideCountText"));
            // Three 32 by 18 textures fill pdfImages before any deck is loaded.
            for (int i = 0; i < 3; i++)
                slides.pdfImages.Add(new Texture2D(32, 18));
            video.loadingPanel = Child(board.transform, "LoadingPanel", false);
            // A passed chalkboard wins; otherwise a Chalkboard child is made under the board with
            // the false flag.
            video.chalkboard = chalkboard ?? Child(board.transform, "Chalkboard", false);

            video.grandChild = Child(board.transform, "BoardControls");
            Transform controls = video.grandChild.transform;
            Clickable(controls, "OpenSlidesButton", video.OpenSlide);
            Clickable(controls, "OpenVideosButton", video.OpenVideo);
            Clickable(controls, "ChalkboardButton", video.ToggleChalkboard);
            video.slideBar = Child(controls, "SlideBar");
            // Only the two start buttons, ShowSlides and PlayVideo, go through Limited, so paging,
            // pausing and resuming are never counted.
            Limited(Clickable(video.slideBar.transform, "ShowSlidesButton", slides.LoadPdf), ActivityLimitManager.ActivityName.slidePlayer);
            Clickable(video.slideBar.transform, "NextPageButton", slides.NextPageToPdf);
            Clickable(video.slideBar.transform, "PreviousPageButton", slides.PreviousPageToPdf);
            Clickable(video.slideBar.transform, "NextDeckButton", slides.NextPdf);
            Clickable(video.slideBar.transform, "PreviousDeckButton", slides.PreviousPdf);
            video.videoBar = Child(controls, "VideoBar", false);
            Limited(Clickable(video.videoBar.transform, "PlayVideoButton", video.StartVideoLoad), ActivityLimitManager.ActivityName.videoPlayer);
            Clickable(video.videoBar.transform, "PauseVideoButton", video.PauseVideoLoad);
            Clickable(video.videoBar.transform, "ResumeVideoButton", video.ResumeVideoLoad);
            Clickable(video.videoBar.transform, "NextVideoButton", video.NextVideoBtn);
            Clickable(video.videoBar.transform, "PreviousVideoButton", video.PreviousVideoBtn);
        }

        // A limited feature's button: the feature runs, then its use is counted.
        static void Limited(Interactable button, ActivityLimitManager.ActivityName name)
        {
            ActivityPerformer performer = button.gameObject.AddComponent<ActivityPerformer>();
            performer.activityName = name;
            // AddListener appends, so PerformActivity runs after the listener Clickable already
            // attached.
            button.OnClick.AddListener(performer.PerformActivity);
        }

        static void BoardPrefabs()
        {
            Engine.Prefabs["PosterImageButton"] = () =>
            {
                // Clickable with a null parent makes a free-standing button, with a PosterImage
                // child to show the picture.
                GameObject button = Clickable(null, "PosterImageButton").gameObject;
                Child<RawImage>(button.transform, "PosterImage");
                return button;
            };
        }
    }
}
