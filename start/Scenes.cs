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
            Add("GameManager", () => { });
            Add("HandMenuLayoutExamples", () => { });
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
        }

        // The session's persistent singletons; each keeps itself with DontDestroyOnLoad.
        static void Persistent()
        {
            GlobalVariables globals = Root("GlobalVariables").AddComponent<GlobalVariables>();
            globals.loadingGUI = Child(globals.transform, "LoadingGUI", false);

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
            Root("InactivityTimeout").AddComponent<InactivityTimeout>();
        }

        static void LoginScene()
        {
            Camera();
            Persistent();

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

            ActivateRoots();
        }
    }
}
