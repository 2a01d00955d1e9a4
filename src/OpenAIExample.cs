/*
 * As a coroutine, Start sends one fixed completion prompt to the OpenAI completions endpoint. It
 * authorises the request with a bearer key taken from UsersInRoomServerSync, then logs the
 * response body or the error.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System.Collections;

public class OpenAIExample : MonoBehaviour
{
    private string apiKey;

    IEnumerator Start()
    {
        // The key is the lesson's, handed over by the server at login; none ships in the build.
        apiKey = UsersInRoomServerSync.instance.gptKey;
        string url = "https://api.openai.com/v1/completions";

        string jsonPayload = "{\"model\":\"text-davinci-002\",\"prompt\":\"Once upon a time\",\"max_tokens\":50}";

        UnityWebRequest request = new UnityWebRequest(url, "POST");
        request.SetRequestHeader("Content-Type", "application/json");
        request.SetRequestHeader("Authorization", "Bearer " + apiKey);
        byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonPayload);
        request.uploadHandler = new UploadHandlerRaw(bodyRaw);
        request.downloadHandler = new DownloadHandlerBuffer();

        // The coroutine pauses here until the request completes, then checks the result.
        yield return request.SendWebRequest();

        if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
        {
            Debug.LogError("Error: " + request.error);
        }
        else
        {
            Debug.Log("Response: " + request.downloadHandler.text);
        }
    }
}
