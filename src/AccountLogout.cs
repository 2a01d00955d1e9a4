using System.Collections;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Handles user logout and exit functionality, notifying the server and ensuring graceful disconnect.
/// </summary>
public class AccountLogout : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Called when the account is logged out. Disconnects and notifies the server.
    /// </summary>
    public void OnLoggedOut()
    {
        Debug.LogError("Logged out Called: " + PhotonNetwork.NickName);
        // The scene switch starts first, and the coroutine below waits for LoginScene to be active
        // before it posts.
        ChangeToLoginScene();
        StartCoroutine(SendStateChangeRequestCoroutine(PhotonNetwork.NickName, false));
    }

    private bool waitingForMasterReconnect = false;
    private bool pendingSceneLoad = false;

    /// <summary>
    /// Sends a state change request to the server.
    /// </summary>
    private IEnumerator SendStateChangeRequestCoroutine(string username, bool isLoggedIn)
    {
        Debug.LogError("Waiting to Load Login Scene");
        // Checks once per frame, so if LoginScene never becomes active the request is never sent.
        while (SceneManager.GetActiveScene().name != "LoginScene")
            yield return null;
        Debug.LogError("Login Scene Loaded");

        // Create form for FormData
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("isLoggedIn", isLoggedIn ? "true" : "false");

        string url = GlobalVariables.serverURL + "user/userlogout";

        // Create a UnityWebRequest for multipart form data
        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            // Send the request
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"State change logged successfully for: {username}, isLoggedIn: {isLoggedIn}");
            }
            else
            {
                Debug.LogError($"Failed to log state change for: {username}, isLoggedIn: {isLoggedIn}\n{request.error}");
            }
        }
    }

    /// <summary>
    /// Loads the login scene using the LoadLoginSceneManager.
    /// </summary>
    public void ChangeToLoginScene(bool isLoadCourseSelection = false)
    {
        // Without a LoadLoginSceneManager it falls back to a local disconnect and load, and
        // isLoadCourseSelection is then unused.
        if (LoadLoginSceneManager.instance != null)
            LoadLoginSceneManager.instance.DisconnectAndLoadScene(false, isLoadCourseSelection);
        else
            DisconnectFromRoom("LoginScene");
    }

    /// <summary>
    /// Leaves the current Photon room.
    /// </summary>
    public void LeaveRoom()
    {
        PhotonNetwork.Disconnect();
    }

    /// <summary>
    /// Quits the application and disconnects from Photon.
    /// </summary>
    public void Quit()
    {
        if (PhotonNetwork.InRoom)
        {
            if (PhotonNetwork.IsMasterClient)
            {
                // Only the master client clears the server's user list, and it does so before
                // leaving the room.
                UsersInRoomServerSync.instance.SendEmptyUserListToServer();
            }
            PhotonNetwork.LeaveRoom(true);
        }

        Application.Quit();
    }
    /// <summary>
    /// Runs on every client that receives the RPC, without the fallback that ChangeToLoginScene
    /// uses.
    /// </summary>
    [PunRPC]
    private void LoadLoginSceneRPC()
    {
        LoadLoginSceneManager.instance.DisconnectAndLoadScene(false, false);
    }

    private string _sceneToLoad;

    public void DisconnectFromRoom(string sceneToLoad)
    {
        if (PhotonNetwork.InRoom)
        {
            // Stored for OnDisconnected, which loads this scene again once the disconnect
            // completes.
            _sceneToLoad = sceneToLoad;
            PhotonNetwork.Disconnect();
        }
        else
        {
            if (RoomSessionTracker.Instance != null && RoomSessionTracker.Instance != null)
                RoomSessionTracker.Instance.preventLoad = true;
        }
        SceneManager.LoadScene(sceneToLoad);
    }

    public override void OnDisconnected(DisconnectCause cause)
    {
        // If no scene was stored, a disconnect always returns to LoginScene.
        if (!string.IsNullOrEmpty(_sceneToLoad))
            SceneManager.LoadScene(_sceneToLoad);
        else
            SceneManager.LoadScene("LoginScene");
    }
}
