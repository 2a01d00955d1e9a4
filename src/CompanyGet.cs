/*
 * Fetches per-company settings from the server, keyed by the company value in PlayerPrefs, and
 * stores each raw response body back in PlayerPrefs. The GPT key and Photon token requests run
 * side by side. Once the Photon token arrives, that coroutine waits for the GPT request to finish
 * before loading the GameManager scene. Failed requests are only logged, so a failed Photon token
 * request means no scene load.
 */
using Photon.Pun;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class CompanyGet : MonoBehaviour
{
    /// <summary>
    /// Kept so GetPhotonToken can yield on this coroutine before the scene change.
    /// </summary>
    Coroutine gptTokenRequest;

    public void GetCompanyInformations()
    {
        Debug.Log(PlayerPrefs.GetString("company"));

        GetInformations();
    }

    void GetInformations()
    {
        gptTokenRequest = StartCoroutine(GetGptToken());
        StartCoroutine(GetPhotonToken());
    }

    IEnumerator GetIp()
    {
        // Normal GET isteği
        using (UnityWebRequest www = UnityWebRequest.Get(GlobalVariables.serverURL + "company/get-ip/" + PlayerPrefs.GetString("company")))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                // Hata varsa ekranda göster
                Debug.Log(www.error);
            }
            else
            {
                // JSON verisini ekranda göster
                Debug.Log("Ip: " + www.downloadHandler.text);
                // A received IP restarts both token requests through GetInformations, replacing
                // the stored GPT request handle.
                PlayerPrefs.SetString("ip", www.downloadHandler.text);
                GetInformations();
            }
        }
    }

    IEnumerator GetPort()
    {
        // Normal GET isteği
        using (UnityWebRequest www = UnityWebRequest.Get(GlobalVariables.serverURL + "company/get-port/" + PlayerPrefs.GetString("company")))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                // Hata varsa ekranda göster
                Debug.Log(www.error);
            }
            else
            {
                // JSON verisini ekranda göster
                Debug.Log("Port: " + www.downloadHandler.text);
                PlayerPrefs.SetString("port", www.downloadHandler.text);
            }
        }
    }

    IEnumerator GetGptToken()
    {
        string URL = GlobalVariables.serverURL;
        Debug.Log(URL + "company/get-gpt-key/" + PlayerPrefs.GetString("company"));
        // Normal GET isteği
        using (UnityWebRequest www = UnityWebRequest.Get(URL + "company/get-gpt-key/" + PlayerPrefs.GetString("company")))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                // Hata varsa ekranda göster
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("GPT Token received");
                // The body is stored as-is with no parsing; on failure the previously stored value
                // stays.
                PlayerPrefs.SetString("gptToken", www.downloadHandler.text);
            }
        }
    }

    IEnumerator GetPhotonToken()
    {
        string URL = GlobalVariables.serverURL;
        Debug.Log(URL + "company/get-photon-token/" + PlayerPrefs.GetString("company"));
        // Normal GET isteği
        using (UnityWebRequest www = UnityWebRequest.Get(URL + "company/get-photon-token/" + PlayerPrefs.GetString("company")))
        {
            yield return www.SendWebRequest();

            if (www.isNetworkError || www.isHttpError)
            {
                // Hata varsa ekranda göster
                Debug.Log(www.error);
            }
            else
            {
                Debug.Log("Photon Token received");
                PlayerPrefs.SetString("photonToken", www.downloadHandler.text);
                // The scene load would destroy this object and stop the GPT token request.
                yield return gptTokenRequest;

                Debug.LogError("GameManager Loaded");
                // The tracker's preventLoad flag is set before the load, only when a tracker
                // exists.
                if (RoomSessionTracker.Instance != null && RoomSessionTracker.Instance != null)
                {
                    RoomSessionTracker.Instance.preventLoad = true;
                }
                // A failed GPT key request does not stop this load; the code only waits for that
                // request to finish.
                SceneManager.LoadScene("GameManager");
            }
        }
    }

    [System.Serializable]
    public class CompanyRepsonseData
    {
        public string information;
    }
}
