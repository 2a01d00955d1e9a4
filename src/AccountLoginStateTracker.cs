using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

/// <summary>
/// Lives across scene loads as a single instance and reports login state to the server when the
/// game moves between GameManager and LoginScene.
/// </summary>
public class AccountLoginStateTracker : MonoBehaviourPunCallbacks
{
    public static AccountLoginStateTracker instance;

    /// <summary>
    /// Stays empty until the first sceneLoaded callback, and SendStateChangeRequestCoroutine sends
    /// nothing while it is empty.
    /// </summary>
    private string previousScene = ""; // Track the scene before the current one
    private Coroutine quitRoutine;

    [HideInInspector]
    public bool hasLoggedIn;

    [Header("Force Logout")]
    public string logoutAccountName;

    private void Awake()
    {
        // Ensure singleton instance
        if (instance != null && instance != this)
        {
            // A second copy destroys itself and returns before subscribing, so each scene load is
            // handled once.
            Destroy(gameObject);
            return;
        }

        instance = this;
        DontDestroyOnLoad(gameObject);

        // Listen for application quit and scene loading
        Application.quitting += OnApplicationQuit;
        SceneManager.sceneLoaded += OnSceneLoaded;
    }


    private void Start()
    {

    }

    private void OnDestroy()
    {
        // Unsubscribe from the quitting event to avoid memory leaks
        Application.quitting -= OnApplicationQuit;
        // Unsubscribe from the sceneLoaded event
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    private void OnApplicationQuit()
    {
    }

    /// <summary>
    /// The first load only records the scene name because previousScene is still empty, and
    /// reloading the same scene sends nothing.
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Track scene changes and notify server only for allowed transitions
        if (!string.IsNullOrEmpty(previousScene) && previousScene != scene.name)
        {
            // Transition from LoginScene to GameManager
            if (scene.name == "GameManager")
            {
                Debug.Log($"Scene loaded: {scene.name} from {previousScene}, sending login state true.");
                // The report uses PhotonNetwork.NickName as it stands when the scene finishes
                // loading.
                StartCoroutine(SendStateChangeRequestCoroutine(PhotonNetwork.NickName, true));
                hasLoggedIn = true; // Mark as logged in
            }
            // Transition from GameManager to LoginScene
            else if (scene.name == "LoginScene")
            {
                Debug.Log($"Scene loaded: {scene.name} from {previousScene}, sending login state false.");
                StartCoroutine(SendStateChangeRequestCoroutine(PhotonNetwork.NickName, false));
                hasLoggedIn = false; // Reset login state
            }
        }

        // Update the previous scene to the current one
        previousScene = scene.name;
    }

    public void OnLoggedOut()
    {
        Debug.LogError("Logged out or left room: " + PhotonNetwork.NickName);
        StartCoroutine(SendStateChangeRequestCoroutine(PhotonNetwork.NickName, false));
        hasLoggedIn = false; // Reset login state
    }

    /// <summary>
    /// Sends a state change request to the server.
    /// </summary>
    [ContextMenu("ForceLogout")]
    public void ForceLogout()
    {
        Debug.LogError("Logged out or left room: " + logoutAccountName);
        StartCoroutine(SendStateChangeRequestCoroutine(logoutAccountName, false));
    }
    /// <summary>
    /// Sends a state change request to the server.
    /// </summary>
    private IEnumerator SendStateChangeRequestCoroutine(string username, bool isLoggedIn)
    {
        // A request made before any scene load has been recorded is dropped, including one from
        // ForceLogout.
        if (string.IsNullOrEmpty(previousScene)) yield break;

        Debug.LogError("logout triggered");

        // Create form for FormData
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("isLoggedIn", isLoggedIn ? "true" : "false");

        // Login and logout share this endpoint, and the isLoggedIn field tells them apart.
        string url = GlobalVariables.serverURL + "user/userlogout";

        // Create a UnityWebRequest for multipart form data
        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            // Send the request
            yield return request.SendWebRequest();

            // A failure is only logged, and the caller has already changed hasLoggedIn, which is
            // not rolled back.
            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"State change logged successfully for: {username}, isLoggedIn: {isLoggedIn}");
            }
            else
            {
                Debug.LogError($"Failed to log state change for: {username}, isLoggedIn: {isLoggedIn} ** {request.error} ** {request.error}");
            }
        }
    }

}
