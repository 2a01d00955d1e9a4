/*
 * Collects a username and then a password through input fields and passes them to
 * AuthManager.Login. SaveUsername clears both fields, so the keyboard field is empty again for the
 * password that Login reads.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Microsoft.MixedReality.Toolkit.Experimental.UI;

public class LoginSceneManager : MonoBehaviour
{
    public AuthManager authManager;

    public TMP_InputField Input;
    public TMP_InputField KeyboardInput;
    public string username;
    public string password;

    public void SaveUsername()
    {
        username = Input.text;
        Input.text = "";
        KeyboardInput.text = "";
    }

    public void SavePassword()
    {
        password = KeyboardInput.text;
    }
    public void Login()
    {
        SavePassword();
        Debug.Log("username: " + username);
        authManager.Login(username, password);
    }
}
