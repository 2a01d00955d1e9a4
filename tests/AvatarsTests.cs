/*
 * Tests avatars in the shared class scenes and in the avatar creator. Remote players are simulated
 * by PhotonStandIn, which instantiates their Player objects, delivers their RPCs and removes them
 * when they leave. Own actions are driven by Player and Device input, and what reaches the network
 * is checked with Player.WasSent and PhotonStandIn.Sent. Loading is judged by whether an avatar's
 * IKTargetFollowVRRig is enabled, so most steps wait for that before they touch a rig. The creator
 * tests check the colours through each renderer's _BaseColor and the saved JSON file under
 * persistentDataPath.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using StandIn.Server;
using Start;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class AvatarsTests : IDisposable
    {
        /// <summary>
        /// The avatar id sent with RPC_SetPlayerAvatar. The loaded body mesh is expected to be
        /// named after the models link built from it.
        /// </summary>
        const string Model = "66913230d77fc1238cb0aa6b";

        public void Dispose()
        {
            // xUnit calls Dispose after each test. Clearing the left-hand tracking here keeps a
            // hand set by one test out of the next.
            HandJointUtils.service.Track(Handedness.Left, null);
        }

        static IKTargetFollowVRRig Rig(GameObject avatar)
        {
            return avatar.GetComponent<IKTargetFollowVRRig>();
        }

        static Transform Part(GameObject avatar, string name)
        {
            return avatar.GetComponentsInChildren<Transform>(true).First(t => t.name == name);
        }

        static bool Loaded(GameObject avatar)
        {
            // An avatar counts as loaded once its rig component is enabled.
            return Rig(avatar).enabled;
        }

        // The teacher's class with a remote player whose avatar has come in and loaded.
        static GameObject ClassWith(string nick)
        {
            Player.TeacherOpensRoom();
            PhotonStandIn.Join(nick);
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));
            // The remote player is added only after the local avatar has loaded, so both rigs
            // exist before any remote RPC arrives.
            Assert.True(Player.Until(() => Player.Mine != null && Loaded(Player.Mine)));
            // The remote avatar is placed two units along z, away from the local one at the spawn
            // point.
            GameObject theirs = PhotonStandIn.Instantiate(nick, "Player", new Vector3(0f, 0f, 2f), Quaternion.identity);
            PhotonStandIn.Rpc(nick, theirs.GetComponent<PhotonView>(), "RPC_SetPlayerAvatar", Model);
            Assert.True(Player.Until(() => Loaded(theirs)));
            return theirs;
        }

        [Fact]
        public void JoiningTheClassSpawnsTheAvatarForEveryoneAndTheMasterRemovesALeaversAvatar()
        {
            Player.TeacherOpensRoom();
            PhotonStandIn.Join("ada");
            Player.Press("GoClassButton");
            Assert.True(Player.Until(() => AvatarManager.instance != null && Player.Mine != null));
            // The local avatar spawns exactly at the object tagged SpawnPoint.
            Assert.Equal(GameObject.FindWithTag("SpawnPoint").transform.position, Player.Mine.transform.position);
            Assert.True(Player.WasSent("RPC_SetPlayerAvatar(" + Model + ") to AllBuffered"));
            Assert.True(Player.Until(() => Loaded(Player.Mine)));
            Assert.Equal("https://models.readyplayer.me/" + Model + ".glb", Part(Player.Mine, "Body").GetComponent<SkinnedMeshRenderer>().sharedMesh.name);

            GameObject theirs = PhotonStandIn.Instantiate("ada", "Player", Vector3.zero, Quaternion.identity);
            PhotonStandIn.Rpc("ada", theirs.GetComponent<PhotonView>(), "RPC_SetPlayerAvatar", Model);
            Assert.True(Player.Until(() => Loaded(theirs)));

            // This instance never gets RPC_SetPlayerAvatar. The check below shows that leaving
            // removes the player's avatars whether they loaded or not, while the local avatar
            // stays.
            GameObject unloaded = PhotonStandIn.Instantiate("ada", "Player", Vector3.zero, Quaternion.identity);

            PhotonStandIn.Leave("ada");
            Assert.True(Player.Until(() => theirs == null && unloaded == null));
            Assert.True(Player.Mine != null);
        }

        [Fact]
        public void TheNextClassScenesManagerTakesOverTheSpawnAndTheCleanUp()
        {
            ClassWith("ada");
            // A remote player's RPC_LoadLevel on SceneMenu moves everyone to Meeting. There the
            // spawn and the removal of a leaver's avatar have to work again.
            PhotonStandIn.Rpc("ada", Device.Find("SceneMenu").GetComponent<PhotonView>(), "RPC_LoadLevel", "Meeting");
            Assert.True(Player.InScene("Meeting"));
            Assert.True(Player.Until(() => Player.Mine != null && Loaded(Player.Mine)));
            GameObject theirs = PhotonStandIn.Instantiate("ada", "Player", Vector3.zero, Quaternion.identity);
            PhotonStandIn.Rpc("ada", theirs.GetComponent<PhotonView>(), "RPC_SetPlayerAvatar", Model);
            Assert.True(Player.Until(() => Loaded(theirs)));
            PhotonStandIn.Leave("ada");
            Assert.True(Player.Until(() => theirs == null));
        }

        [Fact]
        public void TheRigFollowsHeadAndHandsAndRemotePosesMoveThatPlayersHands()
        {
            GameObject theirs = ClassWith("Ada Lovelace");
            // A two-word nickname shows as the first name and the first letter of the last name
            // with a period.
            Assert.Equal("Ada L.", Part(theirs, "NameTag").GetComponent<TextMeshPro>().text);
            Assert.Equal("teacher", Part(Player.Mine, "NameTag").GetComponent<TextMeshPro>().text);

            Device.Head("1 1.6 0.5");
            Device.Hand("left", "1.2 1.2 0.8");
            Player.Frames(30);
            // With the head at (1, 1.6, 0.5), the avatar root follows to (1, 0, 0.5) on the floor,
            // and HeadTarget takes the head's full position.
            Assert.Equal(new Vector3(1f, 0f, 0.5f), Player.Mine.transform.position);
            Assert.Equal(new Vector3(1f, 1.6f, 0.5f), Part(Player.Mine, "HeadTarget").position);
            Assert.True(Rig(Player.Mine).leftIkActive);
            Assert.True(Vector3.Distance(new Vector3(1.2f, 0.5f, 0.8f), Rig(Player.Mine).leftHandPos) < 0.01f);
            Assert.StartsWith("UpdateHandTransforms((1.00, 1.60, 0.50), ", PhotonStandIn.Sent.Last(s => s.StartsWith("UpdateHand")));
            // The left-hand position that is sent is the rig's (1.2, 0.5, 0.8), not the tracked
            // (1.2, 1.2, 0.8). Peers therefore receive the same value as leftHandPos.
            Assert.Contains("True, (1.20, 0.50, 0.80)", PhotonStandIn.Sent.Last(s => s.StartsWith("UpdateHand")));

            PhotonStandIn.Rpc("Ada Lovelace", theirs.GetComponent<PhotonView>(), "UpdateHandTransforms", new Vector3(0f, 1.5f, 2f), Quaternion.identity,
                true, new Vector3(0.3f, 0.2f, 2.2f), Quaternion.identity, true, new Vector3(0f, 2f, 2f), Quaternion.identity);
            Assert.Equal(new Vector3(0f, 1.5f, 2f), Part(theirs, "HeadTarget").position);
            Assert.True(Rig(theirs).leftIkActive && Rig(theirs).rightIkActive);
            Assert.Equal(new Vector3(0.3f, 0.2f, 2.2f), Rig(theirs).leftHandPos);
            // Received values are not all applied as sent: the left hand at (0.3, 0.2, 2.2) is
            // kept, while the right hand sent at height 2 ends at 0.5.
            Assert.Equal(new Vector3(0f, 0.5f, 2f), Rig(theirs).rightHandPos);
        }

        [Fact]
        public void TheNewAccountsAvatarLinkIsKeptAndSavedAndAnotherLinkIsRefused()
        {
            Player.Boot();
            Player.OldRegister("newuser", "new@school.example", "secret99");
            Assert.True(Player.InScene("AvatarCreatorWizard"));

            Player.Press("CreateAvatarButton");
            Player.Type("AvatarUrlInput", "https://readyplayer.me/avatar");
            Player.Press("SaveAvatarButton");
            // A link with no avatar id is refused with a notice, and the avatar value in
            // PlayerPrefs stays empty.
            Assert.Equal("Failed to extract avatar ID from URL.", Player.Notice);
            Assert.Equal("", PlayerPrefs.GetString("avatar"));

            Player.Type("AvatarUrlInput", "https://models.readyplayer.me/6501a2b3c4d5e6f708192a3b.glb");
            Player.Press("SaveAvatarButton");
            // From a valid models link only the id is kept. It goes into PlayerPrefs at once and
            // onto the server account before the "Avatar Saved!" notice appears.
            Assert.Equal("6501a2b3c4d5e6f708192a3b", PlayerPrefs.GetString("avatar"));
            Assert.True(Player.Until(() => Player.Notice == "Avatar Saved!"));
            Assert.Equal("6501a2b3c4d5e6f708192a3b", ServerStandIn.Store.FindUser("new@school.example").avatar);
            Assert.False(Player.Active("SavePanel"));
        }

        [Fact]
        public void CostumeAndColoursAreSavedAndLoadedAcrossARestart()
        {
            Player.Boot("AvatarCreatorWizard");
            Player.Press("NextClothButton");
            Player.Press("NextHairButton");
            Player.Press("NextHairButton");
            // One cloth press swaps Cloth1 for Cloth2. After two hair presses Hair1 is the one
            // shown.
            Assert.True(Player.Active("Cloth2") && !Player.Active("Cloth1") && Player.Active("Hair1"));
            Player.Frames(5);
            Assert.Equal("MaterialDropdown set to 1", Device.Set("MaterialDropdown", "1"));
            Device.Set("RedSlider", "0.2");
            Device.Set("BlueSlider", "0.9");
            // Only red and blue were moved, so green stays at 1: (0.2, 1, 0.9).
            Assert.Equal(new Color(0.2f, 1f, 0.9f), Device.Find("Cloth2").GetComponent<Renderer>().material.GetColor("_BaseColor"));
            Player.Press("SaveCostumeButton");

            // After the restart the default Cloth1 is shown until the costume is loaded.
            Host.Boot("AvatarCreatorWizard");
            Player.Frames(2);
            Assert.True(Player.Active("Cloth1"));
            Player.Press("LoadCostumeButton");
            Player.Frames(20);
            Assert.True(Player.Active("Cloth2") && !Player.Active("Cloth1"));
            Assert.Equal(new Color(0.2f, 1f, 0.9f), Device.Find("Cloth2").GetComponent<Renderer>().material.GetColor("_BaseColor"));

            Player.Press("SaveCostumeButton");
            // The save is read back from SavedStates/saved_character.json under
            // persistentDataPath. OnAfterDeserialize is called before materialData is read.
            var saved = JsonUtility.FromJson<CustomeSaver.CharacterSaveData>(File.ReadAllText(Path.Combine(Application.persistentDataPath, "SavedStates", "saved_character.json")));
            saved.OnAfterDeserialize();
            Assert.Equal(new Color(0.2f, 1f, 0.9f), saved.materialData["Cloth2_0"].color);
        }

        [Fact]
        public void MuteAndRequestToSpeakShowTheirIconsForEveryone()
        {
            GameObject theirs = ClassWith("ada");
            Player.Press("RequestToSpeakButton");
            Assert.True(Part(Player.Mine, "RequestIcon").gameObject.activeSelf);
            Assert.True(Player.WasSent("RequestSpeechRpc() to All"));

            PhotonStandIn.Rpc("ada", theirs.GetComponent<PhotonView>(), "RequestSpeechRpc");
            Assert.True(Part(theirs, "RequestIcon").gameObject.activeSelf);
            // Clicking a player's request icon hides it, mutes that player and tells everyone with
            // IconClose.
            Part(theirs, "RequestIcon").GetComponent<Interactable>().TriggerOnClick();
            Assert.False(Part(theirs, "RequestIcon").gameObject.activeSelf);
            Assert.True(theirs.GetComponent<AudioSource>().mute);
            Assert.True(Player.WasSent("IconClose() to All"));

            Player.Press("MicIcon");
            Assert.True(Player.Mine.GetComponent<AudioSource>().mute);
            // The mic button's icon follows the mute state: "Icon 46" when muted, "Icon 47" when
            // not.
            Assert.Equal("Icon 46", Part(Player.Mine, "MicIcon").GetComponent<ButtonConfigHelper>().IconName);
            Player.Press("MicIcon");
            Assert.False(Player.Mine.GetComponent<AudioSource>().mute);
            Assert.Equal("Icon 47", Part(Player.Mine, "MicIcon").GetComponent<ButtonConfigHelper>().IconName);
            Player.Press("MuteAllUsersButton");
            Assert.True(Player.Mine.GetComponent<AudioSource>().mute && theirs.GetComponent<AudioSource>().mute);
            // "Unmute All" unmutes only the local avatar; the remote one stays muted.
            Player.Press("Unmute All");
            Assert.False(Player.Mine.GetComponent<AudioSource>().mute);
            Assert.True(theirs.GetComponent<AudioSource>().mute);
        }

        [Fact]
        public void SpeakingClickingTheDoorAndTheResetShowOnTheAvatars()
        {
            GameObject theirs = ClassWith("ada");
            Assert.True(Part(Player.Mine, "PointerUp").gameObject.activeSelf);
            // PointerDown on the remote avatar stays hidden until that player's voice is active.
            Assert.False(Part(theirs, "PointerDown").gameObject.activeSelf);
            VoiceStandIn.Talk("ada", true);
            Player.Frames(1);
            Assert.True(Part(theirs, "PointerDown").gameObject.activeSelf);

            Device.Head("0 1.6 0");
            Player.Frames(30);
            Assert.Equal("clicked Player(Clone)", Device.Press("Player(Clone)"));
            // Clicking the avatar with the head at the origin places AvatarClickFx at (0, 0.9, 0)
            // and shares that position with SharePointer.
            Assert.Equal(new Vector3(0f, 0.9f, 0f), GameObject.Find("AvatarClickFx(Clone)").transform.position);
            Assert.True(Player.WasSent("SharePointer((0.00, 0.90, 0.00), "));
            PhotonStandIn.Rpc("ada", theirs.GetComponent<PhotonView>(), "SharePointer", new Vector3(0f, 1f, 2f), Quaternion.identity);
            // A SharePointer from a remote player places its own effect at the position it sent.
            Assert.Contains(UnityEngine.Object.FindObjectsOfType<MeshRenderer>(), r => r.name == "AvatarClickFx(Clone)" && r.transform.position == new Vector3(0f, 1f, 2f));

            Material skin = Rig(Player.Mine).avatarSkinnedMesh.sharedMaterial;
            Device.Head("3 1.6 0");
            Player.Frames(3);
            // Moving the head to x = 3 swaps the avatar's material for proximityMaterial within
            // three frames.
            Assert.Equal(Rig(Player.Mine).proximityMaterial, Rig(Player.Mine).avatarSkinnedMesh.sharedMaterial);
            Engine.PressKey(KeyCode.U);
            Player.Frames(1);
            // The U key puts the avatar back at OriginPoint and sends ResetTeleport to everyone.
            // Back at the origin, the original skin material returns.
            Assert.Equal(GameObject.Find("OriginPoint").transform.position, Player.Mine.transform.position);
            Assert.True(Player.WasSent("ResetTeleport() to All"));
            Device.Head("0 1.6 0");
            Player.Frames(4);
            Assert.Equal(skin, Rig(Player.Mine).avatarSkinnedMesh.sharedMaterial);
        }

        [Fact]
        public void AClassOpenedBeforeTheRoomSpawnsTheAvatarOnJoiningWithTheStoredPlayerId()
        {
            Player.Boot();
            // The player_id stored before the class scene opens is the one the avatar carries as
            // permanentId.
            PlayerPrefs.SetString("player_id", "earlier-launch");
            UnityEngine.SceneManagement.SceneManager.LoadScene("Class 1");
            Assert.True(Player.InScene("Class 1"));
            Assert.True(Player.Until(() => PhotonNetwork.InLobby));
            // The room is created two seconds after reaching the lobby. The avatar still spawns
            // once the room has been joined.
            Engine.Run(2f);
            PhotonNetwork.CreateRoom("room-1");
            Assert.True(Player.Until(() => Player.Mine != null));
            Assert.Equal("earlier-launch", Player.Mine.GetComponent<NetworkAvatar>().permanentId);
        }

        [Fact]
        public void ANicknameEndingInASpaceGetsItsTagAndTheVoiceStatusKeepsItsMaterial()
        {
            GameObject theirs = ClassWith("Ada Lovelace ");
            // A trailing space in the nickname gives the same tag as without it.
            Assert.Equal("Ada L.", Part(theirs, "NameTag").GetComponent<TextMeshPro>().text);
            Renderer status = Part(Player.Mine, "VoiceTarget").GetComponent<Renderer>();
            Material shown = status.material;
            Player.Frames(2);
            // Two frames later the renderer still has the same material instance.
            Assert.Same(shown, status.material);
        }

        [Fact]
        public void InTheConferenceAStudentsClientMutesOnlyItsOwnAvatar()
        {
            Player.StudentAccepted("course-2", "Conference", "Lansman");
            Assert.True(Player.Until(() => Player.Mine != null));
            GameObject teachers = PhotonStandIn.Instantiate("teacher", "LansmanPlayer", new Vector3(0f, 0f, 5f), Quaternion.identity);
            Player.Frames(2);
            // On a student's client in the conference only its own avatar is muted; the teacher's
            // stays audible.
            Assert.True(Player.Mine.GetComponent<AudioSource>().mute);
            Assert.False(teachers.GetComponent<AudioSource>().mute);
        }

        [Fact]
        public void TheSlidersEditTheShownEntryAfterTheListShrinksAndTheResetAlsoClearsHiddenPieces()
        {
            Player.Boot("AvatarCreatorWizard");
            Player.Frames(5);
            Device.Set("MaterialDropdown", "1");
            Device.Set("RedSlider", "0.2");
            // Selects entry 9, which no longer exists once the next cloth press shrinks the list.
            // The red slider then edits Body1, the entry still shown, giving (0.3, 1, 1).
            Device.Set("MaterialDropdown", "9");
            Player.Press("NextClothButton");
            Player.Frames(10);
            Device.Set("RedSlider", "0.3");
            Assert.Equal(new Color(0.3f, 1f, 1f), Device.Find("Body1").GetComponent<Renderer>().material.GetColor("_BaseColor"));

            Player.Press("ResetColorsButton");
            Player.Press("NextClothButton");
            Player.Frames(10);
            // Cloth1 was hidden when the colours were reset, and it comes back white after the
            // next press.
            Assert.Equal(Color.white, Device.Find("Cloth1").GetComponent<Renderer>().material.GetColor("_BaseColor"));
        }
    }
}
