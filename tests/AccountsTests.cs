/*
 * Drives the login scenes through Player's input helpers and checks where each flow lands: the
 * loaded scene, the session values in PlayerPrefs, the manager singletons and the accounts kept in
 * ServerStandIn.Store. Each test starts from Player.Boot, so nothing carries over from a previous
 * test except the store and the hooks it adds itself. Tests that read log output subscribe to
 * Engine.Logged for just the steps they watch and unsubscribe afterwards, so later tests don't
 * keep adding lines to their lists.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn.Server;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class AccountsTests
    {
        /// <summary>
        /// Looked up again on every read, so changes the server makes to the account's isLogin flag
        /// show up in later checks.
        /// </summary>
        static Account Teacher
        {
            get { return ServerStandIn.Store.FindUser("teacher@school.example"); }
        }

        [Fact]
        public void LoginFillsTheSessionAndLoadsGameManager()
        {
            Player.Boot();
            // Slows the server's answer to the key request. The asserts below check that the
            // gptToken is still in PlayerPrefs once GameManager has loaded.
            ServerStandIn.SlowPath = "/company/get-gpt-key";
            Player.Login("teacher@school.example", "teacher123");

            Assert.True(Player.InScene("GameManager"));
            Assert.Equal("gpt-key-c1", PlayerPrefs.GetString("gptToken"));
            Assert.Equal("teacher", PlayerPrefs.GetString("name"));
            Assert.Equal("c1", PlayerPrefs.GetString("company"));
            Assert.Equal("Demo School", PlayerPrefs.GetString("companyName"));
            Assert.Equal("photon-app-c1", PlayerPrefs.GetString("photonToken"));
            Assert.True(UserRoleManager.instance.isTeacher);
            Assert.Equal("u1", UsersInRoomServerSync.instance.userID);
            Assert.False(UsersInRoomServerSync.instance.isPaid);
            Assert.Equal(20, ModuleManager.instance.isConceferenceModuleActive);
            // The avatar link arrives after the scene change, so it is polled with Until and not
            // read at once.
            Assert.True(Player.Until(() => PlayerPrefs.GetString("avatar") == "https://models.readyplayer.me/teacher.glb"));
        }

        [Fact]
        public void WrongPasswordShowsTheServersMessageAndAShortNameIsCaughtBeforeSending()
        {
            Player.Boot();
            Player.Login("teacher@school.example", "wrong-password");
            // The notice carries the server's own text. Ten further frames then show that a
            // refused login neither leaves LoginScene nor hides the logout button.
            Assert.True(Player.Until(() => Player.Notice == "Wrong password"));
            Player.Frames(10);
            Assert.Equal("LoginScene", Player.Scene);
            Assert.True(UserNotification.instance.logoutButton.activeSelf);

            Player.Login("", "teacher123");
            // Read at once without Until: an empty username is refused on the client, so no
            // request has to come back first.
            Assert.Equal("Username is too short", Player.Notice);
        }

        [Fact]
        public void AnAccountStillLoggedInIsLoggedOutFromTheNoticeAndTheLoginRetried()
        {
            var logged = new List<string>();
            Engine.Logged += logged.Add;
            try
            {
                Player.Boot();
                // Marking the account as logged in on the server makes the next login get refused
                // with the notice below.
                Teacher.isLogin = true;
                Player.Login("teacher@school.example", "teacher123");
                Assert.True(Player.Until(() => Player.Notice == "This account is already logged in"));

                // The server answers the logout after more than a second.
                ServerStandIn.Store.Locked(() =>
                {
                    // The logout press and 1.5 seconds of engine time both run inside Locked. The
                    // asserts after the block only pass once the logout has been answered and the
                    // login retried.
                    Player.Press("LogoutButton");
                    Engine.Run(1.5f);
                    return 0;
                });

                Assert.True(Player.InScene("GameManager"));
                // The log line is the server's record that the account's state changed.
                Assert.Contains(logged, l => l.StartsWith("State change logged successfully for: teacher@school.example"));
            }
            finally
            {
                Engine.Logged -= logged.Add;
            }
        }

        [Fact]
        public void RegisterThenLogInWithTheNewAccount()
        {
            Player.Boot();
            // Registration fills all four fields with matching passwords. It lands in
            // HandMenuLayoutExamples and keeps the email in PlayerPrefs for the login afterwards.
            Player.Type("UsernameRegisterInput", "newbie");
            Player.Type("EmailRegisterInput", "newbie@school.example");
            Player.Type("PasswordRegisterInput", "secret99");
            Player.Type("RepasswordRegisterInput", "secret99");
            Player.Press("RegisterButton");
            Assert.True(Player.InScene("HandMenuLayoutExamples"));
            Assert.Equal("newbie@school.example", PlayerPrefs.GetString("email"));

            // Going back to LoginScene directly checks that the new account also logs in from
            // scratch.
            UnityEngine.SceneManagement.SceneManager.LoadScene("LoginScene");
            Assert.True(Player.InScene("LoginScene"));
            Player.Login("newbie@school.example", "secret99");
            Assert.True(Player.InScene("GameManager"));
            Assert.Equal("newbie", PlayerPrefs.GetString("name"));
        }

        [Fact]
        public void SqliteRegisterThenLogin()
        {
            Player.Boot();
            var logged = new List<string>();
            Engine.Logged += logged.Add;
            // Only this press is logged, so the closed-connection line shows that the toggle
            // itself shuts the database connection.
            Player.Press("DatabaseToggle");
            Engine.Logged -= logged.Add;
            Assert.Contains("Database connection closed.", logged);
            Player.Type("UsernameRegisterInputSQ", "sqlnewbie");
            Player.Type("PasswordRegisterInputSQ", "secret99");
            Player.Press("RegisterSQButton");
            Assert.True(Player.InScene("HandMenuLayoutExamples"));
            // The SQLite form has no email field; the username ends up under the "email" key.
            Assert.Equal("sqlnewbie", PlayerPrefs.GetString("email"));

            UnityEngine.SceneManagement.SceneManager.LoadScene("LoginScene");
            Assert.True(Player.InScene("LoginScene"));
            Player.Press("DatabaseToggle");
            Player.Type("UsernameInputSQ", "sqlnewbie");
            Player.Type("PasswordInputSQ", "wrong-password");
            Player.Press("LoginSQButton");
            // A wrong password leaves a non-empty errorText and no scene change, so the same form
            // can retry with the right password.
            Assert.True(Player.Until(() => LoginRegisterNormalManager.instance.errorText.text.Length > 0));
            Player.Type("PasswordInputSQ", "secret99");
            Player.Press("LoginSQButton");
            Assert.True(Player.InScene("GameManager"));
            Assert.Equal("sqlnewbie", PlayerPrefs.GetString("name"));
        }

        [Fact]
        public void OlderFormsLogInAndRegisterThroughThePortal()
        {
            Player.Boot();
            Player.OldRegister("portaluser", "portal@school.example", "secret99");
            Assert.True(Player.InScene("AvatarCreatorWizard"));
            // Registering through the older form gives the account the StudentEnrollment role and
            // opens the avatar wizard, not the hand menu.
            Assert.Contains("StudentEnrollment", ServerStandIn.Store.FindUser("portal@school.example").roles);

            UnityEngine.SceneManagement.SceneManager.LoadScene("LoginScene");
            Assert.True(Player.InScene("LoginScene"));
            // The older login asks for the username and password in two steps, each confirmed with
            // its own button.
            Player.Type("OldUsernameInput", "portal@school.example");
            Player.Press("OldUsernameNextButton");
            Player.Type("OldPasswordInput", "secret99");
            Player.Press("OldLoginButton");
            Assert.True(Player.InScene("GameManager"));
            Assert.Equal("portaluser", PlayerPrefs.GetString("name"));
        }

        [Fact]
        public void ServerlessLoginTurnsEveryModuleOnWithoutAServer()
        {
            // Booted with no server: only a nickname is typed, and the asserts check that every
            // module and the paid flag are on anyway.
            Player.Boot("ServerlessLoginScene", server: false);
            Player.Type("NicknameInput", "Ada");
            Player.Press("ServerlessLoginButton");

            Assert.True(Player.InScene("GameManager"));
            Assert.Equal("Ada", Photon.Pun.PhotonNetwork.NickName);
            Assert.True(UsersInRoomServerSync.instance.isPaid);
            Assert.True(ModuleManager.instance.isClassModuleActive && ModuleManager.instance.isMrModuleActive
                && ModuleManager.instance.isQuizModuleActive && ModuleManager.instance.isMinigameModuleActive);
        }

        [Fact]
        public void DemoSelectionRunsTheCountdownToPlanUpgrade()
        {
            Player.Boot();
            Player.Press("DemoButton");
            Assert.True(GlobalVariables.instance.IsDemo && ModuleManager.instance.isDemo);
            Player.Press("ExitDemoButton");
            // Leaving the demo stops the countdown; the toggle below turns demo mode on again.
            Assert.False(ModuleManager.instance.isCountdown);
            Player.Press("DemoToggle");
            Assert.True(GlobalVariables.instance.IsDemo);

            // The switch to Plan Upgrade comes after 4.9 × 60 = 294 seconds and by (4.9 + 0.2) ×
            // 60 = 306 seconds of engine time.
            UnityStandIn.Engine.Run(4.9f * 60);
            Assert.Equal("LoginScene", Player.Scene);
            UnityStandIn.Engine.Run(0.2f * 60);
            Assert.Equal("Plan Upgrade", Player.Scene);
        }

        [Fact]
        public void LogoutReturnsToLoginSceneAndTellsTheServer()
        {
            Player.Boot();
            Player.Login("teacher@school.example", "teacher123");
            Assert.True(Player.InScene("GameManager"));
            // The server marks the account as logged in after the scene change, so it is polled.
            Assert.True(Player.Until(() => Teacher.isLogin));

            Player.Press("LogoutButton");

            Assert.True(Player.InScene("LoginScene"));
            Assert.True(Player.Until(() => !Teacher.isLogin));
        }

        [Fact]
        public void InactivityLogsOut()
        {
            Player.Boot();
            Player.Login("teacher@school.example", "teacher123");
            Assert.True(Player.InScene("GameManager"));
            Assert.True(Player.Until(() => Teacher.isLogin));

            // One second past timeoutDuration with no input puts the idle time over the limit.
            UnityStandIn.Engine.Run(InactivityTimeout.instance.timeoutDuration + 1f);

            Assert.True(Player.InScene("LoginScene"));
            // The notice text is looked for on every UserNotification in the loaded scenes.
            Assert.Contains(Object.FindObjectsOfType<UserNotification>(), n => n.infoText.text == "Logged out because of inactivity");
            Assert.True(Player.Until(() => !Teacher.isLogin));
        }

        [Fact]
        public void TimeInTheBackgroundCountsAsIdle()
        {
            Player.Boot();
            Player.TeacherLogin();
            // Time spent paused counts toward the idle limit: a pause of timeoutDuration alone
            // ends the session.
            Engine.Pause(InactivityTimeout.instance.timeoutDuration);
            Assert.True(Player.InScene("LoginScene"));
        }
    }
}
