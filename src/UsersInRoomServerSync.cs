/*
 * Reports the current Photon room's player nicknames to a web server as JSON, and holds session
 * values for use elsewhere. Unless the app runs serverless, Update posts the list every five
 * seconds while in a room. A player leaving, the application quitting or an incoming RPC each
 * trigger an extra post, and an empty list is posted when the player count is one. Each post
 * builds a UserListData with a fixed maximum of ten players, the course ID and the module type,
 * then sends it from a coroutine. When a player enters, the master client asks
 * UserAcceptedStateManager about that player's nickname.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// The field names become the JSON keys in the posted body.
/// </summary>
[System.Serializable]
public class UserListData
{
    public int maxPlayers;
    public List<string> users;	
    public string currentCourseID;
    public string type;
    }

public class UsersInRoomServerSync : MonoBehaviourPunCallbacks
{

    public static UsersInRoomServerSync instance;
    public string courseID;
    public string userID;
    public string photonToken;
    public string gptKey;
    public string currentEmail;

    private float timer;
    [HideInInspector]
    public bool isPaid;

    private void Awake()
    {
        // Each new copy overwrites instance and also persists across loads, and earlier copies are
        // not removed here.
        instance = this;
        DontDestroyOnLoad(gameObject);

        // This registration is paired with the removal in OnDestroy.
        PhotonNetwork.AddCallbackTarget(this);
    }

    private void OnDestroy()
    {
        PhotonNetwork.RemoveCallbackTarget(this);
    }


    // Update is called once per frame
    void Update()
    {
        // A missing GlobalVariables instance is treated as not serverless.
        if (GlobalVariables.instance != null)
        {
            if (GlobalVariables.instance.isServerless) return;
        }
        timer += Time.deltaTime;
        // The timer resets after each check even when not in a room, so the first post after
        // joining can take up to five seconds.
        if (timer > 5) // Update every 5 seconds
        {
            if (PhotonNetwork.InRoom)
            {
                SendUserListToServer();
            }
            timer = 0f;
        }
    }

    public void SendUserListToServer()
    {
        string currentScene = SceneManager.GetActiveScene().name;
        // GlobalVariables.instance must exist here, because this sender reads it without a null
        // check.
        if (GlobalVariables.instance.isServerless) return;

        int maxPlayers = 10; // Set maximum player count

        // Collect the nicknames of the players in the current room
        List<string> userList = new List<string>();
        if (PhotonNetwork.InRoom)
        {
            // PlayerList includes the local player, so a room with one player yields a one-name
            // list.
            foreach (var player in PhotonNetwork.PlayerList)
            {
                userList.Add(player.NickName);
            }
        }

        StartCoroutine(UserListSendWebRequest(maxPlayers, userList));
    }

    [PunRPC]
    public void RPC_SendUserListToServer()
    {
        // This sender builds the same list as SendUserListToServer, runs on whichever client
        // receives the RPC, and tolerates a missing GlobalVariables.
        string currentScene = SceneManager.GetActiveScene().name;
        if (GlobalVariables.instance != null)
        {
            if (GlobalVariables.instance.isServerless) return;
        }
        int maxPlayers = 10; // Set maximum player count

        // Collect the nicknames of the players in the current room
        List<string> userList = new List<string>();
        if (PhotonNetwork.InRoom)
        {
            foreach (var player in PhotonNetwork.PlayerList)
            {
                userList.Add(player.NickName);
            }
        }

        StartCoroutine(UserListSendWebRequest(maxPlayers, userList));
    }

    public void SendEmptyUserListToServer()
    {
        Debug.LogError("Sending Empty userList");
        string currentScene = SceneManager.GetActiveScene().name;
        if (GlobalVariables.instance != null)
        {
            if (GlobalVariables.instance.isServerless) return;
        }
        int maxPlayers = 10; // Set maximum player count


        List<string> userList = new List<string>();
        // An empty list is still serialized as an empty JSON array and posted.
        StartCoroutine(UserListSendWebRequest(maxPlayers, userList));
    }

    /// <summary>
    /// ModuleManager.instance must exist, because its type is copied into the body.
    /// </summary>
    IEnumerator UserListSendWebRequest(int maxPlayers, List<string> users)
    {
        // Create the JSON object
        var userListData = new UserListData
        {
            maxPlayers = maxPlayers,
            users = users,
            currentCourseID = courseID,
            type = ModuleManager.instance.type
        };

        // Convert to JSON
        string jsonData = Newtonsoft.Json.JsonConvert.SerializeObject(userListData);

        string url = GlobalVariables.serverURL + "photon/roomInfo";
        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            // Send the request
            yield return request.SendWebRequest();

            // Check for errors
            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(request.error);
            }
        }
    }


    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (GlobalVariables.instance != null)
        {

            if (GlobalVariables.instance.isServerless) return;
        }
        Debug.LogError(otherPlayer.NickName + " left the room. Updating server with current player list.");

        // A player count of 1 posts an empty list in place of this client's own name.
        if(PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.PlayerCount == 1)
        {
            SendEmptyUserListToServer();

        }
        else
        {
            SendUserListToServer();

        }

        if (PhotonNetwork.IsMasterClient)
        {
            // Only the master client sends this RPC, and it is addressed to the player who left
            // rather than to the room.
            photonView.RPC("RPC_SendUserListToServer", otherPlayer);
        }
    }

    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (PhotonNetwork.IsMasterClient)
        {
            // The master is the requester here, so the reply comes back to the master. The master
            // then acts on it only if the nickname matches its own.
            UserAcceptedStateManager.instance.RequestIsUserAccepted(newPlayer.NickName, SceneManager.GetActiveScene().buildIndex);
        }
    }



    void OnApplicationQuit()
    {
        if(GlobalVariables.instance != null)
        {
            if (GlobalVariables.instance.isServerless) return;

        }
        Debug.Log("App Quit");

        if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.PlayerCount == 1)
        {
            SendEmptyUserListToServer();
        }
        else
        {
            SendUserListToServer();
        }

        // StartCoroutine runs the coroutine up to its first yield at once, so the request is
        // already sent before this two-second block of the main thread. The coroutine's error
        // check cannot run while the thread sleeps.
        Thread.Sleep(2000);
    }
}
