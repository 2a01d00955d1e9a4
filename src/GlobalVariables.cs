/*
 * Persistent singleton that holds device, build and session settings read across scenes and
 * handles a few Photon room events. Awake makes Photon sync scenes from the master client and keep
 * the connection alive in the background. IsDemo mirrors its value into ModuleManager, starting or
 * stopping the free-time countdown there, and joined room names are saved for rejoining.
 */
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class GlobalVariables : MonoBehaviourPunCallbacks
{
    public static GlobalVariables instance;
    
    public int actorNumber;
    
    public bool isHololens;

    public bool isMetaQuest;

    public bool isAndroid;

    public bool isServerless;

    public bool isWebGL;

    [Tooltip("Pc buildi alırken hem isWebGL hem de isPcWebGL aktif olmalı")]
    public bool isPcWebGL;

    private bool isDemo;
    /// <summary>
    /// Setting true also turns ModuleManager's countdown on, false turns it off; if
    /// ModuleManager.instance isn't set yet, only the local field changes.
    /// </summary>
    public bool IsDemo
    {
        get { return isDemo; }
        set
        {
            isDemo = value;
            // ModuleManager keeps the demo flag and runs the demo countdown.
            if (ModuleManager.instance != null)
                ModuleManager.instance.isDemo = ModuleManager.instance.isCountdown = value;
        }
    }

    public static string serverURL = "https://server.example/";

    public string language;

    public float passwordBypassTimer;

    public GameObject loadingGUI;

    void Awake()
    {
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        PhotonNetwork.AutomaticallySyncScene = true;
        // Seconds the connection is kept alive while the app is in the background.
        PhotonNetwork.KeepAliveInBackground = 300f;
        
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Update is called once per frame
    void Update()
    {
        // Counts down each frame and stops once at or below zero, so it can end slightly negative.
        if (passwordBypassTimer > 0)
            passwordBypassTimer -= Time.deltaTime;
    }
    
    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();

        // Store the room name locally
        PhotonRejoinManager.instance.lastRoomName = PhotonNetwork.CurrentRoom?.Name;
        // Stored in PlayerPrefs so the name outlasts the session, alongside the in-memory copy on
        // PhotonRejoinManager.
        PlayerPrefs.SetString("LastRoomName", PhotonNetwork.CurrentRoom?.Name);
        Debug.Log($"[Photon] saved last room name: {PhotonRejoinManager.instance.lastRoomName}");
    }
    
    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        Debug.LogError($"[Photon] {otherPlayer.NickName} Left");
        
        // if last user leaves set room not visible
        if (PhotonNetwork.CurrentRoom.PlayerCount == 0)
        {
            PhotonNetwork.CurrentRoom.IsOpen = false;
            PhotonNetwork.CurrentRoom.IsVisible = false;
        }
    }
    
    /// <summary>
    /// Invoked over the network as an RPC; hands off to LoadLoginSceneManager to disconnect and
    /// load the login scene.
    /// </summary>
    [PunRPC]
    void LoadLoginScene()
    {
        Debug.LogError("Master Client Left, forcing others to load LoginScene...");
        
        LoadLoginSceneManager.instance.DisconnectAndLoadScene();
    }
}
