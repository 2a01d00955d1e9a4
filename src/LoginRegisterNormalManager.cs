/*
 * Drives login and registration against a server for two back ends, chosen by a toggle that shows
 * either the Mongo panel or the SQLite panel. Each public entry point copies text from its input
 * fields into the public string fields and starts a coroutine. That coroutine checks the strings
 * locally, posts them as a form to GlobalVariables.serverURL plus an endpoint name, and parses the
 * JSON reply into ResponseData. On success it writes user data to PlayerPrefs: a Mongo login then
 * hands the user to several singletons, while the other three paths load a scene themselves. Other
 * code in the assembly can set isRetryLogin to make Update run Login again on the next frame.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

public class LoginRegisterNormalManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start rather than Awake, so it stays null until this component's Start has run.
    /// </summary>
    public static LoginRegisterNormalManager instance;

    public Text errorText;
    /// <summary>
    /// Filled from the input fields by the entry points just before their coroutine starts; the
    /// coroutines and checks read these fields, not the inputs.
    /// </summary>
    public string username, password, usernameRegister, emailRegister, passwordRegister, confirmPasswordRegister, avatarRegister;

    /// <summary>
    /// Exactly one of these two panels is active after each ChangeDatabase call.
    /// </summary>
    public GameObject Mongo;
    public GameObject SQLite;
    public Toggle dbToggle;

    public TMP_InputField usernameInput;
    public TMP_InputField usernameInputAndroid;
    public TMP_InputField passwordInput;
    public TMP_InputField passwordInputAndroid;

    public TMP_InputField usernameRegisterInput;
    public TMP_InputField passwordRegisterInput;
    public TMP_InputField emailRegisterInput;
    public TMP_InputField repasswordRegisterInput;
    public TMP_InputField avatarRegisterInput;

    public TMP_InputField usernameInputSQ;
    public TMP_InputField passwordInputSQ;

    public TMP_InputField usernameRegisterInputSQ;
    public TMP_InputField passwordRegisterInputSQ;

    public CompanyGet Company;

    /// <summary>
    /// Polled in Update; when true, Login runs once and the flag is cleared in the same frame.
    /// </summary>
    internal bool isRetryLogin = false;
    /// <summary>
    /// Toggle on shows the Mongo panel and hides SQLite, toggle off does the reverse; Start turns
    /// the toggle on.
    /// </summary>
    public void ChangeDatabase()
    {
        if(dbToggle.isOn == false)
        {
            Mongo.SetActive(false);
            SQLite.SetActive(true);
        }
        else
        {
            Mongo.SetActive(true);
            SQLite.SetActive(false);
        }
    }
    void Start()
    {
        dbToggle.isOn = true;
        instance = this;
    }

    void Update()
    {
        // Login only starts a coroutine, so the flag is already false again before any request
        // finishes.
        if(isRetryLogin == true)
        {
            Login();
            isRetryLogin = false;
        }
    }

    /// <summary>
    /// Reads credentials from the Android fields when GlobalVariables.instance reports Android or
    /// WebGL; a missing GlobalVariables.instance falls back to the standard fields.
    /// </summary>
    public void Login()
    {
        if (GlobalVariables.instance != null && (GlobalVariables.instance.isAndroid || GlobalVariables.instance.isWebGL == true))
        {
            username = usernameInputAndroid.text;
            password = passwordInputAndroid.text;
        }
        else
        {
            username = usernameInput.text;
            password = passwordInput.text;
        }
        Debug.Log("Login islemi basltiliyor.");
        StartCoroutine(LoginPost());
    }
    /// <summary>
    /// The typed name is stored in PlayerPrefs under "name" before validation or the request runs.
    /// </summary>
    public void Register()
    {
        usernameRegister = usernameRegisterInput.text;
        passwordRegister = passwordRegisterInput.text;
        emailRegister = emailRegisterInput.text;
        confirmPasswordRegister = repasswordRegisterInput.text;
        avatarRegister = avatarRegisterInput.text;
        PlayerPrefs.SetString("name", usernameRegister);
        StartCoroutine(RegisterPost());
    }
    
    /// <summary>
    /// Uses the SQ input fields on every platform, unlike Login.
    /// </summary>
    public void LoginSQ()
    {
        username = usernameInputSQ.text;
        password = passwordInputSQ.text;
        StartCoroutine(LoginPostSQLite());
    }

    public void RegisterSQ()
    {
        usernameRegister = usernameRegisterInputSQ.text;
        passwordRegister = passwordRegisterInputSQ.text;
        PlayerPrefs.SetString("name", usernameRegister);
        StartCoroutine(RegisterPostSQLite());
    }


    /// <summary>
    /// A failed CheckLogin ends the coroutine before any request; CheckLogin has already shown the
    /// reason.
    /// </summary>
    IEnumerator LoginPost()
    {
        var form = new WWWForm();
        Debug.Log("Login Post!");
        bool isSuccess = CheckLogin(username, password);
        if (!isSuccess)
        {
            yield break;
        }
        Debug.Log("Check Succesful!");
        // The username text is sent as the "email" field, so this endpoint receives whatever was
        // typed into the username box.
        form.AddField("email", username);
        form.AddField("password", password);
        form.AddField("Content-Type", "text/csv");

        using (var www = UnityEngine.Networking.UnityWebRequest.Post(GlobalVariables.serverURL + "login", form))
        {
            yield return www.SendWebRequest();
            // Network or HTTP errors are only logged on this path; no notification is shown to the
            // user.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                yield break;
            }
            else
            {
                Debug.Log(www.downloadHandler.text);
                ResponseData response = JsonUtility.FromJson<ResponseData>(www.downloadHandler.text);
                if (response != null)
                {
                    Debug.LogError(response.message);

                    if (response.success)
                    {
                        // Profile values are cached in PlayerPrefs, and the Photon nickname is
                        // then read back from the "name" key that was just written.
                        PlayerPrefs.SetString("name", response.user.username);
                        PlayerPrefs.SetString("email", response.user.email);
                        PlayerPrefs.SetString("avatar", response.user.avatar);
                        PlayerPrefs.SetString("company", response.user.company);
                        PlayerPrefs.SetString("companyName", response.user.companyName);
                        PlayerPrefs.SetString("userid", response.user.userid);

                        Debug.LogError("Name:" + response.user.username);
                        Debug.LogError("PhotonNetwork.NickName : " + PlayerPrefs.GetString("name"));
                        Photon.Pun.PhotonNetwork.NickName = PlayerPrefs.GetString("name");


                        UserRoleManager.instance.SetRoles(response.user.roles);
                        UsersInRoomServerSync.instance.currentEmail = username;
                        UsersInRoomServerSync.instance.userID = response.user.userid;
                        // isPaid is true only when the server marks the user as paid and
                        // ModuleManager's isPreventLogin is false; for example, paid true with
                        // isPreventLogin true gives false.
                        UsersInRoomServerSync.instance.isPaid = (response.user.isPaid && !ModuleManager.instance.isPreventLogin);
                        Debug.LogError("Is Paid:" + (response.user.isPaid && !ModuleManager.instance.isPreventLogin).ToString());

                        Debug.Log("ACTIVE PACKAGE: " + response.user.hasActivePackage.ToString());
                        UserPackageInfo.Instance.SetActivePackageInfo(response.user.hasActivePackage);

                        // The class, MR, quiz and minigame module flags are reset to false on each
                        // successful login. Only the conference flag takes a value from the reply,
                        // copied from numberOfPeople.
                        ModuleManager.instance.isClassModuleActive = false;
                        ModuleManager.instance.isMrModuleActive = false;
                        ModuleManager.instance.isQuizModuleActive = false;
                        ModuleManager.instance.isMinigameModuleActive = false;
                        ModuleManager.instance.isConceferenceModuleActive = response.user.numberOfPeople;

                        // These two calls come last, after all of the user state above has been
                        // stored.
                        InactivityTimeout.instance.StartInactivityTimer();
                        Company.GetCompanyInformations();

                    }
                    else
                    {
                        // A rejection from the server shows the server's own message through
                        // UserNotification.
                        UserNotification.instance.ShowMessage(response.message, false, true);
                    }
                }
                else
                {
                    Debug.Log("Failed to parse JSON");
                }
            }
        }
    }


    /// <summary>
    /// Uses the same local check as LoginPost, but sends the typed value as "username" to the
    /// login-sqlite endpoint. On success it loads the GameManager scene by name instead of handing
    /// off to the singletons.
    /// </summary>
    IEnumerator LoginPostSQLite()
    {
        var form = new WWWForm();

        bool isSuccess = CheckLogin(username, password);
        if (!isSuccess)
        {
            yield break;
        }
        form.AddField("username", username);
        form.AddField("password", password);
        form.AddField("Content-Type", "text/csv");

        using (var www = UnityEngine.Networking.UnityWebRequest.Post(GlobalVariables.serverURL + "login-sqlite", form))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                yield break;
            }
            else
            {
                ResponseData response = JsonUtility.FromJson<ResponseData>(www.downloadHandler.text);
                if (response != null)
                {
                    if (response.success)
                    {
                        PlayerPrefs.SetString("name", response.user.username);
                        PlayerPrefs.SetString("email", response.user.email);
                        Debug.LogError("GameManager Loaded");

                        // When a RoomSessionTracker exists, its preventLoad is set to true before
                        // GameManager loads.
                        if(RoomSessionTracker.Instance != null && RoomSessionTracker.Instance != null && RoomSessionTracker.Instance != null)
                        {
                            RoomSessionTracker.Instance.preventLoad = true;
                        }
                        Application.LoadLevel("GameManager");
                    }
                    else
                    {
                        // A rejected login writes a fixed message to errorText rather than showing
                        // the server's message.
                        errorText.text = "Kullanýcý adý ya da þifre hatalý";
                    }
                }
                else
                {
                    Debug.Log("Failed to parse JSON");
                }
            }
        }
    }


    /// <summary>
    /// Checks input with CheckRegisterMongo, then posts name, email, both passwords and the avatar
    /// to the register endpoint. The next scene is chosen by whether an avatar was entered.
    /// </summary>
    IEnumerator RegisterPost()
    {
        var form = new WWWForm();

        bool isSuccessful = CheckRegisterMongo(usernameRegister, emailRegister, passwordRegister, confirmPasswordRegister);
        if (!isSuccessful)
        {
            yield break;
        }
        form.AddField("name", usernameRegister);
        form.AddField("email", emailRegister);
        form.AddField("password", passwordRegister);
        form.AddField("repassword", confirmPasswordRegister);
        // Both branches add the avatar field, so the form always carries one; with no avatar text
        // it is the empty string.
        if(avatarRegister != "")
        {
            form.AddField("avatar", avatarRegister);
        }
        else
        {
            form.AddField("avatar", "");
        }
        form.AddField("Content-Type", "text/csv");

        using (var www = UnityEngine.Networking.UnityWebRequest.Post(GlobalVariables.serverURL + "register", form))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                yield break;
            }
            else
            {
                Debug.Log(www.downloadHandler.text);
                ResponseData response = JsonUtility.FromJson<ResponseData>(www.downloadHandler.text);
                Debug.Log("Message: " + response.message);

                if (response.success)
                {
                    PlayerPrefs.SetString("name", usernameRegister);
                    PlayerPrefs.SetString("email", emailRegister);
                    
                    // Build index 1 loads when avatar text was entered, and index 2 when it is
                    // null or empty; for example, "" gives scene 2.
                    if(!string.IsNullOrEmpty(avatarRegister))
                    {
                        Debug.LogError("GameManager Loaded");
                        SceneManager.LoadScene(1);
                    }
                    else
                    {
                        Debug.LogError("Loading Hand Menu Layout Examples Scene");
                        SceneManager.LoadScene(2);
                    }
                }
                else
                {
                    errorText.text = "Girilen deðerler hatalý";
                }
            }
        }
    }

    /// <summary>
    /// Posts only username and password to register-sqlite. On success the username is stored under
    /// both the "name" and "email" keys, and build index 2 loads.
    /// </summary>
    IEnumerator RegisterPostSQLite()
    {
        var form = new WWWForm();

        bool isSuccessful = CheckRegisterSQL(usernameRegister, passwordRegister);
        if (!isSuccessful)
        {
            yield break;
        }
        form.AddField("username", usernameRegister);
        form.AddField("password", passwordRegister);
        form.AddField("Content-Type", "text/csv");

        using (var www = UnityEngine.Networking.UnityWebRequest.Post(GlobalVariables.serverURL + "register-sqlite", form))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
                yield break;
            }
            else
            {
                Debug.Log(www.downloadHandler.text);
                ResponseData response = JsonUtility.FromJson<ResponseData>(www.downloadHandler.text);
                Debug.Log("Message: " + response.message);

                if (response.success)
                {
                    PlayerPrefs.SetString("name", usernameRegister);
                    PlayerPrefs.SetString("email", usernameRegister);
                    Debug.LogError("Loading Hand Menu Layout Examples Scene");
                    SceneManager.LoadScene(2);
                }
                else
                {
                    errorText.text = "Girilen deðerler hatalý";
                }
            }
        }
    }

    /// <summary>
    /// Accepts usernames of 5 to 254 characters and passwords of at least 6; for example, "abcd"
    /// fails as too short, while a 254-character name passes. The rules run in order, so only the
    /// first failing one is shown through UserNotification.
    /// </summary>
    bool CheckLogin(string username, string password)
    {
        if (username.Length < 5)
        {
            UserNotification.instance.ShowMessage("Username is too short", false, false);
            return false;
        }
        else if (username.Length > 254)
        {
            UserNotification.instance.ShowMessage("Username is too Long", false, false);
            return false;
        }
        else if (password.Length < 6)
        {
            UserNotification.instance.ShowMessage("Password is too short", false, false);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Rules run in this order: username 3 to 15 characters, email containing '@', password at
    /// least 6, then password equal to repassword. The first failure writes its message to
    /// errorText. The email rule only checks that '@' occurs somewhere in the string.
    /// </summary>
    bool CheckRegisterMongo(string username, string email, string password, string repassword)
    {
        if (username.Length < 3 || username.Length > 15)
        {
            errorText.text = "Kullanýcý adý maksimum 15, minimum 3 karakter olmalý!";
            return false;
        }
        else if (!email.Contains("@"))
        {
            errorText.text = "Girilen deðer bir mail adresi deðil!";
            return false;
        }
        else if (password.Length < 6)
        {
            errorText.text = "Þifreniz en az 6 karakter olmalý!";
            return false;
        }
        else if(password != repassword)
        {
            errorText.text = "Þifreler eþleþmiyor";
            return false;
        }

        return true;
    }
    /// <summary>
    /// Uses the same username and password-length rules as CheckRegisterMongo, without the email or
    /// confirmation checks; for example, a 16-character name fails before the password is looked
    /// at.
    /// </summary>
    bool CheckRegisterSQL(string username, string password)
    {
        if (username.Length < 3 || username.Length > 15)
        {
            errorText.text = "Kullanýcý adý maksimum 15, minimum 3 karakter olmalý!";
            return false;
        }
        else if (password.Length < 6)
        {
            errorText.text = "Þifreniz en az 6 karakter olmalý!";
            return false;
        }


        return true;
    }
}
