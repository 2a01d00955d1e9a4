/*
 * Tests the room life cycle: the server lesson list, password rooms, waiting-room approval,
 * master-only kick, reject and mute, host transfer, leaving, the periodic user sync, scene
 * switching, rejoining after a drop, and the older room screens. Anatomy reads lesson course-1
 * from the server store, so tests can check and alter its room fields (photon_id, roomPassword,
 * roomStatus, users). Most checks match sent calls as "name(args) to target" strings through
 * Player.WasSent, which matches from the start, or WasSentExactly. The helpers near the end drive
 * the older create and join screens.
 */
using System.Linq;
using Photon.Pun;
using StandIn.Server;
using Start;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class RoomsTests
    {
        static StandIn.Server.Lesson Anatomy
        {
            // Looked up on each access, so every read shows the store's current lesson.
            get { return ServerStandIn.Store.FindLesson("course-1"); }
        }

        [Fact]
        public void TheLessonListComesFromTheServer()
        {
            Player.Boot();
            // After login, the lesson list shows two lessons from the server, the room count text
            // matches, and UsersInRoomServerSync holds a photon token.
            Player.ToLessons("teacher@school.example", "teacher123");

            Assert.True(Player.Active("Conference"));
            Assert.True(Player.Active("TaskMenu"));
            Assert.Equal(2, LessonBucket.instance.lessons.Count);
            Assert.Equal("2", Device.Find("RoomCountText").GetComponent<TMP_Text>().text);
            Assert.Equal("photon-app-c1", UsersInRoomServerSync.instance.photonToken);
        }

        [Fact]
        public void TeacherCreatesTheRoomWithAPasswordAndBecomesMaster()
        {
            Player.TeacherOpensRoom();

            Assert.True(PhotonNetwork.IsMasterClient);
            // Opening the room makes the teacher master and writes the room name and password to
            // the server lesson. Waiting 6 s, past one five-second sync, marks it active with the
            // teacher listed.
            Assert.True(Player.Until(() => Anatomy.photon_id == PhotonNetwork.CurrentRoom.Name && Anatomy.roomPassword == "secret"));
            Assert.True(Player.Active("AcceptList"));
            Engine.Run(6f);
            Assert.True(Player.Until(() => Anatomy.roomStatus == "active" && Anatomy.users.Contains("teacher")));
        }

        [Fact]
        public void AStudentNeedsTheRightPasswordThenWaitsAndIsAcceptedIntoClass()
        {
            Player.StudentAtLessons();
            Player.Press("Anatomy 101");
            // A wrong password shows a notice and keeps the student out of the room.
            Player.Type("RoomPasswordInput", "guess");
            Player.Press("CreateButton");
            Assert.Equal("Wrong password", Player.Notice);
            Assert.False(PhotonNetwork.InRoom);

            Player.Type("RoomPasswordInput", "secret");
            Player.Press("CreateButton");
            Assert.True(Player.InScene("Lobby"));
            Assert.True(Player.Active("WaitingUI"));
            // The right password enters Lobby in its waiting UI and asks the master whether this
            // actor, nick and Lobby build index is accepted.
            Assert.True(Player.WasSent("RPC_RequestIsUserAccepted(" + PhotonNetwork.LocalPlayer.ActorNumber + ", student, "
                + UnityEngine.SceneManagement.SceneUtility.GetBuildIndexByScenePath("Lobby") + ") to MasterClient"));

            // Accept from the master shows the accepted UI, marks the student a late joiner and
            // sends StartClass to the student with the Lobby index. The acceptance result carrying
            // Class 1's index then loads that scene.
            PhotonStandIn.Rpc("teacher", Player.View("WaitRoom"), "Accept", PhotonNetwork.MasterClient, "student", new[] { "teacher" });
            Assert.True(Player.Active("AcceptedUI"));
            Assert.True(LateJoiningManager.instance.isLateJoiner);
            Assert.True(Player.WasSent("StartClass(@student, " + UnityEngine.SceneManagement.SceneUtility.GetBuildIndexByScenePath("Lobby") + ")"));

            PhotonStandIn.Rpc("teacher", Player.View("UserAcceptedStateManager"), "RPC_ReceiveIsUserAcceptedResult", "student", true,
                UnityEngine.SceneManagement.SceneUtility.GetBuildIndexByScenePath("Class 1"));
            Assert.True(Player.InScene("Class 1"));
        }

        [Fact]
        public void ARejectedStudentGoesBackToGameManager()
        {
            Player.StudentAtLessons();
            Player.EnterRoom("Anatomy 101");

            // Reject from the master returns the student to GameManager, outside the room, with
            // the late-joiner flag cleared.
            PhotonStandIn.Rpc("teacher", Player.View("WaitRoom"), "Reject", PhotonNetwork.MasterClient, "student");

            Assert.True(Player.InScene("GameManager"));
            Assert.False(PhotonNetwork.InRoom);
            Assert.False(LateJoiningManager.instance.isLateJoiner);
        }

        [Fact]
        public void TeacherAcceptsRejectsAndKicksThenSendsEveryoneToClass()
        {
            Player.TeacherOpensRoom();
            PhotonStandIn.Join("ada");
            PhotonStandIn.Join("bob");
            PhotonStandIn.Rpc("ada", Player.View("WaitRoom"), "RequestJoin", "ada");
            PhotonStandIn.Rpc("bob", Player.View("WaitRoom"), "RequestJoin", "bob");
            Player.Frames(2);
            Player.Press("GoClassButton");
            // Going to class is refused while two requests wait.
            Assert.Equal("There are users waiting for approval or denial", Player.Notice);

            // Accept acts on the first request and Reject on the next; the rejected student then
            // shows in RejectList.
            Player.Press("Accept");
            Assert.True(Player.WasSent("Accept(@teacher, ada, "));
            Player.Press("Reject");
            Assert.True(Player.WasSent("Reject(@teacher, bob)"));
            Assert.Equal("bob", Device.Find("RejectList").GetComponentInChildren<TMP_Text>().text);

            // A ResetList from a student refills the list and a Kick press follows. With nobody
            // waiting, Go class now loads Class 1.
            PhotonStandIn.Rpc("ada", Player.View("WaitRoom"), "ResetList", PhotonStandIn.Find("ada"), new[] { "teacher", "ada" });
            Player.Frames(2);
            Player.Press("Kick");
            Assert.True(Player.WasSent("Kick(@teacher, teacher)"));

            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));
        }

        [Fact]
        public void ALateJoinerIsAnsweredFromTheAcceptedList()
        {
            Player.TeacherOpensRoom();
            PhotonStandIn.Join("ada");
            PhotonStandIn.Join("carl");
            PhotonStandIn.Rpc("ada", Player.View("WaitRoom"), "RequestJoin", "ada");
            Player.Frames(2);
            Player.Press("Accept");

            // The master answers each request to its sender: True for the accepted student, False
            // for one who never asked to join, echoing the scene index back.
            PhotonStandIn.Rpc("ada", Player.View("UserAcceptedStateManager"), "RPC_RequestIsUserAccepted", PhotonStandIn.Find("ada").ActorNumber, "ada", 6);
            PhotonStandIn.Rpc("carl", Player.View("UserAcceptedStateManager"), "RPC_RequestIsUserAccepted", PhotonStandIn.Find("carl").ActorNumber, "carl", 6);

            Assert.True(Player.WasSent("RPC_ReceiveIsUserAcceptedResult(ada, True, 6) to ada"));
            Assert.True(Player.WasSent("RPC_ReceiveIsUserAcceptedResult(carl, False, 6) to carl"));
        }
    
        [Fact]
        public void ThePlayerListMutesKicksAndMutesAll()
        {
            Player.TeacherInClass();
            Assert.Equal(new[] { "teacher", "ada" }, Device.Find("PlayerListContainer").GetComponentsInChildren<TextMeshPro>()
                .Where(t => t.name == "PlayerName").Select(t => t.text));

            // Mute goes out AllBuffered with the student's actor number, so players joining later
            // also receive it. The item's kick button sends KickPlayerRPC to that student alone
            // and leaves a single player.
            Player.Press("MuteButton");
            Assert.True(Player.WasSent("UpdateMuteStatus(" + PhotonStandIn.Find("ada").ActorNumber + ", True) to AllBuffered"));
            GameObject adaItem = Device.Find("PlayerListContainer").GetComponentsInChildren<TextMeshPro>().First(t => t.text == "ada").transform.parent.gameObject;
            adaItem.transform.Find("KickButton").GetComponent<Microsoft.MixedReality.Toolkit.UI.PressableButton>().Press();

            Assert.True(Player.WasSent("KickPlayerRPC() to ada"));
            Assert.Single(PhotonNetwork.PlayerList);
        }

        [Fact]
        public void TheHostIsTransferredAndTheOriginalMasterGetsItBackOnReturn()
        {
            Player.TeacherInClass();
            // Pressing a list item makes that student host and writes the OriginalMasterNickname
            // room property.
            Player.Press("PlayerNameDisplayItem(Clone)");
            Assert.True(Player.Until(() => PhotonNetwork.MasterClient.NickName == "ada"));
            Assert.Equal("ada is now the host", Player.Notice);
            Assert.Equal("ada", PhotonNetwork.CurrentRoom.CustomProperties["OriginalMasterNickname"]);

            // As a student, when the teacher leaves, the local client becomes master; the
            // teacher's return hands master back.
            Player.StudentAtLessons();
            Player.EnterRoom("Anatomy 101");
            PhotonStandIn.Leave("teacher");
            Assert.True(Player.Until(() => PhotonNetwork.IsMasterClient));
            PhotonStandIn.Join("teacher");
            Assert.True(Player.Until(() => PhotonNetwork.MasterClient.NickName == "teacher"));
        }

        [Fact]
        public void AStudentLeavingKeepsTheClassAndTheMasterLeavingSendsTheOthersOut()
        {
            // A student leaving the teacher's class sends no leave call. When the master leaves a
            // student's class, the local student sends RPC_LeaveRoomAndLoadScene to Others exactly
            // once, with bob there to receive it.
            Player.TeacherInClass();
            PhotonStandIn.Join("bob");
            PhotonStandIn.Leave("ada");
            Player.Frames(2);
            Assert.False(Player.WasSent("RPC_LeaveRoomAndLoadScene"));

            Player.StudentInClass();
            PhotonStandIn.Join("bob");
            PhotonStandIn.Leave("teacher");
            Player.Frames(2);
            Assert.True(Player.WasSentExactly("RPC_LeaveRoomAndLoadScene() to Others"));
        }

        [Fact]
        public void TheClassUsersReachTheServerEveryFiveSecondsAndWhenAsked()
        {
            Player.TeacherInClass();
            // After 5.5 s the server's user list holds teacher and ada in that order. Once it is
            // cleared, a remote RPC_SendUserListToServer refills it without waiting for the timer.
            Engine.Run(5.5f);
            Assert.True(Player.Until(() => Anatomy.users.SequenceEqual(new[] { "teacher", "ada" })));

            Anatomy.users.Clear();
            PhotonStandIn.Rpc("ada", Player.View("UsersInRoomServerSync"), "RPC_SendUserListToServer");
            Assert.True(Player.Until(() => Anatomy.users.Count == 2));
        }

        [Fact]
        public void CloseAllRoomsEmptiesEveryLessonOnTheServer()
        {
            Player.Boot();
            // The server lesson starts active with a user; Close All Rooms empties users and sets
            // the status string to "false".
            Anatomy.users.Add("teacher");
            Anatomy.roomStatus = "active";
            Player.ToLessons("teacher@school.example", "teacher123");
            Player.Press("CloseAllRoomsButton");
            Assert.True(Player.Until(() => Anatomy.users.Count == 0 && Anatomy.roomStatus == "false"));
        }

        [Fact]
        public void TheTeacherSwitchesScenesForEveryone()
        {
            Player.TeacherInClass(modules: true);
            // The menu's MR and Quiz buttons are hidden, while the hand menu switches scenes. The
            // Quiz switch is stored both in the curScn room property and in PhotonRejoinManager.
            // Loading Class 1 between switches resets the start point.
            Assert.False(Player.Active("MrSceneButton") || Player.Active("QuizSceneButton"));
            Player.Press("HandMenuQuizButton");
            Assert.True(Player.InScene("Quiz"));
            Assert.Equal("Quiz", PhotonNetwork.CurrentRoom.CustomProperties["curScn"]);
            Assert.Equal("Quiz", PhotonRejoinManager.instance.currentScene);

            UnityEngine.SceneManagement.SceneManager.LoadScene("Class 1");
            Assert.True(Player.InScene("Class 1"));
            Player.Press("HandMenuMrButton");
            Assert.True(Player.InScene("MrTestScene"));
            Assert.Equal("MrTestScene", PhotonRejoinManager.instance.currentScene);

            UnityEngine.SceneManagement.SceneManager.LoadScene("Class 1");
            Assert.True(Player.InScene("Class 1"));
            Player.Press("HandMenuMinigameButton");
            Assert.True(Player.InScene("Minigame"));
        }

        [Fact]
        public void TheTeacherGoesFromTheClassToCourseSelection()
        {
            Player.TeacherInClass();
            Player.Press("CourseSelectionButton");
            // Course selection goes to GameManager, and the scene is still GameManager 2 s later.
            Assert.True(Player.InScene("GameManager"));
            Engine.Run(2f);
            Assert.Equal("GameManager", Player.Scene);
        }

        [Fact]
        public void ALateJoinerAsksTheMasterForItsScene()
        {
            Player.StudentAtLessons();
            Player.EnterRoom("Anatomy 101");
            UnityEngine.SceneManagement.SceneManager.LoadScene("Class 1");
            Assert.True(Player.InScene("Class 1"));

            // Sync asks the master for its scene with the local actor number; the master's
            // RPC_LoadLevel then loads Quiz.
            Player.Press("SyncSceneButton");
            Assert.True(Player.WasSent("RPC_RequestSceneNameFromMaster(" + PhotonNetwork.LocalPlayer.ActorNumber + ") to MasterClient"));
            PhotonStandIn.Rpc("teacher", Player.View("SceneMenu"), "RPC_LoadLevel", "Quiz");
            Assert.True(Player.InScene("Quiz"));
        }
    
        [Fact]
        public void AfterADropTheRejoinButtonJoinsTheLastRoomAndAsksForTheHostBack()
        {
            Player.TeacherInClass();
            string room = PhotonNetwork.CurrentRoom.Name;
            // After a drop, isJoinRoom is set and 10 s pass. Rejoin enters the same room and then
            // sends RequestMasterAuthority.
            PhotonStandIn.Drop();
            PhotonRejoinManager.instance.isJoinRoom = true;
            Engine.Run(10f);

            Player.Press("RejoinButton");
            Assert.True(Player.Until(() => PhotonNetwork.InRoom));
            Assert.Equal(room, PhotonNetwork.CurrentRoom.Name);
            Assert.True(Player.Until(() => Player.WasSent("RequestMasterAuthority(")));
        }

        [Fact]
        public void TheDisconnectedSceneLeavesTheRoomAndReconnects()
        {
            Player.TeacherInClass();
            // Loading DisconnectedScene leaves the room and connects back to the master server.
            UnityEngine.SceneManagement.SceneManager.LoadScene("DisconnectedScene");
            Assert.True(Player.Until(() => !PhotonNetwork.InRoom));
            Assert.True(Player.Until(() => PhotonNetwork.NetworkClientState == Photon.Realtime.ClientState.ConnectedToMasterServer));
        }

        [Fact]
        public void GrabbingTakesOwnershipAndLosingItRejoinsTheRoomLeft()
        {
            Player.Boot();
            PhotonStandIn.CreateRemoteRoom("room-0", "carl", "Class 1");
            Player.ToLessons("teacher@school.example", "teacher123");
            Player.EnterRoom("Anatomy 101");
            PhotonStandIn.Join("ada");
            Player.Press("GoClassButton");
            Assert.True(Player.InScene("Class 1"));
            string room = PhotonNetwork.CurrentRoom.Name;
            PhotonView model = Player.View("SharedModel");
            // Pressing the shared model takes ownership and enables its transform sync and
            // manipulator. Space then raises event 1, accepted in either sent form.
            Player.Press("SharedModel");
            Assert.True(Player.Until(() => model.OwnerActorNr == PhotonNetwork.LocalPlayer.ActorNumber));
            Assert.True(model.GetComponent<PhotonTransformViewClassic>().enabled);
            Assert.True(model.GetComponent<Microsoft.MixedReality.Toolkit.UI.ObjectManipulator>().enabled);
            Engine.PressKey(KeyCode.Space);
            Player.Frames(1);
            Assert.True(Player.WasSent("event 1() to Others") || Player.WasSent("event 1"));

            // When another player takes the model, the local client leaves the room and within 5.5
            // s is back in the same room.
            PhotonStandIn.TakeOwnership("ada", model);
            Assert.True(Player.Until(() => !PhotonNetwork.InRoom));
            Engine.Run(5.5f);
            Assert.True(Player.Until(() => PhotonNetwork.InRoom));
            Assert.Equal(room, PhotonNetwork.CurrentRoom.Name);
        }
    
        static void LoggedInTo(string scene)
        {
            // Boots, logs in as teacher and loads the scene directly, skipping the menus.
            Player.Boot();
            Player.TeacherLogin();
            UnityEngine.SceneManagement.SceneManager.LoadScene(scene);
            Assert.True(Player.InScene(scene));
        }

        [Fact]
        public void TheOlderFlowsJoinTheirRooms()
        {
            LoggedInTo("LegacyRooms");
            // The actor-0 cube is coloured other than white and its PhotonView is disabled. After
            // reaching the lobby, the typed name creates or joins OldRoom.
            GameObject cube = GameObject.Find("ActorNumber 0");
            Assert.NotEqual(Color.white, cube.GetComponent<Renderer>().material.GetColor("_Color"));
            Assert.False(cube.GetComponent<PhotonView>().enabled);
            Assert.True(Player.Until(() => PhotonNetwork.InLobby));
            Player.Type("LegacyRoomNameInput", "OldRoom");
            Player.Press("CreateOrJoinRoomButton");
            Assert.True(Player.Until(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name == "OldRoom"));

            LoggedInTo("LegacySingleRoom");
            // The single-room scene joins LobbyForTest, sets the nick to the fixed string shown,
            // and gives the spawned avatar the local UserId as permanentId.
            Assert.True(Player.Until(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name == "LobbyForTest"));
            Assert.Equal("YOUR_AVATAR_ID", PhotonNetwork.NickName);
            Assert.Equal(PhotonNetwork.LocalPlayer.UserId, GameObject.Find("LegacyPlayer(Clone)").GetComponent<NetworkAvatar>().permanentId);

            LoggedInTo("LegacyCreateRoom");
            Assert.True(Player.Until(() => PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name == "BosOda"));
        }

        [Fact]
        public void TheRequestPagesStayOnWaitingUsersAndTheKickedUserLeavesTheTeachersList()
        {
            Player.TeacherOpensRoom();
            // Five students ask to join. After paging forward and accepting one, the visitor shown
            // is ada, and Go class is still refused because others wait.
            foreach (string nick in new[] { "ada", "bob", "carl", "dan", "eve" })
            {
                PhotonStandIn.Join(nick);
                PhotonStandIn.Rpc(nick, Player.View("WaitRoom"), "RequestJoin", nick);
            }
            Player.Frames(2);
            Player.Press("NextRequestsButton");
            Player.Press("Accept");
            Player.Frames(2);
            Assert.Equal("ada", Player.Text("VisitorName"));
            Player.Press("GoClassButton");
            Assert.Equal("There are users waiting for approval or denial", Player.Notice);

            // A ResetList listing only eve is followed by Kick, and no user list item stays
            // active.
            PhotonStandIn.Rpc("eve", Player.View("WaitRoom"), "ResetList", PhotonStandIn.Find("eve"), new[] { "eve" });
            Player.Frames(2);
            Player.Press("Kick");
            Player.Frames(2);
            Assert.False(Player.Active("UserListItem(Clone)"));
        }

        [Fact]
        public void OnlyTheMastersKickOrRejectSendsAStudentOut()
        {
            Player.StudentAtLessons();
            Player.EnterRoom("Anatomy 101");
            Photon.Realtime.Player bob = PhotonStandIn.Join("bob");
            // Kick and Reject from a player who isn't master leave the student in the room; the
            // same Kick from the master sends the student out.
            PhotonStandIn.Rpc("bob", Player.View("WaitRoom"), "Kick", bob, "student");
            Assert.True(PhotonNetwork.InRoom);
            PhotonStandIn.Rpc("bob", Player.View("WaitRoom"), "Reject", bob, "student");
            Assert.True(PhotonNetwork.InRoom);

            PhotonStandIn.Rpc("teacher", Player.View("WaitRoom"), "Kick", PhotonNetwork.MasterClient, "student");
            Assert.True(Player.Until(() => !PhotonNetwork.InRoom));
        }

        [Fact]
        public void AStudentCannotMuteAllAndTheShownListIsRebuilt()
        {
            Player.StudentInClass();
            Assert.True(Player.Until(() => Player.Active("PlayerListItem(Clone)")));
            // A student's mute press sends no UpdateMuteStatus.
            Player.Press("MuteButton");
            Assert.False(Player.WasSent("UpdateMuteStatus"));

            // The list is closed before bob joins; reopening it must show bob, so the shown list
            // is built again on opening.
            Player.Press("CloseButton");
            PhotonStandIn.Join("bob");
            Player.Frames(2);
            Player.Press("PlayerListButton");
            Assert.Contains("bob", Device.Find("PlayerListContainer").GetComponentsInChildren<TextMeshPro>().Select(t => t.text));
        }

        [Fact]
        public void AFailedRejoinEndsAndKeepsTheRejoinButtons()
        {
            Player.TeacherInClass();
            PhotonStandIn.Leave("ada");
            PhotonStandIn.Drop();
            PhotonRejoinManager.instance.isJoinRoom = true;
            Engine.Run(10f);

            // The first rejoin is pressed and the connection drops again, so the attempt ends with
            // isRejoining cleared. A second press 3 s later still leaves the client outside the
            // room with the rejoin button shown.
            Device.Press("RejoinButton");
            PhotonStandIn.Drop();
            Assert.True(Player.Until(() => !PhotonRejoinManager.instance.isRejoining));

            Player.Press("RejoinButton");
            Engine.Run(3f);
            Assert.False(PhotonNetwork.InRoom);
            Assert.True(Player.Active("RejoinButton"));
        }

        [Fact]
        public void TheLessonListOpenedAgainKeepsTheSessionsBucket()
        {
            Player.TeacherInClass();
            Assert.True(Player.Until(() => LessonBucket.instance.currentLessonID == "course-1"));
            Player.Press("CourseSelectionButton");
            Assert.True(Player.InScene("GameManager"));
            Player.OpenLessons();
            // Returning to course selection and opening the lessons again leaves a single
            // LessonBucket, still holding course-1.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<LessonBucket>());
            Assert.Equal("course-1", LessonBucket.instance.currentLessonID);
        }

        // The older create/join screen, opened after the lesson list with Anatomy 101's button; when
        // dropped, it connects again itself and waits in its default room.
        static void OlderCreateRoomAs(string role, bool dropped = false)
        {
            // The role button's confirmation is accepted with Yes. Setting buttonClickedName to
            // course-1 stands for pressing the lesson's button, and a drop before the scene loads
            // makes the screen connect again itself.
            Player.TeacherLogin();
            Player.Press(role);
            Player.Press("Yes");
            Player.OpenLessons();
            ReadyPlayerMe.RoomManager.Instance.buttonClickedName = "course-1";
            if (dropped)
                PhotonStandIn.Drop();
            UnityEngine.SceneManagement.SceneManager.LoadScene("LegacyCreateRoom");
            Assert.True(Player.InScene("LegacyCreateRoom"));
        }

        static bool InRoom(string name)
        {
            // CurrentRoom is null outside a room, so InRoom is checked first and the && stops
            // before the name is read.
            return PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.Name == name;
        }

        static void OlderPress(string password)
        {
            // Types the password and presses the older screen's button, which creates or joins
            // depending on the chosen role.
            Player.Type("LegacyPasswordInput", password);
            Player.Press("LegacyPressButton");
        }

        [Fact]
        public void TheOlderCreateRoomKeepsThePasswordOffTheLobbyAndActivatesTheRoom()
        {
            Player.Boot();
            OlderCreateRoomAs("HostButton");
            OlderPress("secret");
            // Hosting creates course-1 without a Password key among its lobby-listed properties,
            // and the server lesson turns active.
            Assert.True(Player.Until(() => InRoom("course-1")));
            Assert.False(PhotonStandIn.Listed("course-1").ContainsKey("Password"));
            Assert.True(Player.Until(() => Anatomy.roomStatus == "active"));
        }

        [Fact]
        public void TheOlderCreateRoomLeavesTheDefaultRoomFirst()
        {
            Player.Boot();
            OlderCreateRoomAs("HostButton", dropped: true);
            // After a drop the screen first waits in BosOda; the press must still bring it into
            // course-1.
            Assert.True(Player.Until(() => InRoom("BosOda")));
            OlderPress("secret");
            Assert.True(Player.Until(() => InRoom("course-1")));
        }

        [Fact]
        public void TheOlderJoinEntersTheChosenRoomOnlyWithItsPassword()
        {
            Player.Boot();
            // A remote course-1 room holding a password is made before the client arrives. A wrong
            // guess keeps the client in BosOda; the right password enters course-1 and loads build
            // index 8.
            PhotonStandIn.CreateRemoteRoom("course-1", "teacher", "LegacyCreateRoom").CustomProperties["Password"] = "secret";
            OlderCreateRoomAs("ClientButton");
            OlderPress("guess");
            Assert.True(Player.Until(() => InRoom("BosOda")));

            OlderPress("secret");
            Assert.True(Player.Until(() => InRoom("course-1") && UnityEngine.SceneManagement.SceneManager.GetActiveScene().buildIndex == 8));
        }

        [Fact]
        public void TheLessonListKeepsPollingAfterAFailedRequest()
        {
            Player.Boot();
            Player.ToLessons("teacher@school.example", "teacher123");
            string server = System.Environment.GetEnvironmentVariable("STANDIN_SERVER");
            // Points the server variable elsewhere for one second so that polls in that time fail;
            // Until on false simply waits that second.
            System.Environment.SetEnvironmentVariable("STANDIN_SERVER", "http://127.0.0.1:9/");
            Player.Until(() => false, 1f);
            System.Environment.SetEnvironmentVariable("STANDIN_SERVER", server);
            // After the variable is restored, a changed status must reach the list, so polling
            // went on past the failed requests.
            Anatomy.roomStatus = "active";
            Assert.True(Player.Until(() => LessonBucket.instance.lessons.Any(l => l.name == "Anatomy 101" && l.roomStatus == "active")));
        }
    }
}
