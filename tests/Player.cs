using System;
using System.IO;
using System.Linq;
using StandIn.Server;
using Start;
using UnityEngine.SceneManagement;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    // Starts the player as the start does, with a fresh data folder, and steps its frames.
    public static class Player
    {
        // A fresh data folder and, unless serverless, a fresh server stand-in; then the first scene.
        public static void Boot(string firstScene = "LoginScene", bool server = true)
        {
            string data = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("STANDIN_DATA", data);
            ServerStandIn.Stop();
            Environment.SetEnvironmentVariable("STANDIN_SERVER", server ? ServerStandIn.Start(data) : "http://127.0.0.1:9/");
            Host.Boot(firstScene);
            Frames(2);
        }

        public static string Scene
        {
            get { return SceneManager.GetActiveScene().name; }
        }

        // This player's own avatar.
        public static UnityEngine.GameObject Mine
        {
            get { return AvatarManager.instance.playerInstance; }
        }

        public static Photon.Pun.PhotonView View(string name)
        {
            return Device.Find(name).GetComponent<Photon.Pun.PhotonView>();
        }

        // Whether an RPC or event starting so was sent to the other players.
        public static bool WasSent(string prefix)
        {
            return PhotonStandIn.Sent.Any(s => s.StartsWith(prefix));
        }

        public static bool WasSentExactly(string line)
        {
            return PhotonStandIn.Sent.Contains(line);
        }

        public static string Text(string name)
        {
            return Device.Find(name).GetComponent<TMPro.TMP_Text>().text;
        }

        public static void Type(string field, string text)
        {
            string result = Device.Type(field, text);
            Assert.True(result.StartsWith("typed"), result);
        }

        public static void Press(string name)
        {
            string result = Device.Press(name);
            Assert.True(result.StartsWith("pressed") || result.StartsWith("grabbed") || result.StartsWith("clicked") || result.Contains(" is o"), result);
            Frames(1);
        }

        public static void Login(string email, string password)
        {
            Type("UsernameInput", email);
            Type("PasswordInput", password);
            Press("LoginButton");
        }

        // Registers through the older form, one field and its button at a time.
        public static void OldRegister(string name, string email, string password)
        {
            Type("OldRegisterUsername", name);
            Press("SaveUsernameButton");
            Type("OldRegisterEmail", email);
            Press("SaveEmailButton");
            Type("OldRegisterPassword", password);
            Press("SavePasswordButton");
            Type("OldRegisterRepassword", password);
            Press("SaveRepasswordButton");
            Press("SaveRegisterButton");
        }

        // Waits for the scene, then lets its Start calls run.
        public static void ServerlessLogin()
        {
            Boot("ServerlessLoginScene", server: false);
            Type("NicknameInput", "Ada");
            Press("ServerlessLoginButton");
            Assert.True(InScene("GameManager"));
        }

        public static void TeacherLogin()
        {
            Login("teacher@school.example", "teacher123");
            Assert.True(InScene("GameManager"));
        }

        // Logs in and opens the lesson list through the mode menu.
        public static void ToLessons(string email, string password)
        {
            Login(email, password);
            Assert.True(InScene("GameManager"));
            OpenLessons();
        }

        // The mode menu's multiplayer mode: the lesson list.
        public static void OpenLessons()
        {
            Press("MultiplayerModeButton");
            Press("AcceptButton");
            Assert.True(InScene("HandMenuLayoutExamples"));
            Assert.True(Until(() => Active("Anatomy 101")));
        }

        // From the hub's session login through the main page into a room.
        public static void ThroughMainPage(string button, string scene)
        {
            Press("SessionLoginButton");
            Press("Yes");
            Assert.True(InScene("MainPage"));
            Press(button);
            Assert.True(InScene(scene));
        }

        // The lesson's room, entered with its password; the player waits in Lobby.
        public static void EnterRoom(string lesson)
        {
            Press(lesson);
            Type("RoomPasswordInput", "secret");
            Press("CreateButton");
            Assert.True(InScene("Lobby"));
        }

        // A teacher's lesson room, created with a password; the teacher waits in Lobby. With
        // modules, the server grants Anatomy 101 its MR, Quiz and minigame modules.
        public static void TeacherOpensRoom(string lesson = "Anatomy 101", bool demo = false, bool modules = false)
        {
            Boot();
            StandIn.Server.Lesson granted = ServerStandIn.Store.FindLesson("course-1");
            granted.isMrModuleActive = granted.isQuizModuleActive = granted.isMinigameModuleActive = modules;
            if (demo)
                Press("DemoButton");
            ToLessons("teacher@school.example", "teacher123");
            EnterRoom(lesson);
        }

        // A student logged in with the lesson list open, the teacher's room of the course already running.
        public static void StudentAtLessons(string course = "course-1")
        {
            Boot();
            StandIn.Server.Lesson running = ServerStandIn.Store.FindLesson(course);
            running.roomStatus = "active";
            running.roomPassword = "secret";
            running.photon_id = "room-1";
            PhotonStandIn.CreateRemoteRoom("room-1", "teacher", "Lobby").CustomProperties["OriginalMasterNickname"] = "teacher";
            ToLessons("student@school.example", "student123");
        }

        // A student accepted into the teacher's running lesson, in the scene the teacher sends.
        public static void StudentAccepted(string course, string lesson, string scene)
        {
            StudentAtLessons(course);
            EnterRoom(lesson);
            PhotonStandIn.Rpc("teacher", Device.Find("UserAcceptedStateManager").GetComponent<Photon.Pun.PhotonView>(), "RPC_ReceiveIsUserAcceptedResult", "student", true,
                SceneUtility.GetBuildIndexByScenePath(scene));
            Assert.True(InScene(scene));
        }

        // The teacher's class with one accepted student in it.
        public static void TeacherInClass(bool modules = false)
        {
            TeacherOpensRoom(modules: modules);
            UnityStandIn.PhotonStandIn.Join("ada");
            Press("GoClassButton");
            Assert.True(InScene("Class 1"));
            UnityStandIn.Engine.Run(2.1f);
        }

        // A student accepted into the teacher's running lesson.
        public static void StudentInClass()
        {
            StudentAccepted("course-1", "Anatomy 101", "Class 1");
            Engine.Run(1f);
        }

        public static bool Active(string name)
        {
            return Device.Find(name) != null;
        }

        public static bool InScene(string name)
        {
            bool reached = Until(() => Scene == name);
            Frames(2);
            return reached;
        }

        public static string Notice
        {
            get { return UserNotification.instance.infoPanel.activeSelf ? UserNotification.instance.infoText.text : null; }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
                Engine.Step(Host.FrameTime);
        }

        public static bool Until(Func<bool> condition, float seconds = 10f)
        {
            return Engine.RunUntil(condition, seconds, Host.FrameTime);
        }
    }
}
