/*
 * Builds the picture-in-picture rig of a class scene and wires the player avatar it follows.
 * ClassPip gives a PIPManager its own PhotonView and fills its camera, repel trigger, screen, size
 * button, FOV slider, Android toggle, four pin points and their focus buttons. It then adds two
 * grabbable networked models and the view-only and seated hand menus. PipAvatarParts points a
 * player's follower and name tag at the two view-only hand menus, which PipPrefabs registers in
 * Engine.Prefabs under the same names that PipAvatarParts loads.
 */
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using Photon.Pun;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

namespace Start
{
    // Area M: the class scenes' picture-in-picture camera with its inset, pin points, buttons and
    // the models that frame themselves when grabbed, the view-only and seated hand menus, and the
    // avatar's part the PIP follows.
    public static partial class Scenes
    {
        static void ClassPip()
        {
            GameObject root = Root("PIPManager");
            PIPManager pip = root.AddComponent<PIPManager>();
            pip.pw = root.AddComponent<PhotonView>();
            pip.pipCamera = Child<Camera>(root.transform, "PIPCamera");
            // The repel trigger is a child of the PIP camera, so it moves with the camera.
            pip.pipRepelTrigger = Child<SphereCollider>(pip.pipCamera.transform, "PIPRepel");
            pip.pipRepelTrigger.isTrigger = true;
            // Unity reports trigger contacts only when one of the colliders has a Rigidbody;
            // making it kinematic keeps physics from moving the camera's trigger.
            pip.pipRepelTrigger.gameObject.AddComponent<Rigidbody>().isKinematic = true;
            CameraRepel repel = pip.pipRepelTrigger.gameObject.AddComponent<CameraRepel>();
            // The layer index becomes a one-bit mask, e.g. layer 8 gives 1 << 8 = 256.
            repel.repelLayer = 1 << LayerMask.NameToLayer("PIPCameraRepel");
            repel.isRepelActive = true;

            Transform content = (pip.content = Child(root.transform, "PIPContent")).transform;
            pip.pipRect = Child<RectTransform>(content, "PIPScreen");
            pip.sizeChangeButtonRect = Child<RectTransform>(content, "PIPSizeButton");
            pip.sizeChangeButtonRect.gameObject.AddComponent<Button>().onClick.AddListener(pip.SwitchScreenSize);
            pip.sizeChangeIcon = Child<Image>(pip.sizeChangeButtonRect, "PIPSizeIcon");
            // The sprites are added in this order, so index 0 is Enlarge and index 1 is Shrink;
            // each is a 1×1 texture named after its icon.
            foreach (string icon in new[] { "Enlarge", "Shrink" })
                pip.sizeChangeSprites.Add(Sprite.Create(new Texture2D(1, 1) { name = icon }, new Rect(0, 0, 1, 1), Vector2.zero));
            pip.sliderRect = Child<RectTransform>(content, "PIPSlider");
            pip.sliderRect.gameObject.AddComponent<Slider>().onValueChanged.AddListener(pip.UpdateFOV);
            pip.videoBarObjects.Add(Child(content, "PIPVideoBar", false));
            pip.documentView = Child(content, "DocumentView");

            pip.pipButtonAndroid = Button(root.transform, "PIPButtonAndroid", pip.TogglePIPAndroid);
            pip.pipButtonAndroid.image = pip.pipButtonAndroid.gameObject.AddComponent<Image>();
            pip.pipActiveColor = Color.green;
            pip.pipInactiveColor = Color.gray;
            // The pins lie along x at i - 1.5, giving -1.5, -0.5, 0.5 and 1.5, one metre apart and
            // centred on zero. Each focus button stores its own i, so button i matches
            // pipPinPoints[i], because the pins are added in loop order.
            for (int i = 0; i < 4; i++)
            {
                Transform pin = Child(root.transform, "PIPpin:" + i).transform;
                pin.position = new Vector3(i - 1.5f, 1.6f, -1f);
                pip.pipPinPoints.Add(pin);
                PIPFocusButton focus = Child<PIPFocusButton>(root.transform, "PIPPinButton" + i);
                focus.pinPointIndex = i;
                focus.gameObject.AddComponent<Interactable>().OnClick.AddListener(focus.SetCameraToPinPoint);
            }
            Clickable(root.transform, "FollowTeacherButton", pip.SetOthersCameraToAvatar);
            // The VolumeRotateButtons prefab is instantiated under the PIP root; passing true to
            // GetComponentsInChildren also finds buttons on inactive objects, so every one of them
            // is flagged.
            GameObject rotate = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("VolumeRotateButtons"), root.transform);
            foreach (VolumeRotateButton button in rotate.GetComponentsInChildren<VolumeRotateButton>(true))
                button.isClassRoom = true;

            // Each tuple pairs a model name with its x position: the skull stands at (1, 1, 1) and
            // the heart at (1.6, 1, 1), both scaled to 0.3.
            foreach (var (name, x) in new[] { ("SkullModel", 1f), ("HeartModel", 1.6f) })
            {
                GameObject model = Root(name);
                model.transform.position = new Vector3(x, 1f, 1f);
                model.transform.localScale = Vector3.one * 0.3f;
                model.AddComponent<PhotonView>();
                model.AddComponent<BoxCollider>();
                model.AddComponent<ObjectManipulator>();
                model.AddComponent<PIPAddressablesHelper>();
            }

            GameObject viewOnly = Root("ViewOnlyMenu");
            viewOnly.AddComponent<ClosePIPTestHandMenu>().content = Child(viewOnly.transform, "ViewOnlyMenuContent");
            // The toggle sits under the PIP root and calls a CallClosePIPTestHandMenu that is also
            // added to that root, not to the view-only menu.
            Child<Toggle>(root.transform, "ViewOnlyMenuToggle").onValueChanged.AddListener(root.AddComponent<CallClosePIPTestHandMenu>().OnCall);

            SittingHandMenu seated = Root("SittingHandMenu").AddComponent<SittingHandMenu>();
            // Both buttons are made here with no click handler and handed to Set under the seated
            // menu's member names.
            Set(seated, "closePipButton", Clickable(seated.transform, "SittingClosePipButton"));
            Set(seated, "requestToSpeakButton", Clickable(seated.transform, "SittingRequestToSpeakButton"));
        }

        // The avatar the PIP follows (from its flattened position, behind it) and the view-only
        // hand menu its name tag spawns.
        static void PipAvatarParts(GameObject player)
        {
            // The player object must already carry a PhotonView and an AvatarName, as both are
            // read with GetComponent, which returns null when the component is absent.
            PIPFollowAvatar follow = player.AddComponent<PIPFollowAvatar>();
            follow.pw = player.GetComponent<PhotonView>();
            follow.avatarToFollow = player.transform;
            follow.avatarToFollowLeftHand = Child(player.transform, "LeftHand").transform;
            // The PIP keeps 1.5 m above and 1 m behind the followed avatar.
            follow.avatarFollowOffset = new Vector3(0f, 1.5f, -1f);
            AvatarName name = player.GetComponent<AvatarName>();
            Set(name, "handMenuSolver", Resources.Load<GameObject>("HandMenuClassViewOnly").GetComponent<SolverHandler>());
            Set(name, "handMenuSolverMR", Resources.Load<GameObject>("HandMenuMRViewOnly").GetComponent<SolverHandler>());
        }

        static void PipPrefabs()
        {
            // A C# foreach gives each pass its own name, so each factory builds a menu with its
            // own name and its own ViewOnlyPanel child, on every call.
            foreach (string name in new[] { "HandMenuClassViewOnly", "HandMenuMRViewOnly" })
            {
                Engine.Prefabs[name] = () =>
                {
                    var menu = new GameObject(name);
                    menu.AddComponent<SolverHandler>();
                    Child(menu.transform, "ViewOnlyPanel");
                    return menu;
                };
            }
        }
    }
}
