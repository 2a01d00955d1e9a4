/*
 * Drives a Photon room flow from hand presses. Start connects, and every OnConnectedToMaster,
 * including each return after leaving a room, runs CheckAndCreateRoom, which joins or creates the
 * room named by roomName unless roomList already lists it. OnHandPressCompleted reads an
 * alphanumeric password and calls UpdatePasswordAndValidate, which splits on RoleManager.isHost.
 * Hosts update the Password property of a known room or create a new one, call the activate-room
 * endpoint and push name and password to RoomManager by buffered RPC. Clients leave and rejoin
 * through the master callback, or join directly, and OnJoinedRoom checks the password. roomName
 * and password carry state between these callbacks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using ReadyPlayerMe;
using Microsoft.MixedReality.Toolkit.UI;
using System.Text.RegularExpressions;
using Hashtable = ExitGames.Client.Photon.Hashtable;

namespace Microsoft.MixedReality.Toolkit
{
    [AddComponentMenu("Scripts/MRTK/SDK/CreateRoom7")]
    public class CreateRoom7 : MonoBehaviourPunCallbacks
    {
        /// <summary>
        /// Assigned to PhotonNetwork.GameVersion in Connect; Photon matches only clients that
        /// report the same game version.
        /// </summary>
        private string gameVersion = "1.0";
        /// <summary>
        /// Target of the next join or create. The starting value marks that the host has not chosen
        /// a room yet: UpdatePasswordAndValidate creates only while it is still held, OnCreatedRoom
        /// skips password setup for it, and TryJoinRoom restores it after a wrong password.
        /// </summary>
        private string roomName = "BosOda";
        /// <summary>
        /// Used only by CheckAndCreateRoom; the host create path in UpdatePasswordAndValidate sets
        /// its own MaxPlayers of 10.
        /// </summary>
        private byte maxPlayers = 4;

        private string playerName;

        /// <summary>
        /// Starts at 1 and becomes 2 after the first named room is created, so only that first
        /// OnCreatedRoom loads scene index 8.
        /// </summary>
        private int createdRoomNumber = 1;

        /// <summary>
        /// Interactable that hand presses are forwarded to; nothing looks it up here, so while it
        /// is null OnHandPressCompleted does nothing.
        /// </summary>
        public Interactable routingTarget;
        /// <summary>
        /// Only EventOnClickCompletion and EventOnTouch make OnHandPressCompleted click and start
        /// the room flow; EventOnPress leaves it idle.
        /// </summary>
        public enum PhysicalPressEventBehavior
        {
            EventOnClickCompletion,
            EventOnPress,
            EventOnTouch
        }
        /// <summary>
        /// Room password, read again from the input field on each routed press, with everything but
        /// ASCII letters and digits removed.
        /// </summary>
        private string password;
        private string newRoomName = "";

        public GameObject InputFieldGameObject;

        TextMeshProUGUI textMeshProGUI;

        /// <summary>
        /// Maps room name to RoomInfo. OnRoomListUpdate rebuilds it, and the create and
        /// password-update paths write the current room into it.
        /// </summary>
        public Dictionary<string, RoomInfo> roomList;

        PhotonView photonView;

        /// <summary>
        /// Does nothing once connected. ConnectUsingSettings only starts the connection, so the log
        /// below marks the request, and success arrives later through OnConnectedToMaster.
        /// </summary>
        private void Connect()
        {
            // Sunucuya bağlan
            if (!PhotonNetwork.IsConnected)
            {
                PhotonNetwork.GameVersion = gameVersion;
                // Pins the region in the shared PhotonServerSettings, so clients connecting
                // through here share one region and therefore one room list.
                PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = "eu";
                // The token from UsersInRoomServerSync is passed as the Photon user ID.
                PhotonNetwork.AuthValues = new AuthenticationValues(UsersInRoomServerSync.instance.photonToken);
                PhotonNetwork.ConnectUsingSettings();
                Debug.Log("Photon sunucusuna bağlandınız.");
            }
        }

        public PhysicalPressEventBehavior InteractableOnClick;

        /// <summary>
        /// Runs on each client in the room when room properties change. Only a Password change is
        /// handled, and the local RoomManager map is updated only for a room it already lists.
        /// </summary>
        public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
        {
            if (propertiesThatChanged.ContainsKey("Password"))
            {
                string updatedPassword = (string)propertiesThatChanged["Password"];
                string roomName = PhotonNetwork.CurrentRoom.Name;

                if (RoomManager.Instance.roomPasswords.ContainsKey(roomName))
                {
                    RoomManager.Instance.roomPasswords[roomName] = updatedPassword;

                    // RoomList sözlüğündeki ilgili girdiyi de güncelle
                    roomList[roomName] = PhotonNetwork.CurrentRoom;
                    // Writes only the local hashtable of that entry; unlike SetCustomProperties it
                    // sends nothing to the server.
                    roomList[roomName].CustomProperties["Password"] = updatedPassword;
                }
                Debug.Log("Şifre güncellendi.");
            }
        }

        /// <summary>
        /// Acts only while in a room: it records the pair locally, then sends it with AllBuffered,
        /// so the sender receives it as well and players who join later still get the buffered
        /// call.
        /// </summary>
        [PunRPC]
        public void UpdateAndBroadcastRoomDetails(string roomName, string password)
        {

            if (PhotonNetwork.IsConnected && PhotonNetwork.InRoom)
            {
                // Odayı ve şifresini RoomManager'da güncelle
                RoomManager.Instance.roomProperties[roomName] = password;

                if (photonView == null)
                {
                    photonView = GetComponent<PhotonView>();
                }

                // Güncellenmiş bilgileri diğer oyunculara yayınla
                photonView.RPC("BroadcastRoomDetails", RpcTarget.AllBuffered, roomName, password);
            }
        }

        /// <summary>
        /// Adds the password for roomName to RoomManager.roomProperties or overwrites it; when
        /// RoomManager.Instance is null nothing happens.
        /// </summary>
        [PunRPC]
        public void BroadcastRoomDetails(string roomName, string password)
        {
            // Önce null kontrolü yapıyoruz
            if (RoomManager.Instance != null && !RoomManager.Instance.roomProperties.ContainsKey(roomName))
            {
                RoomManager.Instance.roomProperties.Add(roomName, password);
            }
            else if (RoomManager.Instance != null)
                RoomManager.Instance.roomProperties[roomName] = password;

        }

        /// <summary>
        /// Needs password already set by OnHandPressCompleted and the target name in
        /// RoomManager.buttonClickedName. Hosts take one of three branches: update a known room,
        /// create the first room, or only log. Clients connect, leave or join.
        /// </summary>
        private void UpdatePasswordAndValidate()
        {
            string newRoomName = RoomManager.Instance.buttonClickedName;
            Debug.Log("Yeni oda adı: " + newRoomName);

            if (RoleManager.isHost)
            {
                Debug.Log("1");

                // Eğer bu oda zaten sözlükte varsa, şifreyi güncelleyin
                if (RoomManager.Instance.roomPasswords.ContainsKey(newRoomName))
                {
                    // A name already in roomPasswords counts as a password change for the current
                    // room: the property is set on the server, the local maps follow, and the next
                    // scene loads. CurrentRoom is read here, so this branch needs an active room.
                    Debug.Log("2");
                    Hashtable passwordProperty = new Hashtable() { { "Password", password } };
                    PhotonNetwork.CurrentRoom.SetCustomProperties(passwordProperty);
                    RoomManager.Instance.roomPasswords[newRoomName] = password;

                    // RoomList sözlüğündeki ilgili girdiyi de güncelle
                    roomList[PhotonNetwork.CurrentRoom.Name] = PhotonNetwork.CurrentRoom;
                    roomList[PhotonNetwork.CurrentRoom.Name].CustomProperties["Password"] = password;

                    Debug.Log("Şifre Güncelleme İşlemi Başarılı");
                    SceneLoader sceneLoader = FindObjectOfType<SceneLoader>();

                    Debug.LogError("Loading Hand Menu Layout Examples Scene");
                    sceneLoader.LoadScene("HandMenuLayoutExamples");
                    return;
                }

                else if (roomName == "BosOda")
                {
                    // Reached only while roomName still holds its starting value, so once a room
                    // exists, a further unknown name falls through to the final branch.
                    Debug.Log("4");
                    // Set before any request so that OnCreatedRoom and CheckAndCreateRoom, which
                    // read this field, see the new name.
                    roomName = newRoomName;
                    RoomOptions roomOptions = new RoomOptions
                    {
                        IsVisible = true,
                        IsOpen = true,
                        CleanupCacheOnLeave = true,
                        PlayerTtl = 100,
                        MaxPlayers = 10,
                        CustomRoomProperties = new ExitGames.Client.Photon.Hashtable()
                    {
                        { "Password", password }
                    }
                    };
                    // While in a room this only leaves. The room is then created by
                    // CheckAndCreateRoom from OnConnectedToMaster with its own options, and
                    // OnCreatedRoom adds the Password property. The options above apply only to
                    // the direct CreateRoom call.
                    if (PhotonNetwork.InRoom)
                        LeaveRoomAndCreateNew();
                    else
                        PhotonNetwork.CreateRoom(roomName, roomOptions, TypedLobby.Default);

                    // Started without waiting, so the web call runs alongside the Photon request
                    // and its result does not steer this flow.
                    StartCoroutine(ActivateRoomOnServer(roomName, password));

                    // PhotonView referansının kontrolü ve atanması
                    if (photonView == null)
                    {
                        photonView = this.gameObject.GetComponent<PhotonView>();
                        // Eğer hala PhotonView'ı bulamazsanız, component'i ekleyebilirsiniz
                        if (photonView == null)
                        {
                            photonView = this.gameObject.AddComponent<PhotonView>();
                            Debug.LogWarning("PhotonView component was not found and has been added automatically.");
                        }
                    }

                    // Ardından güncelleme işlemi (photonView is not null.)
                    if (photonView != null)
                    {
                        // That method acts only while PhotonNetwork.InRoom is true, and both
                        // CreateRoom and LeaveRoom finish asynchronously after this call returns.
                        UpdateAndBroadcastRoomDetails(roomName, password);
                    }
                    else
                    {
                        Debug.LogError("photonView is null. Make sure PhotonView component is attached to the GameObject.");
                    }
                }
                else
                {
                    // Reached by a host whose clicked name has no stored password after roomName
                    // has left its starting value; nothing but the log happens.
                    Debug.Log("3");
                }
            }
            else
            {
                // Client işlemi
                Debug.Log("Client olarak odaya katılma işlemi başlatılıyor.");
                // Without a connection the press only starts Connect, and the join must be asked
                // for by a later press. Meanwhile OnConnectedToMaster runs CheckAndCreateRoom for
                // the current roomName.
                if (!PhotonNetwork.IsConnected)
                {
                    Debug.LogError("Photon Network'a bağlı değil. Lütfen önce bağlanın.");
                    Connect(); // Bağlantıyı yeniden kurmayı deneyin
                    return;
                }
                // Leaving returns the client to the master server, whose callback runs
                // CheckAndCreateRoom and joins or creates the name set here; the password is then
                // checked in OnJoinedRoom.
                if (PhotonNetwork.InRoom)
                {
                    Debug.Log("Odadan çıkılıyor, Master Server'a dönülüyor...");
                    roomName = RoomManager.Instance.buttonClickedName;
                    PhotonNetwork.LeaveRoom();
                }
                else
                {
                    // A missing room ends in OnJoinRoomFailed; a successful join ends in
                    // TryJoinRoom.
                    roomName = RoomManager.Instance.buttonClickedName;
                    Debug.Log("Yeni oda adı: " + roomName);
                    StartCoroutine(ActivateRoomOnServer(roomName, password));
                    PhotonNetwork.JoinRoom(roomName);
                }

            }
        }

        /// <summary>
        /// Sends a GET to GlobalVariables.serverURL followed by activate-room/name/password and
        /// logs the outcome. For example, room Lab with password ab12 requests that base plus
        /// activate-room/Lab/ab12.
        /// </summary>
        private IEnumerator ActivateRoomOnServer(string roomName, string password)
        {
            Debug.Log("Here");
            string serverURL = GlobalVariables.serverURL + "activate-room/";
            

            using (UnityWebRequest www = UnityWebRequest.Get(serverURL + roomName + "/" + password))
            {
                yield return www.SendWebRequest();


                if (www.isNetworkError || www.isHttpError)
                {
                    Debug.Log(www.error);
                }
                else
                {
                    Debug.Log("Sent");
                }
            }
        }

        /// <summary>
        /// Compares the stored password with the room's Password property. A wrong one resets
        /// roomName and leaves, so OnConnectedToMaster then joins or creates the starting room. A
        /// match sets the nickname from PlayerPrefs and loads scene index 8. With no Password
        /// property, nothing happens and the player stays.
        /// </summary>
        private void TryJoinRoom()
        {
                object passwordObject;
                if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue("Password", out passwordObject))
                {
                    string actualPassword = (string)passwordObject;
                    if (password != actualPassword)
                    {
                        Debug.Log("Şifre yanlış. Odadan çıkılıyor...");
                        SceneLoader sceneLoader = FindObjectOfType<SceneLoader>();
                        roomName = "BosOda";
                        PhotonNetwork.LeaveRoom();
                    }

                    else
                    {
                        Debug.Log("Şifre doğru. İlgili sahneye geçiliyor...");

                        var playerNameGenerator = new RandomPlayerNameGenerator();
                        playerName = playerNameGenerator.GenerateRandomPlayerName(6);

                        PhotonNetwork.NickName = PlayerPrefs.GetString("name");

                        SceneLoader sceneLoader = FindObjectOfType<SceneLoader>();


                        PhotonNetwork.LoadLevel(8);
 
                    }
                }
        }

        /// <summary>
        /// Fires after the first connection and again after each room is left, so every leave ends
        /// in another CheckAndCreateRoom using the roomName set at that moment.
        /// </summary>
        public override void OnConnectedToMaster()
        {
            Debug.Log("Master Server'a bağlandınız.");

            CheckAndCreateRoom();
        }

        public void LeaveRoomAndCreateNew()
        {
            if (PhotonNetwork.InRoom)
            {
                PhotonNetwork.LeaveRoom();
                Debug.Log("Leave Rooom");
            }
        }

        /// <summary>
        /// Joining the lobby lets Photon send OnRoomListUpdate, which fills roomList.
        /// </summary>
        public override void OnLeftRoom()
        {
            Debug.Log("Odanın dışına çıkıldı. Lobiye katılma işlemi gerçekleştiriliyor...");
            PhotonNetwork.JoinLobby();  // Lobiye tekrar katılıyoruz.
        }
        public override void OnJoinedLobby()
        {
            Debug.Log("Lobiye başarıyla katıldınız. Şimdi, odalarla ilgili işlemleri gerçekleştirebilirsiniz.");
        }

        /// <summary>
        /// Rebuilds the map from the given list alone, so entries written elsewhere are dropped on
        /// each update; a repeated name keeps the last RoomInfo.
        /// </summary>
        public override void OnRoomListUpdate(List<RoomInfo> updatedRoomList)
        {
            roomList.Clear();
            foreach (RoomInfo room in updatedRoomList)
            {
                roomList[room.Name] = room;
            }
        }

        /// <summary>
        /// roomExists is true only for a name already in roomList, and such a room is logged but
        /// not joined here.
        /// </summary>
        private void CheckAndCreateRoom()
        {
            bool roomExists = false;
            foreach (var room in roomList)
            {
                if (room.Key == roomName)
                {
                    roomExists = true;
                    break;
                }
            }

            if (!roomExists)
            {
                try
                {
                    // With CleanupCacheOnLeave false, a leaving player's buffered events,
                    // including the BroadcastRoomDetails RPCs, stay in the room cache.
                    RoomOptions roomOptions = new RoomOptions()
                    {
                        MaxPlayers = maxPlayers,
                        EmptyRoomTtl = 10000,
                        PlayerTtl = 10000,
                        CleanupCacheOnLeave = false
                    };
                    // Creating a room fires OnCreatedRoom and then OnJoinedRoom; joining an
                    // existing one fires only OnJoinedRoom.
                    PhotonNetwork.JoinOrCreateRoom(roomName, roomOptions, TypedLobby.Default);
                }
                catch (Exception) { }
            }
            else
            {
                Debug.LogError("Bu oda zaten mevcut.");
            }
        }
        public override void OnCreateRoomFailed(short returnCode, string message)
        {
            Debug.LogError("Oda oluşturma başarısız: " + message);
        }

        /// <summary>
        /// Hosts skip the password check; clients must pass TryJoinRoom to stay.
        /// </summary>
        public override void OnJoinedRoom()
        {
            if (!RoleManager.isHost)
            {
                Debug.Log("Odaya başarıyla katıldınız.");

                TryJoinRoom();
    
            }
        }

        public override void OnJoinRoomFailed(short returnCode, string message)
        {
            Debug.Log("Odaya katılım başarısız oldu: " + message);
        }

        /// <summary>
        /// For a named room, stores the password in the room property, in RoomManager.roomPasswords
        /// and in roomList. For example, the first named creation sees createdRoomNumber 1, loads
        /// scene index 8 and sets it to 2; later creations load nothing. For the starting room it
        /// only refreshes photonView.
        /// </summary>
        public override void OnCreatedRoom()
        {
            UpdatePhotonViewReference();
            if (roomName != "BosOda")
            {
                // Oda oluşturulduğunda şifreyi oda özelliklerine ve RoomManager'a ekleyin
                Hashtable passwordProperty = new Hashtable() { { "Password", password } };
                PhotonNetwork.CurrentRoom.SetCustomProperties(passwordProperty);

                    if (RoomManager.Instance.roomPasswords.ContainsKey(roomName))
                    {
                        RoomManager.Instance.roomPasswords[roomName] = password;
                    }
                    else
                    {
                        RoomManager.Instance.roomPasswords.Add(roomName, password);
                    }

                Debug.Log("Oda başarıyla oluşturuldu: " + PhotonNetwork.CurrentRoom.Name);
                if (!roomList.ContainsKey(PhotonNetwork.CurrentRoom.Name))
                {
                    roomList.Add(PhotonNetwork.CurrentRoom.Name, PhotonNetwork.CurrentRoom);
                }

                
                if (createdRoomNumber == 1) {
                    SceneLoader sceneLoader = FindObjectOfType<SceneLoader>();
                    PhotonNetwork.LoadLevel(8);
                }

                createdRoomNumber = 2;


            }
        }

        void UpdatePhotonViewReference()
        {
            if (photonView == null)
            {
                photonView = GetComponent<PhotonView>();
            }
        }

        void Start()
        {
            Connect();
            Debug.Log("Basılan buton adı: " + roomName);

        }

        /// <summary>
        /// Runs before Start, so roomList exists before Connect can lead to any callback that reads
        /// it.
        /// </summary>
        private void Awake()
        {
            photonView = GetComponent<PhotonView>();
            roomList = new Dictionary<string, RoomInfo>();
        }

        /// <summary>
        /// Runs the same flow as a completed press, whatever InteractableOnClick holds.
        /// </summary>
        public void OnHandPressTouched()
        {
            OnHandPressCompleted();
        }

        private bool CanRouteInput()
        {
            return routingTarget != null && routingTarget.IsEnabled;
        }

        /// <summary>
        /// Raises both press flags around the optional click and clears them at the end on every
        /// path, so the Interactable is not left pressed.
        /// </summary>
        public void OnHandPressCompleted()
        {
            if (CanRouteInput())
            {
                routingTarget.HasPhysicalTouch = true;
                routingTarget.HasPress = true;
                if (InteractableOnClick == PhysicalPressEventBehavior.EventOnClickCompletion ||
                    InteractableOnClick == PhysicalPressEventBehavior.EventOnTouch)
                {
                    routingTarget.TriggerOnClick();

                    textMeshProGUI = InputFieldGameObject.GetComponent<TextMeshProUGUI>();
                    // Keeps only ASCII letters and digits; for example, "ab c-12!" becomes
                    // "abc12".
                    password = Regex.Replace(textMeshProGUI.text, @"[^a-zA-Z0-9]+", "");

                    // Register room action
                    UpdatePasswordAndValidate();


                }
                routingTarget.HasPress = false;
                routingTarget.HasPhysicalTouch = false;
            }
        }

    }

}
