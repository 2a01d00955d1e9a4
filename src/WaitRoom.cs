/*
 * Runs the waiting room of a Photon room, where the master client reviews join requests from other
 * players before loading the class scene. A non-master client broadcasts a RequestJoin RPC when it
 * joins, and the master queues that nickname in joinedUsers. The queued names appear in a paged
 * request grid whose buttons call AdminAccept or AdminReject. Those methods send buffered RPCs
 * that each client checks against its own nickname. An accepted client adds itself to the master's
 * user list and rebroadcasts it through ResetList, so every client redraws the same list.
 * AdminGoClass loads the class scene only once no request is left pending.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using Photon.Realtime;
using TMPro;
using Unity.XR.CoreUtils;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class WaitRoom : MonoBehaviourPunCallbacks
{
    [Header("Grid Collection")]
    public GridObjectCollection requestGrid;
    public GridObjectCollection rejectGrid;

    [Header("Join Request")]
    public GameObject container;
    public GameObject joinRequestPrefab;

    [Header("Userlist")]
    public GameObject userListContainer;
    public GameObject userListPrefab;

    [Header("Rejectlist")]
    public GameObject rejectListContainer;
    public GameObject rejectListPrefab;

    public GameObject playerPrefab;


    // Support for android
    public GameObject waitingUI;
    public GameObject acceptedUI;
    public GameObject acceptList;
    public GameObject acceptedUIAndroid;
    public GameObject waitingUIAndroid;
    public GameObject startButtonAndroid;
    

    private String users;
    /// <summary>
    /// Nicknames of accepted members, starting with the master. ResetList and Accept replace it
    /// whole, so clients end up holding the list that the accepted client rebroadcasts.
    /// </summary>
    private List<string> userList = new List<string>();
    /// <summary>
    /// Only AdminReject adds to this list, and nothing removes from it, so the rejected panel keeps
    /// every nickname rejected in this session.
    /// </summary>
    private List<string> rejectList = new List<string>();
    public TMP_Text userListText;
    private String roomName;

    /// <summary>
    /// Pending join requests, filled only on the master by RequestJoin. AdminGoClass refuses to
    /// load the class while this list has any entry.
    /// </summary>
    public List<string> joinedUsers;

    /// <summary>
    /// Zero-based index of the request page shown. UpdateRequestUI clamps it, so removals never
    /// leave it past the last page.
    /// </summary>
    private int currentRequestPage = 0;
    private int requestItemPerPage = 4;


    private void Awake()
    {
    }

    // Start is called before the first frame update
    void Start()
    {
        // Panel visibility is chosen once here, from the master status at Start.
        MasterUserController();
    }

    public override void OnJoinedRoom()
    {
        base.OnJoinedRoom();

        // The master counts itself as the first accepted member, so the user list it later sends
        // in Accept already contains the admin.
        if (PhotonNetwork.IsMasterClient)
        {
            Debug.Log("Oda sahibi, diğer oyuncuları bekliyor.");
            //Admin joins the party
            userList.Add(PhotonNetwork.LocalPlayer.NickName);
            userListText.text = PhotonNetwork.LocalPlayer.NickName;
        }
        else
        {
            Debug.LogError("Requesting Join");
            // The RPC goes to every client, but RequestJoin returns early on all clients except
            // the master.
            GetComponent<PhotonView>().RPC("RequestJoin", RpcTarget.All, PhotonNetwork.LocalPlayer.NickName);
        }
        roomName = UsersInRoomServerSync.instance.courseID;

        // Both the master and joining clients report the room's users to the server after joining.
        UsersInRoomServerSync.instance.SendUserListToServer();
    }

    void MasterUserController()
    {
        if (!PhotonNetwork.IsMasterClient)
        {
            waitingUI.SetActive(true);
            acceptList.SetActive(false);           
        }
        else
        {
            waitingUI.SetActive(false);
            acceptedUI.SetActive(false);
            acceptedUIAndroid.SetActive(false);
            waitingUIAndroid.SetActive(false);
            acceptList.SetActive(true);
            startButtonAndroid.SetActive(true);
        }
    }

    public void AdminAccept(string nickname)
    {
        Debug.Log("accepted: " + nickname);
        // The list sent here does not yet contain the accepted nickname; the accepted client
        // appends itself in Accept. OthersBuffered also delivers the RPC to players who join
        // later, and each of them compares the nickname with its own.
        gameObject.GetComponent<PhotonView>().RPC("Accept", RpcTarget.OthersBuffered, PhotonNetwork.LocalPlayer, nickname, userList.ToArray());
        StartCoroutine(InvokeUpdateCollection());

        // Removing the entry before redrawing keeps the paging clamp in UpdateRequestUI working on
        // the new count.
        joinedUsers.Remove(nickname);
        UpdateRequestUI();


        // Records the acceptance so that the later StartClass RPC from this player can be checked
        // against it.
        UserAcceptedStateManager.instance.AddUser(nickname);
    }

    public void AdminReject(string nickname)
    {
        Debug.Log("rejected: " + nickname);
        rejectList.Add(nickname);
        createRejectedList();
        gameObject.GetComponent<PhotonView>().RPC("Reject", RpcTarget.OthersBuffered, PhotonNetwork.LocalPlayer, nickname);
        StartCoroutine(InvokeUpdateCollection());

        joinedUsers.Remove(nickname);
        UpdateRequestUI();
    }

    public void AdminKick(string nick)
    {
        // Only the client whose nickname matches nick leaves the room; the Kick RPC ignores it
        // unless the master sent it.
        gameObject.GetComponent<PhotonView>().RPC("Kick", RpcTarget.OthersBuffered, PhotonNetwork.LocalPlayer, nick);

        userList.Remove(nick);

        // Reset rooms user list
        gameObject.GetComponent<PhotonView>().RPC("ResetList", RpcTarget.AllBuffered, PhotonNetwork.LocalPlayer, userList.ToArray());
        StartCoroutine(InvokeUpdateCollection());


        joinedUsers.Remove(nick);
        UpdateRequestUI();
    }

    public void AdminStartClass()
    {
    }

    public void AdminGoClass(int adminLevel)
    {
        // Loading is blocked while any request awaits a decision, and the admin gets a message
        // instead.
        if(joinedUsers.Count > 0)
        {
            UserNotification.instance.ShowMessage("There are users waiting for approval or denial", false, false);
            return;
        }

       

        if (PhotonNetwork.IsMasterClient)
        {
            // Inside this branch IsMasterClient is true, so the argument passed here is always
            // false.
            PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient);
        }

        PhotonNetwork.LoadLevel(ClassNameToLoad());
        Debug.LogError("Changed Scene");
    }
    // This methods determiens which scene to load according to the Module Manager value.
    string ClassNameToLoad()
    {
        if (ModuleManager.instance.type == "meeting")
        {
            return "Meeting";
        }
        else if (ModuleManager.instance.type == "conference")
        {
            return "Lansman";
        }

        return "Class 1";
    }
    /// <summary>
    /// Destroys and recreates one entry per rejected name, so the panel always matches rejectList
    /// in order. The grid is re-laid out after each added child.
    /// </summary>
    private void createRejectedList()
    {
        Debug.Log(userList);
        foreach (Transform child in rejectListContainer.transform)
        {
            Destroy(child.gameObject);
        }
        for (int i = 0; i < rejectList.Count; i++)
        {
            var username = rejectList[i];
            //setting up the prefab
            GameObject generatedUser = Instantiate(rejectListPrefab, rejectListContainer.transform);
            GridObjectCollection rejectListGrid = rejectListContainer.GetComponent<GridObjectCollection>();
            rejectListGrid.UpdateCollection();


            generatedUser.transform.Find("UserName").GetComponent<TMP_Text>().text = username;

        }
    }
    
    [PunRPC]
    public void RequestJoin(string nickname)
    {
        Debug.LogError(nickname + " odanýza katýlmak istiyor.");
        if (PhotonNetwork.IsMasterClient == false)
            return;

        // The Contains check keeps a nickname that asks twice from getting two request rows.
        if(!joinedUsers.Contains(nickname))
        {
            joinedUsers.Add(nickname);
            UpdateRequestUI();
        }
    }

    /// <summary>
    /// Rebuilds only the visible page of requests. With 5 pending and 4 per page, the last page is
    /// (5-1)/4 = 1, so page 1 shows index 4 only. If the count drops to 4 while page 1 is shown,
    /// the clamp gives (4-1)/4 = 0 and the first page is drawn.
    /// </summary>
    private void UpdateRequestUI()
    {
        // Clear the container first
        foreach (Transform child in container.transform)
        {
            Destroy(child.gameObject);
        }

        // With no requests, the container stays empty and currentRequestPage keeps its value.
        if (joinedUsers.Count == 0)
            return;

        currentRequestPage = Mathf.Min(currentRequestPage, (joinedUsers.Count - 1) / requestItemPerPage);
        int start_index = currentRequestPage * requestItemPerPage;
        int end_index = Mathf.Min(start_index + requestItemPerPage, joinedUsers.Count);

        Debug.LogError(start_index);

        for (int i = start_index; i < end_index; i++)
        {
            Debug.LogError(i);
            Debug.LogError(joinedUsers.Count);
            // username is declared inside the loop, so each button lambda captures its own
            // nickname rather than the last one.
            var username = joinedUsers[i];

            GameObject uiObject = Instantiate(joinRequestPrefab, container.transform);
            uiObject.transform.Find("VisitorName").GetComponent<TMP_Text>().text = username;

            Transform acceptButton = uiObject.transform.Find("Accept");
            // Listeners are attached to both the PressableButtonHoloLens2 and the Interactable
            // component of the same button.
            acceptButton.GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener(() => AdminAccept(username));
            acceptButton.GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener(() => Destroy(uiObject));
            acceptButton.GetComponent<Interactable>().OnClick.AddListener(() => AdminAccept(username));
            acceptButton.GetComponent<Interactable>().OnClick.AddListener(() => Destroy(uiObject));

            Transform rejectButton = uiObject.transform.Find("Reject");
            rejectButton.GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener(() => AdminReject(username));
            rejectButton.GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener(() => Destroy(uiObject));
            rejectButton.GetComponent<Interactable>().OnClick.AddListener(() => AdminReject(username));
            rejectButton.GetComponent<Interactable>().OnClick.AddListener(() => Destroy(uiObject));
        }

        StartCoroutine(UpdateRequestGrid());
    }

    /// <summary>
    /// The grid is laid out twice. Unity's Destroy only takes effect at the end of the frame, so
    /// the first pass still counts the old children and the pass after the short wait sees the
    /// final set.
    /// </summary>
    private IEnumerator UpdateRequestGrid()
    {
        requestGrid.UpdateCollection();
        yield return new WaitForSeconds(.01f);
        requestGrid.UpdateCollection();
    }

    public void NextPage()
    {
        // Advances only if the next page would hold at least one item. With 8 requests on page 1,
        // 2*4 = 8 is not below 8, so the page stays.
        if ((currentRequestPage + 1) * requestItemPerPage < joinedUsers.Count)
        {
            currentRequestPage++;
            UpdateRequestUI();
        }
    }

    public void PreviousPage()
    {
        if (currentRequestPage > 0)
        {
            currentRequestPage--;
            UpdateRequestUI();
        }
    }

    private IEnumerator InvokeUpdateCollection()
    {
        // The 0.2 s delay lets the destroyed and new rows settle before the request container's
        // grid is laid out again.
        yield return new WaitForSeconds(0.2f);
        GridObjectCollection requestContainerGrid = container.GetComponent<GridObjectCollection>();
        requestContainerGrid.UpdateCollection();
    }

    [PunRPC]
    void Accept(Player player, string nickname, string[] _userList)
    {
        Debug.Log("Accept Control");
        // Every other client receives this RPC, but only the client whose nickname was accepted
        // acts on it.
        if (PhotonNetwork.LocalPlayer.NickName == nickname)
        {
            Debug.Log("Accepted");
            waitingUI.SetActive(false);
            acceptedUI.SetActive(true);
            acceptedUIAndroid.SetActive(GlobalVariables.instance.isAndroid);
            userList = new List<string>(_userList);
            userList.Add(nickname);
            // The accepted client becomes the sender of the merged list, so all others, buffered
            // for later joiners, rebuild their user list UI from it.
            gameObject.GetComponent<PhotonView>().RPC("ResetList", RpcTarget.OthersBuffered, PhotonNetwork.LocalPlayer, userList.ToArray());

            // Register as joined and then start.
            gameObject.GetComponent<PhotonView>().RPC("StartClass", RpcTarget.OthersBuffered, PhotonNetwork.LocalPlayer, SceneManager.GetActiveScene().buildIndex);

            // Dispatch of incoming Photon messages is paused while the user list is sent to the
            // server, then resumed.
            PhotonNetwork.IsMessageQueueRunning = false;
            UsersInRoomServerSync.instance.SendUserListToServer();
            PhotonNetwork.IsMessageQueueRunning = true;

            LateJoiningManager.instance.isLateJoiner = true;
            StartCoroutine(LateJoinerCooldown());
        }
    }


    /// <summary>
    /// Clears the late-joiner flag after 300 / 5 = 60 waits of 5 seconds, about five minutes after
    /// acceptance.
    /// </summary>
    public IEnumerator LateJoinerCooldown()
    {
        int duration = 300; // 5 * 60
        int interval = 5; // 5 seconds

        int loopCount = duration / interval;

        for (int i = 0; i < loopCount; i++)
        {
            yield return new WaitForSeconds(interval);
        }

        LateJoiningManager.instance.isLateJoiner = false;
    }


    [PunRPC]
    void Reject(Player player, string nickname, PhotonMessageInfo info)
    {

        Debug.Log("Accept Control");
        // Acts only when the master sent the RPC and the nickname is this client's. It clears the
        // late-joiner flag before leaving the room and loading the GameManager scene.
        if (info.Sender.IsMasterClient && PhotonNetwork.LocalPlayer.NickName == nickname)
        {
            LateJoiningManager.instance.isLateJoiner = false;
            Debug.Log("Rejected");
            PhotonNetwork.LeaveRoom(true);
            SceneManager.LoadScene("GameManager");
            UserNotification.instance.ShowMessage("You have been rejected by the teacher", false, false);
        }
    }

    /// <summary>
    /// Replaces the local user list with the received array and redraws one row per user. The label
    /// is capitalised with FirstToUpper, but the Kick listener receives the unchanged nickname.
    /// </summary>
    [PunRPC]
    void ResetList(Player player,string[] _userList)
    {
        foreach (Transform child in userListContainer.transform)
        {
            Destroy(child.gameObject);
        }

        userList = new List<string>(_userList);
        Debug.Log(userList);
        foreach ( var user in userList)
        {
            Debug.Log(user);
            // Setting up the prefab
            GameObject generatedUser = Instantiate(userListPrefab, userListContainer.transform);

            generatedUser.transform.Find("Kick").GetComponent<PressableButtonHoloLens2>().ButtonPressed.AddListener(() => AdminKick(user));

            generatedUser.transform.Find("UserName").GetComponent<TextMeshPro>().text = user.FirstToUpper();

        }
        GridObjectCollection userListGrid = userListContainer.GetComponent<GridObjectCollection>();
        userListGrid.UpdateCollection();

    }


    [PunRPC]
    void Kick(Player player, string nick, PhotonMessageInfo info)
    {
        // Only a kick sent by the master and naming this client takes effect. The client then
        // leaves the room and loads build index 3 while the message queue is paused.
        if (info.Sender.IsMasterClient && PhotonNetwork.LocalPlayer.NickName == nick)
        {
            PhotonNetwork.LeaveRoom(true);
            PhotonNetwork.IsMessageQueueRunning = false; // If we don't do this, the error comes.
            PhotonNetwork.LoadLevel(3);
            PhotonNetwork.IsMessageQueueRunning = true;
        }
    }


    [PunRPC]
    void StartClass(Player player, int adminLevel)
    {
        // player is the sender of the RPC, the accepted client, and adminLevel is the build index
        // of that client's scene.
        UserAcceptedStateManager.instance.RequestIsUserAccepted(player.NickName, adminLevel);
    }


    public void LeaveRoom()
    {
        if (PhotonNetwork.LocalPlayer == null)
        {
            return;
        }

        // The server's user list is emptied only when this client is the last one in the room.
        if (PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.PlayerCount <= 1)
        {
            // If the user is the last person in the room, it clears the userlist to avoid unwanted unique ids.
            UsersInRoomServerSync.instance.SendEmptyUserListToServer();
        }

        PhotonNetwork.LeaveRoom(true);

        // Load this level asynchronously in coroutine. Also this level could not load without leaving the room.
        StartCoroutine(LevelLoadWait());
    }

    //Load GameManager after leave event called
    IEnumerator LevelLoadWait()
    {
        Debug.LogError("Waiting");
        yield return new WaitForSeconds(1.0f);
        Debug.LogError("GameManager Loaded");
        PhotonNetwork.LoadLevel(1);
    }

    public override void OnPlayerLeftRoom(Player otherPlayer) //Method called when someone leave same room with us
    {
        // The GameManager scene, build index 1, is loaded only when the player reported as leaving
        // is the local one.
        if (otherPlayer == PhotonNetwork.LocalPlayer)
        {
            Debug.LogError("Local player left the room.");
            PhotonNetwork.LoadLevel(1);
        }
    }

    IEnumerator DeactivateRoomOnServer()
    {
        string url = GlobalVariables.serverURL + "deactivate-room";


        // The course ID is appended directly after "deactivate-room" with no separator. The result
        // is only logged: the error text on failure, or "Sent".
        using (UnityWebRequest www = UnityWebRequest.Get(url + UsersInRoomServerSync.instance.courseID))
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
