using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using UnityEngine;
using UnityStandIn;

namespace Start
{
    // Area N: the presentation scene "Lansman": the podium, the seat groups for 10, 20 and 50
    // attendees (each seat a chair that pushes a walking player back), the teleport points and
    // pad, the room's walls, the stage's offset zone and the master's menu; the player's seating,
    // laser and colliders.
    public static partial class Scenes
    {
        static void LansmanPrefabs()
        {
            Engine.Prefabs["Laser"] = () =>
            {
                var laser = new GameObject("Laser");
                laser.AddComponent<PhotonView>();
                laser.AddComponent<LineRenderer>().positionCount = 2;
                return laser;
            };
            // The presentation's player: the class player with the seat freeze, the laser that
            // its "Projection" gesture shows, its body collider and the collider the stage's
            // offset zone sees.
            Engine.Prefabs["LansmanPlayer"] = () =>
            {
                GameObject player = Engine.Prefabs["Player"]();
                player.name = "LansmanPlayer";
                LansmanPlayerParts(player, player.GetComponent<YeniGestureDetection>());
                return player;
            };
        }

        static void LansmanPlayerParts(GameObject player, YeniGestureDetection gestures)
        {
            BoxCollider body = player.AddComponent<BoxCollider>();
            body.center = new Vector3(0f, 0.9f, 0f);
            body.size = new Vector3(0.4f, 1.8f, 0.4f);
            GameObject offset = player.GetComponent<IKTargetFollowVRRig>().lansmanOffsetActivator;
            offset.tag = "OffsetTag";
            offset.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            player.AddComponent<FreezeCharacterControl>();

            NetworkPinchLaser laser = player.AddComponent<NetworkPinchLaser>();
            laser.laserPrefab = Resources.Load<GameObject>("Laser");
            Set(laser, "handGesture", gestures);
            Set(laser, "rightFingerTip", Child(player.transform, "RightFingerTip").transform);
        }

        static Transform Point(Transform parent, string name, Vector3 position, float yaw = 0f)
        {
            Transform point = (parent == null ? Root(name) : Child(parent, name)).transform;
            point.SetPositionAndRotation(position, Quaternion.Euler(0f, yaw, 0f));
            return point;
        }

        static BoxCollider Zone(string name, Vector3 position, Vector3 size)
        {
            BoxCollider box = Point(null, name, position).gameObject.AddComponent<BoxCollider>();
            box.isTrigger = true;
            box.size = size;
            return box;
        }

        static void Lansman()
        {
            // The headset under its rig, with the collider and body the boundaries' triggers see.
            GameObject cam = Camera();
            cam.AddComponent<BoxCollider>().size = new Vector3(0.3f, 0.3f, 0.3f);
            cam.AddComponent<Rigidbody>().isKinematic = true;
            ClassRoomParts();
            // The camera is kept within the hall's walls rather than the class rooms' 10 m square.
            CameraBoundsLimiter bounds = cam.GetComponent<CameraBoundsLimiter>();
            bounds.areaCenter = new Vector3(0f, 0f, 1f);
            bounds.areaSize = new Vector3(10f, 5f, 12f);
            roots.Find(r => r.name == "AvatarManager").GetComponent<AvatarManager>().playerPrefab = Resources.Load<GameObject>("LansmanPlayer");

            Transform podium = Point(null, "PodiumOrigin", new Vector3(0f, 0f, 5f), 180f);
            BoxCollider stage = Zone("Stage", new Vector3(0f, 0.5f, 5f), new Vector3(6f, 1f, 2f));
            stage.gameObject.AddComponent<LansmanOffset>().offsetAmount = new Vector3(0f, 0.3f, 0f);
            BoxCollider pad = Zone("PodiumTeleportPad", new Vector3(4f, 0f, 0f), new Vector3(1f, 2f, 1f));
            Set(pad.gameObject.AddComponent<PodiumTeleport>(), "defaultPosition", podium);
            Transform center = Point(null, "DefaultPoint", new Vector3(0f, 0f, 2f));
            Vector3[] walls = { new Vector3(-5.5f, 0f, 0f), new Vector3(5.5f, 0f, 0f), new Vector3(0f, 0f, -5.5f), new Vector3(0f, 0f, 7.5f) };
            for (int i = 0; i < walls.Length; i++)
                Set(Zone("Boundary" + (i + 1), walls[i], i < 2 ? new Vector3(1f, 3f, 16f) : new Vector3(14f, 3f, 1f)).gameObject.AddComponent<BoundriesController>(), "defaultPosition", center);

            TeleportController teleports = Root("TeleportPoints").AddComponent<TeleportController>();
            teleports.teleportPoints = new List<Transform>
            {
                Point(teleports.transform, "TeleportPoint1", new Vector3(0f, 0f, 3f)),
                Point(teleports.transform, "TeleportPoint2", new Vector3(-3f, 0f, -3f)),
                Point(teleports.transform, "TeleportPoint3", new Vector3(3f, 0f, -3f))
            };

            // Rows of chairs facing the podium, a group for each conference size, filled from the
            // front wall back. Seats at least 1.55 m apart on rows at least 1.35 m apart leave a
            // player that a chair pushes 0.5 m clear of the others; the smaller groups have room
            // to spare for the step the avatar trails the headset by. A cell stays empty where its
            // chair would touch the stage, the pad or a player standing at DefaultPoint or a
            // teleport point.
            LansmanManager manager = Root("LansmanManager").AddComponent<LansmanManager>();
            Set(manager, "chairCols", new List<Collider>());
            Set(manager, "seats", new Transform[0]);
            Vector3 chair = new Vector3(0.6f, 1f, 0.4f);
            var taken = new List<Bounds> { stage.bounds, pad.bounds };
            foreach (Transform point in new List<Transform>(teleports.teleportPoints) { center })
                taken.Add(new Bounds(point.position, new Vector3(0.4f, 1f, 0.4f)));
            foreach (int size in new[] { 10, 20, 50 })
            {
                Transform group = Child(manager.transform, "Seats" + size).transform;
                int columns = size == 50 ? 7 : 5;
                float across = size == 50 ? 1.55f : 1.62f, back = size == 50 ? 1.35f : 1.45f;
                for (int cell = 0, i = 0; i < size; cell++)
                {
                    Vector3 position = new Vector3((cell % columns - (columns - 1) / 2f) * across, 0f, 6f - back * (cell / columns));
                    if (taken.Exists(b => new Bounds(b.center, b.size + chair).Contains(position)))
                        continue;
                    Transform seat = Point(group, "Seat" + ++i, position);
                    seat.gameObject.AddComponent<BoxCollider>().size = chair;
                    seat.gameObject.AddComponent<Rigidbody>();
                    seat.gameObject.AddComponent<ChairBoundryController>();
                }
                Set(manager, "seats" + size + "Parent", group);
            }

            // The class parts' seated hand menu shows only while seated.
            GameObject sitting = roots.Find(r => r.name == "SittingHandMenu");
            roots.Remove(sitting);
            manager.sittingHandMenu = sitting.GetComponent<SittingHandMenu>();

            // The master's menu seats and frees the attendees; theirs steps through the teleport points.
            GameObject menu = Root("LansmanMenu");
            LansmanMenuButtonsAuthShow show = menu.AddComponent<LansmanMenuButtonsAuthShow>();
            show.masterButton = Clickable(menu.transform, "FreezeToggleButton", manager.ToggleFreezeCharacter).gameObject;
            show.normalButton = Clickable(menu.transform, "NextTeleportPointButton", teleports.IncrementAndTeleport).gameObject;
            ActivateRoots();
        }
    }
}
