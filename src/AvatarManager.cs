/*
 * Keeps one persistent manager that connects to Photon, spawns the local player's networked avatar
 * at a tagged spawn point, and removes avatars of players who are gone. Joining a room, loading a
 * scene while in a room, or waking while already in a room each start one queued spawn coroutine.
 * That coroutine waits a short random delay and then calls SpawnPlayer, which instantiates the
 * prefab over the network and hands the stored player id and avatar URL to its NetworkAvatar.
 * Loaded avatars register in loadedAvatars. The master client checks that list against room
 * nicknames every 1.25 seconds, and every client scans it after a player leaves.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;

public class AvatarManager : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Points at the most recently woken manager, because Awake destroys the object of any earlier
    /// one so the newest replaces it.
    /// </summary>
    public static AvatarManager instance;

    [Header("Player Prefab")]
    public GameObject playerPrefab;
    /// <summary>
    /// Set once a player object has been instantiated and cleared only eight seconds after a
    /// despawn, so SpawnPlayer refuses during that window even when playerInstance is already gone.
    /// </summary>
    public bool isSpawned = false;
    private bool isSpawnOnCooldown = false;

    [HideInInspector]
    public GameObject playerInstance;

    [SerializeField] private Transform[] spawnPoints;
    /// <summary>
    /// Chosen at random from spawnPoints by CacheSpawnPoint; SpawnPlayer aborts while it is null.
    /// </summary>
    [SerializeField] private Transform currentSpawnPoint;

    /// <summary>
    /// A fresh GUID on every Awake; it only reaches PlayerPrefs when no non-empty player_id is
    /// stored yet.
    /// </summary>
    [SerializeField] private string playerID;

    /// <summary>
    /// Filled by NetworkAvatar when a model finishes loading; entries turn null once their object
    /// is destroyed, which is why every loop over it checks for null.
    /// </summary>
    [HideInInspector]
    public List<NetworkAvatar> loadedAvatars;

    /// <summary>
    /// Seconds accumulated since the last room check in Update.
    /// </summary>
    private float checkTimer = 0f;


    [Header("Spawn Point Tag (scene’lerde aynı tag’i kullanın!)")]
    public string spawnPointTag = "SpawnPoint";
    [Header("Avatar URL (Ready Player Me)")]
    [Tooltip("Editörden veya koddan avatar URL’sini girin.")]
    public string avatarUrl = "66913230d77fc1238cb0aa6b";

    /// <summary>
    /// Handle of the pending spawn queue; while it is non-null, room join, scene load and Awake all
    /// decline to queue a second spawn.
    /// </summary>
    Coroutine avatarQueueRoutine = null;


    private void Awake()
    {
        if (instance != null)
        {
            // The earlier manager's whole GameObject is destroyed, not this one, so a duplicate
            // carried over by DontDestroyOnLoad gives way to the newest.
            Destroy(instance.gameObject);
        }
        instance = this;

        DontDestroyOnLoad(gameObject);




        loadedAvatars = new List<NetworkAvatar>();
        playerID = System.Guid.NewGuid().ToString();

        // The stored id persists across sessions: the first run writes the GUID, and later runs
        // keep the earlier value and ignore their new GUID.
        if (!PlayerPrefs.HasKey("player_id") || string.IsNullOrEmpty(PlayerPrefs.GetString("player_id")))
        {
            PlayerPrefs.SetString("player_id", playerID);
        }
        Debug.Log("Player ID Assigned: " + PlayerPrefs.GetString("player_id"));

        // A spawn is queued here only when the manager wakes inside a room; otherwise OnJoinedRoom
        // does it.
        if (avatarQueueRoutine != null || !PhotonNetwork.InRoom) return;
        avatarQueueRoutine = StartCoroutine(QueueAvatarCreation());
    }

    void Start()
    {
        Debug.Log("Connecting to Photon…");
        PhotonNetwork.ConnectUsingSettings();

        CacheSpawnPoint();
    }

    private void Update()
    {
        checkTimer += Time.deltaTime;
        // Throttles the room check to roughly once every 1.25 seconds; at 60 frames per second
        // that is about every 75 frames.
        if (checkTimer > 1.25f)
        {
            checkTimer = 0f;
            CheckIfAvatarUsersIsInRoom();
        }

    }

    /// <summary>
    /// Runs only on the master client. Any loaded avatar whose displayed name matches no current
    /// player nickname is destroyed, networked objects through PhotonNetwork.Destroy and others
    /// locally.
    /// </summary>
    private void CheckIfAvatarUsersIsInRoom()
    {
        if (!PhotonNetwork.IsMasterClient) return;
        if (!PhotonNetwork.InRoom || PhotonNetwork.CurrentRoom == null) return;

        // Drops entries whose objects were already destroyed, since Unity's == null is true for
        // them.
        loadedAvatars.RemoveAll(a => a == null);

        // A set of non-empty nicknames gives constant-time lookups; a player without a nickname
        // cannot keep any avatar alive.
        var roomPlayerNames = PhotonNetwork.CurrentRoom.Players
            .Select(p => p.Value.NickName)
            .Where(name => !string.IsNullOrEmpty(name))
            .ToHashSet();

        Debug.Log("Room players: " + string.Join(", ", roomPlayerNames));
        Debug.Log($"Loaded avatars count: {loadedAvatars.Count}");

        // Iterates backward so RemoveAt does not shift unvisited entries and skip one.
        for (int i = loadedAvatars.Count - 1; i >= 0; i--)
        {
            Debug.Log("For içine girdi, loaded avatar count : " + loadedAvatars.Count.ToString());
            NetworkAvatar avatar = loadedAvatars[i];
            string nickname = "";

            if (avatar == null)
            {
                Debug.Log("avatar is null");
                loadedAvatars.RemoveAt(i);
                continue;
            }

            // Avatars without a name component, or with an empty name, cannot be matched to a
            // player, so they are kept.
            if (avatar.avatarName == null)
            {
                Debug.Log("avatar name is null");
                continue;
            }

            if (string.IsNullOrEmpty(avatar.avatarName.GetAvatarName()))
            {
                Debug.Log("avatar name is empty");
                continue;
            }

            nickname = avatar.avatarName.GetAvatarName();
            Debug.Log("avatar nickname before list check : " + nickname);

            if (!roomPlayerNames.Contains(nickname))
            {
                Debug.Log($"Master destroying avatar: " + nickname);
                // Objects with a PhotonView are removed across the network, which the master is
                // allowed to do for any networked object.
                if (avatar.GetComponent<PhotonView>() != null)
                {
                    Debug.Log("Photon Destroy called for avatar: " + avatar.name);
                    PhotonNetwork.Destroy(avatar.gameObject);
                }
                else
                {
                    Debug.Log("Unity Destroy called for avatar: " + avatar.name);
                    Destroy(avatar.gameObject);
                }
                loadedAvatars.RemoveAt(i);
            }
        }
    }

    #region Networking

    public override void OnConnectedToMaster()
    {
        // While PhotonRejoinManager reports a rejoin in progress, this callback does nothing, so
        // no lobby join is made.
        if (PhotonRejoinManager.instance != null && PhotonRejoinManager.instance.isRejoining)
            return;

        base.OnConnectedToMaster();
        Debug.Log("✔ Connected to Master Server");
        // Burada joinLobby yapınca OnJoinedLobby() tetiklenecek.
        PhotonNetwork.JoinLobby();
    }

    public override void OnJoinedLobby()
    {
        if (PhotonRejoinManager.instance != null && PhotonRejoinManager.instance.isRejoining)
            return;

        base.OnJoinedLobby();
        Debug.Log("✔ Joined Lobby");
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();
        Debug.Log("✔ Joined Room");

        // A spawn already queued by Awake or by a scene load is not duplicated.
        if (avatarQueueRoutine != null)
            return;

        avatarQueueRoutine = StartCoroutine(QueueAvatarCreation());
    }

    private IEnumerator QueueAvatarCreation()
    {
        photonView.RPC("DebugToMaster", RpcTarget.MasterClient, "player: " + PhotonNetwork.LocalPlayer.NickName + " - karakter spawn icin queue'ya girdi");
        Debug.Log($"[AvatarManager] Player {PhotonNetwork.NickName} queued for spawn");

        // Random.Range with integer bounds excludes the upper one, so the index is 0 to 3 and
        // clients that join together spawn after 0, 0.25, 0.5 or 1 second.
        float[] waitTimes = { 0f, 0.25f, 0.5f, 1f }; // zaman aralıkları
        float waitTime = waitTimes[Random.Range(0, waitTimes.Length)]; // rastgele seç
        yield return new WaitForSeconds(waitTime);

        photonView.RPC("DebugToMaster", RpcTarget.MasterClient, "player: " + PhotonNetwork.LocalPlayer.NickName + " - karakter spawn icin hazir");
        // The DebugToMaster RPCs only log on the master; SpawnPlayer itself decides whether a
        // spawn happens.
        SpawnPlayer();

        // Clearing the handle lets a later room join or scene load queue a new spawn.
        avatarQueueRoutine = null; // queue temizlendi
    }


    #endregion

    #region Spawn & Load Avatar

    public override void OnEnable()
    {
        base.OnEnable();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public override void OnDisable()
    {
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;
        base.OnDisable();
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // Outside a room nothing is spawned, so spawn points are not refreshed either.
        if (!PhotonNetwork.InRoom) return;

        // The new scene has its own tagged spawn points, and the transforms from the previous
        // scene are gone.
        CacheSpawnPoint();

        // A destroyed player object compares equal to null, so a scene change that removed it
        // queues a fresh spawn; isSpawned is still checked inside SpawnPlayer.
        if (playerInstance == null)
        {
            if (avatarQueueRoutine != null) return;
            avatarQueueRoutine = StartCoroutine(QueueAvatarCreation());
        }
    }

    private void CacheSpawnPoint()
    {
        GameObject[] spawnPointObjects = GameObject.FindGameObjectsWithTag(spawnPointTag);
        // With no tagged objects, the previous spawnPoints and currentSpawnPoint stay as they
        // were.
        if (spawnPointObjects.Length > 0)
        {
            spawnPoints = spawnPointObjects.Select(go => go.transform).ToArray();
            // One random point is chosen per cache, so every spawn until the next cache uses that
            // same point.
            currentSpawnPoint = spawnPoints[Random.Range(0, spawnPoints.Length)];
        }
        else
        {
            Debug.LogWarning($"[RoomManager] Sahnede '{spawnPointTag}' tag’li bir SpawnPoint bulunamadı.");
        }
    }

    /// <summary>
    /// Spawns the local avatar at most once: the isSpawned flag, an existing instance or a missing
    /// spawn point each end the call before anything is created.
    /// </summary>
    private void SpawnPlayer()
    {
        string player_id = PhotonNetwork.LocalPlayer.UserId;
        photonView.RPC("DebugToMaster", RpcTarget.MasterClient, $"player ID: {player_id}, clientId: {PhotonNetwork.LocalPlayer.ActorNumber} - client Name: {PhotonNetwork.NickName} - karakter spawn isteği göndermeye başladı");

        if (isSpawned)
        {
            Debug.Log("[AvatarManager] Player is already spawned (checked via bool).");
            return;
        }
        if (playerInstance != null)
        {
            Debug.Log("[AvatarManager] Player is already spawned (checked via instance).");
            return;
        }

        if (currentSpawnPoint == null)
        {
            Debug.LogError($"[AvatarManager]  SpawnPoint bulunamadı—sahnede '{spawnPointTag}' tag’li obje yok.");
            return;
        }

        Debug.Log($"[AvatarManager] Player {PhotonNetwork.NickName} spawning avatar");
        // PhotonNetwork.Instantiate creates the object for every client in the room and finds the
        // prefab by its name, so playerPrefab must be loadable by Photon under that name.
        playerInstance = PhotonNetwork.Instantiate(playerPrefab.name, currentSpawnPoint.position, currentSpawnPoint.rotation);

        photonView.RPC("DebugToMaster", RpcTarget.MasterClient, "player ID: " + player_id + ", client name: " + PhotonNetwork.NickName + " - karakter spawn edildi.");
        // Set right after instantiation, so a second queued call stops at the first check.
        isSpawned = true;

        if (!string.IsNullOrEmpty(avatarUrl))
        {
            Debug.Log("[AvatarManager] avatar model is loading.");
            NetworkAvatar avatarScript = playerInstance.GetComponent<NetworkAvatar>();
            if (avatarScript != null)
            {
                // The persistent id from PlayerPrefs is written before LoadAvatar, so the avatar
                // already carries it when its model is requested.
                avatarScript.permanentId = PlayerPrefs.GetString("player_id");
                photonView.RPC("DebugToMaster", RpcTarget.MasterClient, "player ID: " + player_id + ", client name: " + PhotonNetwork.NickName + " - player id bilgisi avatara atandı.");
                // NetworkAvatar sends this as a buffered RPC from the owner, so the model also
                // loads for players who join later.
                avatarScript.LoadAvatar(avatarUrl);

            }
            else
            {
                Debug.LogError("NetworkAvatar bileşeni bulunamadı!");
            }
        }
        else
        {
            Debug.LogWarning("Avatar URL boş, avatar yüklenmedi.");
        }
        StartCoroutine(SpawnCooldown());
    }

    private IEnumerator SpawnCooldown()
    {
        yield return new WaitForSeconds(4.0f); // cooldown süresi kadar bekle
        isSpawnOnCooldown = false;
    }

    #endregion

    #region Avatar & Other Photon Cleanup

    /// <summary>
    /// Runs on every client, not only the master.
    /// </summary>
    public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
    {
        Debug.Log($"Player {otherPlayer.NickName} left the room.");
        StartCoroutine(ForceCleanupAfterPlayerLeft(otherPlayer.NickName));
    }

    private IEnumerator ForceCleanupAfterPlayerLeft(string playerNickname)
    {
        // Scanning starts only after a one-second delay; entries destroyed in the meantime are
        // dropped as null.
        yield return new WaitForSeconds(1f); // kısa cleanup bekleme

        for (int i = loadedAvatars.Count - 1; i >= 0; i--)
        {
            NetworkAvatar avatar = loadedAvatars[i];
            if (avatar == null)
            {
                loadedAvatars.RemoveAt(i);
                continue;
            }

            // Matches the displayed avatar name against the leaver's nickname; the break below
            // means only the first match is removed.
            if (avatar.avatarName != null && avatar.avatarName.GetAvatarName() == playerNickname)
            {
                Debug.Log($"Force removing avatar of {playerNickname}");
                // Only the master destroys over the network; other clients, and avatars without a
                // PhotonView, remove the object locally.
                if (avatar.GetComponent<PhotonView>() != null && PhotonNetwork.IsMasterClient)
                {
                    Debug.Log("Photon Destroy called for avatar: " + avatar.name);
                    PhotonNetwork.Destroy(avatar.gameObject);
                }
                else
                {
                    Debug.Log("Unity Destroy called for avatar: " + avatar.name);
                    Destroy(avatar.gameObject);
                }
                loadedAvatars.RemoveAt(i);
                break;
            }
        }
    }

    /// <summary>
    /// Scans every PhotonView in the scene and destroys each one owned by the given player, after
    /// removing its buffered RPCs, when this client is master or owns the view.
    /// </summary>
    private void RemoveAvatarOf(Photon.Realtime.Player player)
    {
        // sahnedeki tüm PhotonView’leri tara
        foreach (var view in FindObjectsOfType<PhotonView>())
        {
            if (view.Owner == player && view != null)
            {
                if (view != null && (
                    PhotonNetwork.IsMasterClient ||
                    (!PhotonNetwork.IsMasterClient && view.IsMine)
                ))
                {
                    Debug.Log($"Destroying view obj of {view.gameObject.name} - {view.Controller.NickName} - {view.Owner.NickName}");
                    PhotonNetwork.RemoveRPCs(view);
                    PhotonNetwork.Destroy(view.gameObject);
                }

            }
            Debug.Log($"{view.gameObject.name} - {view.Controller.NickName} - {view.Owner.NickName}");

        }
    }

    #endregion

    #region Despawn

    public void Despawn(bool isDestroy)
    {
        // Coroutines cannot start on an inactive or disabled behaviour, so the request is dropped
        // in that case.
        if (this.isActiveAndEnabled)
        {
            StartCoroutine(DelayedDespawn(isDestroy));
        }
    }

    /// <summary>
    /// Inside a room, only the master destroys the instance over the network; outside a room it is
    /// destroyed locally. isSpawned is reset eight seconds later in either case, so SpawnPlayer
    /// refuses a respawn until then.
    /// </summary>
    private IEnumerator DelayedDespawn(bool isDestroy)
    {
        if (playerInstance != null)
        {
            if (PhotonNetwork.InRoom)
            {
                PhotonView pv = playerInstance.gameObject.GetComponent<PhotonView>();
                bool isMaster = pv != null && PhotonNetwork.IsMasterClient;
                if (pv != null && isMaster)
                {
                    PhotonNetwork.Destroy(playerInstance);
                    Debug.Log("Avatar Manager Photon Destroy : Destroyed avatar of " + pv.gameObject.name + " -" + pv.Controller.NickName + " - " + pv.Owner.NickName);
                }
            }
            else
            {
                Destroy(playerInstance);
                Debug.Log("Avatar Manager Unity Destroy : Destroyed avatar of " + playerInstance.name);
            }
        }

        yield return new WaitForSeconds(8f);
        isSpawned = false;
        Debug.Log("Spawned state reset after 8 seconds.");
    }

    #endregion

    /// <summary>
    /// Target of the DebugToMaster RPCs sent during queueing and spawning; it only logs the text on
    /// the receiving client, which is the master.
    /// </summary>
    [PunRPC]
    private void DebugToMaster(string debugMessage)
    {
        Debug.Log($"Message from client: {debugMessage}");
    }
}
