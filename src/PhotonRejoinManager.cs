/*
 * A persistent singleton that shows a rejoin panel and reconnects the client to its last Photon
 * room. Update reacts once to isJoinRoom being set and restarts WaitThenReconnect. That coroutine
 * shows the waiting view for 9.5 s, clears AvatarManager's spawn state, then swaps to the buttons.
 * OnRejoinButton runs JoinLastRoom, which connects, waits until connected, requests the lobby
 * until it is joined or the client disconnects, and then joins lastRoomName. lastRoomName is taken
 * from the current room at Start, or otherwise from PlayerPrefs. isRejoining is true while that
 * coroutine runs.
 */
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class PhotonRejoinManager : MonoBehaviourPunCallbacks
{
    public static PhotonRejoinManager instance;

    [HideInInspector] public string lastRoomName;
    [HideInInspector] public string currentScene;
    public GameObject rejoinGUIAndroid;

    public GameObject rejoinGUIAndroidButtons;
    public GameObject rejoinGUIAndroidWaiting;

    public bool isJoinRoom = false;

    private Coroutine waitRoutine = null;

    [HideInInspector] public bool isRejoining = false;


    private void Awake()
    {
        // A second instance, for example from reloading the scene that holds it, destroys itself
        // so the first one persists.
        if (instance != null)
        {
            Destroy(gameObject);
        }
        else
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            currentScene = "Class 1";
        }
    }

    private void Start()
    {
        // Keeps the connection alive for 60 s while the app is in the background.
        PhotonNetwork.KeepAliveInBackground = 60f;
        if (PhotonNetwork.IsConnectedAndReady)
        {
            lastRoomName = PhotonNetwork.CurrentRoom?.Name;
        }
        else
        {
            // PlayerPrefs.GetString returns an empty string when the key is absent, which sends
            // JoinLastRoom to its failure branch.
            lastRoomName = PlayerPrefs.GetString("LastRoomName");
        }
    }

    private void Update()
    {
        // The flag is consumed on the frame it is seen, so one request starts one GUI sequence.
        if (isJoinRoom == true)
        {
            Debug.LogError("[photon] waiting for reconnect");
            isJoinRoom = false;

            // stop any other wait so we don't double-show GUI
            if (waitRoutine != null)
            {
                StopCoroutine(waitRoutine);
                waitRoutine = null;
            }

            // Any earlier wait is stopped first, so the 9.5 s timer restarts from this request.
            waitRoutine = StartCoroutine(WaitThenReconnect());
        }

    }

    private IEnumerator WaitThenReconnect()
    {
        Debug.LogError("[Photon] Disconnected");
        SetGUIState(true);

        // Set initial state
        rejoinGUIAndroidWaiting.SetActive(true);
        rejoinGUIAndroidButtons.SetActive(false);

        // Wait for a few seconds
        yield return new WaitForSeconds(9.5f);

        // Avatar reset (if needed)
        if (AvatarManager.instance != null)
        {
            // Clears the avatar spawn state so an avatar can be spawned again after rejoining.
            AvatarManager.instance.isSpawned = false;
            AvatarManager.instance.playerInstance = null;
        }

        // Switch GUI after few seconds
        rejoinGUIAndroidWaiting.SetActive(false);
        rejoinGUIAndroidButtons.SetActive(true);

        waitRoutine = null;
    }

    private void SetGUIState(bool active)
    {
        rejoinGUIAndroid.SetActive(active);
    }

    public void OnRejoinButton()
    {
        Debug.LogError("[Photon] Reconnected to Master");

        // Reconnect and rejoin here
        StartCoroutine(JoinLastRoom());
    }

    private IEnumerator JoinLastRoom()
    {
        isRejoining = true;
        PhotonNetwork.ConnectUsingSettings(PhotonNetwork.PhotonServerSettings.AppSettings);
        Debug.LogError("[Photon] trying to reconnect to master server");

        // Polls once per frame until Photon reports a connection.
        while (!PhotonNetwork.IsConnected)
        {
            yield return null;
        }
        Debug.LogError("[Photon] connected to Photon");

        // JoinLobby is called on every frame the client is still on the Master Server, until the
        // lobby is joined or the client is disconnected.
        while (PhotonNetwork.NetworkClientState != ClientState.JoinedLobby)
        {
            if (PhotonNetwork.NetworkClientState == ClientState.Disconnected)
            {
                // Leaves the loop on disconnect, but the join attempt below still runs.
                break;
            }
            // Only call JoinLobby once, optionally after waiting a brief delay
            if (PhotonNetwork.NetworkClientState == ClientState.ConnectedToMasterServer)
            {
                PhotonNetwork.JoinLobby();
            }
            yield return null;
        }

        Debug.LogError("[Photon] connected to Lobby");

        if (!string.IsNullOrEmpty(lastRoomName))
        {
            Debug.Log("[Photon] Attempting to rejoin room: " + lastRoomName);
            // JoinRoom returns whether the request could be sent; the join result arrives later,
            // which is why InRoom is checked after the wait.
            bool isSuccess = PhotonNetwork.JoinRoom(lastRoomName);

            if (isSuccess == false)
            {
                Debug.Log("[Photon] Couldn't Join Last Room: " + lastRoomName);
                UserNotification.instance.ShowMessage("Couldn't join last joined room on server", false);
            }
            else
            {
                Debug.Log("[Photon] Joined Last Room: " + lastRoomName);
                yield return new WaitForSeconds(1.5f);
                // The panel stays visible if the client is still not in a room after 1.5 s.
                SetGUIState(!PhotonNetwork.InRoom);
            }

        }
        else
        {
            // Reloads the saved name only for the log; the room is not retried.
            lastRoomName = PlayerPrefs.GetString("LastRoomName");
            Debug.Log("[Photon] Failed to find room: " + lastRoomName);
            UserNotification.instance.ShowMessage("[Photon] Failed to find room", false);
        }

        // Cleared on every path, including the failure branches.
        isRejoining = false;
    }
}
