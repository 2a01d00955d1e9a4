/*
 * Remembers the Photon room a player joined and, after an unexpected disconnect, loads a
 * disconnected scene, reconnects and rejoins that room. TrackCurrentRoom must be called once
 * inside a room to save its name and master status. OnDisconnected then hooks the scene load,
 * OnSceneLoaded schedules TryReconnect, OnConnectedToMaster rejoins the saved room and
 * OnJoinedRoom clears the reconnect flags. A player who was master and rejoins without it asks the
 * current master to hand authority back through an RPC.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoomSessionTracker : MonoBehaviourPunCallbacks
{
    public static RoomSessionTracker Instance;
    string savedRoomName = ""; // Oda ismini burada saklayacağız
    private bool reconnecting = false; // Tekrar bağlanıp bağlanmadığımızı kontrol eden bayrak
    public bool isTracking = false;
    public bool tryReconnectOnSceneLoad = false;
    private bool isDisconnected;
    private bool wasMasterClient;
    [HideInInspector] public bool preventLoad = false;
    
    /// <summary>
    /// Keeps one instance across scene loads; later copies destroy their own GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }


    // Odaya katıldıktan sonra çağıracağın fonksiyon
    public void TrackCurrentRoom()
    {
        if (PhotonNetwork.InRoom)
        {
            savedRoomName = PhotonNetwork.CurrentRoom.Name;
            wasMasterClient = PhotonNetwork.IsMasterClient;
            preventLoad = false;
            Debug.Log("Oda ismi kaydedildi: " + savedRoomName + " - Master: " + wasMasterClient);
            isTracking = true;
        }
        else
        {
            Debug.LogWarning("Henüz odada değilsin, oda ismi kaydedilemedi.");
        }
    }

    // Bağlantı koptuğunda bu fonksiyon çalışıyor
    public override void OnDisconnected(DisconnectCause cause)
    {
        Debug.LogWarning("Bağlantı koptu. Sebep: " + cause);
        // Skips the recovery flow when loading is blocked, no room was tracked, or the client
        // itself chose to disconnect.
        if (preventLoad || !isTracking || cause == DisconnectCause.DisconnectByClientLogic)
            return;
        // Removing before adding keeps a single subscription even if disconnects repeat before the
        // scene finishes loading.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneLoaded += OnSceneLoaded;
        tryReconnectOnSceneLoad = true;
        SceneManager.LoadScene("DisconnectedScene");
    }

    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Other scenes are ignored and the handler stays subscribed until the disconnected scene
        // arrives.
        if (scene.name != "DisconnectedScene") 
            return;
        SceneManager.sceneLoaded -= OnSceneLoaded;
        UserNotification.instance.ShowMessage("Bağlantı koptu. Tekrar bağlanmaya çalışılıyor.", false, false);
        // The reconnecting flag stops a second delayed reconnect from being queued while one is
        // pending.
        if (tryReconnectOnSceneLoad && !reconnecting)
        {
            reconnecting = true;
            isDisconnected = true;
            // Biraz gecikme ile tekrar bağlanmayı dene
            Invoke(nameof(TryReconnect), 2f);
        }
        preventLoad = false;
    }
    
    // Tekrar bağlanmaya çalışan fonksiyon
    private void TryReconnect()
    {
        Debug.Log("Photon'a tekrar bağlanılıyor...");
        PhotonNetwork.ConnectUsingSettings();
    }

    // Master server'a bağlandıktan sonra eski odaya tekrar katıl
    public override void OnConnectedToMaster()
    {
        // Any master connection reaches here; only an active reconnect with a saved room name
        // triggers the rejoin.
        if (!string.IsNullOrEmpty(savedRoomName) && reconnecting)
        {
            Debug.Log("Tekrar odaya katılınıyor: " + savedRoomName);
            PhotonNetwork.JoinRoom(savedRoomName);
        }
        else
        {
            reconnecting = false; // Artık tekrar dene deme, sakin ol
        }
    }

    // Odaya başarıyla tekrar katıldığında çalışan fonksiyon
    public override void OnJoinedRoom()
    {
        // Eğer bağlantı koptuysa özel bir olay
        if (isDisconnected)
        {
            UserNotification.instance.ShowMessage("Odaya tekrar bağlanıldı.", false, false);
        }

        Debug.Log("Odaya başarıyla katıldın.");

        // Eğer daha önce master client’ten düştüysen ve tekrar master’ı alamadıysan,
        // ilk master player’dan rica et.
        if (wasMasterClient && !PhotonNetwork.IsMasterClient)
        {
            // Sends the local actor number so the master can check it against the RPC sender.
            photonView.RPC(nameof(RequestMasterAuthority), RpcTarget.MasterClient, PhotonNetwork.LocalPlayer.ActorNumber);
        }

        isDisconnected = false;
        reconnecting = false;
        tryReconnectOnSceneLoad = false;
    }


    [PunRPC]
    void RequestMasterAuthority(int requestingPlayerID, PhotonMessageInfo info)
    {
        if (!PhotonNetwork.IsMasterClient) return;
        // Grants authority only when the claimed actor number matches the sender and the sender's
        // nickname equals the room's OriginalMasterNickname property.
        if (info.Sender.ActorNumber != requestingPlayerID || !Equals(PhotonNetwork.CurrentRoom.CustomProperties["OriginalMasterNickname"], info.Sender.NickName)) return;

        Player requestingPlayer = GetPlayerByID(requestingPlayerID);
        if (requestingPlayer != null)
        {
            Debug.Log("Master yetkisi " + requestingPlayer.NickName + " oyuncusuna aktarılıyor.");
            PhotonNetwork.SetMasterClient(requestingPlayer);
        }
    }

    /// <summary>
    /// Linear search of the current player list; returns null if the actor has left.
    /// </summary>
    Player GetPlayerByID(int id)
    {
        foreach (Player p in PhotonNetwork.PlayerList)
        {
            if (p.ActorNumber == id)
                return p;
        }
        return null;
    }
}
