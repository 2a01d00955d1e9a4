/*
 * Sends login and registration forms to the server from coroutines and acts on the JSON reply.
 * Login and Register copy their arguments into the public fields, then start LoginPost or
 * RegisterPost, which build the form from those fields. A successful login saves the user's name,
 * email and company to PlayerPrefs and loads the GameManager scene. A successful registration
 * hands the email to UsersInRoomServerSync and loads the AvatarCreatorWizard scene. Other replies
 * leave the current scene loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class AuthManager : MonoBehaviour
{
    public string username;
    public string password;
    public string usernameRegister;
    public string emailRegister;
    public string passwordRegister;
    public string confirmPasswordRegister;
    public void Login(string _username, string _password)
    {
        username = _username;
        password = _password;
        StartCoroutine(LoginPost());
    }

    public void Register(string _username, string _email, string _password, string _repassword)
    {
        usernameRegister = _username;
        emailRegister = _email;
        passwordRegister = _password;
        confirmPasswordRegister = _repassword;

        StartCoroutine(RegisterPost());
    }

    

    IEnumerator LoginPost()
    {
        WWWForm form = new WWWForm();
        // The login identifier from username is posted under the email field name.
        form.AddField("email", username);
        form.AddField("password", password);
        form.AddField("Content-Type", "text/csv");

        string loginURL = GlobalVariables.serverURL + "login";

        using (UnityWebRequest www = UnityWebRequest.Post(loginURL, form))
        {
            yield return www.SendWebRequest();

            // Transport failures and HTTP statuses of 400 or above end here, so only other
            // completed replies are parsed.
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log(www.downloadHandler.text);
                string responseText = www.downloadHandler.text;
                Debug.Log(responseText);
                // JsonUtility fills ResponseData by field name, and keys missing from the reply
                // keep their defaults, so a reply without success reads as false.
                ResponseData response = JsonUtility.FromJson<ResponseData>(responseText);
                Debug.Log(response);

                if (response != null)
                {
                    if (response.success)
                    {
                        PlayerPrefs.SetString("name", response.user.username);
                        PlayerPrefs.SetString("email", response.user.email);
                        PlayerPrefs.SetString("company", response.user.company);

                        Debug.LogError("GameManager Loaded");

                        // The null check lets login go ahead when no RoomSessionTracker exists;
                        // otherwise preventLoad is set before the scene change.
                        if (RoomSessionTracker.Instance != null)
                            RoomSessionTracker.Instance.preventLoad = true;
                        // Reaching GameManager from a different scene makes
                        // AccountLoginStateTracker post a logged-in state for the current Photon
                        // nickname.
                        Application.LoadLevel("GameManager");
                    }
                    else
                    {
                        Debug.Log("not true");
                    }
                }
                else
                {
                    Debug.Log("Failed to parse JSON");
                }
            }
        }


    }

    IEnumerator RegisterPost()
    {
        WWWForm form = new WWWForm();
        form.AddField("name", usernameRegister);
        form.AddField("email", emailRegister);
        form.AddField("password", passwordRegister);
        form.AddField("repassword", confirmPasswordRegister);
        form.AddField("Content-Type", "text/csv");

        string registerURL = "https://www.portal.example/register";

        using (UnityWebRequest www = UnityWebRequest.Post(registerURL, form))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log(www.downloadHandler.text);
                // Only success is checked here; the user object in the registration reply is not
                // read.
                ResponseData response = JsonUtility.FromJson<ResponseData>(www.downloadHandler.text);
                Debug.Log("Message: " + response.message);

                if (response.success)
                {
                    // The registered email is stored on UsersInRoomServerSync before the avatar
                    // creator scene loads.
                    UsersInRoomServerSync.instance.currentEmail = emailRegister;
                    Application.LoadLevel("AvatarCreatorWizard");
                }
            }
        }
    }
}
