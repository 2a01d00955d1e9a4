/*
 * Drives the lesson room selection screen. It keeps a list of lessons and turns each one into a
 * clickable button, either in a flat Android UI or in a mixed reality headset UI, and sends a
 * selection on to creating or joining a Photon room. Lesson data comes from polling: from a web
 * server every 1.5 seconds, stored in a LessonBucket and read back at each rebuild, or in
 * serverless mode from Photon's cached room list every 2 seconds. Choosing a button opens a
 * password panel whose confirm button is rewired for that lesson. Teachers create a room for an
 * inactive lesson and register its Photon id with the server, while other users join by the
 * lesson's photon_id. After joining, the master client loads the chosen scene and other clients
 * ask for acceptance.
 */
namespace ReadyPlayerMe
{
    using Microsoft.MixedReality.Toolkit.UI;
    using Microsoft.MixedReality.Toolkit.Utilities;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using TMPro;
    using UnityEngine;
    using Photon.Pun;
    using Photon.Realtime;
    using Hashtable = ExitGames.Client.Photon.Hashtable;
    using UnityEngine.Networking;
    using Newtonsoft.Json;
    using UnityEngine.SceneManagement;
    using UnityEngine.UI;
    using System;

    public class RoomManager : MonoBehaviourPunCallbacks
    {
        public Dictionary<string, string> roomPasswords = new Dictionary<string, string>();
        public Dictionary<string, object> roomProperties = new Dictionary<string, object>();

        string _roomName = "None";
        string levelToLoad = "Lobby";

        private bool[] roomStatus;
        Dictionary<string, RoomInfo> roomList = new Dictionary<string, RoomInfo>();
        public Interactable[] roomButtons;
        public string buttonClickedName;
        public Color MaterialColor;

        /// <summary>
        /// Set in Start, so it stays null until this component's Start has run.
        /// </summary>
        public static RoomManager Instance;
        private PhotonView photonView;
        public string roomSelected;
        public GameObject ButtonPrefab;
        public GameObject ButtonsContainer;

        public GridObjectCollection ButtonsContainerGrid;
        public GridObjectCollection ButtonsGrid;

        public GameObject ButtonPrefabAndroid;
        public GameObject ButtonsContainerAndroid;

        /// <summary>
        /// The list the buttons are built from. Outside serverless mode it is replaced from the
        /// LessonBucket before each rebuild, and its roomStatus and role values are changed in
        /// place by the polling and build steps.
        /// </summary>
        public List<Lesson> _lessons;

        // HOLOLENS 
        public GameObject createButton;
        public GameObject passwordContainer;
        public TMP_InputField passwordInput;
        public TMP_Text roomNameText;

        // ANDROID
        [Space]
        public GameObject passwordContainerAndroid;

        public GameObject createButtonAndroid;
        public TMP_InputField passwordInputAndroid;
        public TextMeshProUGUI roomNameTextAndroid;

        // LATE JOIN
        [Space]
        public TMP_Text roomCountText;

        [Header("Elements to deactivate on room join")]
        public GameObject roomListPanelObjectParent;

        /// <summary>
        /// One-shot flags for the Meta Quest path in Update, so that the connect call and the lobby
        /// join are each issued at most once even though Update runs every frame.
        /// </summary>
        bool hasStartedConnection, hasJoinedLobby, hasJoinedRoom;

        
        /// <summary>
        /// Takes the nickname from the PlayerPrefs key "name" and gives Photon the token held by
        /// UsersInRoomServerSync before connecting, so that singleton must already exist. It then
        /// shows the task menu and the room list and starts one polling loop, chosen by serverless
        /// mode.
        /// </summary>
        private void Start()
        {
            Instance = this;
            var photonPunSettings = PhotonNetwork.PhotonServerSettings;
            PhotonNetwork.NickName = PlayerPrefs.GetString("name");
            Debug.LogError(gameObject.name + " objesi calisti. NickName: " + PhotonNetwork.NickName);
            PhotonNetwork.AuthValues = new AuthenticationValues(UsersInRoomServerSync.instance.photonToken);
            PhotonNetwork.ConnectUsingSettings(photonPunSettings.AppSettings, false);
            // The search includes inactive objects. First throws if no object carries the
            // TaskMenuTag tag, and that would stop the rest of Start.
            FindObjectsOfType<GameObject>(true).First(obj => obj.CompareTag("TaskMenuTag")).SetActive(true);
            roomListPanelObjectParent.SetActive(true);

            // Serverless mode returns early. Its buttons are built only after the first 2 second
            // wait in GetRoomsSyncServerless.
            if (GlobalVariables.instance != null && GlobalVariables.instance.isServerless)
            {
                StartCoroutine(GetRoomsSyncServerless());
                return;
            }

            // Destroy takes effect at the end of the frame, so these children still exist while
            // CreateRoomButtons runs. That method clears its container again anyway.
            foreach (Transform child in ButtonsContainer.transform)
            {
                Destroy(child.gameObject);
            }

            // Start runs before the first Update, so lessonBucket is still null here. This first
            // build therefore uses the _lessons list as assigned on the component.
            CreateRoomButtons();

            // Begins the server poll, which schedules each later pass itself.
            StartCoroutine(GetRoomsSync());
        }

        /// <summary>
        /// Found lazily in Update by tag. While it is null, reading, deleting and saving lessons
        /// through it are all skipped.
        /// </summary>
        private LessonBucket lessonBucket;
        void Update()
        {
            // Re-lays out the grid every frame, so buttons added or destroyed by a rebuild end up
            // placed without an explicit refresh.
            ButtonsGrid.UpdateCollection();

            // Lesson Bucket
            if (lessonBucket == null)
            {
                // The lookup is repeated on every frame while lessonBucket is still null.
                lessonBucket = GameObject.FindGameObjectWithTag("LessonBucket").gameObject.GetComponent<LessonBucket>();
            }

            // Only Meta Quest builds connect and join the lobby from here. Other builds rely on
            // the connection started in Start and on OnConnectedToMaster.
            if (!GlobalVariables.instance.isMetaQuest)
                return;

            if (!PhotonNetwork.IsConnected && !hasStartedConnection)
            {
                PhotonNetwork.ConnectUsingSettings();
                hasStartedConnection = true;
                Debug.Log("Connecting to Photon...");
            }

            // IsConnectedAndReady only becomes true after the connect above completes, so the
            // lobby join happens on a later frame than the connect call.
            if (PhotonNetwork.IsConnectedAndReady && !PhotonNetwork.InLobby && !hasJoinedLobby)
            {
                PhotonNetwork.JoinLobby();
                hasJoinedLobby = true;
                Debug.Log("Joining lobby...");
            }
        }


        #region Button Prefab
        /// <summary>
        /// Rebuilds every lesson button from _lessons. It picks the Android or headset prefab and
        /// container, destroys the old buttons, then creates one button per lesson with its label,
        /// click handlers and a colour showing whether the room is active. It is called from Start,
        /// after each server poll and after each serverless status pass, so handlers and colours
        /// follow the latest roomStatus values.
        /// </summary>
        private void CreateRoomButtons()
        {
            {
                // Photon Connector is sending user to appropriate room
                // However the data last set by Get Rooms SYNC methods
                // so we need to update the lessons to most recent data.

                // In serverless mode we are updating room status
                // if a room has players playing inside it.

                if (GlobalVariables.instance != null && !GlobalVariables.instance.isServerless)
                {
                    // Outside serverless mode the bucket's list replaces _lessons, because
                    // GetRoomsSync saves the freshly fetched lessons there just before calling
                    // this method.
                    if (lessonBucket != null)
                    {
                        _lessons = lessonBucket.lessons;
                    }
                }
            }

            GameObject _ButtonPrefab = ButtonPrefab;
            GameObject _ButtonsContainer = ButtonsContainer;
            // A missing GlobalVariables instance counts as not Android, so the headset prefab and
            // container are used.
            var isAndroid = GlobalVariables.instance != null && GlobalVariables.instance.isAndroid;
            if (isAndroid)
            {
                _ButtonPrefab = ButtonPrefabAndroid;
                _ButtonsContainer = ButtonsContainerAndroid;
            }

            // Get rid of an extraordinary whitespace event?
            string currentRole = UsersInRoomServerSync.instance.currentEmail
            .Trim()
            .Replace("\u200B", "") // Zero-width space
            .Replace("\uFEFF", "") // BOM
            .Replace("\n", "")
            .Replace("\r", "");

            // Eski butonları temizleyin
            foreach (Transform child in _ButtonsContainer.transform)
            {
                // Destroy takes effect at the end of the frame, so this UpdateCollection still
                // counts the old children. The per-frame call in Update settles the final layout.
                Destroy(child.gameObject);
                ButtonsGrid.UpdateCollection();
            }

            // Force role as is only for debug purposes
            if (currentRole == "Teacher")
                for (int i = 0; i < _lessons.Count; i++)
                    _lessons[i].role = "teacher";

            // Shows how many lessons were received, whether they are active or not.
            roomCountText.text = _lessons.Count.ToString();

            // Yeni butonları ekleyin
            for (int i = 0; i < _lessons.Count; i++)
            {
                // SetParent keeps the world transform by default. That is why the Android branch
                // resets localScale to one and the headset branch sets local position and rotation
                // explicitly.
                GameObject obj = Instantiate(_ButtonPrefab);
                obj.transform.SetParent(_ButtonsContainer.transform);

                // Copying i into a local gives each listener its own index. A for loop's variable
                // is one shared variable, so closures capturing i directly would all see
                // _lessons.Count once the loop ends.
                var buttonIndex = i;
                if (isAndroid)
                {
                    obj.transform.localScale = Vector3.one;

                    UnityEngine.UI.Button button = obj.GetComponent<UnityEngine.UI.Button>();
                    TextMeshProUGUI label = obj.GetComponentInChildren<TextMeshProUGUI>();

                    if (label != null)
                        label.text = _lessons[i].name;

                    button.onClick.AddListener
                    (() =>
                    {
                        // A user who is not a late joiner may only open inactive rooms, meaning
                        // roomStatus "false" or "passive". Any other value, such as "active" from
                        // the serverless poll, shows a notice and stops. Late joiners skip this
                        // check, and OpenPasswordBar repeats it.
                        if (!LateJoiningManager.instance.isLateJoiner)
                        {
                            if ((_lessons[buttonIndex].roomStatus != "false" && _lessons[buttonIndex].roomStatus != "passive"))
                            {
                                UserNotification.instance.ShowMessage("Geri katılma süresi dolmuştur.");
                                return;
                            }
                        }
                        Debug.Log("Android Button number: " + buttonIndex);
                        OpenPasswordBar(buttonIndex);
                    }
                    );

                    var colors = button.colors;
                    // White marks an inactive lesson ("false" or "passive"), and green marks any
                    // other status.
                    colors.normalColor = (_lessons[buttonIndex].roomStatus == "false" || _lessons[buttonIndex].roomStatus == "passive") ? new Color(1f, 1f, 1f) : new Color(0f, 1f, 0f);
                    button.colors = colors;
                } 
                else 
                {
                    // Doubles the prefab's own local scale on each axis, so 0.5 becomes 1.
                    obj.transform.localScale = new Vector3(obj.transform.localScale.x * 2f, obj.transform.localScale.y * 2f, obj.transform.localScale.z * 2f);
                    // Places buttons in rows of three. Index 4 gives x = 4 % 3 = 1 and y = 4 / 3 =
                    // 1 with integer division, which is column 1 of row 1.
                    obj.transform.localPosition = new Vector3(i % 3, i / 3, 0);

                    obj.GetComponent<ButtonConfigHelper>().MainLabelText = _lessons[i].name;
                    
                    // The icon depends on the local user's role, not on the lesson, so every
                    // button in one build gets the same icon.
                    if (UserRoleManager.instance.isTeacher)
                    {
                        obj.GetComponent<ButtonConfigHelper>().SetQuadIconByName("IconStar");
                    }else{
                        obj.GetComponent<ButtonConfigHelper>().SetQuadIconByName("IconHide");
                    }

                        

                    int buttonNumarasi = i;
                    // Applies the same access gate as the Android handler, here wired to the
                    // HoloLens 2 pressable button's press event.
                    obj.GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener(() =>
                    {
                        if (!LateJoiningManager.instance.isLateJoiner)
                        {
                            if ((_lessons[buttonNumarasi].roomStatus != "false" && _lessons[buttonNumarasi].roomStatus != "passive"))
                            {
                                UserNotification.instance.ShowMessage("Geri katılma süresi dolmuştur.");
                                return;
                            }
                        }
                        OpenPasswordBar(buttonNumarasi);
                    });
                    
                    // The Interactable's OnClick event gets the same gate and the same call.
                    obj.GetComponent<Interactable>().OnClick.AddListener(() =>
                    {
                        if (!LateJoiningManager.instance.isLateJoiner )
                        {
                            if ((_lessons[buttonNumarasi].roomStatus != "false" && _lessons[buttonNumarasi].roomStatus != "passive"))
                            {
                                UserNotification.instance.ShowMessage("Geri katılma süresi dolmuştur.");
                                return;
                            }
                        }
                        OpenPasswordBar(buttonNumarasi);
                    });

                    // Inactive rooms get a dark blue-grey back plate and active rooms get green.
                    // The colour is applied one frame later by InvokeSetButtonColor.
                    if (_lessons[buttonNumarasi].roomStatus == "false" || _lessons[buttonNumarasi].roomStatus == "passive")
                    {
                        SetButtonColor(obj.GetComponent<Interactable>(), new Color(0.16f, 0.2f, 0.26f)); 
                    } 
                    else 
                    {
                        SetButtonColor(obj.GetComponent<Interactable>(), new Color(0f, 1f, 0f)); 
                    }

                    obj.transform.localRotation = Quaternion.identity;
                }
            }

            // A final layout pass after all new buttons are parented.
            ButtonsGrid.UpdateCollection();
        }

        private void SetButtonColor(Interactable interactable, Color color)
        {
            StartCoroutine(InvokeSetButtonColor(interactable, color));
        }

        /// <summary>
        /// Waits one frame, then follows the child path BackPlate/Quad and does nothing if either
        /// child or the Renderer is missing. Reading renderer.material gives this button its own
        /// material instance, so recolouring one button leaves the others sharing the material
        /// unchanged.
        /// </summary>
        private IEnumerator InvokeSetButtonColor(Interactable interactable, Color color)
        {
            yield return null;
            Transform backPlateTransform = interactable.transform.Find("BackPlate");
        
            if (backPlateTransform != null)
            {
                Transform quadTransform = backPlateTransform.Find("Quad");

                if (quadTransform != null)
                {
                    // Quad'ın Renderer bileşenini al ve renk ayarla
                    Renderer quadRenderer = quadTransform.GetComponent<Renderer>();
                    if (quadRenderer != null)
                    {
                        quadRenderer.material.SetColor("_Color", color);
                    }   
                }
            }
        }

        /// <summary>
        /// Turns a lesson selection into the password panel state. It gates access, hides the room
        /// list, copies the lesson's module flags and course id into shared singletons, and rewires
        /// the confirm button to create or join a room. Worked case: a student who is not a late
        /// joiner picks "Conference" with status "passive". The first check passes because the room
        /// is inactive, the student check lets it through because of its name, and the panel opens
        /// with a join action on photon_id.
        /// </summary>
        private void OpenPasswordBar(int i)
        {
            if (!LateJoiningManager.instance.isLateJoiner)
            {
                if ((_lessons[i].roomStatus != "false" && _lessons[i].roomStatus != "passive"))
                {
                    UserNotification.instance.ShowMessage("You're not allowed to join this room");
                    return;
                }
            }

            // Students cannot enter inactive lessons except the one named "Conference". Together
            // with the check above, a student who is not a late joiner only reaches the panel for
            // an inactive "Conference" lesson.
            if (UserRoleManager.instance.isStudent)
            {
                if ((_lessons[i].roomStatus == "false" || _lessons[i].roomStatus == "passive"))
                {
                    if (_lessons[i].name != "Conference")
                    {
                        UserNotification.instance.ShowMessage("Course is inactive");
                        return;
                    }
                }
            }

            // Removes any existing MasterClientManager before a new room session starts.
            if (MasterClientManager.Instance != null)
            {
                Destroy(MasterClientManager.Instance.gameObject);
            }

            Debug.Log("i degeri: " + i);
            Debug.Log("Role: " + _lessons[i].role);
            // The panel replaces the room list here. In this class only Start shows the list
            // again.
            roomListPanelObjectParent.SetActive(false);
            GameObject createButton = this.createButton;
            GameObject passwordContainer = this.passwordContainer;
            TMP_Text roomNameText = this.roomNameText;

            if (GlobalVariables.instance != null && GlobalVariables.instance.isAndroid)
            {
                createButton = createButtonAndroid;
                passwordContainer = passwordContainerAndroid;
                roomNameText = roomNameTextAndroid;
            }

            roomNameText.text = _lessons[i].name;
            // levelToLoad starts as "Lobby" and switches to "MrTestScene" only for lessons named
            // "Unity" or "Backend". For other names it keeps whatever value it last held, and
            // OnJoinedRoom loads that value.
            if (_lessons[i].name == ("Unity"))
                levelToLoad = "MrTestScene";

            if (_lessons[i].name == ("Backend"))
                levelToLoad = "MrTestScene";

            // Copied before any room call, so these values are already set by the time
            // OnJoinedRoom loads the scene.
            ModuleManager.instance.isMrModuleActive = _lessons[i].isMrModuleActive;
            ModuleManager.instance.isClassModuleActive = _lessons[i].isClassModuleActive;
            ModuleManager.instance.isMinigameModuleActive = _lessons[i].isMinigameModuleActive;
            ModuleManager.instance.isQuizModuleActive = _lessons[i].isQuizModuleActive;
            ModuleManager.instance.type = _lessons[i].type;

            // Listeners from a previous selection are removed first. Without this, each opened
            // lesson would add another create or join action to the same button.
            if (GlobalVariables.instance.isAndroid)
            {
                createButton.GetComponent<UnityEngine.UI.Button>().onClick.RemoveAllListeners();
            }
            else
            {
                createButton.GetComponent<Interactable>().OnClick.RemoveAllListeners();
                createButton.GetComponent<PressableButtonHoloLens2>().ButtonPressed.RemoveAllListeners();
            }

            // courseID is the key JoinRoom uses to find the lesson and the id sent by SetPassword,
            // so it must be set before the confirm button can be pressed.
            UsersInRoomServerSync.instance.courseID = _lessons[i].canvas_id;

            (GlobalVariables.instance.isAndroid ? passwordInputAndroid : passwordInput).gameObject.SetActive(
                GlobalVariables.instance.passwordBypassTimer < 1f);
            
            if (UserRoleManager.instance.isTeacher)
            {
                // A teacher who opens an inactive lesson gets a create action, and for an active
                // lesson gets a join action instead.
                if (_lessons[i].roomStatus == "false" || _lessons[i].roomStatus == "passive")
                {
                    Debug.LogError("Creating Room");
                    passwordContainer.SetActive(true);
                    createButton.SetActive(true);
                    
                    // GENERATE A RANDOM NAME FOR THE ROOM
                    var roomGUID = Guid.NewGuid().ToString();
    
                    // Outside serverless mode the room gets a fresh GUID as its name. In
                    // serverless mode the lesson's photon_id is reused, so GetRoomsSyncServerless
                    // can match the room name back to the lesson.
                    if (GlobalVariables.instance != null && GlobalVariables.instance.isServerless)
                    {
                        roomGUID = _lessons[i].photon_id;
                    }
                    
                    // The room name is sent to the server as soon as the panel opens, before
                    // Create Room is pressed.
                    SendRoomData(roomGUID, _lessons[i].canvas_id);
                    
                    if (GlobalVariables.instance.isAndroid)
                    {
                        // On Android the confirm button creates the room and then saves the typed
                        // password for the course on the server.
                        createButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener
                        (delegate { CreateRoom(roomGUID); });

                        createButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener
                        (delegate { SetPassword(UsersInRoomServerSync.instance.courseID); });

                        createButton.GetComponentInChildren<TextMeshProUGUI>().text = "Create Room";
                    }
                    else
                    {
                        // On headsets the press event only creates the room, while the
                        // Interactable click both creates it and saves the password.
                        createButton.GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener(delegate { CreateRoom(roomGUID); });
                        createButton.GetComponent<Microsoft.MixedReality.Toolkit.UI.Interactable>().OnClick.AddListener(delegate { CreateRoom(roomGUID); });
                        createButton.GetComponent<Microsoft.MixedReality.Toolkit.UI.Interactable>().OnClick.AddListener(delegate {SetPassword(UsersInRoomServerSync.instance.courseID); });
                        createButton.GetComponentInChildren<TextMeshPro>().text = "Create Room";
                    }
                }
                else
                {
                    Debug.LogError("Joining Room");
                    passwordContainer.SetActive(true);
                    createButton.SetActive(true);

                    if (GlobalVariables.instance.isAndroid)
                    {
                        createButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener
                        (delegate { JoinRoom(_lessons[i].photon_id); });
                        createButton.GetComponentInChildren<TextMeshProUGUI>().text = "Join Room";
                    }
                    else
                    {
                        createButton.GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener
                        (delegate { JoinRoom(_lessons[i].photon_id); });
                        createButton.GetComponent<Microsoft.MixedReality.Toolkit.UI.Interactable>().OnClick.AddListener
                        (delegate { JoinRoom(_lessons[i].photon_id); });
                        createButton.GetComponentInChildren<TextMeshPro>().text = "Join Room";
                    }
                }
            }
            else
            {

                // Non-teachers always get a join action. The button label is not changed on this
                // path, so it keeps the text from the previous selection.
                Debug.LogError("ROLE IS: " + _lessons[i].role);
                passwordContainer.SetActive(true);
                createButton.SetActive(true);
                if (GlobalVariables.instance.isAndroid)
                {
                    createButton.GetComponent<UnityEngine.UI.Button>().onClick.AddListener
                    (delegate { JoinRoom(_lessons[i].photon_id); });
                }
                else
                {
                    createButton.GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener
                    (delegate { JoinRoom(_lessons[i].photon_id); });
                    createButton.GetComponent<Microsoft.MixedReality.Toolkit.UI.Interactable>().OnClick.AddListener
                    (delegate { JoinRoom(_lessons[i].photon_id); });
                }
            }
        }


        /// <summary>
        /// Checks the typed password against the selected lesson before joining. The lesson is
        /// looked up by the courseID set in OpenPasswordBar, not by roomName. The check is skipped
        /// while passwordBypassTimer is at least 0.1. Passing it sets the timer to 360, so later
        /// joins skip the check until that value falls below 0.1 again.
        /// </summary>
        private void JoinRoom(string roomName)
        {
            TMP_InputField passInput =  GlobalVariables.instance.isAndroid? passwordInputAndroid: passwordInput;
            
            Lesson lesson = _lessons.Find(l => l.canvas_id == UsersInRoomServerSync.instance.courseID);
            if (lesson == null) 
            {
                Debug.LogError("Couldn't find course with id: " + UsersInRoomServerSync.instance.courseID);
                return;
            }

            // With the timer at 0, typing "abc" for a roomPassword of "abd" shows a wrong password
            // notice. With the timer at 360, the join goes ahead whatever was typed.
            if (lesson.roomPassword != passInput.text && GlobalVariables.instance.passwordBypassTimer < 0.1f)
            {
                UserNotification.instance.ShowMessage("Wrong password");
                return;
            }

            GlobalVariables.instance.passwordBypassTimer = 360f;

            // The name is saved to PlayerPrefs before the join call, so it persists across
            // restarts even if the join then fails.
            PhotonRejoinManager.instance.lastRoomName = roomName;
            PlayerPrefs.SetString("LastRoomName", PhotonRejoinManager.instance.lastRoomName);
            PlayerPrefs.Save();

            PhotonNetwork.JoinRoom(roomName);
        }


        #endregion


        #region PUN

        /// <summary>
        /// Failures are only logged. The panel stays open and Create Room can be pressed again.
        /// </summary>
        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            Debug.LogError($"Room creation failed: {message} \n{returnCode}");
            Debug.LogError($"Is In Room: {PhotonNetwork.InRoom}");
        }

        /// <summary>
        /// Stores the name in _roomName, then creates a visible, open room for up to 20 players in
        /// the default lobby. A null or empty name does nothing. Password starts empty and
        /// JoinAllowed starts false, and both are exposed to lobby listings so clients can read
        /// them without joining.
        /// </summary>
        public void CreateRoom(string roomName)
        {
            _roomName = roomName;
            Debug.Log("1: " + roomName);
            if (!string.IsNullOrEmpty(roomName))
            {
                var roomOptions = new RoomOptions
                {
                    IsVisible = true,
                    IsOpen = true,
                    CleanupCacheOnLeave = true
                };
                roomOptions.MaxPlayers = 20;

                // Set N Custom Room Properties - For Lesson
                var initialCustomRoomProperties = new Hashtable();
                initialCustomRoomProperties.Add("Password", "");
                initialCustomRoomProperties.Add("JoinAllowed", false);
                roomOptions.CustomRoomProperties = initialCustomRoomProperties;

                // Set Custom Lobby Properties - For Unity&Photon to use in Lobby Request
                roomOptions.CustomRoomPropertiesForLobby = new string[] { "Password", "JoinAllowed" };

                // Photon TTL values are in milliseconds, so a disconnected player's slot and an
                // empty room are each kept for only 50 ms.
                roomOptions.PlayerTtl = 50;
                roomOptions.EmptyRoomTtl = 50;

                Debug.Log("2: " + roomName);
                PhotonNetwork.CreateRoom(_roomName, roomOptions, TypedLobby.Default);
            }
        }

        void SetPassword(string courseId)
        {
            StartCoroutine(UpdateRoomPasswordOnServer(courseId));
        }

        /// <summary>
        /// Sends the typed password and the course id as a JSON PUT to photon/updateRoomPassword
        /// and only logs the result. The input text is read when the coroutine starts, which is the
        /// moment the button is pressed. JsonUtility serialises the public fields of
        /// PasswordUpdateRequest.
        /// </summary>
        IEnumerator UpdateRoomPasswordOnServer(string courseId)
        {
            string url = GlobalVariables.serverURL + "photon/updateRoomPassword";

            TMP_InputField passInput = GlobalVariables.instance.isAndroid ? passwordInputAndroid : passwordInput;
            
            PasswordUpdateRequest payload = new PasswordUpdateRequest
            {
                password = passInput.text,
                courseId = courseId,
            };
            string jsonData = JsonUtility.ToJson(payload);

            UnityWebRequest request = new UnityWebRequest(url, "PUT");
            byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log("Password update success for course ID: " + courseId + " " + request.downloadHandler.text);
            }
            else
            {
                Debug.LogError($"Password update failed for course ID: {courseId}: {request.error}");
            }
        }

        /// <summary>
        /// Every connection to the master server, including reconnects, joins the default lobby.
        /// Being in that lobby is what makes Photon deliver the room list that OnRoomListUpdate
        /// caches.
        /// </summary>
        public override void OnConnectedToMaster()
        {
            Debug.Log("Master Servera Bağlandı");
            PhotonNetwork.JoinLobby(TypedLobby.Default);
        }


        /// <summary>
        /// Runs only on the client that created the room. It records that client's active scene
        /// name as the room property currentScene.
        /// </summary>
        public override void OnCreatedRoom()
        {
            base.OnCreatedRoom();
            Debug.Log("Oda oluşturuldu: " + PhotonNetwork.CurrentRoom.Name);

            Hashtable hash = new Hashtable();
            hash["currentScene"] = SceneManager.GetActiveScene().name;
            PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
        }

        /// <summary>
        /// The master client loads levelToLoad through PhotonNetwork.LoadLevel. Every other client
        /// asks UserAcceptedStateManager whether it is accepted, passing its nickname and the build
        /// index looked up for levelToLoad.
        /// </summary>
        public override void OnJoinedRoom()
        {
            base.OnJoinedRoom();

            string currentClassName = this.GetType().Name;
            Debug.LogError
            (
                "[" + currentClassName + "] " + "[Photon] joined room: " + PhotonNetwork.CurrentRoom.Name
            );

            // The room is recorded with the session tracker before any scene change.
            RoomSessionTracker.Instance.TrackCurrentRoom();

            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.LoadLevel(levelToLoad);
            }
            else
            {
                UserAcceptedStateManager.instance.RequestIsUserAccepted(
                    PhotonNetwork.LocalPlayer.NickName, SceneUtility.GetBuildIndexByScenePath(levelToLoad));
            }
        }

        public override void OnJoinedLobby()
        {
            Debug.Log("Lobbye Bağlandı");
            int activeSceneIndex = SceneManager.GetActiveScene().buildIndex;
        }
        #endregion
        /// <summary>
        /// Defers the grid refresh by one frame, so it runs after the Destroy calls made in the
        /// same frame have taken effect.
        /// </summary>
        private void UpdateMyCollection()
        {
            StartCoroutine(InvokeUpdateCollection());

        }

        private IEnumerator InvokeUpdateCollection()
        {
            yield return null;
            ButtonsContainer.GetComponent<GridObjectCollection>().UpdateCollection();
        }

        /// <summary>
        /// Replaces the cache with the list Photon delivers. GetRoomsSyncServerless reads it on its
        /// next pass.
        /// </summary>
        public override void OnRoomListUpdate(List<RoomInfo> roomList)
        {
            cachedRoomList = new List<RoomInfo>(roomList);
        }

        List<RoomInfo> cachedRoomList = new List<RoomInfo>();

        /// <summary>
        /// Every 2 seconds, marks a lesson "active" if some listed room is named after its
        /// photon_id and "passive" otherwise, then rebuilds the buttons. For example, rooms "a" and
        /// "b" against lessons with photon_id "b" and "c" give "active" and "passive". Each pass
        /// starts a fresh instance of itself and then ends, so one loop keeps running.
        /// </summary>
        private IEnumerator GetRoomsSyncServerless()
        {
            yield return new WaitForSeconds(2);

            foreach (Lesson lesson in _lessons)
            {
                if (cachedRoomList.Any(room => room.Name == lesson.photon_id))
                {
                    lesson.roomStatus = "active";
                }
                else
                {
                    lesson.roomStatus = "passive";
                }
            }

            CreateRoomButtons();

            StartCoroutine(GetRoomsSyncServerless());
        }

        /// <summary>
        /// Every 1.5 seconds, posts the stored email and the selected role as form fields to
        /// get-active-rooms. It takes the Photon token and the GPT key from the first lesson,
        /// replaces the bucket's lessons with the response and rebuilds the buttons. The next pass
        /// starts whether the request failed or threw, so the loop runs for the life of this
        /// component.
        /// </summary>
        private IEnumerator GetRoomsSync()
        {
            yield return new WaitForSeconds(1.5f);

            // A null server URL becomes empty, which leaves only the relative path
            // get-active-rooms.
            string serverURL = GlobalVariables.serverURL ?? "";
            
            string eMail = PlayerPrefs.GetString("email");
            string role = UserRoleManager.instance.selectedRole;
            WWWForm form = new WWWForm();
            form.AddField("email", eMail);
            form.AddField("role", role);
            
            
            using (UnityWebRequest www = UnityWebRequest.Post(serverURL + "get-active-rooms", form))
            {   
                yield return www.SendWebRequest();
                    
                if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError(www.error);
                }
                else
                {
                    try
                    {
                        string rawJson = www.downloadHandler.text;
                        // JsonUtility fills Lessons from the response. An empty lessons array
                        // makes lessons[0] below throw, the catch logs it, and the next pass tries
                        // again.
                        Lessons lessons = JsonUtility.FromJson<Lessons>(rawJson);
                        rawJson ??= "";
                        
                        Debug.Log("Active rooms response length: " + rawJson.Length);
                        Debug.Log($"{lessons}");
                        Debug.Log($"{lessons.lessons}");
                        Debug.Log($"{UsersInRoomServerSync.instance}");

                        // Start read photonToken once when it connected, so a value stored here
                        // does not change that connection's authentication.
                        UsersInRoomServerSync.instance.photonToken = lessons.lessons[0].photonToken;
                        UsersInRoomServerSync.instance.gptKey = lessons.lessons[0].gptKey;
                        if (lessonBucket != null)
                        {
                            // Old lessons are deleted before SaveLessons stores the new list, so
                            // CreateRoomButtons reads only this response through the bucket.
                            lessonBucket.DeleteLessons();
                        }
                        
                        if (ButtonsContainerGrid != null)
                        {
                            ButtonsContainerGrid.ContainsNode(transform, out var check);
                        }
                        else
                        {
                            ButtonsContainer.GetComponent<GridObjectCollection>().ContainsNode(transform, out var check);     
                        }
                        
                        
                        // The container is cleared here and again inside CreateRoomButtons.
                        foreach (Transform child in ButtonsContainer.transform)
                        {
                            Destroy(child.gameObject);
                        }       
                        
                        UpdateMyCollection();

                        ButtonsGrid.UpdateCollection();
                        
                        if (lessonBucket != null)
                        {
                            lessonBucket.SaveLessons(lessons.lessons);
                        }

                        CreateRoomButtons();   
                    }
                    catch (Exception e)
                    {
                        Debug.LogError("Exception in GetRoomsSync: " + e);
                        // Hata yakalandıysa bir sonraki Coroutine ile deneyecek..
                    }
                }

                // Starts the next pass before leaving the using block, which then disposes this
                // request.
                StartCoroutine(GetRoomsSync());
            }
        }

        /// <summary>
        /// Newtonsoft turns the anonymous object's property names photon_id and canvas_id into the
        /// JSON keys. Connection and protocol errors are only logged, with no retry.
        /// </summary>
        IEnumerator SendRoomName(string photon_id, string canvas_id)
        {
            // Kurs ile giriş sağlandıktan sonra photon_id bilgisi veritabanına kaydedilir.
            // İki kullanıcının da farklı cihazlardan aynı kursa gitmesi sağlanmış olur.
            string url = GlobalVariables.serverURL + "photon/setPhotonId";

            string jsonData = JsonConvert.SerializeObject(new { photon_id = photon_id, canvas_id = canvas_id });

            using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
            {
                byte[] bodyRaw = System.Text.Encoding.UTF8.GetBytes(jsonData);
                request.uploadHandler = new UploadHandlerRaw(bodyRaw);
                request.downloadHandler = new DownloadHandlerBuffer();
                request.SetRequestHeader("Content-Type", "application/json");

                yield return request.SendWebRequest();

                if (request.result == UnityWebRequest.Result.ConnectionError ||
                    request.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError("Error sending room info: " + request.error);
                }
                else
                {
                    Debug.Log("Data sent successfully: " + jsonData);
                    Debug.Log("Server response: " + request.downloadHandler.text);
                }
            }
        }
        
        /// <summary>
        /// Public entry point that runs SendRoomName on this component. OpenPasswordBar calls it
        /// when a teacher prepares a new room.
        /// </summary>
        public void SendRoomData(string photon_id, string canvas_id)
        {
            StartCoroutine(SendRoomName(photon_id, canvas_id));
        }
    }
}
