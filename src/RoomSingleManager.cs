/*
 * Keeps one persistent Photon connection across scene loads and spawns the local player. The flow
 * runs through callbacks. Start connects and caches a tagged spawn point; the master-server
 * callback sets the nickname and joins the lobby; the lobby callback joins or creates a fixed
 * four-player room; joining the room spawns the networked player prefab at the cached point. Scene
 * loads while in a room re-cache the spawn point.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoomSingleManager : MonoBehaviourPunCallbacks
{
    [Header("Spawn Point Tag (scene’lerde aynı tag’i kullanın!)")]
    public string spawnPointTag = "SpawnPoint";

    [Header("Player Prefab")]
    public GameObject playerPrefab;

    [Header("Avatar URL (Ready Player Me)")]
    public string avatarUrl = "YOUR_AVATAR_ID";

    private GameObject playerInstance;
    private Transform currentSpawnPoint;
    private string playerId;

    void Awake()
    {

        // The object survives scene changes, so the connection and its callbacks persist when the
        // room loads a new scene.
        DontDestroyOnLoad(gameObject);

        // Photon’un otomatik sahne-eþleþtirmesini aktif et
        PhotonNetwork.AutomaticallySyncScene = true;

        // Kalıcı oyuncu ID'si
        if (!PlayerPrefs.HasKey("player_id"))
            PlayerPrefs.SetString("player_id", System.Guid.NewGuid().ToString());

        // The GUID is created once and saved in PlayerPrefs, so later launches read the same ID.
        playerId = PlayerPrefs.GetString("player_id");
    }

    void Start()
    {
        Debug.Log("Connecting to Photon…");
        PhotonNetwork.ConnectUsingSettings();
        CacheSpawnPoint();
        
    }

    public override void OnConnectedToMaster()
    {
        base.OnConnectedToMaster();
        Debug.Log("X Connected to Master Server");

        if (!string.IsNullOrEmpty(avatarUrl))
        {
            // NickName is shared with the others in the room, so every client sees this avatar
            // value.
            PhotonNetwork.NickName = avatarUrl;
        }

        PhotonNetwork.JoinLobby();
    }

    public override void OnJoinedLobby()
    {
        base.OnJoinedLobby();
        Debug.Log("✔ Joined Lobby");

        // Every client uses the same room name, so all of them end up in one room until it holds 4
        // players.
        PhotonNetwork.JoinOrCreateRoom("LobbyForTest", new RoomOptions { MaxPlayers = 4 }, null);
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        Debug.Log("✔ Joined Room");
        SpawnPlayer();
    }

    // ----------
    //  SAHNE DEÐÝÞÝMLERÝ
    // ----------
    public override void OnEnable()
    {
        base.OnEnable();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public override void OnDisable()
    {
        // Unsubscribing stops the scene-loaded event from calling into a disabled or destroyed
        // manager.
        SceneManager.sceneLoaded -= OnSceneLoaded;
        base.OnDisable();
    }

    /// <summary>
    /// Yeni bir sahne yüklenince spawn noktasýný yenile.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        if (!PhotonNetwork.InRoom) return;
        CacheSpawnPoint();
    }

    // ----------
    //  YARDIMCI METODLAR
    // ----------
    private void CacheSpawnPoint()
    {
        // FindWithTag returns one active tagged object; when none is found, the previous reference
        // is kept.
        var spawnObj = GameObject.FindWithTag(spawnPointTag);
        if (spawnObj != null)
        {
            currentSpawnPoint = spawnObj.transform;
        }
        else
        {
            Debug.LogWarning($"[RoomManager] Sahnede '{spawnPointTag}' tag’li bir SpawnPoint bulunamadı.");
        }
    }

    private void SpawnPlayer()
    {
        if (currentSpawnPoint == null)
        {
            Debug.LogError($"[RoomManager] SpawnPoint bulunamadı—sahnede '{spawnPointTag}' tag’li obje yok.");
            return;
        }        

        // YENÝ OBJE
        playerInstance = PhotonNetwork.Instantiate(playerPrefab.name,
            currentSpawnPoint.position,
            currentSpawnPoint.rotation);

        // The prefab was created by name through PUN's prefab pool, which by default loads it from
        // Resources. It then gets the local Photon user ID as its permanent ID.
        var netAv = playerInstance.GetComponent<NetworkAvatar>();
        if (netAv != null)
        {
            netAv.permanentId = PhotonNetwork.LocalPlayer.UserId;
        }
        else
        {
            Debug.LogError("NetworkAvatar bileşeni bulunamadı!");
        }
    }
}
