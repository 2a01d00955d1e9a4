/*
 * Sets up the local player in a classroom scene and carries the host's controls to everyone else.
 * Start places non-master, non-HoloLens clients at a random spawn point, records the course ID as
 * the room name and notes the master's user ID. The static MovementAllowed reads the flag that the
 * freeze and release RPCs set. Host commands travel as buffered RPCs, so players who join later
 * also receive them. Master client changes are steered once toward the owner of
 * temporaryMasterClient, and a rejoining former master whose user ID this client recorded is
 * handed the role back.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using Photon.Realtime;
using ReadyPlayerMe;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Image = UnityEngine.UI.Image;

public class ClassRoomController : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Assigned in Start rather than Awake, so until then MovementAllowed reports true.
    /// </summary>
    public static ClassRoomController instance;
    // Outside a class nothing stops the player's own movement.
    public static bool MovementAllowed => instance == null || instance.isMovementAllowed;
    public GameObject brush;
    public bool isMovementAllowed = true;
    public Camera mainCamera;
    public TMP_Text teleportText;

    string roomName;

    string previousMasterClientId;

    /// <summary>
    /// Fallback avatar IDs; GetAvatarId picks one at random when the avatar key in PlayerPrefs is
    /// empty or missing.
    /// </summary>
    private List<string> IdList = new List<string>() {
        "66913230d77fc1238cb0aa6b",
        "669132607a0772243cf08206",
        "6633cc2f48af14af2d3204a8",
        "668d28033369b0756b9c8dd6",
        "668d28d41847c40762af89f3",
    };
    
    
    private string avatarId;

    private GameObject character;
    // Spawn pozisyonları için eklenen alan
    public List<Transform> spawnPositions;
    
    [Tooltip("Master client çıktığında yeni master client bu obje olur.")]
    public PhotonView temporaryMasterClient;
    /// <summary>
    /// Limits the hand-off to the temporary master to once for the lifetime of this component.
    /// </summary>
    bool masterClientChanged = false;
    Player temporaryMasterPlayer;

    void Start()
    {
        Debug.LogError("PHOTON INSTANTIATE");
        
        // Cached here so OnMasterClientSwitched can compare by Player reference; it reflects the
        // view's owner at Start.
        temporaryMasterPlayer = temporaryMasterClient.Owner;
        
        instance = this;
        isMovementAllowed = true;

            // Her oyuncuya rastgele bir spawn pozisyonu atayın
            if (!PhotonNetwork.IsMasterClient && spawnPositions != null && spawnPositions.Count > 0 && !GlobalVariables.instance.isHololens)
            {
                // Master client hariç tüm oyuncular için spawn pozisyonu belirle
                int spawnIndex = !PhotonNetwork.IsMasterClient ? Random.Range(1, spawnPositions.Count) : 0;
                // Inside this branch the client is never master, so the index comes from
                // Random.Range(1, Count), whose upper bound is exclusive. With four spawn points
                // it is 1, 2 or 3, and slot 0 is never picked here.
                Transform spawnPos = spawnPositions[spawnIndex];

                if (GlobalVariables.instance.isHololens)
                {
                    spawnPos = spawnPositions[0];
                }

                Transform playspace = MixedRealityPlayspace.Transform;

                // Spawn pozisyonuna yerleştir
                transform.position = playspace.position = new Vector3(spawnPos.position.x, 0, spawnPos.position.z);
                // Both this object and the MRTK playspace get the spawn point's x and z at height
                // zero and only its yaw, so the view stays level.
                transform.rotation = playspace.rotation = Quaternion.Euler(0, spawnPos.rotation.eulerAngles.y, 0);

                // The camera state is re-initialized after the move when a WebGLController exists.
                if (WebGLController.instance != null)
                    WebGLController.instance.InitializeCameraState();
            }
            else if (!GlobalVariables.instance.isHololens)
            {
                // Eğer spawnPositions atanmamışsa random pozisyon ver (master clienttan farklı olsun)
                Debug.LogError("No spawn positions assigned! Using default random position.");
                // Reached on non-HoloLens devices by the master client or when no spawn points are
                // set; it scatters the camera within 1.5 units of the origin on x and z. HoloLens
                // clients take neither branch and stay where they are.
                mainCamera.transform.position = new Vector3(Random.Range(-1.5f, 1.5f), 0, Random.Range(-1.5f, 1.5f));
            }

        SetupIDK();

        if (PhotonNetwork.IsMasterClient)
        {
            // Only the client that is master at Start records an ID; on the others it stays null,
            // so only this client will recognize the former master in OnPlayerEnteredRoom.
            previousMasterClientId = PhotonNetwork.LocalPlayer.UserId;
        }

        Debug.Log(previousMasterClientId);
    }

    public void SetupIDK()
    {
        // roomName becomes the suffix of the deactivate-room request URL.
        roomName = UsersInRoomServerSync.instance.courseID;

        Debug.LogError("User ID: " + PhotonNetwork.LocalPlayer.UserId);
    }

    /// <summary>
    /// Bütün kullanıcılar için odadaki kendi nesnelerini öldür
    /// </summary>
    private void OnApplicationQuit()
    {
        Debug.Log("Application quitting. Cleaning up Photon objects.");

        // Eğer bir objeye sahipsek, sadece kendimizininkini sil
        if (character != null)
        {
            // The networked object is destroyed only when it has a PhotonView and this client is
            // master or owns it; the room is left either way.
            var pv = character.GetComponent<PhotonView>();

            // Master client ise her şeyi silebilir, normal kullanıcı ise sadece kendisini silebilir
            bool canDestroy = pv != null && (PhotonNetwork.IsMasterClient || (!PhotonNetwork.IsMasterClient && pv.IsMine));

            if (pv != null && canDestroy)
            {
                PhotonNetwork.Destroy(character);
            }
            Debug.Log("Destroyed character on application quit.");
        }

        // Odadan temiz çıkış
        PhotonNetwork.LeaveRoom();
    }

    void Update()
    {
    }


    string GetAvatarId()
    {
        // Avatar ID'sini PlayerPrefs'ten al
        string avatarId = PlayerPrefs.GetString("avatar");

        // Eğer avatar ID'si tanımlıysa onu kullan
        if (!string.IsNullOrEmpty(avatarId))
        {
            return avatarId; // Eğer ID geçerliyse onu döndür veya işle
        }

        // Eğer avatarId null ise, rastgele bir ID seç
        int randomIndex = Random.Range(0, IdList.Count);
        // Integer Random.Range excludes the upper bound, so any list index can be picked.
        return IdList[randomIndex];
    }

    public void AdminStopUsers()
    {
        // OthersBuffered keeps the call in the room's buffer, so players who join later are frozen
        // too; the sender itself is not affected.
        gameObject.GetComponent<PhotonView>().RPC("StopUsers", RpcTarget.OthersBuffered);
    }
    public void AdmminAllowMoveUsers()
    {
        gameObject.GetComponent<PhotonView>().RPC("AllowMoveUsers", RpcTarget.OthersBuffered);
    }

    [PunRPC]
    void StopUsers()
    {
        // Only clients that do not own this view change their flag, so the owner keeps moving even
        // when the RPC reaches it.
        if (!base.photonView.IsMine)
        {
            isMovementAllowed = false;
        }
    }
    [PunRPC]
    void AllowMoveUsers()
    {
        if (!base.photonView.IsMine)
        {
            isMovementAllowed = true;
        }
    }

    public void TeleportUserToAdmin()
    {
        // Only the master acts. The position is that of the Player-tagged object it owns, or the
        // origin when none is found.
        if (PhotonNetwork.IsMasterClient)
        {
            Vector3 adminPosition = Vector3.zero;
            GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
            foreach(GameObject player in players)
            {
                if(player.GetComponent<PhotonView>().IsMine)
                {
                    adminPosition = player.transform.position;
                }
            }
            // Buffered, so later joiners are moved to the position captured now, not to the host's
            // current one.
            photonView.RPC("Teleport", RpcTarget.OthersBuffered, adminPosition);
        }
    }
    [PunRPC]
    void Teleport(Vector3 position)
    {
        GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject player in players)
        {
            if (player.GetComponent<PhotonView>().IsMine)
            {
                // Moves the MRTK playspace rather than the player object, so the whole local view
                // is shifted to the given point.
                MixedRealityPlayspace.Transform.position = position;
            }
        }
    }

    public void LeaveRoom()
    {

        // odada bir tane player kaldıysa userListi sıfırla
        if (PhotonNetwork.CurrentRoom.PlayerCount == 1)
        {
            UsersInRoomServerSync.instance.SendEmptyUserListToServer();
        }

        PhotonNetwork.LeaveRoom();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        Debug.Log("Player left: " + otherPlayer.NickName);
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        Debug.Log(newPlayer.NickName + " odaya katıldı.");

        // Eski MasterClient tekrar giriş yaptıysa
        if (newPlayer.UserId == previousMasterClientId)
        {
            Debug.Log("Eski MasterClient geri döndü: " + newPlayer.NickName);
            // Only the master may reassign, and previousMasterClientId is set only on the client
            // that was master at Start, so the handback runs only where that ID was recorded.
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.SetMasterClient(newPlayer);
                Debug.Log("MasterClient yetkisi geri verildi.");
            }
        }
    }

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        Debug.Log("On Master Client Switched in ClassRoomController");
        
        // A switch to the temporary master is the result of the hand-off below, so it ends here
        // without another change.
        if (newMasterClient == temporaryMasterPlayer)
        {
            return;
        }

        Debug.Log("Master client boş obje değil");
        
        if (masterClientChanged)
        {
            return;
        }
        
        // Only the newly chosen client passes the role on. Example: the master leaves and Photon
        // picks player B; B sees itself as the new master, hands the role to the temporary owner
        // and sets the flag, and the next switch event returns early above.
        if (PhotonNetwork.LocalPlayer == newMasterClient)
        {
            Debug.Log("MASTER CLIENT DEĞİŞTİRİLİYOR");
            PhotonNetwork.SetMasterClient(temporaryMasterPlayer);
            masterClientChanged = true;
        }
        
        Debug.Log("Yeni MasterClient: " + newMasterClient.NickName);
    }

    IEnumerator DectivateRoomOnServer()
    {
        // The room name is appended directly after deactivate-room with no separator; a failed
        // request is only logged.
        string DeactivateRoom = GlobalVariables.serverURL + "deactivate-room";

        // Normal GET isteği
        using (UnityWebRequest www = UnityWebRequest.Get(DeactivateRoom+roomName))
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
}
