using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Shows the Photon nickname over this object and offers the scene-switch actions. Some of them let
/// only the master client (teacher) switch while in a room.
/// </summary>
public class DisplayName : MonoBehaviour
{
    public TextMeshPro playerNameText;
    private string currentName;
    private float timeSinceLastCheck;
    private float checkInterval = 5.0f;
    public bool isDontDestroyOnLoad;
    public PhotonView photonView;
    // Start is called before the first frame update

    void Start()
    {
        if (isDontDestroyOnLoad)
        {
            DontDestroyOnLoad(gameObject);
        }
        UpdatePlayerName();
        timeSinceLastCheck = 0f;
    }

    // Update is called once per frame
    void Update()
    {
        // Checks the nickname every checkInterval seconds (5 by default) rather than every frame.
        timeSinceLastCheck += Time.deltaTime;

        if (timeSinceLastCheck >= checkInterval)
        {
            UpdatePlayerName();
            timeSinceLastCheck = 0f;
        }
    }

    /// <summary>
    /// Creates a text child at this object's origin if none is assigned. The text becomes "Guest"
    /// or "User : name" and is written only when it changes.
    /// </summary>
    private void UpdatePlayerName()
    {
        // Assign playerNameText if not assigned via the Inspector
        if (playerNameText == null)
        {
            Debug.LogWarning("DisplayName: playerNameText is not assigned. Please assign a TextMeshPro object in the Inspector.");
            playerNameText = new GameObject("PlayerNameText").AddComponent<TextMeshPro>();
            playerNameText.transform.SetParent(transform);
            playerNameText.transform.localPosition = Vector3.zero;
            playerNameText.fontSize = 1;
        }

        // Update text only if the name has changed
        string newName = string.IsNullOrEmpty(PhotonNetwork.NickName) ? "Guest" : "User : " + PhotonNetwork.NickName;
        if (newName != currentName)
        {
            playerNameText.text = newName;
            currentName = newName;
        }
    }

    public void ChangeMRScene()
    {
        if (PhotonNetwork.IsConnected)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                // Inside this branch the argument always evaluates to false, because the caller is
                // the master client.
                PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient); // Destroys all objects for every one in the same room.
            }
            // Non-master clients in a room stop here with a notice. The master has already cleared
            // the room's networked objects above.
            if (!PhotonNetwork.IsMasterClient && PhotonNetwork.InRoom)
            {
                UserNotification.instance.ShowMessage("Only teacher can change scenes");
                return;
            }
            PhotonNetwork.LoadLevel("MrTestScene");
            // Records "MrTestScene" as the current scene on every client's PhotonRejoinManager.
            photonView.RPC("RPC_ChangeCurrentSceneNameRejoinManager", RpcTarget.All, "MrTestScene");
        }
        else
        {
            SceneManager.LoadScene("MrTestScene");
        }
        Debug.LogError("Changed Scene");
    }

    /// <summary>
    /// Acts only while connected. The master clears networked objects, then the client disconnects
    /// and loads the course selection scene.
    /// </summary>
    public void ChangeCourseSelectionScene()
    {
        if (PhotonNetwork.IsConnected)
        {
            if (PhotonNetwork.IsConnected)
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient); // Destroys all objects for every one in the same room.
                }
                PhotonNetwork.Disconnect();
                PhotonNetwork.LoadLevel("HandMenuLayoutExamples");
                
            }
            else
            {
                SceneManager.LoadScene("HandMenuLayoutExamples");
            }
            Debug.LogError("Changed Scene");
        }
    }

    [PunRPC]
    public void RPC_ChangeCurrentSceneNameToCourseSelection(string sceneName)
    {
        // Runs on the receiving client: it leaves Photon when in a room, then loads the named
        // scene.
        if (PhotonNetwork.InRoom)
        {
            PhotonNetwork.Disconnect();
        }
        SceneManager.LoadScene(sceneName);
    }

    public void ChangeToGameScene()
    {
        if (PhotonNetwork.IsConnected)
        {
            // LeaveRoom(true) marks the player inactive instead of removing them, which keeps a
            // rejoin possible.
            PhotonNetwork.LeaveRoom(true);
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient); // Destroys all objects for every one in the same room.
            }
            PhotonNetwork.LoadLevel("Showroom");
        }
        else
        {
            SceneManager.LoadScene("Showroom");
        }
        Debug.LogError("Changed Scene");
    }

    public void ChangeToPatienRoomScene()
    {
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.LeaveRoom(true);
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient); // Destroys all objects for every one in the same room.
            }
            PhotonNetwork.LoadLevel("PatientRoom");
        }
        else
        {
            SceneManager.LoadScene("PatientRoom");
        }
        Debug.LogError("Changed Scene");
    }

    public void ChangeToMinigameScene()
    {

        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.LeaveRoom(true);
            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient); // Destroys all objects for every one in the same room.
            }
            PhotonNetwork.LoadLevel("Minigame");
        }
        else
        {
            SceneManager.LoadScene("Minigame");
        }
        Debug.LogError("Changed Scene");
    }

    /// <summary>
    /// Restricted to the master while in a room. The master loads Quiz and broadcasts the name so
    /// every client's rejoin manager records it.
    /// </summary>
    public void ChangeToQuizScene()
    {
        if (PhotonNetwork.IsConnected)
        {
            if (!PhotonNetwork.IsMasterClient && PhotonNetwork.InRoom)
            {
                UserNotification.instance.ShowMessage("Only teacher can change scenes");
                return;
            }

            if (PhotonNetwork.IsMasterClient)
            {
                PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient); // Destroys all objects for every one in the same room.
            }
            PhotonNetwork.LoadLevel("Quiz");
            photonView.RPC("RPC_ChangeCurrentSceneNameRejoinManager", RpcTarget.All, "Quiz");
        }
        else
        {
            SceneManager.LoadScene("Quiz");
        }
        Debug.LogError("Changed Scene");
    }

    public void ChangeToLoginScene()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient); // Destroys all objects for every one in the same room.
        }
        LoadLoginSceneManager.instance.DisconnectAndLoadScene(false);

        Debug.LogError("Changed Scene");
    }


    public void ChangeToDesignerScene()
    {
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.Disconnect();
            PhotonNetwork.LoadLevel("CustomSceneDesigner");
        }
        else
        {
            SceneManager.LoadScene("CustomSceneDesigner");
        }
        Debug.LogError("Changed Scene");
    }

    public void ChangeToGameManagerScene()
    {
        // preventLoad is set before disconnecting. Without a LoadLoginSceneManager, a plain load
        // of the menu scene is used instead.
        if (RoomSessionTracker.Instance != null)
        {
            RoomSessionTracker.Instance.preventLoad = true;
        }

        if (LoadLoginSceneManager.instance != null)
        {
            LoadLoginSceneManager.instance.DisconnectAndLoadScene(true, false);
        }
        else
        {
            SceneManager.LoadScene("HandMenuLayoutExamples");
        }
    }

    /// <summary>
    /// Invoked on all clients; stores the scene name a rejoining client should return to.
    /// </summary>
    [PunRPC]
    public void RPC_ChangeCurrentSceneNameRejoinManager(string sceneName)
    {
        PhotonRejoinManager.instance.currentScene = sceneName;
    }

    [PunRPC]
    private void LoadLoginSceneRPC()
    {
        LoadLoginSceneManager.instance.DisconnectAndLoadScene(false);
    }

    public void ChangeToNormalScene()
    {
        // This switch has no connection or master check for the load itself. Any caller loads
        // Class 1 through Photon and broadcasts the name.
        if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient); // Destroys all objects for every one in the same room.
        }
        PhotonNetwork.LoadLevel("Class 1");

        photonView.RPC("RPC_ChangeCurrentSceneNameRejoinManager", RpcTarget.All, "Class 1");
        Debug.LogError("Changed Scene");
    }

    public void ChangeToXrayScene()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            PhotonNetwork.DestroyAll(!PhotonNetwork.IsMasterClient); // Destroys all objects for every one in the same room.
        }
        PhotonNetwork.LoadLevel("Rontgen");
        Debug.LogError("Changed Scene");
    }
    public void ChangeScene(string sceneName)
    {
        SceneManager.LoadScene(sceneName);
    }
    public void Quit()
    {
        // The master sends every client back to login and clears the server's user list before
        // leaving. Other clients only leave. Application.Quit does nothing in the editor.
        if (PhotonNetwork.InRoom)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                photonView.RPC("LoadLoginSceneRPC", RpcTarget.All);
                UsersInRoomServerSync.instance.SendEmptyUserListToServer();
            }
            PhotonNetwork.LeaveRoom();
        }

        Application.Quit();
    }
}
