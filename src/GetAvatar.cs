/*
 * On start, requests the avatar for the name stored in PlayerPrefs from the server, parses the
 * JSON reply and saves its avatar field under the PlayerPrefs key avatar.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;



[Serializable]
public class AvatarOBJ{
    /// <summary>
    /// JsonUtility fills these public fields from JSON keys of the same names; a key missing from
    /// the reply leaves its field at the default value.
    /// </summary>
    public bool success;
    public string avatar;
}

[Serializable]
public class Row
{

}

public class GetAvatar : MonoBehaviour
{
    void Start(){
        StartCoroutine(GetAvatarID());
    }
    
    IEnumerator GetAvatarID()
    {
        string url = GlobalVariables.serverURL + "user/get-avatar/";

        var body = new WWWForm();

        // The URL is serverURL + user/get-avatar/ + the stored name, sent as a GET request.
        using (UnityWebRequest www = UnityWebRequest.Get(url + PlayerPrefs.GetString("name")))
        {
            yield return www.SendWebRequest();
            if (www.isNetworkError || www.isHttpError)
            {
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log(www.downloadHandler.text);
                // A reply that parses but has no avatar key stores a null or empty avatar rather
                // than taking the failure branch.
                AvatarOBJ response = JsonUtility.FromJson<AvatarOBJ>(www.downloadHandler.text);
                if (response != null)
                {
                    PlayerPrefs.SetString("avatar", response.avatar) ;
                }
                else
                {
                    Debug.Log("Failed to parse JSON");
                }
            }
        }
    }
}
