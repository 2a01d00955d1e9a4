/*
 * Registers every scene of the build with Engine under its name, in the order that sets its index,
 * and holds the builders that fill each scene with objects. A builder starts top-level objects
 * with Root, which makes them inactive and queues them in roots; Child and its helpers hang
 * objects under those roots, and ActivateRoots switches the queue on and empties it. Camera calls
 * ActivateRoots itself, so the playspace and camera come on first, and each builder ends by
 * activating everything made after. Set and one reflection call in GameManager write non-public
 * fields by name.
 */
using System;
using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.UI;
using Photon.Pun;
using ReadyPlayerMe;
using Microsoft.MixedReality.Toolkit.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityStandIn;

namespace Start
{
    // The build's scene list, and what each scene holds: its builder creates the GameObjects and
    // components that the scene's scripts need and wires their fields and listeners as the
    // scene file would. Objects are built inactive and switched on together, as Unity calls
    // Awake only once the whole scene is loaded.
    public static partial class Scenes
    {
        public static void Register()
        {
            // Both tables are cleared first, so calling Register again does not duplicate scenes
            // or prefabs.
            Engine.Scenes.Clear();
            Engine.Prefabs.Clear();
            // The position in this list is the scene's index in Engine.Scenes: LoginScene is 0 and
            // GameManager is 1.
            Add("LoginScene", LoginScene);
            Add("GameManager", GameManager);
            Add("HandMenuLayoutExamples", HandMenuLayoutExamples);
            Add("MainPage", MainPage);
            Add("ServerlessLoginScene", ServerlessLoginScene);
            Add("Lobby", Lobby);
            Add("Class 1", Class1);
            Add("Class1SinglePlayer", Class1SinglePlayer);
            // "Meeting" is built by OtherClassScene, which holds only the parts shared by the
            // class scenes.
            Add("Meeting", OtherClassScene);
            Add("Lansman", Lansman);
            Add("AvatarCreatorWizard", AvatarCreatorWizard);
            Add("Plan Upgrade", PlanUpgrade);
            Add("CustomSceneDesigner", CustomSceneDesigner);
            Add("MrTestScene", MrTestScene);
            Add("SliderExample", SliderExample);
            Add("Rontgen", Rontgen);
            Add("Showroom", Showroom);
            Add("Minigame", Minigame);
            Add("PatientRoom", PatientRoom);
            Add("AnatomiLab", AnatomiLab);
            // Fills Engine.Prefabs and adds no scene, so DisconnectedScene still takes the next
            // index, 20.
            Prefabs();
            Add("DisconnectedScene", DisconnectedScene);
            Add("LegacyRooms", LegacyRooms);
            Add("LegacySingleRoom", LegacySingleRoom);
            Add("LegacyCreateRoom", LegacyCreateRoom);
            Add("Quiz", QuizScene);
        }

        static void Add(string name, Action build)
        {
            // Duplicate names are not checked; a lookup by name finds the first.
            Engine.Scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        /// <summary>
        /// Shared by every builder: the roots made since the last ActivateRoots. Objects made by
        /// Child are not listed, as they come on with their root.
        /// </summary>
        static readonly List<GameObject> roots = new List<GameObject>();

        static GameObject Root(string name)
        {
            // The object starts inactive, so its components' Awake is deferred until
            // ActivateRoots, after the builder has wired their fields.
            var go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        static void ActivateRoots()
        {
            // Switches the roots on in the order they were made.
            foreach (GameObject go in roots)
                go.SetActive(true);
            // Emptied, so the next builder starts with no leftover roots.
            roots.Clear();
        }

        public static GameObject Child(Transform parent, string name, bool active = true)
        {
            var go = new GameObject(name);
            // worldPositionStays is false, so the child sits at its parent's origin. A null parent
            // makes a top-level object that is not in roots and is never activated by
            // ActivateRoots, which the prefab factories rely on.
            go.transform.SetParent(parent, false);
            // A child made inactive here stays off even after its root is activated, until a
            // script turns it on.
            go.SetActive(active);
            return go;
        }

        static T Child<T>(Transform parent, string name, bool active = true) where T : Component
        {
            return Child(parent, name, active).AddComponent<T>();
        }

        static TMP_InputField Field(Transform parent, string name)
        {
            var field = Child<TMP_InputField>(parent, name);
            // The text component is a TextMeshProUGUI child named "Text"; ServerlessLoginScene
            // casts it back to that type.
            field.textComponent = Child<TextMeshProUGUI>(field.transform, "Text");
            return field;
        }

        static Interactable Clickable(Transform parent, string name, UnityAction onClick = null, string tag = "Untagged")
        {
            var button = Child<Interactable>(parent, name);
            button.gameObject.tag = tag;
            // The label equals the object name, so Device.Find can locate the button by name and
            // by label alike.
            button.gameObject.AddComponent<ButtonConfigHelper>().MainLabelText = name;
            // Listeners are optional; buttons made without one are left for their scripts to wire
            // or to find by tag.
            if (onClick != null)
                button.OnClick.AddListener(onClick);
            return button;
        }

        static DialogExampleController Dialogs(string name, string tag)
        {
            GameObject go = Root(name);
            // The tag lets a script pick out this controller among several DialogExampleController
            // objects.
            go.tag = tag;
            return go.AddComponent<DialogExampleController>();
        }

        static Button Button(Transform parent, string name, UnityAction onClick)
        {
            var button = Child<Button>(parent, name);
            button.onClick.AddListener(onClick);
            return button;
        }

        static GameObject Camera()
        {
            // The camera is a child of the playspace, so Device.Head moves it in playspace-local
            // coordinates.
            GameObject cam = Child(Root("MixedRealityPlayspace").transform, "Main Camera");
            // Camera.main looks up this tag; without it, the head command would find no camera.
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
            // Activates the playspace, and any roots queued before it, before the rest of the
            // scene is built.
            ActivateRoots();
            return cam;
        }

        // The session's persistent singletons; each keeps itself with DontDestroyOnLoad.
        static UserNotification Persistent(bool serverless)
        {
            GlobalVariables globals = Root("GlobalVariables").AddComponent<GlobalVariables>();
            // isServerless is set before Build(globals) runs.
            globals.isServerless = serverless;
            Build(globals);
            // The loading GUI starts hidden.
            globals.loadingGUI = Child(globals.transform, "LoadingGUI", false);
            Root("AccountLoginStateTracker").AddComponent<AccountLoginStateTracker>();
            Root("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();

            UserNotification notification = Root("UserNotification").AddComponent<UserNotification>();
            // The info panel starts hidden; the objects under it stay off with it.
            Transform panel = (notification.infoPanel = Child(notification.transform, "InfoPanel", false)).transform;
            notification.infoText = Child<TextMeshPro>(panel, "InfoText");
            // LoginScene later points this at the login form's username field.
            notification.username = Field(panel, "InfoUsername");
            notification.buttonCollection = Child<GridObjectCollection>(panel, "Buttons");
            notification.paymentButton = Child(notification.buttonCollection.transform, "PaymentButton");
            notification.paymentButton.AddComponent<Interactable>().OnClick.AddListener(notification.OnLoadPlanUpgradeScene);
            notification.logoutButton = Child(notification.buttonCollection.transform, "LogoutButton");
            notification.logoutButton.AddComponent<Interactable>().OnClick.AddListener(notification.OnLoggedOut);
            Child(panel, "CloseInfoButton").AddComponent<Interactable>().OnClick.AddListener(() => notification.infoPanel.SetActive(false));
            Transform canvas = (notification.infoPanelCanvas = Child(notification.transform, "InfoPanelCanvas", false)).transform;
            notification.infoTextCanvas = Child<TextMeshProUGUI>(canvas, "InfoTextCanvas");
            // The canvas buttons call the same handlers as the panel's Interactables, so either
            // layout leads to the same plan-upgrade and logout actions.
            notification.paymentButtonCanvas = Button(canvas, "PaymentButtonCanvas", notification.OnLoadPlanUpgradeScene).gameObject;
            notification.logoutButtonCanvas = Button(canvas, "LogoutButtonCanvas", notification.OnLoggedOut).gameObject;
            Button(canvas, "CloseInfoButtonCanvas", () => notification.infoPanelCanvas.SetActive(false));

            Root("LoadLoginSceneManager").AddComponent<LoadLoginSceneManager>();
            ModuleManager modules = Root("ModuleManager").AddComponent<ModuleManager>();
            modules.singlePlayerPanel = Child(modules.transform, "SinglePlayerPanel", false);
            // Five minutes of free use are given to ModuleManager.
            modules.freeTimeInMinutes = 5;
            Root("UserPackageInfo").AddComponent<UserPackageInfo>();
            Root("UserRoleManager").AddComponent<UserRoleManager>();
            // Both session trackers get a PhotonView on their own object, next to the script.
            Root("UsersInRoomServerSync").AddComponent<UsersInRoomServerSync>().gameObject.AddComponent<PhotonView>();
            Root("RoomSessionTracker").AddComponent<RoomSessionTracker>().gameObject.AddComponent<PhotonView>();
            PhotonRejoinManager rejoin = Root("PhotonRejoinManager").AddComponent<PhotonRejoinManager>();
            // The rejoin GUI starts hidden, with its buttons and waiting view below it.
            rejoin.rejoinGUIAndroid = Child(rejoin.transform, "RejoinGUI", false);
            rejoin.rejoinGUIAndroidButtons = Child(rejoin.rejoinGUIAndroid.transform, "RejoinButtons");
            Button(rejoin.rejoinGUIAndroidButtons.transform, "RejoinButton", rejoin.OnRejoinButton);
            rejoin.rejoinGUIAndroidWaiting = Child(rejoin.rejoinGUIAndroid.transform, "RejoinWaiting");
            // Every activity with the free-use limit the editor gives it.
            ActivityLimitManager limits = Root("ActivityLimitManager").AddComponent<ActivityLimitManager>();
            foreach (ActivityLimitManager.ActivityName activity in Enum.GetValues(typeof(ActivityLimitManager.ActivityName)))
                limits.activities.Add(new ActivityLimitManager.Activity(activity, 3));
            // The inactivity timeout is 600 seconds, ten minutes.
            Root("InactivityTimeout").AddComponent<InactivityTimeout>().timeoutDuration = 600f;
            // Returned so the login scene can point the notification's username at its own field.
            return notification;
        }

        static void LoginScene()
        {
            // Camera comes before Persistent so the playspace is active before the singletons
            // exist.
            Camera();
            UserNotification notification = Persistent(false);

            GameObject screen = Root("LoginScreen");
            LoginRegisterNormalManager login = screen.AddComponent<LoginRegisterNormalManager>();
            login.Company = screen.AddComponent<CompanyGet>();
            login.errorText = Child<Text>(screen.transform, "ErrorText");
            login.dbToggle = Child<Toggle>(screen.transform, "DatabaseToggle");
            // The toggle's bool is ignored; each change calls ChangeDatabase.
            login.dbToggle.onValueChanged.AddListener(_ => login.ChangeDatabase());

            // The server-backed form starts shown and the SQLite form hidden, so a flow that needs
            // the SQLite fields must switch them first.
            Transform mongo = (login.Mongo = Child(screen.transform, "Mongo")).transform;
            login.usernameInput = Field(mongo, "UsernameInput");
            login.passwordInput = Field(mongo, "PasswordInput");
            login.usernameInputAndroid = Field(mongo, "UsernameInputAndroid");
            login.passwordInputAndroid = Field(mongo, "PasswordInputAndroid");
            Button(mongo, "LoginButton", login.Login);
            login.usernameRegisterInput = Field(mongo, "UsernameRegisterInput");
            login.emailRegisterInput = Field(mongo, "EmailRegisterInput");
            login.passwordRegisterInput = Field(mongo, "PasswordRegisterInput");
            login.repasswordRegisterInput = Field(mongo, "RepasswordRegisterInput");
            login.avatarRegisterInput = Field(mongo, "AvatarRegisterInput");
            Button(mongo, "RegisterButton", login.Register);

            Transform sqlite = (login.SQLite = Child(screen.transform, "SQLite", false)).transform;
            login.usernameInputSQ = Field(sqlite, "UsernameInputSQ");
            login.passwordInputSQ = Field(sqlite, "PasswordInputSQ");
            Button(sqlite, "LoginSQButton", login.LoginSQ);
            login.usernameRegisterInputSQ = Field(sqlite, "UsernameRegisterInputSQ");
            login.passwordRegisterInputSQ = Field(sqlite, "PasswordRegisterInputSQ");
            Button(sqlite, "RegisterSQButton", login.RegisterSQ);
            // The database file lives under Application.persistentDataPath.
            sqlite.gameObject.AddComponent<SQLiteManager>().databasePath = System.IO.Path.Combine(Application.persistentDataPath, "SelbenixDB.db");

            // Replaces the InfoUsername field that Persistent made, so the notification reads the
            // main login field.
            notification.username = login.usernameInput;
            TabNavigation tabs = screen.AddComponent<TabNavigation>();
            tabs.usernameField = login.usernameInput;
            tabs.passwordField = login.passwordInput;

            ObjectActivator activator = screen.AddComponent<ObjectActivator>();
            // The demo toggle's value goes directly to SetIsDemo.
            Child<Toggle>(screen.transform, "DemoToggle").onValueChanged.AddListener(activator.SetIsDemo);
            DemoReset demo = screen.AddComponent<DemoReset>();
            Child(screen.transform, "DemoButton").AddComponent<Interactable>().OnClick.AddListener(demo.SelectDemo);
            Child(screen.transform, "ExitDemoButton").AddComponent<Interactable>().OnClick.AddListener(demo.ExitDemo);

            // The older login and register forms.
            GameObject forms = Root("OldForms");
            // Both older forms share this one AuthManager.
            AuthManager auth = forms.AddComponent<AuthManager>();
            LoginSceneManager oldLogin = Child<LoginSceneManager>(forms.transform, "OldLoginForm");
            oldLogin.authManager = auth;
            oldLogin.Input = Field(oldLogin.transform, "OldUsernameInput");
            oldLogin.KeyboardInput = Field(oldLogin.transform, "OldPasswordInput");
            Button(oldLogin.transform, "OldUsernameNextButton", oldLogin.SaveUsername);
            Button(oldLogin.transform, "OldLoginButton", oldLogin.Login);
            RegisterSceneManager oldRegister = Child<RegisterSceneManager>(forms.transform, "OldRegisterForm");
            oldRegister.authManager = auth;
            oldRegister.username = Field(oldRegister.transform, "OldRegisterUsername");
            oldRegister.email = Field(oldRegister.transform, "OldRegisterEmail");
            oldRegister.password = Field(oldRegister.transform, "OldRegisterPassword");
            oldRegister.repassword = Field(oldRegister.transform, "OldRegisterRepassword");
            Button(oldRegister.transform, "SaveUsernameButton", oldRegister.SaveUsername);
            Button(oldRegister.transform, "SaveEmailButton", oldRegister.SaveEmail);
            Button(oldRegister.transform, "SavePasswordButton", oldRegister.SavePassword);
            Button(oldRegister.transform, "SaveRepasswordButton", oldRegister.SaveRepassword);
            Button(oldRegister.transform, "SaveRegisterButton", oldRegister.SaveRegister);

            LoginXr(login, oldLogin);
            ActivateRoots();
        }

        static void ServerlessLoginScene()
        {
            Camera();
            // The serverless build gets the same singletons, with isServerless set.
            Persistent(true);
            GameObject screen = Root("ServerlessLoginScreen");
            ServerlessLogin login = screen.AddComponent<ServerlessLogin>();
            login.Company = screen.AddComponent<CompanyGet>();
            // The cast works because Field always makes a TextMeshProUGUI as the text component.
            login.nicknameText = (TextMeshProUGUI)Field(screen.transform, "NicknameInput").textComponent;
            login.nicknameTextAndroid = (TextMeshProUGUI)Field(screen.transform, "NicknameInputAndroid").textComponent;
            Button(screen.transform, "ServerlessLoginButton", login.OnLogin);
            ActivateRoots();
        }

        static void GameManager()
        {
            Camera();
            GameObject menu = Root("HandMenu");
            menu.AddComponent<GetAvatar>();
            AccountLogout logout = menu.AddComponent<AccountLogout>();
            Clickable(menu.transform, "LogoutButton", logout.OnLoggedOut);
            Clickable(menu.transform, "QuitButton", logout.Quit);
            // The user name text is a TextMeshPro child of the hand menu.
            menu.AddComponent<MainSceneManager>().userText = Child<TextMeshPro>(menu.transform, "UserNameText");

            // Persistent hub parts: the scene loader with the MRTK3 components it shows and hides.
            GameObject mrtk3 = Root("MRTK3Components");
            mrtk3.AddComponent<MRTK3ComponentManager>();
            mrtk3.AddComponent<SceneLoader>();
            Keyboard(mrtk3.transform);

            // Two controllers on separate roots, told apart by tag: the first serves the play mode
            // choice and the second the session login and logout.
            DialogExampleController dialogs = Dialogs("DialogExampleController", "DialogExampleControllerTag");
            DialogExampleController sessionDialogs = Dialogs("DialogExampleController2", "DialogExampleControllerTag2");

            // Host or client, then the task menu.
            RoleManager roles = Root("RoleManager").AddComponent<RoleManager>();
            // RoleManager gets a third, untagged controller of its own.
            roles.dialogExampleController = Root("RoleDialogController").AddComponent<DialogExampleController>();
            roles.roleMenu = Child(roles.transform, "RoleMenu", false);
            // The role buttons have no listeners; they are reached through their references and
            // tags.
            roles.HostButton = Clickable(roles.roleMenu.transform, "HostButton", null, "HostTag");
            roles.ClientButton = Clickable(roles.roleMenu.transform, "ClientButton", null, "ClientTag");
            roles.taskMenu = Child(roles.transform, "TaskMenu", false);
            roles.taskMenu.tag = "TaskMenuTag";

            // Single or multi player through the dialog and the payment gate.
            PlayerSetting play = Root("PlayerSetting").AddComponent<PlayerSetting>();
            play.dialogExampleController = dialogs;
            GameObject playButtons = Root("PlayModeButtons");
            playButtons.tag = "RoleMenu2Tag";
            play.buttonContainer = playButtons;
            play.singlePlayerButton = Clickable(playButtons.transform, "SinglePlayerButton", null, "SinglePlayerButtonTag");
            play.multiPlayerButton = Clickable(playButtons.transform, "MultiPlayerButton", null, "MultiPlayerButtonTag");

            // Session's login and logout, each through its own dialog.
            Session session = Root("Session").AddComponent<Session>();
            session.dialogExampleController = sessionDialogs;
            GameObject logMenu = Root("LogMenu");
            logMenu.tag = "LogMenuTag";
            session.LoginButton = Clickable(logMenu.transform, "SessionLoginButton", null, "LoginTag");
            session.LogoutButton = Clickable(logMenu.transform, "SessionLogoutButton", null, "LogoutTag");

            // The mode menu: each mode asks through the accept/deny dialog.
            GameObject modes = Root("ModeMenu");
            DialogController modeDialog = modes.AddComponent<DialogController>();
            // The dialog is an inactive child, shown by ShowDialog.
            modeDialog.dialogObject.prefab = Child(modes.transform, "ModeDialog", false);
            modeDialog.dialogObject.acceptButton = Clickable(modeDialog.dialogObject.prefab.transform, "AcceptButton");
            modeDialog.dialogObject.denyButton = Clickable(modeDialog.dialogObject.prefab.transform, "DenyButton");
            GridObjectCollection modeGrid = Child<GridObjectCollection>(modes.transform, "ModeButtons");
            // Each mode button passes its index to ShowDialog: 0 multiplayer, 1 minigame, 2 scene
            // designer, 3 demo.
            Clickable(modeGrid.transform, "MultiplayerModeButton", () => modeDialog.ShowDialog(0));
            GameObject minigame = Clickable(modeGrid.transform, "MinigameModeButton", () => modeDialog.ShowDialog(1)).gameObject;
            Clickable(modeGrid.transform, "SceneDesignerModeButton", () => modeDialog.ShowDialog(2));
            Clickable(modeGrid.transform, "DemoModeButton", () => modeDialog.ShowDialog(3));
            GameManagerModuleActivator modeGate = modes.AddComponent<GameManagerModuleActivator>();
            // The minigame button is kept so the module gate can show or hide it within the grid.
            modeGate.minigameButton = minigame;
            modeGate.objectCollection = modeGrid;

            // Module buttons: hidden or locked when the account lacks the module.
            GameObject modules = Root("ModulePanel");
            ModuleAccessButtonStateManager states = modules.AddComponent<ModuleAccessButtonStateManager>();
            states.mrButtons.Add(Clickable(modules.transform, "MrModuleButton").gameObject);
            states.classButtons.Add(Clickable(modules.transform, "ClassModuleButton").gameObject);
            states.quizButtons.Add(Clickable(modules.transform, "QuizModuleButton").gameObject);
            states.minigameButtons.Add(Clickable(modules.transform, "MinigameModuleButton").gameObject);
            // One access button per ModuleType, named MRAccessButton, ClassAccessButton,
            // QuizAccessButton and MinigameAccessButton.
            foreach (ModuleType type in Enum.GetValues(typeof(ModuleType)))
            {
                ModuleAccessManager access = Clickable(modules.transform, type + "AccessButton").gameObject.AddComponent<ModuleAccessManager>();
                // moduleType is a non-public field, so it is written by reflection; the call
                // throws if no such field exists.
                typeof(ModuleAccessManager).GetField("moduleType", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(access, type);
            }

            // The persistent scene-change bar of the WebGL build.
            WebGLChangeSceneUI bar = Root("WebGLChangeSceneUI").AddComponent<WebGLChangeSceneUI>();
            bar.mrButton = Clickable(bar.transform, "BarMrButton").gameObject;
            bar.classButton = Clickable(bar.transform, "BarClassButton").gameObject;
            bar.quizButton = Clickable(bar.transform, "BarQuizButton").gameObject;
            bar.minigameButton = Clickable(bar.transform, "BarMinigameButton").gameObject;
            bar.patientRoomButton = Clickable(bar.transform, "BarPatientRoomButton").gameObject;
            bar.multiplayerButton = Clickable(bar.transform, "BarMultiplayerButton").gameObject;
            // Only the demo buttons are in a list; the other bar buttons are single fields.
            bar.demoButtons.Add(Clickable(bar.transform, "BarDemoButton").gameObject);

            // Role and platform activators.
            GameObject roleObjects = Root("RoleObjects");
            // The activators share one PhotonView on their object.
            roleObjects.AddComponent<PhotonView>();
            StudentTeacherObjectActivator teacherTools = roleObjects.AddComponent<StudentTeacherObjectActivator>();
            teacherTools.teacherOnlyObjects.Add(Child(roleObjects.transform, "TeacherTools"));
            teacherTools.windowsOnlyObjects.Add(Child(roleObjects.transform, "WindowsTools"));
            teacherTools.androidOnlyObjects.Add(Child(roleObjects.transform, "AndroidTools"));
            UserRoleObjectActivator byRole = roleObjects.AddComponent<UserRoleObjectActivator>();
            byRole.studentOnlyObjects.Add(Child(roleObjects.transform, "StudentPanel"));
            byRole.teacherOnlyObjects.Add(Child(roleObjects.transform, "TeacherPanel"));
            byRole.adminOnlyObjects.Add(Child(roleObjects.transform, "AdminPanel"));
            for (int i = 0; i < 3; i++)
            {
                // A copy per pass, so each lambda keeps its own role; capturing i would give every
                // button the value 3 left after the loop.
                int role = i;
                // The button name is the Roles value for that number plus "Button".
                Clickable(roleObjects.transform, (UserRoleManager.Roles)role + "Button", () => byRole.OnRoleSelected(role));
            }
            ObjectScaleToZeroSetter platform = roleObjects.AddComponent<ObjectScaleToZeroSetter>();
            platform.multiplayerOnly.Add(Child(roleObjects.transform, "MultiplayerOnlyPanel"));
            platform.questOnly.Add(Child(roleObjects.transform, "QuestOnlyPanel"));
            // This list takes Transforms, while the two above take GameObjects.
            platform.webGLActive.Add(Child(roleObjects.transform, "WebGLOnlyPanel").transform);

            // The language switch and the texts it translates.
            GameObject language = Root("Language");
            LocalizedTextManager texts = language.AddComponent<LocalizedTextManager>();
            // The icon and label are non-public fields, set through Set.
            Set(texts, "languageIcon", Child<SpriteRenderer>(language.transform, "LanguageIcon"));
            Set(texts, "languageText", Child<TextMeshPro>(language.transform, "LanguageText"));
            TextMeshPro title = Child<TextMeshPro>(language.transform, "TitleText");
            title.text = "Welcome";
            // The title starts as "Welcome" and has entries for en, de and tr, so ToggleLanguage
            // has a translation for each.
            var entry = new LocalizedTextManager.LocalizedText { textComponent = title, originalText = "Welcome" };
            entry.translationEntries.Add(new LocalizedTextManager.LanguageEntry { languageCode = "en", translation = "Welcome" });
            entry.translationEntries.Add(new LocalizedTextManager.LanguageEntry { languageCode = "de", translation = "Willkommen" });
            entry.translationEntries.Add(new LocalizedTextManager.LanguageEntry { languageCode = "tr", translation = "Hoş geldiniz" });
            texts.localizedTexts.Add(entry);
            Clickable(language.transform, "LanguageButton", texts.ToggleLanguage);
            // The hand menu and mode grid are handed to HubXr before activation.
            HubXr(menu, modeGrid);

            ActivateRoots();
        }

        static void MainPage()
        {
            Camera();
            GameObject page = Root("MainPage");
            MainPage main = page.AddComponent<MainPage>();
            Clickable(page.transform, "StartButton", main.OnPressableButtonClicked);
            // These four buttons have no listener; they carry tags for the page scripts to find.
            Clickable(page.transform, "HeartAnatomyButton", null, "HeartAnatomyTag");
            Clickable(page.transform, "SkeletalSystemButton", null, "SkeletalSystemTag");
            Clickable(page.transform, "RadiologicalImagingButton", null, "RadiologicalImagingTag");
            Clickable(page.transform, "HomeButton", null, "HomeTag");
            Root("MainPageController2").AddComponent<MainPageController2>();

            LoadSceneSinglePlayer single = page.AddComponent<LoadSceneSinglePlayer>();
            Clickable(page.transform, "ShowroomButton", single.LoadShowroom);
            Clickable(page.transform, "MrTestButton", single.LoadMrTestScene);
            Clickable(page.transform, "Class1SinglePlayerButton", single.LoadClass1Scene);
            Clickable(page.transform, "GameButton", single.LoadGame);
            Clickable(page.transform, "PatientRoomButton", single.LoadPatientRoom);
            Clickable(page.transform, "AnatomiLabButton", single.LoadAnatomiLabRoom);
            Clickable(page.transform, "BackToLoginButton", single.LoadLogin);
            Clickable(page.transform, "ExitAppButton", single.LogoutApp);
            SceneLoaderGeneral general = page.AddComponent<SceneLoaderGeneral>();
            // The scene is named in the lambda and loaded through SceneLoaderGeneral, not
            // LoadSceneSinglePlayer.
            Clickable(page.transform, "PatientRoomGeneralButton", () => general.LoadScene("PatientRoom"));
            ActivateRoots();
        }

        // The class scene's hand menu, gated by modules and by the master client.
        static void Class1()
        {
            Camera();
            GameObject menu = Root("ClassHandMenu");
            ClassModuleActivator gate = menu.AddComponent<ClassModuleActivator>();
            gate.objectCollection = Child<GridObjectCollection>(menu.transform, "HandMenuButtons");
            // Only the MasterHandMenu child is limited, not the whole menu.
            menu.AddComponent<HandMenuLimiter>().handMenu = Child(menu.transform, "MasterHandMenu");
            QuestHandMenu(menu);
            // Called before the hand menu buttons below, which need the scene switcher it returns.
            DisplayName switcher = ClassRoomParts();
            gate.handMenuMrButton = Clickable(gate.objectCollection.transform, "HandMenuMrButton", switcher.ChangeMRScene).gameObject;
            gate.handMenuQuizButton = Clickable(gate.objectCollection.transform, "HandMenuQuizButton", switcher.ChangeToQuizScene).gameObject;
            gate.handMenuMinigameButton = Clickable(gate.objectCollection.transform, "HandMenuMinigameButton", switcher.ChangeToMinigameScene).gameObject;
            // The GPT board hangs under the master-only hand menu.
            GptBoard(menu.GetComponent<HandMenuLimiter>().handMenu.transform);
            // The drawing built by ClassDrawing is passed on to ClassBoards.
            ClassBoards(ClassDrawing());
            ClassProducts();
            ClassroomModules();
            ActivateRoots();
        }

        static void OtherClassScene()
        {
            Camera();
            // The same shared class parts, without the hand menu, boards or products.
            ClassRoomParts();
            ActivateRoots();
        }

        // What the class scenes share: the player list, the host transfer, the scene switches.
        static DisplayName ClassRoomParts()
        {
            ClassAvatarParts();
            ClassPip();
            GameObject players = Root("PlayerListManager");
            players.AddComponent<PhotonView>();
            PlayerListManager list = players.AddComponent<PlayerListManager>();
            // The item prefab is loaded by name when the scene is built.
            list.playerListItemPrefab = Resources.Load<GameObject>("PlayerListItem");
            list.playerListContainer = Child<GridObjectCollection>(players.transform, "PlayerListContainer").gameObject;
            foreach (string all in new[] { "MuteAll", "UnmuteAll" })
                Child<PressableButtonHoloLens2>(Child(list.playerListContainer.transform, all).transform, "MuteButton");
            // CloseButton passes true and PlayerListButton false to the same IsToggled.
            Clickable(list.playerListContainer.transform, "CloseButton", () => list.IsToggled(true));
            Clickable(players.transform, "PlayerListButton", () => list.IsToggled(false));

            GameObject names = Root("PlayerNames");
            PlayerNameDisplayManager display = names.AddComponent<PlayerNameDisplayManager>();
            display.grid = Child<GridObjectCollection>(names.transform, "PlayerNameGrid");
            // Both display fields are non-public and set by name; the item prefab is passed as its
            // PlayerNameDisplayItem component.
            Set(display, "nameDisplayParent", display.grid.transform);
            Set(display, "nameDisplayPrefab", Resources.Load<GameObject>("PlayerNameDisplayItem").GetComponent<PlayerNameDisplayItem>());
            names.AddComponent<PhotonView>();
            MasterClientTransferManager transfer = names.AddComponent<MasterClientTransferManager>();
            // The transfer manager uses the names root as its container.
            transfer.container = names;

            // SceneMenu comes first so MrClassParts gets its switcher, which is also returned to
            // Class1.
            DisplayName switcher = SceneMenu();
            MrClassParts(switcher);

            GameObject teacherOnly = Root("TeacherOnlyTools");
            teacherOnly.AddComponent<PhotonView>();
            teacherOnly.AddComponent<StudentTeacherObjectActivator>().teacherOnlyObjects.Add(Child(teacherOnly.transform, "ClassTeacherPanel"));

            // A shared model: grabbing it takes ownership; only the master moves it.
            GameObject model = Root("SharedModel");
            // OwnershipOption.Request means another player has to ask for ownership;
            // OwnershipTransfer handles that on grab.
            model.AddComponent<PhotonView>().OwnershipTransfer = OwnershipOption.Request;
            model.AddComponent<ManipulationHandler>();
            model.AddComponent<ObjectManipulator>();
            model.AddComponent<OwnershipTransfer>();
            model.AddComponent<MasterOnlyManipulator>();
            model.AddComponent<OwnerMovementHandler>();
            GameObject board = Root("SharedBoard");
            // The board uses the same request rule, handled by PhotonView_TransferOwnership.
            board.AddComponent<PhotonView>().OwnershipTransfer = OwnershipOption.Request;
            board.AddComponent<PhotonView_TransferOwnership>();
            ClassXr(model);
            return switcher;
        }

        // The scene switches of the class scenes and MrTestScene.
        static DisplayName SceneMenu()
        {
            GameObject scenes = Root("SceneMenu");
            DisplayName switcher = scenes.AddComponent<DisplayName>();
            // DisplayName gets the PhotonView on its own object.
            switcher.photonView = scenes.AddComponent<PhotonView>();
            switcher.playerNameText = Child<TextMeshPro>(scenes.transform, "PlayerNameText");
            Clickable(scenes.transform, "ClassSceneButton", switcher.ChangeToNormalScene);
            Clickable(scenes.transform, "ShowroomSceneButton", switcher.ChangeToGameScene);
            Clickable(scenes.transform, "CourseSelectionButton", switcher.ChangeToGameManagerScene);
            scenes.AddComponent<SceneSyncManager>();
            // SceneSyncManager.instance is read when the button is clicked, not while building, as
            // it is only set once the scene is active.
            Clickable(scenes.transform, "SyncSceneButton", () => SceneSyncManager.instance.LoadLevelOfMasterClient());
            return switcher;
        }

        // Shown after a connection drop: it leaves any room and reconnects to the master server.
        static void DisconnectedScene()
        {
            Camera();
            // This scene holds only the camera and PhotonForceLeaveRoom.
            Root("ForceLeaveRoom").AddComponent<PhotonForceLeaveRoom>();
            ActivateRoots();
        }

        // The older room flows, which the lesson list replaced: join or create a named room, a
        // coloured networked cube, and the switch of its views by the single/multi player choice.
        static void LegacyRooms()
        {
            Camera();
            GameObject menu = Root("LegacyRoomMenu");
            RoomMan rooms = menu.AddComponent<RoomMan>();
            menu.AddComponent<RoomList>();
            TMP_InputField roomName = Field(menu.transform, "LegacyRoomNameInput");
            // The lambda reads the field's text at click time, so text typed into it first is
            // used.
            Clickable(menu.transform, "CreateOrJoinRoomButton", () => rooms.CreateOrJoinRoom(roomName.text));
            GameObject cube = Root("ColorCube");
            cube.AddComponent<MeshRenderer>();
            cube.AddComponent<PhotonView>();
            cube.AddComponent<ChangeColor>();
            cube.AddComponent<ChangeName>();
            // photonObjects is non-public and holds only the cube.
            Set(menu.AddComponent<PhotonManager>(), "photonObjects", new List<GameObject> { cube });
            ActivateRoots();
        }

        static void LegacySingleRoom()
        {
            Camera();
            // The spawn point is an empty root found by its tag.
            Root("SpawnPoint").tag = "SpawnPoint";
            Root("RoomSingleManager").AddComponent<RoomSingleManager>().playerPrefab = Resources.Load<GameObject>("LegacyPlayer");
            ActivateRoots();
        }

        static void LegacyCreateRoom()
        {
            Camera();
            GameObject menu = Root("CreateRoom7");
            var create = menu.AddComponent<Microsoft.MixedReality.Toolkit.CreateRoom7>();
            menu.AddComponent<PhotonView>();
            // Gets the text child's GameObject, not the input field object.
            create.InputFieldGameObject = Field(menu.transform, "LegacyPasswordInput").textComponent.gameObject;
            create.routingTarget = Clickable(menu.transform, "LegacyRoomButton");
            // The legacy button's ButtonPressed goes to OnHandPressCompleted.
            Child<PressableButton>(menu.transform, "LegacyPressButton").ButtonPressed.AddListener(create.OnHandPressCompleted);
            ActivateRoots();
        }

        static void Prefabs()
        {
            // The other prefab groups register first and DesignerPrefabs last; a later group that
            // uses a key again replaces the earlier factory.
            DrawingPrefabs();
            BoardPrefabs();
            AvatarPrefabs();
            ProductPrefabs();
            MrPrefabs();
            PipPrefabs();
            LansmanPrefabs();
            XrPrefabs();
            Engine.Prefabs["LessonButton"] = () =>
            {
                // A null parent makes this a top-level object outside roots, so it is active at
                // once and is not switched on by ActivateRoots.
                GameObject button = Clickable(null, "LessonButton").gameObject;
                button.AddComponent<PressableButtonHoloLens2>();
                Child<MeshRenderer>(Child(button.transform, "BackPlate").transform, "Quad");
                return button;
            };
            Engine.Prefabs["LessonButtonAndroid"] = () =>
            {
                // The plain UI variant: a Button with a TMP text child, no Interactable and no
                // label helper.
                var button = new GameObject("LessonButtonAndroid");
                button.AddComponent<Button>();
                Child<TextMeshProUGUI>(button.transform, "Text");
                return button;
            };
            Engine.Prefabs["JoinRequest"] = () =>
            {
                var item = new GameObject("JoinRequest");
                Child<TextMeshPro>(item.transform, "VisitorName");
                // Accept and Reject are Interactables with labels, so Device.Press finds them by
                // name and presses them as Interactables.
                Clickable(item.transform, "Accept").gameObject.AddComponent<PressableButtonHoloLens2>();
                Clickable(item.transform, "Reject").gameObject.AddComponent<PressableButtonHoloLens2>();
                return item;
            };
            Engine.Prefabs["UserListItem"] = () =>
            {
                var item = new GameObject("UserListItem");
                Child<TextMeshPro>(item.transform, "UserName");
                Child<PressableButtonHoloLens2>(item.transform, "Kick");
                return item;
            };
            Engine.Prefabs["RejectListItem"] = () =>
            {
                var item = new GameObject("RejectListItem");
                Child<TextMeshPro>(item.transform, "UserName");
                return item;
            };
            Engine.Prefabs["PlayerListItem"] = () =>
            {
                var item = new GameObject("PlayerListItem");
                Child<TextMeshPro>(item.transform, "PlayerName");
                GameObject mute = Child(item.transform, "MuteButton");
                mute.AddComponent<PressableButtonHoloLens2>();
                mute.AddComponent<ButtonConfigHelper>();
                Child<TextMeshPro>(Child(mute.transform, "IconAndText").transform, "TextMeshPro");
                // Mute and kick each get their own pressable button.
                Child<PressableButtonHoloLens2>(item.transform, "KickButton");
                return item;
            };
            Engine.Prefabs["PlayerNameDisplayItem"] = () =>
            {
                var item = new GameObject("PlayerNameDisplayItem");
                PlayerNameDisplayItem display = item.AddComponent<PlayerNameDisplayItem>();
                display.playerNameText = Child<TextMeshPro>(item.transform, "PlayerNameText");
                // Clicking a name hands the master client role to that player.
                item.AddComponent<Interactable>().OnClick.AddListener(display.TransferMasterClient);
                return item;
            };
            // The older single-room flow's networked player.
            Engine.Prefabs["LegacyPlayer"] = () =>
            {
                var player = new GameObject("LegacyPlayer");
                player.AddComponent<PhotonView>();
                player.AddComponent<NetworkAvatar>();
                return player;
            };
            DesignerPrefabs();
        }

        // The lesson list: lesson buttons from the server, the password bar and create/join.
        static void HandMenuLayoutExamples()
        {
            Camera();
            // LessonBucket's root is tagged so scripts can find it by tag.
            Root("LessonBucket").AddComponent<LessonBucket>().gameObject.tag = "LessonBucket";
            GameObject accepted = Root("UserAcceptedStateManager");
            // pw is non-public and set to the PhotonView on the same object.
            Set(accepted.AddComponent<UserAcceptedStateManager>(), "pw", accepted.AddComponent<PhotonView>());
            // The lesson list starts with isLateJoiner set.
            Root("LateJoiningManager").AddComponent<LateJoiningManager>().isLateJoiner = true;

            GameObject lessons = Root("LessonMenu");
            RoomManager rooms = lessons.AddComponent<RoomManager>();
            rooms.roomListPanelObjectParent = Child(lessons.transform, "RoomListPanel");
            rooms.roomCountText = Child<TextMeshPro>(rooms.roomListPanelObjectParent.transform, "RoomCountText");
            rooms.ButtonsGrid = Child<GridObjectCollection>(rooms.roomListPanelObjectParent.transform, "LessonButtons");
            // One grid fills three fields: ButtonsGrid, ButtonsContainer by its GameObject, and
            // ButtonsContainerGrid.
            rooms.ButtonsContainer = rooms.ButtonsGrid.gameObject;
            rooms.ButtonsContainerGrid = rooms.ButtonsGrid;
            rooms.ButtonPrefab = Resources.Load<GameObject>("LessonButton");
            rooms.ButtonsContainerAndroid = Child(lessons.transform, "LessonButtonsAndroid");
            rooms.ButtonPrefabAndroid = Resources.Load<GameObject>("LessonButtonAndroid");
            // Both password bars, the UI one here and the 3D one below, start hidden.
            rooms.passwordContainerAndroid = Child(lessons.transform, "PasswordBarAndroid", false);
            rooms.roomNameTextAndroid = Child<TextMeshProUGUI>(rooms.passwordContainerAndroid.transform, "RoomNameTextAndroid");
            rooms.passwordInputAndroid = Field(rooms.passwordContainerAndroid.transform, "RoomPasswordInputAndroid");
            rooms.createButtonAndroid = Child<Button>(rooms.passwordContainerAndroid.transform, "CreateButtonAndroid").gameObject;
            Child<TextMeshProUGUI>(rooms.createButtonAndroid.transform, "CreateButtonAndroidText");
            rooms.passwordContainer = Child(lessons.transform, "PasswordBar", false);
            rooms.roomNameText = Child<TextMeshPro>(rooms.passwordContainer.transform, "RoomNameText");
            rooms.passwordInput = Field(rooms.passwordContainer.transform, "RoomPasswordInput");
            LessonKeyboard(rooms.passwordInput);
            rooms.createButton = Clickable(rooms.passwordContainer.transform, "CreateButton").gameObject;
            // The create button has both an Interactable and a PressableButtonHoloLens2;
            // Device.Press takes the Interactable.
            rooms.createButton.AddComponent<PressableButtonHoloLens2>();
            Child<TextMeshPro>(rooms.createButton.transform, "CreateButtonText");
            // CloseAllRooms goes on the menu root and its OnCalled is the button's listener.
            Clickable(lessons.transform, "CloseAllRoomsButton", lessons.AddComponent<CloseAllRooms>().OnCalled);
            LayoutSelection(rooms.roomListPanelObjectParent.transform);
            ActivateRoots();
        }

        // The waiting room: join requests for the teacher, the waiting screen for a student.
        static void Lobby()
        {
            Camera();
            GameObject master = Root("MasterClientManager");
            // The manager's photonViewOnObject is the PhotonView on its own object.
            master.AddComponent<MasterClientManager>().photonViewOnObject = master.AddComponent<PhotonView>();
            GameObject wait = Root("WaitRoom");
            wait.AddComponent<PhotonView>();
            WaitRoom room = wait.AddComponent<WaitRoom>();
            room.requestGrid = Child<GridObjectCollection>(wait.transform, "JoinRequests");
            room.container = room.requestGrid.gameObject;
            room.joinRequestPrefab = Resources.Load<GameObject>("JoinRequest");
            room.userListContainer = Child<GridObjectCollection>(wait.transform, "UserList").gameObject;
            room.userListPrefab = Resources.Load<GameObject>("UserListItem");
            room.rejectGrid = Child<GridObjectCollection>(wait.transform, "RejectList");
            room.rejectListContainer = room.rejectGrid.gameObject;
            room.rejectListPrefab = Resources.Load<GameObject>("RejectListItem");
            room.userListText = Child<TextMeshPro>(wait.transform, "UserListText");
            // The waiting, accepted and accept-list views start hidden; the scripts show them
            // depending on role and request state.
            room.waitingUI = Child(wait.transform, "WaitingUI", false);
            room.acceptedUI = Child(wait.transform, "AcceptedUI", false);
            room.acceptList = Child(wait.transform, "AcceptList", false);
            // The go-to-class button passes 0 to AdminGoClass.
            Clickable(room.acceptList.transform, "GoClassButton", () => room.AdminGoClass(0));
            Clickable(room.acceptList.transform, "NextRequestsButton", room.NextPage);
            Clickable(room.acceptList.transform, "PreviousRequestsButton", room.PreviousPage);
            room.acceptedUIAndroid = Child(wait.transform, "AcceptedUIAndroid", false);
            room.waitingUIAndroid = Child(wait.transform, "WaitingUIAndroid", false);
            // The Android start button also starts hidden.
            room.startButtonAndroid = Child(wait.transform, "StartButtonAndroid", false);
            Clickable(wait.transform, "LeaveRoomButton", room.LeaveRoom);
            ActivateRoots();
        }

        static void Set(object target, string field, object value)
        {
            // Writes a non-public instance field by name. A wrong name makes GetField return null
            // and SetValue throw, and a private field declared in a base class is not found this
            // way.
            target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(target, value);
        }
    }
}
