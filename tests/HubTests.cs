/*
 * Walks the hub menus from login onward. It covers the host or client dialog, single-player and
 * multiplayer entry with and without a paid plan, the demo and mode dialogs, session login and the
 * main page's scene buttons. It also covers module gating, the role and platform panels, and the
 * language button. Tests begin with Player.Boot and TeacherLogin, or with ServerlessLogin.
 * ServerlessLogin shows every module, while TeacherLogin's account lacks the modules and a plan
 * unless the store is changed first. Results are read from the scene, the active objects, static
 * flags and the notice text.
 */
using Microsoft.MixedReality.Toolkit.UI;
using StandIn.Server;
using Start;
using TMPro;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Program.Tests
{
    public class HubTests
    {
        [Fact]
        public void HostOrClientIsChosenThroughTheDialog()
        {
            Player.ServerlessLogin();
            Player.Press("ClientButton");
            // Yes confirms the client choice: isHost stays false and the task menu opens.
            Player.Press("Yes");
            Assert.False(RoleManager.isHost);
            Assert.True(Player.Active("TaskMenu"));

            Player.Press("HostButton");
            // No cancels and leaves isHost false; only Host followed by Yes sets it.
            Player.Press("No");
            Assert.False(RoleManager.isHost);
            Player.Press("HostButton");
            Player.Press("Yes");
            Assert.True(RoleManager.isHost);
        }

        [Fact]
        public void AnUnpaidAccountIsRefusedMultiplayer()
        {
            Player.Boot();
            Player.TeacherLogin();
            Player.Press("MultiPlayerButton");
            Player.Press("Yes");
            // Five frames give the refused request time to post its notice, and the scene is
            // expected to stay GameManager.
            Player.Frames(5);

            Assert.Equal("GameManager", Player.Scene);
            Assert.Equal("Current user has no payment plan. Go to the upgrade plan and purchase a plan", Player.Notice);
        }

        [Fact]
        public void APaidAccountGoesOnToMultiplayer()
        {
            Player.Boot();
            // The stored account is marked paid before the login takes place.
            ServerStandIn.Store.FindUser("teacher@school.example").isPaid = true;
            Player.TeacherLogin();
            Player.Press("MultiPlayerButton");
            Player.Press("Yes");

            Assert.True(Player.InScene("HandMenuLayoutExamples"));
            // The multiplayer choice is recorded as a static flag that can be read in the loaded
            // scene.
            Assert.True(PlayerSetting.MultiPlayerChoice);
        }

        [Fact]
        public void ADemoGoesOnToSinglePlayerAndNoReturnsToTheButtons()
        {
            Player.Boot();
            Player.Press("DemoButton");
            Player.TeacherLogin();
            Player.Press("SinglePlayerButton");
            // No on the single-player dialog returns to the buttons without loading anything; Yes
            // then loads Showroom.
            Player.Press("No");
            Assert.True(Player.Active("SinglePlayerButton"));
            Player.Press("SinglePlayerButton");
            Player.Press("Yes");

            Assert.True(Player.InScene("Showroom"));
        }

        [Fact]
        public void TheModeMenuAsksBeforeLoadingAMode()
        {
            Player.ServerlessLogin();
            Player.Press("SceneDesignerModeButton");
            // Deny closes the dialog without loading the scene designer.
            Player.Press("DenyButton");
            Assert.False(Player.Active("ModeDialog"));
            Player.Press("MinigameModeButton");
            Player.Press("AcceptButton");

            Assert.True(Player.InScene("Minigame"));
        }

        [Fact]
        public void SessionLoginOpensTheMainPageWhoseButtonsLoadTheirScenes()
        {
            Player.ServerlessLogin();
            Player.Press("SessionLoginButton");
            Player.Press("Yes");
            Assert.True(Player.InScene("MainPage"));
            // Session login sets the static SessionChoice flag as it opens MainPage.
            Assert.True(Session.SessionChoice);

            Player.Press("HeartAnatomyButton");
            Assert.True(Player.InScene("Class 1"));
            SceneLoader loader = Object.FindObjectOfType<SceneLoader>();
            // The SceneLoader found in Class 1 takes a scene name and brings the player back to
            // MainPage.
            loader.LoadScene("MainPage");
            Assert.True(Player.InScene("MainPage"));
            Player.Press("HomeButton");
            Assert.True(Player.InScene("GameManager"));

            Player.Press("SessionLogoutButton");
            Player.Press("Yes");
            // Session logout asks the engine to quit instead of loading a scene.
            Assert.True(Engine.QuitRequested);
        }

        [Fact]
        public void MainPageStartAndSinglePlayerLoaders()
        {
            Player.ServerlessLogin();
            // MainPage is loaded directly each time, so each button is pressed from the page
            // itself.
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainPage");
            Assert.True(Player.InScene("MainPage"));
            Player.Press("PatientRoomGeneralButton");
            Assert.True(Player.InScene("PatientRoom"));

            UnityEngine.SceneManagement.SceneManager.LoadScene("MainPage");
            Assert.True(Player.InScene("MainPage"));
            Player.Press("AnatomiLabButton");
            Assert.True(Player.InScene("AnatomiLab"));

            UnityEngine.SceneManagement.SceneManager.LoadScene("MainPage");
            Assert.True(Player.InScene("MainPage"));
            Player.Press("StartButton");
            Assert.True(Player.InScene("HandMenuLayoutExamples"));
            // Start opens the hand menu scene with the on-screen keyboard showing.
            Assert.True(Player.Active("NonNativeKeyboard"));
        }

        [Fact]
        public void ModulesTheAccountLacksAreHiddenOrLocked()
        {
            Player.Boot();
            Player.TeacherLogin();

            Assert.False(Player.Active("MinigameModeButton"));
            // With TeacherLogin's account the module buttons are hidden. The quiz access button is
            // present but disabled, with its label replaced.
            Assert.False(Player.Active("MrModuleButton") || Player.Active("ClassModuleButton") || Player.Active("QuizModuleButton"));
            Assert.False(Player.Active("BarMrButton") || Player.Active("BarQuizButton"));
            GameObject quiz = Device.Find("QuizAccessButton");
            Assert.False(quiz.GetComponent<Interactable>().IsEnabled);
            Assert.Equal("Quiz Erişim Yok.", quiz.GetComponent<ButtonConfigHelper>().MainLabelText);

            // Scenes are loaded directly to check that the same gating holds in their own menus.
            UnityEngine.SceneManagement.SceneManager.LoadScene("PatientRoom");
            Assert.True(Player.InScene("PatientRoom"));
            Assert.False(Player.Active("BarMinigameButton"));

            UnityEngine.SceneManagement.SceneManager.LoadScene("Class 1");
            Assert.True(Player.InScene("Class 1"));
            Assert.False(Player.Active("HandMenuMrButton") || Player.Active("HandMenuQuizButton") || Player.Active("HandMenuMinigameButton"));
            Assert.False(Player.Active("MasterHandMenu"));
        }

        [Fact]
        public void EveryModuleShowsWithAllModulesOn()
        {
            Player.ServerlessLogin();
            Assert.True(Player.Active("MinigameModeButton") && Player.Active("MrModuleButton") && Player.Active("QuizModuleButton"));
            // With every module on, the MR access button is enabled too.
            Assert.True(Device.Find("MRAccessButton").GetComponent<Interactable>().IsEnabled);

            UnityEngine.SceneManagement.SceneManager.LoadScene("Class 1");
            Assert.True(Player.InScene("Class 1"));
            Assert.True(Player.Active("HandMenuMrButton") && Player.Active("HandMenuQuizButton") && Player.Active("HandMenuMinigameButton"));
        }

        [Fact]
        public void RoleAndPlatformActivatorsShowTheirObjects()
        {
            Player.Boot();
            Player.TeacherLogin();
            Assert.True(Player.Active("TeacherPanel") && Player.Active("TeacherTools"));
            Assert.False(Player.Active("StudentPanel") || Player.Active("MultiplayerOnlyPanel") || Player.Active("QuestOnlyPanel"));
            // GameObject.Find returns only active objects, so AndroidTools stays active and is
            // hidden by a zero scale instead.
            Assert.Equal(Vector3.zero, GameObject.Find("AndroidTools").transform.localScale);

            // Enrolling as a student swaps the panels: the student panel turns on and the teacher
            // panel turns off.
            Player.Press("StudentEnrollmentButton");
            Assert.True(Player.Active("StudentPanel"));
            Assert.False(Player.Active("TeacherPanel"));
        }

        [Fact]
        public void TheLanguageCyclesThroughEnglishGermanAndTurkish()
        {
            Player.ServerlessLogin();
            TextMeshPro title = Device.Find("TitleText").GetComponent<TextMeshPro>();
            // Starting from English, each press moves one language on: German, then Turkish, then
            // English again, with the language code back to "en".
            Player.Press("LanguageButton");
            Assert.Equal("Willkommen", title.text);
            Assert.Equal("Deutsch", Device.Find("LanguageText").GetComponent<TextMeshPro>().text);
            Player.Press("LanguageButton");
            Assert.Equal("Hoş geldiniz", title.text);
            Player.Press("LanguageButton");
            Assert.Equal("Welcome", title.text);
            Assert.Equal("en", GlobalVariables.instance.language);
        }
    }
}
