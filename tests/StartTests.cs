/*
 * Boots the program through the test helpers and checks its start-up and network behaviour: which
 * singletons exist in the login scene, that one GlobalVariables object survives a scene load, that
 * RPCs from another player leave this client as master client, and that a dropped connection goes
 * through the disconnected scene and back into the same room.
 */
using Photon.Pun;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class StartTests
    {
        [Fact]
        public void LoginSceneLoadsItsSingletonsAndGlobalVariablesOutlivesTheNextScene()
        {
            Player.Boot();

            Assert.Equal("LoginScene", SceneManager.GetActiveScene().name);
            Assert.True(GlobalVariables.instance != null);
            Assert.True(LoginRegisterNormalManager.instance != null);
            Assert.True(UserNotification.instance != null);
            // The instance is kept here so Assert.Same below can show that loading scene 1 keeps
            // this exact object rather than creating a new one.
            GlobalVariables globals = GlobalVariables.instance;

            SceneManager.LoadScene(1);
            // A frame is advanced before checking, so the assertions see the state after the load
            // has run.
            Player.Frames(1);

            Assert.Equal("GameManager", SceneManager.GetActiveScene().name);
            Assert.True(LoginRegisterNormalManager.instance == null);
            Assert.Same(globals, GlobalVariables.instance);
            Assert.True(GlobalVariables.instance != null);
        }

        [Fact]
        public void AnotherPlayerCannotTakeTheHost()
        {
            Player.TeacherInClass();
            int ada = PhotonStandIn.Find("ada").ActorNumber;
            // Ada sends both host-taking RPCs with her own actor number, one to the
            // RoomSessionTracker view and one to the PlayerNames view.
            PhotonStandIn.Rpc("ada", Player.View("RoomSessionTracker"), "RequestMasterAuthority", ada);
            PhotonStandIn.Rpc("ada", Player.View("PlayerNames"), "TransferMasterClientRPC", ada);
            Player.Frames(2);
            // Two frames later the local player must still be master client, so neither RPC moved
            // the host.
            Assert.True(PhotonNetwork.IsMasterClient);
        }

        [Fact]
        public void AfterADropTheDisconnectedSceneTellsThePlayerAndRejoinsTheRoom()
        {
            Player.TeacherInClass();
            // The room name is saved before the drop so the rejoin can be checked against the same
            // room.
            string room = PhotonNetwork.CurrentRoom.Name;
            PhotonStandIn.Drop();
            // Until is used because reaching the disconnected scene and its notice need frames to
            // pass; the Turkish notice text must match exactly.
            Assert.True(Player.Until(() => Player.Scene == "DisconnectedScene" && Player.Notice == "Bağlantı koptu. Tekrar bağlanmaya çalışılıyor."));
            Assert.True(Player.Until(() => Player.Notice == "Odaya tekrar bağlanıldı."));
            Assert.Equal(room, PhotonNetwork.CurrentRoom.Name);
            Assert.True(Player.InScene("Class 1"));
        }
    }
}
