/*
 * Collects registration fields one at a time. Each Save method copies its own input into a cached
 * string and then clears all four inputs. SaveRegister then sends the four cached values to
 * AuthManager.Register.
 */
using TMPro;
using UnityEngine;

public class RegisterSceneManager : MonoBehaviour
{
    public string _username;
    public string _email;
    public string _password;
    public string _repassword;

    public TMP_InputField username;
    public TMP_InputField email;
    public TMP_InputField password;
    public TMP_InputField repassword;

    public AuthManager authManager;

    /// <summary>
    /// Every Save clears all inputs, so each field must be saved right after it is typed, before
    /// another field is filled in.
    /// </summary>
    public void SaveUsername()
    {
        _username = username.text;
        username.text = "";
        email.text = "";
        password.text = "";
        repassword.text = "";
    }

    public void SaveEmail()
    {
        _email = email.text;
        username.text = "";
        email.text = "";
        password.text = "";
        repassword.text = "";
    }

    public void SavePassword()
    {
        _password = password.text;
        username.text = "";
        email.text = "";
        password.text = "";
        repassword.text = "";
    }

    public void SaveRepassword()
    {
        _repassword = repassword.text;
        username.text = "";
        email.text = "";
        password.text = "";
        repassword.text = "";
    }

    public void SaveRegister()
    {
        authManager.Register(_username, _email, _password, _repassword);
    }
}
