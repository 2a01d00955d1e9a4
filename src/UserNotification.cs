/*
 * Shows status messages on one of two UIs and handles the payment and logout buttons that can
 * appear with them. ShowMessage uses a Canvas panel on Android, or on WebGL while the login scene
 * is active, and the XR panel otherwise. The payment handler disconnects from Photon and loads the
 * upgrade scene. The logout handler, only on the login scene, posts a logged-out state for the
 * entered username and then flags the login manager to retry. The object persists across scene
 * loads.
 */
using Microsoft.MixedReality.Toolkit.Utilities;
using Photon.Pun;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class UserNotification : MonoBehaviour
{
    public static UserNotification instance;

    // XR UI Elements
    public GameObject infoPanel;
    public TMP_InputField username;
    public TextMeshPro infoText;
    [Space]
    public GameObject paymentButton;
    public GameObject logoutButton;
    public GridObjectCollection buttonCollection;

    // Canvas UI Elements
    [Header("Canvas UI")]
    public GameObject infoPanelCanvas;
    public TextMeshProUGUI infoTextCanvas;
    public GameObject paymentButtonCanvas;
    public GameObject logoutButtonCanvas;

    private void Start()
    {
        // instance is assigned in Start, not Awake, so it is unset until this object's first
        // frame, and each new copy overwrites it.
        instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Show message on the appropriate UI (Canvas or XR)
    public void ShowMessage(string info, bool isShowPaymentButton = false, bool isShowLogoutButton = false)
    {
        // Check if we are on Android or WebGL
        if (GlobalVariables.instance.isAndroid ||
            GlobalVariables.instance.isWebGL && SceneManager.GetActiveScene().name == "LoginScene")
        {
            // Use Canvas UI
            paymentButtonCanvas.SetActive(isShowPaymentButton);
            // && binds tighter than ||, so Android always uses the Canvas, while WebGL uses it
            // only in the scene named LoginScene. WebGL in any other scene uses the XR UI.
            logoutButtonCanvas.SetActive(isShowLogoutButton);
            infoTextCanvas.text = info;
            infoPanelCanvas.SetActive(true);
        }
        else
        {
            // Use XR UI
            paymentButton.SetActive(isShowPaymentButton);
            logoutButton.SetActive(isShowLogoutButton);
            // The grid is re-laid out after the buttons' active states change.
            buttonCollection.UpdateCollection();
            infoText.text = info;
            infoPanel.SetActive(true);
        }
    }

    // Load the payment scene when the payment button is pressed
    public void OnLoadPlanUpgradeScene()
    {
        PhotonNetwork.Disconnect();
        // The scene is loaded with SceneManager rather than through Photon's level loading, right
        // after the disconnect call.
        SceneManager.LoadScene("Plan Upgrade");
        Debug.LogError("Changed Scene");
    }

    // Handle logout or room exit
    public void OnLoggedOut()
    {
        Debug.LogError("Logged out or left room: " + username.text);

        // On LoginScene, send logout request, then retry the login
        if (SceneManager.GetActiveScene().name == "LoginScene")
        {
            // Outside the login scene, this handler only logs.
            StartCoroutine(SendStateChangeRequestCoroutine(username.text, false));
        }
    }

    // Coroutine to send logout state to the web service
    IEnumerator SendStateChangeRequestCoroutine(string username, bool isLoggedIn)
    {
        Debug.LogError("logout triggered");

        WWWForm form = new WWWForm();
        form.AddField("username", username);
        // The flag is sent as the lowercase text true or false in a form field.
        form.AddField("isLoggedIn", isLoggedIn ? "true" : "false");


        Debug.LogError("Logging out");

        // The endpoint path is appended to the shared server base URL.
        string url = GlobalVariables.serverURL + "user/userlogout";

        using (UnityWebRequest request = UnityWebRequest.Post(url, form))
        {
            yield return request.SendWebRequest();
            // The one-second wait and the retry flag follow the request whatever its outcome, so a
            // failed request still sets isRetryLogin.
            yield return new WaitForSeconds(1f);
            Debug.LogError("Retrying Login");
            LoginRegisterNormalManager.instance.isRetryLogin = true;

            if (request.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"State change logged successfully for: {username}, isLoggedIn: {isLoggedIn}");
            }
            else
            {
                Debug.LogError($"Failed to log state change for: {username}, isLoggedIn: {isLoggedIn}\n{request.result}");
            }
        }
    }
}
