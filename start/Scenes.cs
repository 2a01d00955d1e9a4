using System;
using System.Collections.Generic;
using Microsoft.MixedReality.Toolkit.UI;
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
    public static class Scenes
    {
        public static void Register()
        {
            Engine.Scenes.Clear();
            Engine.Prefabs.Clear();
            Add("LoginScene", LoginScene);
            Add("GameManager", GameManager);
            Add("HandMenuLayoutExamples", Camera);
            Add("ServerlessLoginScene", ServerlessLoginScene);
            Add("AvatarCreatorWizard", Camera);
            Add("Plan Upgrade", Camera);
        }

        static void Add(string name, Action build)
        {
            Engine.Scenes.Add(new KeyValuePair<string, Action>(name, build));
        }

        static readonly List<GameObject> roots = new List<GameObject>();

        static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            roots.Add(go);
            return go;
        }

        static void ActivateRoots()
        {
            foreach (GameObject go in roots)
                go.SetActive(true);
            roots.Clear();
        }

        public static GameObject Child(Transform parent, string name, bool active = true)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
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
            field.textComponent = Child<TextMeshProUGUI>(field.transform, "Text");
            return field;
        }

        static Button Button(Transform parent, string name, UnityAction onClick)
        {
            var button = Child<Button>(parent, name);
            button.onClick.AddListener(onClick);
            return button;
        }

        static void Camera()
        {
            GameObject cam = Root("Main Camera");
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            cam.AddComponent<AudioListener>();
            ActivateRoots();
        }

        // The session's persistent singletons; each keeps itself with DontDestroyOnLoad.
        static UserNotification Persistent(bool serverless)
        {
            GlobalVariables globals = Root("GlobalVariables").AddComponent<GlobalVariables>();
            globals.isServerless = serverless;
            globals.loadingGUI = Child(globals.transform, "LoadingGUI", false);
            globals.gameObject.AddComponent<AccountLogout>();
            Root("AccountLoginStateTracker").AddComponent<AccountLoginStateTracker>();
            Root("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();

            UserNotification notification = Root("UserNotification").AddComponent<UserNotification>();
            Transform panel = (notification.infoPanel = Child(notification.transform, "InfoPanel", false)).transform;
            notification.infoText = Child<TextMeshPro>(panel, "InfoText");
            notification.username = Field(panel, "InfoUsername");
            notification.buttonCollection = Child<GridObjectCollection>(panel, "Buttons");
            notification.paymentButton = Child(notification.buttonCollection.transform, "PaymentButton");
            notification.paymentButton.AddComponent<Interactable>().OnClick.AddListener(notification.OnLoadPlanUpgradeScene);
            notification.logoutButton = Child(notification.buttonCollection.transform, "LogoutButton");
            notification.logoutButton.AddComponent<Interactable>().OnClick.AddListener(notification.OnLoggedOut);
            Child(panel, "CloseInfoButton").AddComponent<Interactable>().OnClick.AddListener(() => notification.infoPanel.SetActive(false));
            Transform canvas = (notification.infoPanelCanvas = Child(notification.transform, "InfoPanelCanvas", false)).transform;
            notification.infoTextCanvas = Child<TextMeshProUGUI>(canvas, "InfoTextCanvas");
            notification.paymentButtonCanvas = Button(canvas, "PaymentButtonCanvas", notification.OnLoadPlanUpgradeScene).gameObject;
            notification.logoutButtonCanvas = Button(canvas, "LogoutButtonCanvas", notification.OnLoggedOut).gameObject;
            Button(canvas, "CloseInfoButtonCanvas", () => notification.infoPanelCanvas.SetActive(false));

            Root("LoadLoginSceneManager").AddComponent<LoadLoginSceneManager>();
            ModuleManager modules = Root("ModuleManager").AddComponent<ModuleManager>();
            modules.singlePlayerPanel = Child(modules.transform, "SinglePlayerPanel", false);
            modules.freeTimeInMinutes = 5;
            Root("UserPackageInfo").AddComponent<UserPackageInfo>();
            Root("UserRoleManager").AddComponent<UserRoleManager>();
            Root("UsersInRoomServerSync").AddComponent<UsersInRoomServerSync>();
            Root("RoomSessionTracker").AddComponent<RoomSessionTracker>();
            PhotonRejoinManager rejoin = Root("PhotonRejoinManager").AddComponent<PhotonRejoinManager>();
            rejoin.rejoinGUIAndroid = Child(rejoin.transform, "RejoinGUI", false);
            rejoin.rejoinGUIAndroidButtons = Child(rejoin.rejoinGUIAndroid.transform, "RejoinButtons");
            Button(rejoin.rejoinGUIAndroidButtons.transform, "RejoinButton", rejoin.OnRejoinButton);
            rejoin.rejoinGUIAndroidWaiting = Child(rejoin.rejoinGUIAndroid.transform, "RejoinWaiting");
            Root("ActivityLimitManager").AddComponent<ActivityLimitManager>();
            Root("InactivityTimeout").AddComponent<InactivityTimeout>().timeoutDuration = 600f;
            return notification;
        }

        static void LoginScene()
        {
            Camera();
            UserNotification notification = Persistent(false);

            GameObject screen = Root("LoginScreen");
            LoginRegisterNormalManager login = screen.AddComponent<LoginRegisterNormalManager>();
            login.Company = screen.AddComponent<CompanyGet>();
            login.errorText = Child<Text>(screen.transform, "ErrorText");
            login.dbToggle = Child<Toggle>(screen.transform, "DatabaseToggle");
            login.dbToggle.onValueChanged.AddListener(_ => login.ChangeDatabase());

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
            sqlite.gameObject.AddComponent<SQLiteManager>().databasePath = System.IO.Path.Combine(Application.persistentDataPath, "SelbenixDB.db");

            notification.username = login.usernameInput;
            TabNavigation tabs = screen.AddComponent<TabNavigation>();
            tabs.usernameField = login.usernameInput;
            tabs.passwordField = login.passwordInput;

            ObjectActivator activator = screen.AddComponent<ObjectActivator>();
            Child<Toggle>(screen.transform, "DemoToggle").onValueChanged.AddListener(activator.SetIsDemo);
            DemoReset demo = screen.AddComponent<DemoReset>();
            Child(screen.transform, "DemoButton").AddComponent<Interactable>().OnClick.AddListener(demo.SelectDemo);
            Child(screen.transform, "ExitDemoButton").AddComponent<Interactable>().OnClick.AddListener(demo.ExitDemo);

            // The older login and register forms.
            GameObject forms = Root("OldForms");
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

            ActivateRoots();
        }

        static void ServerlessLoginScene()
        {
            Camera();
            Persistent(true);
            GameObject screen = Root("ServerlessLoginScreen");
            ServerlessLogin login = screen.AddComponent<ServerlessLogin>();
            login.Company = screen.AddComponent<CompanyGet>();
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
            Child(menu.transform, "LogoutButton").AddComponent<Interactable>().OnClick.AddListener(() => GlobalVariables.instance.GetComponent<AccountLogout>().OnLoggedOut());
            Child(menu.transform, "QuitButton").AddComponent<Interactable>().OnClick.AddListener(() => GlobalVariables.instance.GetComponent<AccountLogout>().Quit());
            ActivateRoots();
        }
    }
}
