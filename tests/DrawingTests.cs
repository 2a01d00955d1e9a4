/*
 * Checks chalkboard drawing by driving the scene through Player and Device, then reading the
 * TrailRenderer strokes, the PaintBrushController instance and the Photon messages sent. Most
 * tests start from Stroke, which leaves exactly one three-point trail, and then change the board,
 * the brush or a remote player's brush. Move and Stroke advance frames after each step, so the
 * drawing code sees every position before the next check.
 */
using System.Linq;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Photon.Pun;
using Start;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class DrawingTests
    {
        static PaintBrushController Brush
        {
            get { return PaintBrushController.instance; }
        }

        /// <summary>
        /// This looks the trails up again on every read, so a count also covers strokes made or
        /// destroyed since the last read.
        /// </summary>
        static TrailRenderer[] Trails
        {
            get { return Object.FindObjectsOfType<TrailRenderer>(); }
        }

        static void Move(string name, float x, float y, float z)
        {
            // Device.Move returns text starting with "moved" when it has moved the named object.
            // The three frames give the marker or board code time to react before the caller
            // checks anything.
            Assert.StartsWith("moved", Device.Move(name, $"{x} {y} {z}"));
            Player.Frames(3);
        }

        // The teacher in class with the chalkboard mode on draws a stroke of three points.
        static TrailRenderer Stroke()
        {
            Player.TeacherInClass();
            Player.Press("ChalkboardModeButton");
            Move("Marker", 0f, 0f, 1.89f);
            Move("Marker", 0.3f, 0.1f, 1.89f);
            Move("Marker", 0.6f, 0.1f, 1.89f);
            // Backing off to z 1.5 ends the stroke without adding a point, so the trail keeps the
            // three positions drawn at z 1.89. Assert.Single fails unless exactly one trail
            // exists.
            Move("Marker", 0.6f, 0.1f, 1.5f);
            return Assert.Single(Trails);
        }

        [Fact]
        public void TheMarkerOnTheChalkboardDrawsAStrokeThatEveryClientGets()
        {
            TrailRenderer trail = Stroke();

            Assert.True(Brush.isChalkboardMode);
            Assert.True(Player.WasSentExactly("RPC_ChangeChalkboardMode() to AllBuffered"));
            // The vectors are compared as their rounded text, so float error cannot fail the test.
            // The marker at z 1.89 is expected to leave its point 0.1 further on, at z 1.99.
            Assert.Equal(new Vector3(0.3f, 0.1f, 1.99f).ToString(), trail.GetPosition(1).ToString());
            Assert.Equal(3, trail.positionCount);
            Assert.Equal(Device.Find("Chalkboard").transform, trail.transform.parent);
            Assert.True(Player.WasSentExactly("BroadcastBrush(@teacher, 0.5, 0.5, 0.5, 1) to All"));
            Assert.True(Player.WasSentExactly("BrushDestroyerBroadcast(@teacher) to Others"));

            // Ada's stroke, in her red, follows the brush controller here until she lifts her marker.
            PhotonStandIn.Rpc("ada", Player.View("BrushController"), "BroadcastBrush", PhotonStandIn.Find("ada"), 1f, 0f, 0f, 1f);
            // Ada's brush call makes a second trail. Single with a predicate then needs exactly
            // one trail besides the teacher's.
            Move("Marker", -0.5f, 0f, 1.5f);
            TrailRenderer hers = Trails.Single(t => t != trail);
            Assert.Equal(Color.red, hers.startColor);
            // Her trail follows the marker and sits 0.1 further in z, so marker z 1.5 gives 1.6.
            Assert.Equal(new Vector3(-0.5f, 0f, 1.6f).ToString(), hers.transform.position.ToString());
            PhotonStandIn.Rpc("ada", Player.View("BrushController"), "BrushDestroyerBroadcast", PhotonStandIn.Find("ada"));
            Move("Marker", 0f, 0f, 1.5f);
            // After her destroyer call the trail stops following, so moving the marker to the
            // origin leaves it at (-0.5, 0, 1.6).
            Assert.Equal(new Vector3(-0.5f, 0f, 1.6f).ToString(), hers.transform.position.ToString());
        }

        [Fact]
        public void OnAndroidATouchOnTheChalkboardDraws()
        {
            Player.TeacherInClass();
            GlobalVariables.instance.isAndroid = true;
            Device.Find("Marker").SetActive(false);
            Camera.main.transform.position = Vector3.zero;
            Player.Press("ChalkboardModeButton");
            // The marker is switched off, so only touches draw. With the camera at the origin, the
            // first touch is expected to put point 0 at (0, 0, 1.99) and the touch at 1200 to push
            // point 1 past x 0.2; lifting ends the stroke at two points.
            Assert.Equal("finger at 960 540", Device.Touch("960", "540"));
            Player.Frames(3);
            Device.Touch("1200", "540");
            Player.Frames(3);
            Device.Touch("up", "");
            Player.Frames(3);

            TrailRenderer trail = Assert.Single(Trails);
            Assert.Equal(2, trail.positionCount);
            Assert.Equal(new Vector3(0f, 0f, 1.99f), trail.GetPosition(0));
            Assert.True(trail.GetPosition(1).x > 0.2f);
            Assert.False(trail.GetComponent<FollowBrushController>().CanFollow);
            // The input system is expected to be off while drawing by touch; pressing the mode
            // button again turns it back on.
            Assert.False(((MixedRealityInputSystem)CoreServices.InputSystem).IsEnabled);
            Player.Press("ChalkboardModeButton");
            Assert.True(((MixedRealityInputSystem)CoreServices.InputSystem).IsEnabled);
        }

        [Fact]
        public void ThePaletteThePickerAndTheSliderChangeTheBrush()
        {
            TrailRenderer trail = Stroke();

            Player.Press("PaletteBlue");
            Assert.Equal(Color.blue, Brush.selectedColor);
            // Palette index 3 gives blue, and index 2, which Ada sends below, gives green.
            Assert.True(Player.WasSentExactly("ChangeColorPhoton(3) to AllBuffered"));
            Assert.EndsWith("set to 1", Device.Set("ColorPickerRed", "1"));
            // Setting only red to 1 is expected to give (1, 0.5, 0.5), sent to every client as one
            // colour message. A slider value of 0.3 becomes a width of 0.03.
            Assert.Equal(new Color(1f, 0.5f, 0.5f), Brush.pencilMaterial.color);
            Assert.True(Player.WasSentExactly("OnColorChangedPhoton(1, 0.5, 0.5, 1) to AllBuffered"));
            Device.Set("BrushSizeSlider", "0.3");
            Assert.Equal(0.03f, trail.startWidth, 5);

            PhotonStandIn.Rpc("ada", Player.View("Palette"), "ChangeColorPhoton", 2);
            Assert.Equal(Color.green, Brush.selectedColor);

            // Only the master client changes the colour.
            PhotonNetwork.SetMasterClient(PhotonStandIn.Find("ada"));
            // Two frames let the master switch take effect. After that, neither the local palette
            // nor the picker changes the colour, so it stays Ada's green.
            Player.Frames(2);
            Player.Press("PaletteRed");
            Device.Set("ColorPickerGreen", "0");
            Assert.Equal(Color.green, Brush.selectedColor);
        }

        [Fact]
        public void StrokesRideWithTheBoardAndAreErasedOrDeleted()
        {
            TrailRenderer trail = Stroke();

            Move("Chalkboard", 0f, 1f, 2f);
            // The trail is a child of the board, so moving the board is expected to raise point 1
            // by 1 in y while keeping all three points.
            Assert.Equal(new Vector3(0.3f, 1.1f, 1.99f).ToString(), trail.GetPosition(1).ToString());
            Assert.Equal(3, trail.positionCount);

            Move("Eraser", 0.6f, 1.1f, 1.5f);
            Player.Press("Eraser");
            Assert.Equal(Vector3.zero, trail.GetPosition(2));
            Assert.NotEqual(Vector3.zero, trail.GetPosition(1));
            Player.Press("EraseAllButton");
            // The eraser placed over point 2 zeroes only that point. Erase all empties the trail
            // but keeps it; delete all removes every trail.
            Assert.Equal(0, trail.positionCount);

            Player.Press("DeleteAllBrushesButton");
            Assert.Empty(Trails);
            Assert.True(Player.WasSentExactly("DeleteAllBrushesPhoton() to Others"));
            PhotonStandIn.Rpc("ada", Player.View("BrushController"), "BroadcastBrush", PhotonStandIn.Find("ada"), 1f, 1f, 1f, 1f);
            PhotonStandIn.Rpc("ada", Player.View("BrushController"), "DeleteAllBrushesPhoton");
            // Destroyed objects go at the end of the frame, so one frame passes before checking
            // that Ada's new brush is gone as well.
            Player.Frames(1);
            Assert.Empty(Trails);
        }
    }
}
