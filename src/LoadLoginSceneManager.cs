/*
 * A persistent singleton that leaves the Photon session and then switches scene.
 * DisconnectAndLoadScene starts a coroutine on GlobalVariables' object. The coroutine waits until
 * Photon reports the client disconnected, then hands off to LoadLoginScene, which picks the target
 * in order: course selection, GameManager, serverless login when that flag is set, otherwise
 * LoginScene. loadRoutine blocks overlapping requests until the coroutine reaches the scene load.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;

public class LoadLoginSceneManager : MonoBehaviour
{
    public static LoadLoginSceneManager instance;
    private Coroutine loadRoutine;

    private void Awake()
    {
        // A second copy, for example one from reloading the scene that holds it, destroys itself
        // so the first one stays.
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }

        DontDestroyOnLoad(gameObject);
        instance = this;
    }

    public void DisconnectAndLoadScene(bool isLoadGameManager = false, bool isLoadCourseSelection = false)
    {
        if (loadRoutine != null)
        {
            Debug.Log("Already loading login scene");
            return;
        }

        // Only the last player left in a room sends an empty user list to the server before
        // leaving.
        if (UsersInRoomServerSync.instance != null && PhotonNetwork.CurrentRoom != null && PhotonNetwork.CurrentRoom.PlayerCount == 1)
        {
            UsersInRoomServerSync.instance.SendEmptyUserListToServer();
        }

        // Runs on GlobalVariables' component rather than this one, so the coroutine lives only as
        // long as that object stays active.
        loadRoutine = GlobalVariables.instance.StartCoroutine(StartLoadLoginScene(isLoadGameManager, isLoadCourseSelection));
    }

    private IEnumerator StartLoadLoginScene(bool isLoadGameManager, bool isLoadCourseSelection = false)
    {
        PhotonNetwork.Disconnect();

        // Polls once per frame until the disconnect has completed.
        while (PhotonNetwork.IsConnected)
        {
            yield return null;
        }

        Debug.Log("User Disconnected Before Loading Scene");

        LoadLoginScene(isLoadGameManager, isLoadCourseSelection);
    }

    private void LoadLoginScene(bool isLoadGameManager, bool isLoadCourseSelection = false)
    {
        // Cleared before loading so that a later call can start a new load.
        loadRoutine = null;

        // Course selection wins if both flags are true; every branch except the serverless one
        // sets preventLoad first.
        if (isLoadCourseSelection)
        {
            if (RoomSessionTracker.Instance != null)
            {
                RoomSessionTracker.Instance.preventLoad = true;
            }

            SceneManager.LoadScene("HandMenuLayoutExamples");
        }
        else if (isLoadGameManager)
        {
            if (RoomSessionTracker.Instance != null)
            {
                RoomSessionTracker.Instance.preventLoad = true;
            }

            SceneManager.LoadScene("GameManager");
        }
        else if (GlobalVariables.instance != null && GlobalVariables.instance.isServerless)
        {
            SceneManager.LoadScene("ServerlessLoginScene");
        }
        else
        {
            if (RoomSessionTracker.Instance != null)
            {
                RoomSessionTracker.Instance.preventLoad = true;
            }

            SceneManager.LoadScene("LoginScene");
        }

        Debug.LogError("CHANGING SCENE TO LOGIN");
    }
}
