/*
 * Registers the avatar prefab factories and builds the avatar parts of the class scenes and the
 * avatar creator scene. AvatarPrefabs puts two factories into Engine.Prefabs under the same names
 * the scene builders pass to Resources.Load. The Player factory only loads AvatarClickFx when a
 * Player is built, and by then both keys are registered. ClassAvatarParts hands the Player prefab
 * to the AvatarManager and adds the door's enter and exit triggers. AvatarCreatorWizard builds the
 * avatar link panel and the wardrobe, and gives the costume, colour and save components the same
 * list from costume.GetParentObjects().
 */
using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using Photon.Voice.PUN;
using Photon.Voice.Unity;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;

namespace Start
{
    // Area E: the networked player prefab, the class scenes' spawn and origin points, avatar
    // manager, voice menu and door, and the avatar creator with its wardrobe.
    public static partial class Scenes
    {
        /// <summary>
        /// Each avatar material is a new instance of the URP Lit shader, which Shader.Find looks up
        /// by this exact path at run time; the name is what tells the instances apart.
        /// </summary>
        static Material AvatarMaterial(string name)
        {
            return new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = name };
        }

        static void AvatarPrefabs()
        {
            // Registered first; the Player factory below loads it by this key for
            // AvatarCollisions.fx.
            Engine.Prefabs["AvatarClickFx"] = () =>
            {
                var fx = new GameObject("AvatarClickFx");
                fx.AddComponent<MeshRenderer>();
                return fx;
            };
            // The player AvatarManager and SpawnPlayers instantiate: IK rig, name tag, voice and
            // its icons, the click effect and the collider the doors see.
            Engine.Prefabs["Player"] = () =>
            {
                var player = new GameObject("Player");
                PhotonView view = player.AddComponent<PhotonView>();
                // Kinematic, so physics never moves the player, yet Unity still sends trigger
                // events when its collider enters the door's trigger boxes, which carry no
                // rigidbody of their own.
                player.AddComponent<Rigidbody>().isKinematic = true;
                Animator animator = player.AddComponent<Animator>();
                player.AddComponent<AudioSource>();
                // Transmitting is on from the start; Photon Voice's PhotonVoiceView works with the
                // Recorder and Speaker added on this same object.
                player.AddComponent<Recorder>().TransmitEnabled = true;
                player.AddComponent<Speaker>();
                player.AddComponent<PhotonVoiceView>();

                var body = Child<SkinnedMeshRenderer>(player.transform, "Body");
                body.sharedMaterial = AvatarMaterial("AvatarSkin");
                Transform head = Child(player.transform, "Head").transform;
                Child(head, "LeftEye");
                Child(head, "RightEye");
                // A solid 0.5 by 1.8 by 0.5 box, not a trigger, that the door's trigger boxes can
                // detect.
                Child<BoxCollider>(player.transform, "Material Swap Trigger").size = new Vector3(0.5f, 1.8f, 0.5f);

                // The rig gets the head target, skinned body, see-through proximity material,
                // character root and offset switch; the animator goes in through Set by field
                // name, like the other named fields below.
                IKTargetFollowVRRig rig = player.AddComponent<IKTargetFollowVRRig>();
                rig.enabled = false;
                rig.head = new VRMap { ikTarget = Child(player.transform, "HeadTarget").transform };
                rig.avatarSkinnedMesh = body;
                rig.proximityMaterial = AvatarMaterial("Transparent");
                rig.character = player;
                rig.lansmanOffsetActivator = Child(player.transform, "LansmanOffset");
                Set(rig, "animator", animator);

                // NetworkAvatar and the rig point at each other, and AvatarName hangs off the
                // NetworkAvatar, so each of the three can reach the others.
                NetworkAvatar avatar = rig.networkAvatar = player.AddComponent<NetworkAvatar>();
                avatar.vrRig = rig;
                AvatarName name = avatar.avatarName = player.AddComponent<AvatarName>();
                Set(name, "view", view);
                Set(name, "nameText", Child<TextMeshPro>(player.transform, "NameTag").gameObject);
                Set(player.AddComponent<MainPlayer>(), "vrRig", rig);

                VoiceController voice = player.AddComponent<VoiceController>();
                // The mic icon's click toggles voice, and the same icon object is also given to
                // AvatarName, so the name tag component and VoiceController share one icon.
                Interactable mic = Clickable(player.transform, "MicIcon", voice.OnToggle);
                Set(name, "micIcon", mic.gameObject);
                // The request icon accepts a speech request when clicked and is switched off as
                // soon as it is built.
                voice.requestIcon = Clickable(player.transform, "RequestIcon", voice.AcceptSpeechRequest).gameObject;
                voice.requestIcon.SetActive(false);
                PointersController pointers = player.AddComponent<PointersController>();
                Set(pointers, "pointerUp", Child(player.transform, "PointerUp"));
                Set(pointers, "pointerDown", Child(player.transform, "PointerDown"));

                // The voice status child gets three indicator meshes and two error texts, all its
                // own children, plus the PhotonVoiceView added above.
                VoiceManager status = Child<VoiceManager>(player.transform, "VoiceStatus");
                status.photonVoiceView = player.GetComponent<PhotonVoiceView>();
                status.targetObject = Child<MeshRenderer>(status.transform, "VoiceTarget").gameObject;
                status.transmissionTargetObject = Child<MeshRenderer>(status.transform, "TransmissionTarget").gameObject;
                status.photonVoiceNetworkStatusObject = Child<MeshRenderer>(status.transform, "NetworkStatus").gameObject;
                status.errorText = Child<TextMeshPro>(status.transform, "VoiceErrorText");
                status.NetworkerrorText = Child<TextMeshPro>(status.transform, "NetworkErrorText");

                AvatarCollisions collisions = player.AddComponent<AvatarCollisions>();
                Set(collisions, "view", view);
                collisions.fx = Resources.Load<GameObject>("AvatarClickFx");
                // A pointer click on the avatar goes to AvatarCollisions.OnAvatarClick, whose view
                // and click effect were set just above.
                player.AddComponent<PointerHandler>().OnPointerClicked.AddListener(collisions.OnAvatarClick);

                YeniGestureDetection gestures = player.AddComponent<YeniGestureDetection>();
                gestures.animator = animator;
                // Gestures() supplies the list the detector works with; the detector drives the
                // same Animator the rig was given.
                gestures.gestures = Gestures();
                Set(gestures, "view", view);
                PipAvatarParts(player);
                player.tag = "Player";
                return player;
            };
        }

        // What the class scenes hold for the avatars: where players spawn and stand, the avatar
        // manager, the voice menu and a door that shows who walks through it.
        static void ClassAvatarParts()
        {
            // The spawn point stands at (0, 0, 2) and carries the SpawnPoint tag, so it can be
            // found by tag.
            GameObject spawn = Root("SpawnPoint");
            spawn.tag = "SpawnPoint";
            spawn.transform.position = new Vector3(0f, 0f, 2f);
            Root("OriginPoint");
            GameObject manager = Root("AvatarManager");
            // The PhotonView sits beside AvatarManager because PUN routes RPCs and ownership
            // through a view on the same object.
            manager.AddComponent<PhotonView>();
            manager.AddComponent<AvatarManager>().playerPrefab = Resources.Load<GameObject>("Player");

            GameObject menu = Root("VoiceMenu");
            MuteAllUsers mute = menu.AddComponent<MuteAllUsers>();
            Interactable muteAll = Clickable(menu.transform, "MuteAllUsersButton");
            // The ButtonConfigHelper is looked up at click time from the button's own object and
            // passed in, so the toggle gets that button's config helper.
            muteAll.OnClick.AddListener(() => mute.ToggleMuteAllUsers(muteAll.GetComponent<ButtonConfigHelper>()));
            Clickable(menu.transform, "RequestToSpeakButton", mute.RequestToSpeakForMe);

            GameObject door = Root("Door");
            door.transform.position = new Vector3(3f, 1f, 0f);
            // Runs twice: enter = true builds DoorEnterTrigger, and enter = false builds
            // DoorExitTrigger.
            foreach (bool enter in new[] { true, false })
            {
                var swap = Child<AvatarMaterialSwap>(door.transform, enter ? "DoorEnterTrigger" : "DoorExitTrigger");
                swap.isEnterTrigger = enter;
                // A one-bit layer mask: Default is Unity's layer 0, so the mask is 1 << 0 = 1.
                swap.materialSwapLayer = 1 << LayerMask.NameToLayer("Default");
                // Each trigger is a 1 by 2 by 1 box, which the player's kinematic rigidbody and
                // solid collider can enter.
                BoxCollider box = swap.gameObject.AddComponent<BoxCollider>();
                box.isTrigger = true;
                box.size = new Vector3(1f, 2f, 1f);
            }
        }

        // Opened after the old register form: the avatar link to save, and the wardrobe whose
        // pieces and colours are saved and loaded.
        static void AvatarCreatorWizard()
        {
            Camera();
            GameObject creator = Root("AvatarCreator");
            CreateAvatar create = creator.AddComponent<CreateAvatar>();
            creator.AddComponent<AvatarPhotoManager>();
            // The create button and the save button both pass the extra "CreateAvatar" argument;
            // the save button sits in the save panel beside the link field.
            Clickable(creator.transform, "CreateAvatarButton", create.OnCreateAvatar, "CreateAvatar");
            create.savePanel = Child(creator.transform, "SavePanel", false);
            create.avatarURL = Field(create.savePanel.transform, "AvatarUrlInput");
            Clickable(create.savePanel.transform, "SaveAvatarButton", create.OnSaveAvatar, "CreateAvatar");

            GameObject wardrobe = Root("Wardrobe");
            CharacterCostume costume = wardrobe.AddComponent<CharacterCostume>();
            ColorController colors = wardrobe.AddComponent<ColorController>();
            CustomeSaver saver = wardrobe.AddComponent<CustomeSaver>();
            // parts and next are parallel arrays: index p pairs a part name with its NextX
            // handler, so the two must keep the same order and length, nine entries each.
            string[] parts = { "Body", "Cloth", "Hair", "Coat", "Mask", "Head", "Beard", "Croc", "Glasses" };
            UnityEngine.Events.UnityAction[] next = { costume.NextBody, costume.NextCloth, costume.NextHair, costume.NextCoat, costume.NextMask,
                costume.NextHead, costume.NextBeard, costume.NextCroc, costume.NextGlasses };
            for (int p = 0; p < parts.Length; p++)
            {
                GameObject parent = Child(wardrobe.transform, parts[p] + "Parent");
                for (int i = 1; i <= 2; i++)
                    Child<MeshRenderer>(parent.transform, parts[p] + i, i == 1).sharedMaterial = AvatarMaterial(parts[p] + i);
                // The field name is the lower-cased part plus Parent, e.g. "Cloth" gives
                // "clothParent".
                Set(costume, parts[p].ToLowerInvariant() + "Parent", parent);
                Button(wardrobe.transform, "Next" + parts[p] + "Button", next[p]);
            }
            // The first cloth has a lining, a second material.
            Renderer shirt = costume.GetParentObjects()[1].transform.GetChild(0).GetComponent<Renderer>();
            // Slot 0 keeps the shirt's existing material and slot 1 gets the lining, so the
            // renderer ends up with two materials.
            shirt.sharedMaterials = new[] { shirt.sharedMaterial, AvatarMaterial("Cloth1Lining") };
            Set(costume, "colorController", colors);
            Button(wardrobe.transform, "DefaultCostumeButton", costume.DefaultButton);

            // Three RGB sliders and a dropdown that picks the material they change; the controller
            // also gets the costume and the same parent list the costume holds.
            Transform panel = Child(wardrobe.transform, "ColorPanel").transform;
            Set(colors, "redSlider", Child<Slider>(panel, "RedSlider"));
            Set(colors, "greenSlider", Child<Slider>(panel, "GreenSlider"));
            Set(colors, "blueSlider", Child<Slider>(panel, "BlueSlider"));
            Set(colors, "changeDropdown", Child<Dropdown>(panel, "MaterialDropdown"));
            Set(colors, "characterCostume", costume);
            Set(colors, "parentObjects", costume.GetParentObjects());
            Button(panel, "ResetColorsButton", colors.ResetAllMaterials);

            // The saver gets the same parent list and colour controller, so saver, colours and
            // costume all index the same parent objects.
            Set(saver, "parentObjects", costume.GetParentObjects());
            Set(saver, "colorController", colors);
            Button(wardrobe.transform, "SaveCostumeButton", saver.SaveActiveChildrenByParentName);
            Button(wardrobe.transform, "LoadCostumeButton", saver.LoadAndActivateSavedObjects);
            // Comes last, after every root here and its wiring exist.
            ActivateRoots();
        }
    }
}
