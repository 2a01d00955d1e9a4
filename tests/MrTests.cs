/*
 * Drives the MR features end to end through the player: the teacher's class moves to the MR scene,
 * and volumes load from the bundle, from portal events pushed over socket.io, and from RPCs sent
 * by another player. The static helpers share one flow. TeacherInMr must run first, since it boots
 * the server and joins the lesson room that Push and Joined address by the fixed id "course-1".
 * LoadHead or an accepted request then fills Volume. A few tests boot serverless scenes to check
 * the X-ray, slice and NumPy loaders on their own.
 */
using System;
using System.Linq;
using System.Net.Http;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using StandIn.Server;
using Start;
using TMPro;
using UnityEngine;
using UnityStandIn;
using UnityVolumeRendering;
using Xunit;

namespace Program.Tests
{
    public class MrTests
    {
        /// <summary>
        /// Read afresh on each access because MrManager replaces or clears the loaded volume. It is
        /// null until a load finishes and again after a delete.
        /// </summary>
        static VolumeRenderedObject Volume
        {
            get { return MrManager.currentLoadedMr; }
        }

        // The lesson's socket.io room holds that many sockets.
        static bool Joined(int sockets)
        {
            // Polls until the room's member count equals the given number exactly, so one socket
            // too many also fails. The dictionary is read under its own lock, and a missing room
            // counts as not joined.
            return Player.Until(() =>
            {
                lock (Mr.Rooms)
                    return Mr.Rooms.TryGetValue("course-1", out var members) && members.Count == sockets;
            });
        }

        // The web portal sends an event to the lesson's room.
        static void Push(string name, string args)
        {
            using (var client = new HttpClient())
            {
                // STANDIN_SERVER is set by Player.Boot; the concatenation relies on that address
                // ending in a slash. The body is the event's argument list as a JSON array.
                var url = Environment.GetEnvironmentVariable("STANDIN_SERVER") + "socket.io/emit/course-1/" + name;
                // Blocks on .Result so the event has been accepted before the test goes on to wait
                // for its effect.
                Assert.True(client.PostAsync(url, new StringContent(args)).Result.IsSuccessStatusCode);
            }
        }

        static void Slide(string name, float value)
        {
            // Uses the invariant culture for both the value sent and the expected echo, so 0.8
            // stays "0.8" and not "0,8" under a comma-decimal locale. One frame then lets the
            // slider's handlers run.
            string result = Device.Set(name, value.ToString(System.Globalization.CultureInfo.InvariantCulture));
            Assert.EndsWith(" set to " + value.ToString(System.Globalization.CultureInfo.InvariantCulture), result);
            Player.Frames(1);
        }

        // The teacher's class moves to the MR scene; the class scene's socket stays connected, as on a device.
        static void TeacherInMr()
        {
            // With modules on, the server grants the MR module, so the hand menu offers the MR
            // button.
            Player.TeacherInClass(modules: true);
            Player.Press("HandMenuMrButton");
            Assert.True(Player.InScene("MrTestScene"));
            // Two sockets because the class scene's connection stays open next to the MR scene's.
            Assert.True(Joined(2));
        }

        static void LoadHead()
        {
            Player.Press("LoadHeadButton");
            Assert.True(Player.Until(() => Volume != null));
        }

        static void Accept()
        {
            // The request dialog appears asynchronously after a portal event, so the test waits
            // for it before accepting and then closing it.
            Assert.True(Player.Until(() => Player.Active("AcceptRequestButton")));
            Player.Press("AcceptRequestButton");
            Player.Press("CloseRequestButton");
        }

        static GameObject SegmentButton(string label)
        {
            // Spawned segment buttons are told apart only by their label text. Returns null when
            // no button with that label exists yet, which the callers poll on.
            return Engine.SceneObjects().FirstOrDefault(g => g.name == "SegmentButton(Clone)" && g.GetComponentInChildren<TextMeshPro>().text == label);
        }

        [Fact]
        public void TheMrSceneSpawnsItsManagerAndTheMasterLoadsTheBundledVolumeForEveryone()
        {
            TeacherInMr();
            Assert.Equal(5, MrManager.instance.GetComponent<PhotonView>().ViewID);

            LoadHead();
            Assert.Equal("VolumeRenderedObject_head.nii.gz", Volume.name);
            Assert.Equal(new[] { 16, 16, 16 }, new[] { Volume.dataset.dimX, Volume.dataset.dimY, Volume.dataset.dimZ });
            // Expects the brightest red value in the data texture to be exactly 1.
            Assert.Equal(1f, Volume.dataset.GetDataTexture().GetPixels().Max(c => c.r));
            Assert.True(Player.WasSent("RPC_LoadNiftiFromStreamingAssets(NiftiFiles/head.nii.gz) to Others"));

            // The same RPC on another client loads the volume there.
            UnityEngine.Object.Destroy(Volume.gameObject);
            // Unity destroys objects at the end of the frame, so a frame passes before the remote
            // load and Volume reads null in between.
            Player.Frames(1);
            // Plays the RPC as if another player sent it, to show the receiving side loads the
            // same bundled file.
            PhotonStandIn.Rpc("ada", MrManager.instance.GetComponent<PhotonView>(), "RPC_LoadNiftiFromStreamingAssets", "NiftiFiles/head.nii.gz");
            Assert.True(Player.Until(() => Volume != null && Volume.name == "VolumeRenderedObject_head.nii.gz"));
        }

        [Fact]
        public void TheTeacherInTheMrSceneGoesBackToTheClass()
        {
            TeacherInMr();
            Player.Press("ClassSceneButton");
            Assert.True(Player.InScene("Class 1"));
        }

        [Fact]
        public void TheSocketJoinsTheLessonRoomRejoinsAfterADropAndClosesTheRoom()
        {
            Player.TeacherInClass();
            Assert.True(Joined(1));
            Assert.Equal("course-1", LessonBucket.instance.currentLessonID);

            // After every socket is dropped, the rejoin panel shows and the count returns to one,
            // proving the client joined the room again.
            Mr.DropAll();
            Assert.True(Player.Until(() => Player.Active("RejoinGUI")));
            Assert.True(Joined(1));

            Player.Press("CloseLessonRoomButton");
            // Closing the lesson room is expected to remove its entry from Mr.Rooms altogether,
            // not just empty it.
            Assert.True(Player.Until(() =>
            {
                lock (Mr.Rooms)
                    return !Mr.Rooms.ContainsKey("course-1");
            }));
        }

        [Fact]
        public void AVolumePushedFromThePortalIsAcceptedByTheMasterAndLoadedByEveryone()
        {
            TeacherInMr();
            // The "nifti-main" event carries a nested array. The loaded object's name gets ".nii"
            // appended to the file name, giving "brain.nii.gz.nii".
            Push("nifti-main", "[[\"uploads/mr/brain.nii.gz\"]]");
            Accept();
            Assert.True(Player.Until(() => Volume != null && Volume.name == "VolumeRenderedObject_brain.nii.gz.nii"));
            Assert.Equal(16, Volume.dataset.dimZ);
            Assert.True(Player.WasSent("TriggerMrObjectsDestroy() to Others"));
            // The trailing False marks a plain volume; a segmentation request sends True for the
            // same RPC.
            Assert.True(Player.WasSent("TriggerNiftiLoadOnOtherClients(uploads/mr/brain.nii.gz, False) to Others"));

            // Another client gets the same two RPCs and downloads the same file.
            PhotonView socket = Device.Find("SocketController").GetComponent<PhotonView>();
            PhotonStandIn.Rpc("ada", socket, "TriggerMrObjectsDestroy");
            // The destroy RPC acts synchronously, with no frame stepped before Volume reads null.
            Assert.Null(Volume);
            PhotonStandIn.Rpc("ada", socket, "TriggerNiftiLoadOnOtherClients", "uploads/mr/brain.nii.gz", false);
            Assert.True(Player.Until(() => Volume != null && Volume.name == "VolumeRenderedObject_brain.nii.gz.nii"));
        }

        [Fact]
        public void PatientVolumesDicomSeriesAndSegmentationZipsComeThroughTheSameRequest()
        {
            TeacherInMr();
            Push("nifti", "[{\"data\":\"p1\",\"type\":\"MR\"}]");
            // A patient "nifti" event opens the request dialog titled "MR Download Request" before
            // anything loads.
            Assert.True(Player.Until(() => Device.Find("TextMeshPro (1)")?.GetComponent<TMP_Text>().text == "MR Download Request"));
            Accept();
            Assert.True(Player.Until(() => Volume != null && Volume.name == "VolumeRenderedObject_p1.nii"));
            Assert.True(Player.WasSent("TriggerNiftiPatientLoadOnOtherClients(p1) to Others"));

            Push("dicom", "[{\"data\":\"uploads/dicom/head\",\"type\":\"CT\"}]");
            Accept();
            // The DICOM series is expected to load as a volume three slices deep.
            Assert.True(Player.Until(() => Volume != null && Volume.name == "VolumeRenderedObject_head" && Volume.dataset.dimZ == 3));
            Assert.True(Player.WasSent("TriggerDicomPatientLoadOnOtherClients(uploads/dicom/head) to Others"));

            // The image event loads its fixed file at once, with no request.
            Push("image", "[]");
            // No Accept here: the image event loads at once.
            Assert.True(Player.Until(() => Volume != null && Volume.name == "VolumeRenderedObject_deneme.nii.gz.nii"));

            Push("segment", "[\"uploads/mr/brain-seg.zip\"]");
            Accept();
            // One archive yields the three buttons "optic", "roi" and "eye"; waiting for the first
            // is enough to check the others directly.
            Assert.True(Player.Until(() => SegmentButton("optic") != null));
            Assert.NotNull(SegmentButton("roi"));
            Assert.NotNull(SegmentButton("eye"));
            Assert.True(Player.WasSent("RPC_LoadSegmentationZip(uploads/mr/brain-seg.zip) to Others"));
        }

        [Fact]
        public void TheSlicersFollowTheirSlidersAndSegmentsToggle()
        {
            TeacherInMr();
            LoadHead();
            Player.Press("XYSlicerButton");
            Assert.True(MrManager.instance.xyPlane.gameObject.activeSelf);
            // Tick labels run from 0 through the middle to 16, the volume's depth.
            Assert.Equal(new[] { "0", "8", "16" }, MrManager.instance.xySlicerManager.tickLabels.Select(t => t.text));
            Slide("XYSlicerSlider", 0.8f);
            // The plane's local y equals the slider value minus 0.5: 0.8 gives 0.3, and 0.2 on the
            // UI slider gives -0.3.
            Assert.Equal(0.3f, MrManager.instance.xyPlane.transform.localPosition.y, 3);
            Slide("XYSlicerUISlider", 0.2f);
            Assert.Equal(-0.3f, MrManager.instance.xyPlane.transform.localPosition.y, 3);
            // Matched as a prefix because the float's printed digits after -0.3 are not fixed.
            Assert.True(Player.WasSent("RPC_MoveSlicer(xy, -0.3"));

            // Grabbing the plane moves the slider with it.
            ObjectManipulator grab = MrManager.instance.xyPlane.GetComponent<ObjectManipulator>();
            // Start the grab, move the plane and end it. At y 0.1 the slider follows to 0.1 + 0.5
            // = 0.6.
            grab.OnManipulationStarted.Invoke(new ManipulationEventData());
            MrManager.instance.xyPlane.transform.localPosition = new Vector3(0f, 0.1f, 0f);
            Player.Frames(1);
            grab.OnManipulationEnded.Invoke(new ManipulationEventData());
            Assert.Equal(0.6f, MrManager.instance.xySlider.SliderValue, 3);
            Assert.Equal(0.1f, MrManager.instance.xyPlane.transform.localPosition.y, 3);

            Player.Press("AllSlicersOffButton");
            Assert.False(MrManager.instance.xyPlane.gameObject.activeSelf);
            Assert.False(Player.Active("XYSlicerSlider"));

            Push("segment", "[\"uploads/mr/brain-seg.zip\"]");
            Accept();
            Assert.True(Player.Until(() => SegmentButton("roi") != null));
            // The first click loads segment1 under the volume's container, and the second click
            // removes it, leaving the list empty.
            SegmentButton("roi").GetComponent<Interactable>().TriggerOnClick();
            Assert.True(Player.Until(() => MrManager.instance.loadedSegmentationsMR.Any(s => s != null && s.name == "VolumeRenderedObject_segment1.nii")));
            Assert.Equal(Volume.volumeContainerObject.transform, MrManager.instance.loadedSegmentationsMR[0].transform.parent);
            SegmentButton("roi").GetComponent<Interactable>().TriggerOnClick();
            Assert.Empty(MrManager.instance.loadedSegmentationsMR);
            Assert.True(Player.WasSent("RPC_ToggleSegmentView(1) to OthersBuffered"));
        }

        [Fact]
        public void RenderModeTransferFunctionWindowRotationLodAndDelete()
        {
            TeacherInMr();
            LoadHead();
            // Loads default to isosurface rendering. The MIP button switches to the library's
            // MaximumIntensityProjectipon mode, as spelled there, and sends 1 to all, buffered.
            Assert.Equal(UnityVolumeRendering.RenderMode.IsosurfaceRendering, Volume.GetRenderMode());
            Player.Press("MipModeButton");
            Assert.Equal(UnityVolumeRendering.RenderMode.MaximumIntensityProjectipon, Volume.GetRenderMode());
            Assert.True(Player.WasSent("ChangeRenderModeRPC(1) to AllBuffered"));

            Player.Press("BlueTransferFunctionButton");
            // Pressing the blue button twice toggles back to the very default instance, compared
            // by reference.
            Assert.Same(MrManager.instance.blueTransferFunction, Volume.transferFunction);
            Player.Press("BlueTransferFunctionButton");
            Assert.Same(MrManager.instance.defaultTransferFunction, Volume.transferFunction);

            Slide("VisibleValueRangeSlider", 0.25f);
            Slide("VisibleValueRangeLengthSlider", 0.5f);
            // The window runs from the start slider's value to start plus length: 0.25 to 0.25 +
            // 0.5 = 0.75.
            Assert.Equal(new Vector2(0.25f, 0.75f), Volume.GetVisibilityWindow());
            Assert.True(Player.WasSent("UpdateVisibleValueRangeLengthRPC(0.25, 0.75) to OthersBuffered"));

            Transform container = Volume.volumeContainerObject.transform;
            Vector3 euler = container.eulerAngles;
            Player.Press("RotateLeftButton");
            Engine.Run(0.5f);
            // One press turns the container 15 degrees about y over about half a second; half a
            // degree of slack absorbs the easing.
            Assert.True(Quaternion.Angle(Quaternion.Euler(euler.x, euler.y + 15f, euler.z), container.rotation) < 0.5f);

            Material volume = Volume.meshRenderer.sharedMaterial;
            UnityEngine.Camera.main.transform.position = container.position;
            Player.Frames(1);
            // The sampling multiplier follows camera distance: -0.3 with the camera at the
            // container, 0.9 two units behind it.
            Assert.Equal(-0.3f, volume.GetFloat("_SamplingRateMultiplier"), 3);
            UnityEngine.Camera.main.transform.position = container.position + Vector3.back * 2f;
            Player.Frames(1);
            Assert.Equal(0.9f, volume.GetFloat("_SamplingRateMultiplier"), 3);

            Player.Press("DeleteExistingView");
            Assert.Null(Volume);
            Assert.True(Player.WasSent("RPC_DeleteCurrentView() to OthersBuffered"));
            Engine.Run(0.7f);
            // The delete button stays up briefly after use; 0.7 seconds is enough for it to hide.
            Assert.False(Player.Active("DeleteExistingView"));
        }

        [Fact]
        public void XRayBrightnessAndContrast()
        {
            Player.Boot("Rontgen", server: false);
            Slide("BrightnessSlider", 0.75f);
            Slide("ContrastSlider", 0.25f);
            Material image = Device.Find("XRayImage").GetComponent<Renderer>().material;
            // Both shader values come out at twice the slider value: 0.75 gives 1.5 and 0.25 gives
            // 0.5.
            Assert.Equal(1.5f, image.GetFloat("_Brightness"));
            Assert.Equal(0.5f, image.GetFloat("_Contrast"));
        }

        [Fact]
        public void MriSlicesByTheSliderAndTheNumPyVolume()
        {
            Player.Boot("SliderExample", server: false);
            Slide("MRISlider", 2f);
            Assert.Equal("slice2", Device.Find("MRIImageQuad").GetComponent<Renderer>().material.mainTexture.name);
            var volume = (Texture3D)Device.Find("NPYVolume").GetComponent<Renderer>().material.GetTexture("_MainTex");
            Assert.Equal(new[] { 8, 8, 8 }, new[] { volume.width, volume.height, volume.depth });
            // Expects voxel 1's alpha to be 32/255, about 0.1255, to three places.
            Assert.Equal(1f / 255f * 32f, volume.GetPixels()[1].a, 3);
        }

        [Fact]
        public void TheTwoDModeHidesTheVolumeAndShowsTheSlicesThenThreeDComesBack()
        {
            TeacherInMr();
            LoadHead();
            Player.Press("Activate2DButton");
            Engine.Run(1f);
            Assert.True(Player.Active("Viewing2DMode"));
            Assert.False(Player.Active("SliceRenderer"));
            // In 2D mode the volume's renderer is disabled, not destroyed, so the same Volume
            // returns with 3D.
            Assert.False(Volume.meshRenderer.enabled);
            Slide("MRISliceSlider", 1f);
            // This slider's value 1 picks "slice2", while the standalone MRISlider needed 2 for
            // the same texture.
            Assert.Equal("slice2", Device.Find("MRISliceQuad").GetComponent<Renderer>().material.mainTexture.name);

            Player.Press("Activate3DButton");
            Engine.Run(0.6f);
            Assert.False(Player.Active("Viewing2DMode"));
            Assert.True(Player.Active("SliceRenderer"));
        }

        [Fact]
        public void AHandlerThatThrowsIsLoggedAndThePlayerGoesOn()
        {
            TeacherInMr();
            var logged = new System.Collections.Generic.List<string>();
            // The handler is removed in finally so later tests do not keep logging into this list.
            Engine.Logged += logged.Add;
            try
            {
                // A second Device writing to TextWriter.Null runs the press without echoing its
                // result. Both that press and the mute event are expected to log a
                // NullReferenceException.
                new Device(System.IO.TextWriter.Null).Run("press MoveVolumeButton");
                Push("mute", "[]");
                Assert.True(Player.Until(() => logged.Count(l => l.StartsWith("Exception: System.NullReferenceException")) >= 2));
            }
            finally
            {
                Engine.Logged -= logged.Add;
            }
            // A load after the exceptions shows the player still responds.
            LoadHead();
        }

        [Fact]
        public void ThePortalsMuteAndKickReachThePlayerList()
        {
            Player.TeacherInClass();
            Assert.True(Joined(1));
            Push("mute", "[]");
            // The mute arrives asynchronously, so the test polls for the buffered UpdateMuteStatus
            // broadcast.
            Assert.True(Player.Until(() => Player.WasSent("UpdateMuteStatus(2, True) to AllBuffered")));

            Push("teacher-kick", "[]");
            Assert.True(Player.InScene("GameManager"));
            // The teacher kick is expected to leave the Photon room and return to GameManager.
            Assert.False(PhotonNetwork.InRoom);
        }

        [Fact]
        public void ThePortalsKickSendsTheNamedStudentOutOfTheClass()
        {
            Player.StudentInClass();
            Assert.True(Joined(1));
            // The kick event's name is the student's stored name plus "-kick", so only that
            // student reacts.
            Push(PlayerPrefs.GetString("name") + "-kick", "[]");
            Assert.True(Player.InScene("GameManager"));
            Assert.False(PhotonNetwork.InRoom);
        }

        [Fact]
        public void TheVolumesDataInterpolationAndARemoteLoadOfTheBundledVolume()
        {
            TeacherInMr();
            LoadHead();
            var data = (Texture3D)Volume.meshRenderer.material.GetTexture("_DataTex");
            // Flat index x + w·(y + w·z): dataset voxel (8,8,8) of the 16-cube is 2184, and
            // texture voxel (2,2,2) of a 4-wide texture is 42; the two values must match.
            Assert.Equal(Volume.dataset.data[(8 * 16 + 8) * 16 + 8], data.GetPixels()[(2 * 4 + 2) * 4 + 2].r);

            // The load turns cubic interpolation on; the button turns it off here as on the others.
            Player.Press("InterpolationButton");
            Assert.False(Volume.GetCubicInterpolationEnabled());
            Assert.True(Player.WasSent("ToggleInterpolationRPC() to OthersBuffered"));

            // Another client's load of the same file has the others load the segmentations of its folder.
            PhotonStandIn.Rpc("ada", MrManager.instance.GetComponent<PhotonView>(), "RPC_LoadNiftiFromStreamingAssets", "NiftiFiles/head.nii.gz");
            // Exact match: the remote load of the bundled head makes this client send the folder
            // "NiftiFiles" for a segment-all load.
            Assert.True(Player.WasSentExactly("RPC_LoadNiftiSegmentAll(NiftiFiles) to Others"));
        }

        [Fact]
        public void SegmentsLoadAgainAfterANewVolumeAndALaterArchiveBringsOnlyItsOwn()
        {
            TeacherInMr();
            LoadHead();
            Push("segment", "[\"uploads/mr/brain-seg.zip\"]");
            Accept();
            Assert.True(Player.Until(() => SegmentButton("roi") != null));
            SegmentButton("roi").GetComponent<Interactable>().TriggerOnClick();
            // Kept as a delegate so the same check can be polled and then read once after the
            // reload.
            Func<bool> segment1 = () => MrManager.instance.loadedSegmentationsMR.Any(s => s != null && s.name == "VolumeRenderedObject_segment1.nii");
            Assert.True(Player.Until(segment1));

            // A new volume takes the segment with it; another user's segment button loads it again.
            LoadHead();
            Player.Frames(1);
            // Loading a new volume drops its segments after one frame; a remote segment button RPC
            // reloads segment1.
            Assert.False(segment1());
            PhotonStandIn.Rpc("ada", MrManager.instance.GetComponent<PhotonView>(), "RPC_SegmentButtonListener", "segment1.nii");
            Assert.True(Player.Until(segment1));

            Push("segment", "[\"uploads/mr/brain-seg2.zip\"]");
            Accept();
            Assert.True(Player.Until(() => SegmentButton("Ivent") != null));
            Assert.NotNull(SegmentButton("tvent"));
            // The second archive's buttons replace the first archive's, so "roi" is gone.
            Assert.Null(SegmentButton("roi"));

            // A segmentation file from the portal is a segmentation on every client.
            Device.Find("SocketController").GetComponent<SocketController>().DownloadRequestSegmentation("uploads/mr/brain.nii.gz");
            Accept();
            Assert.True(Player.WasSent("TriggerNiftiLoadOnOtherClients(uploads/mr/brain.nii.gz, True) to Others"));
        }

        [Fact]
        public void ANonCubicNumPyVolumeHasItsLastAxisAlongTheTexturesWidth()
        {
            Player.Boot("SliderExample", server: false);
            // The folder is created under StreamingAssets and removed in finally, even when an
            // assertion fails.
            string folder = System.IO.Path.Combine(Application.streamingAssetsPath, "NpyTest");
            System.IO.Directory.CreateDirectory(folder);
            // The header, padded to 128 bytes with a trailing newline as the .npy format requires,
            // declares a C-ordered uint8 array of shape (2, 3, 4), so 2·3·4 = 24 zero data bytes
            // follow.
            byte[] header = System.Text.Encoding.Latin1.GetBytes("\u0093NUMPY\u0001\0v\0{'descr': '|u1', 'fortran_order': False, 'shape': (2, 3, 4), }".PadRight(127) + "\n");
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(folder, "BraTS20_Training_001_flair.npy"), header.Concat(new byte[24]).ToArray());
            try
            {
                GameObject copy = UnityEngine.Object.Instantiate(Device.Find("NPYVolume"));
                // The folder name is set on the copy before a frame runs, so it loads the test
                // file.
                copy.GetComponent<NPYLoader>().imagesFolderName = "NpyTest";
                Player.Frames(1);
                var volume = (Texture3D)copy.GetComponent<Renderer>().material.GetTexture("_MainTex");
                // The shape's axes come out reversed: the last axis, 4, becomes the width and the
                // first, 2, the depth.
                Assert.Equal(new[] { 4, 3, 2 }, new[] { volume.width, volume.height, volume.depth });
            }
            finally
            {
                System.IO.Directory.Delete(folder, true);
            }
        }
    }
}
