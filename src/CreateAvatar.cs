using Newtonsoft.Json;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Lets a user open the avatar creator, paste the resulting avatar link, and store the extracted id
/// locally and on the server.
/// </summary>
public class CreateAvatar : MonoBehaviour
{
    private const string AVATAR_CREATOR_URL = "https://readyplayer.me/avatar?frameApi";

    public GameObject savePanel;
    public TMP_InputField avatarURL;

    // Opens the avatar creator in the browser and shows the save panel
    public void OnCreateAvatar()
    {
        Application.OpenURL(AVATAR_CREATOR_URL);
        savePanel.SetActive(true);
    }

    public void OnSaveAvatar()
    {
        string link = avatarURL.text;
        string avatarId = ExtractAvatarIdFromUrl(link);

        if (!string.IsNullOrEmpty(avatarId))
        {
            Debug.LogError("Extracted Avatar ID: " + avatarId);
            // The id is written locally before the upload, so it stays stored even if the server
            // save fails.
            PlayerPrefs.SetString("avatar", avatarId);
            // Start the coroutine with the extracted avatar ID
            StartCoroutine(SaveAvatar(avatarId));
        }
        else
        {
            UserNotification.instance.ShowMessage("Failed to extract avatar ID from URL.");
        }
    }

    private string ExtractAvatarIdFromUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return null;
        }

        int lastIndex = url.LastIndexOf('/');
        int dotIndex = url.LastIndexOf('.');
        if (lastIndex >= 0 && dotIndex > lastIndex)
        {
            // Extract the substring between the last '/' and the last '.'
            return url.Substring(lastIndex + 1, dotIndex - lastIndex - 1);
        }
        return null;
    }

    /// <summary>
    /// Posts the user id and avatar id as JSON. The save panel closes only on success, so a failed
    /// save leaves it open for another try.
    /// </summary>
    public IEnumerator SaveAvatar(string avatarId)
    {
        AvatarData avatarData = new AvatarData
        {
            userId = UsersInRoomServerSync.instance.currentEmail,
            avatarId = avatarId
        };
        string jsonData = JsonConvert.SerializeObject(avatarData);
        string serverUrl = GlobalVariables.serverURL + "user/save-avatar";


        using (UnityWebRequest request = new UnityWebRequest(serverUrl, "POST"))
        {
            byte[] body = System.Text.Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(body);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            // Suspends until the request completes. The using block disposes the request only
            // after its result has been read.
            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                UserNotification.instance.ShowMessage("Error Saving Avatar: " + request.error);
            }
            else
            {
                UserNotification.instance.ShowMessage("Avatar Saved!");
                PlayerPrefs.SetString("avatar", avatarId);
                savePanel.SetActive(false);
            }
        }
    }

    private void OnWebViewClosed()
    {
        // Handle OnWebViewClosed event
        Debug.Log("WebView closed");
    }

    [System.Serializable]
    public class AvatarData
    {
        public string userId;
        public string avatarId;
    }
}
