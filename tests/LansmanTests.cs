/*
 * Checks the conference scene: where the master and the attendees stand, how the master seats,
 * freezes and frees attendees, and how a frozen player is held. It also checks how teleport
 * points, the pad, chairs and the stage move a player, and how the master's pointing gesture makes
 * a laser that others see. TeacherInLansman and StudentInLansman bring the local player in as
 * master or attendee and wait for the avatar. Remote players are made with
 * PhotonStandIn.Instantiate and act through PhotonStandIn.Rpc. Walk turns hall coordinates into
 * head offsets.
 */
using System;
using System.Linq;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using Start;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class LansmanTests : IDisposable
    {
        // Pinch, thumb, index, middle, ring, pinky: the index out, the other fingers curled.
        const string Projection = "curl 1 0 1 1 1";

        public void Dispose()
        {
            // xUnit makes a new instance for each test and disposes it afterwards, so the right
            // hand is untracked before the next test starts.
            HandJointUtils.service.Track(Handedness.Right, null);
        }

        static Transform Cam
        {
            get { return Camera.main.transform; }
        }

        // The headset walks to a point of the hall, wherever the playspace stands.
        static void Walk(float x, float z)
        {
            // Device.Head takes the head's offset from the playspace, so the playspace position is
            // subtracted. For example, with the playspace at (1, 0, -2), Walk(3, 0) sends "2 0 2".
            // Invariant formatting keeps the decimal point a dot in any culture.
            Vector3 playspace = MixedRealityPlayspace.Transform.position;
            Device.Head(FormattableString.Invariant($"{x - playspace.x} 0 {z - playspace.z}"));
        }

        static void AssertAt(float x, float z)
        {
            Assert.Equal(new Vector2(x, z), new Vector2(Cam.position.x, Cam.position.z));
        }

        // The teacher opens the conference and takes the players who joined the waiting room in.
        static void TeacherInLansman(params string[] nicks)
        {
            Player.TeacherOpensRoom("Conference");
            foreach (string nick in nicks)
                PhotonStandIn.Join(nick);
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Lansman"));
            Assert.True(Player.Until(() => Player.Mine != null));
        }

        // A student accepted into the teacher's running conference, the avatar loaded.
        static void StudentInLansman()
        {
            Player.StudentAccepted("course-2", "Conference", "Lansman");
            Assert.True(Player.Until(() => Player.Mine != null && Player.Mine.GetComponent<IKTargetFollowVRRig>().enabled));
        }

        [Fact]
        public void TheMasterStandsAtThePodiumAndSeatsAndFreesTheAttendees()
        {
            TeacherInLansman("ada", "bob");
            Engine.Run(2f);
            // After two seconds the master is expected at the podium, (0, 5), turned 180°.
            AssertAt(0f, 5f);
            Assert.Equal(180f, Cam.eulerAngles.y, 1);
            Assert.True(Player.Active("FreezeToggleButton"));
            Assert.False(Player.Active("NextTeleportPointButton"));
            // With neither the 10-seat nor the 50-seat group active, the seats in use are those of
            // Seats20.
            Assert.False(Player.Active("Seats10") || Player.Active("Seats50"));
            FreezeCharacterControl ada = PhotonStandIn.Instantiate("ada", "LansmanPlayer", new Vector3(0f, 0f, 2f), Quaternion.identity).GetComponent<FreezeCharacterControl>();
            PhotonStandIn.Instantiate("bob", "LansmanPlayer", new Vector3(1f, 0f, 2f), Quaternion.identity);
            Player.Frames(2);

            // Nobody is seated yet: the first press frees, the second seats by join order and freezes.
            Player.Press("FreezeToggleButton");
            Player.Press("FreezeToggleButton");
            // Seats are expected 1.62 apart in x on the row at z 3.10: ada, who joined first,
            // takes -3.24 and bob takes -1.62. One buffered freeze message goes out per attendee.
            Assert.True(Player.WasSent("TeleportCamera((-3.24, 0.00, 3.10), 0) to ada") && Player.WasSent("TeleportCamera((-1.62, 0.00, 3.10), 0) to bob"));
            Assert.Equal(2, PhotonStandIn.Sent.Count(s => s == "SetFreezeState(True) to AllBuffered"));
            Assert.True(ada.isFreezed);
            Assert.All(Device.Find("Seats20").GetComponentsInChildren<BoxCollider>(), c => Assert.False(c.enabled));
            ada.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
            Player.Frames(1);
            // A frozen avatar turned to 90° is expected back at 45° after one frame, and the seat
            // colliders stay off until the attendees are freed.
            Assert.Equal(45f, ada.transform.eulerAngles.y, 1);

            Player.Press("FreezeToggleButton");
            Assert.False(ada.isFreezed);
            Assert.All(Device.Find("Seats20").GetComponentsInChildren<BoxCollider>(), c => Assert.True(c.enabled));
        }

        [Fact]
        public void ATenPersonConferenceSeatsItsAttendeesInTheTenSeatGroup()
        {
            Player.TeacherOpensRoom("Conference");
            // Setting the size to 10 before the class loads makes Seats10 active instead. Its
            // first seat is expected at the same spot as the first seat of Seats20.
            ModuleManager.instance.isConceferenceModuleActive = 10;
            PhotonStandIn.Join("ada");
            Player.Press("GoClassButton");
            Assert.True(Player.Until(() => Player.Mine != null) && Player.Active("Seats10"));
            PhotonStandIn.Instantiate("ada", "LansmanPlayer", new Vector3(0f, 0f, 2f), Quaternion.identity);
            Player.Frames(2);
            Player.Press("FreezeToggleButton");
            Player.Press("FreezeToggleButton");
            Assert.True(Player.WasSent("TeleportCamera((-3.24, 0.00, 3.10), 0) to ada"));
        }

        [Fact]
        public void AnAttendeeIsHeldAtTheSeatTillFreed()
        {
            StudentInLansman();
            Assert.True(Player.Active("NextTeleportPointButton"));
            Assert.False(Player.Active("FreezeToggleButton"));
            PhotonView view = Player.Mine.GetComponent<PhotonView>();
            PhotonStandIn.Rpc("teacher", view, "TeleportCamera", new Vector3(1f, 0f, -2f), 0f);
            PhotonStandIn.Rpc("teacher", view, "SetFreezeState", true);
            Engine.Run(2f);
            AssertAt(1f, -2f);
            Assert.True(Player.Active("SittingHandMenu"));

            // The head moves to x 3 and turns 90°, yet the camera is expected to stay on the seat
            // and turn only to 45°.
            Device.Head("3 0 0 90");
            Player.Frames(1);
            AssertAt(1f, -2f);
            Assert.Equal(45f, Cam.eulerAngles.y, 1);

            PhotonStandIn.Rpc("teacher", view, "SetFreezeState", false);
            // Once the player is freed, the same head position is followed again, which puts the
            // camera at (3, 0).
            Device.Head("3 0 0");
            Player.Frames(1);
            AssertAt(3f, 0f);
            Assert.False(Player.Active("SittingHandMenu"));
        }

        [Fact]
        public void OnAHeadsetTheSeatHoldsThePlayspaceAndLeavesTheHeadToItsTracking()
        {
            // The build variable is cleared in finally, so other tests run without it.
            Environment.SetEnvironmentVariable("STANDIN_BUILD", "quest");
            try
            {
                StudentInLansman();
                PhotonView view = Player.Mine.GetComponent<PhotonView>();
                PhotonStandIn.Rpc("teacher", view, "TeleportCamera", new Vector3(1f, 0f, -2f), 0f);
                PhotonStandIn.Rpc("teacher", view, "SetFreezeState", true);
                Engine.Run(2f);
                MixedRealityPlayspace.Transform.rotation = Quaternion.Euler(0f, 90f, 0f);
                Device.Head("0 0 0.5");
                Player.Frames(1);
                // On the headset the seat holds the playspace instead of the camera. Its yaw, set
                // to 90°, is expected back at 45° and its position on the seat, while the camera
                // keeps the 0.5 m head offset.
                Assert.Equal(45f, MixedRealityPlayspace.Transform.eulerAngles.y, 1);
                Assert.Equal(new Vector2(1f, -2f), new Vector2(MixedRealityPlayspace.Transform.position.x, MixedRealityPlayspace.Transform.position.z));
                Assert.Equal(0.5f, Vector3.Distance(MixedRealityPlayspace.Transform.position, Cam.position), 3);
            }
            finally
            {
                Environment.SetEnvironmentVariable("STANDIN_BUILD", null);
            }
        }

        [Fact]
        public void TeleportPointsThePodiumPadWallsChairsAndTheStageMoveThePlayer()
        {
            StudentInLansman();
            Player.Press("NextTeleportPointButton");
            AssertAt(-3f, -3f);

            Walk(0f, -5f);
            Player.Frames(2);
            // Walking to (0, -5) is expected to end at (0, 2) instead.
            AssertAt(0f, 2f);

            // The pad takes the headset to the podium, on the stage that lifts the avatar.
            IKTargetFollowVRRig rig = Player.Mine.GetComponent<IKTargetFollowVRRig>();
            Walk(4f, 0f);
            Player.Frames(2);
            // The pad at (4, 0) puts the player at (0, 5), where the avatar's offset is raised by
            // 0.3 in y. Walking to (0, 2) resets it.
            AssertAt(0f, 5f);
            Assert.True(Player.Until(() => rig.lansmanOffset == new Vector3(0f, 0.3f, 0f), 1f));
            Walk(0f, 2f);
            Assert.True(Player.Until(() => rig.lansmanOffset == Vector3.zero, 1f));

            // Walking into a free chair pushes the player back off it.
            Walk(-1.62f, -1.25f);
            Player.Frames(10);
            // The chair at z -1.25 pushes the player 0.5 back, to z -1.75, and the avatar follows
            // to two decimals.
            AssertAt(-1.62f, -1.75f);
            Assert.Equal(-1.75f, Player.Mine.transform.position.z, 2);
        }

        [Fact]
        public void AWalkDownTheMiddleColumnOfSeatsReachesTheOpenFloorBehind()
        {
            // In 10 cm steps through Seats20's middle chairs, each pushing the walker off.
            StudentInLansman();
            // The loop runs z from 4 down to -3.5 (4 - 0.1 × 75), one frame per step. The final
            // walk to -4.5 then lands on open floor with nothing pushing back.
            for (int step = 0; step < 76; step++)
            {
                Walk(0f, 4f - 0.1f * step);
                Player.Frames(1);
            }
            Walk(0f, -4.5f);
            Player.Frames(2);
            AssertAt(0f, -4.5f);
        }

        [Fact]
        public void TheMastersProjectionGestureShowsALaserForEveryone()
        {
            TeacherInLansman("ada");
            Engine.Run(2f);
            Device.Hand("right", "0.2 1.2 4.5");
            Device.Hand("right", Projection);
            GameObject laser = Device.Find("Laser(Clone)");
            LineRenderer line = laser.GetComponent<LineRenderer>();
            // The laser starts 0.08 above the hand and runs 5 m along +z, so its end is (0.2,
            // 1.28, 9.5). The same start and direction go to the others together with the laser's
            // view id.
            Assert.Equal(new Vector3(0.2f, 1.28f, 9.5f).ToString(), line.GetPosition(1).ToString());
            int id = laser.GetComponent<PhotonView>().ViewID;
            Assert.True(Player.WasSent($"RPC_UpdateLaser((0.20, 1.28, 4.50), (0.00, 0.00, 1.00), {id}) to Others"));
            Assert.Equal(6, Cam.parent.gameObject.layer);

            Device.Hand("right", "curl 0 0 0 0 0");
            Player.Frames(1);
            Assert.Null(Device.Find("Laser(Clone)"));
            // The destroy message is buffered, so clients that join later also receive it. While
            // the laser exists, the camera's parent is on layer 6.
            Assert.True(Player.WasSent($"RPC_DestroyLaser({id}) to OthersBuffered"));
            Assert.Equal(0, Cam.gameObject.layer);
        }

        [Fact]
        public void AnAttendeeSeesTheMastersLaserAndMakesNone()
        {
            StudentInLansman();
            Device.Hand("right", "0 1 0");
            Device.Hand("right", Projection);
            Assert.Null(Device.Find("Laser(Clone)"));

            PhotonView master = PhotonStandIn.Instantiate("teacher", "LansmanPlayer", new Vector3(0f, 0f, 5f), Quaternion.identity).GetComponent<PhotonView>();
            GameObject laser = PhotonStandIn.Instantiate("teacher", "Laser", Vector3.zero, Quaternion.identity);
            int id = laser.GetComponent<PhotonView>().ViewID;
            PhotonStandIn.Rpc("teacher", master, "RPC_UpdateLaser", new Vector3(0f, 1f, 5f), Vector3.back, id);
            // The master's update, with origin (0, 1, 5) and the back direction, puts the end 5 m
            // along that direction, at (0, 1, 0).
            Assert.Equal(new Vector3(0f, 1f, 0f), laser.GetComponent<LineRenderer>().GetPosition(1));
            PhotonStandIn.Rpc("teacher", master, "RPC_DestroyLaser", id);
            Player.Frames(1);
            Assert.Null(Device.Find("Laser(Clone)"));
        }
    }
}
