using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;
using UnityEngine;
using Newtonsoft.Json;
using System.Text;


public class CloseAllRooms : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }
    /// <summary>
    /// Sends one close request for every lesson in LessonBucket, keyed by canvas_id.
    /// </summary>
    public void OnCalled()
    {
        List<string> lessonIDs = new List<string>();
        foreach(Lesson lesson in LessonBucket.instance.lessons)
        {
            lessonIDs.Add(lesson.canvas_id);
        }
        CloseAllLessons(lessonIDs);
    }
    public void CloseAllLessons(List<string> courseIDList)
    {
        // Every request gets the same maxPlayers and shares the one empty users list.
        int maxPlayers = 10;
        List<string> users = new List<string>();
        foreach(string courseID in courseIDList)
        {
            // The requests run as separate coroutines, so they may finish in any order.
            StartCoroutine(CloseLessonsSendWebRequest(maxPlayers, users, courseID));
        }

    }

    /// <summary>
    /// Posts UserListData as JSON to serverURL + "photon/roomInfo". A failure is only logged and is
    /// not retried.
    /// </summary>
    IEnumerator CloseLessonsSendWebRequest(int maxPlayers, List<string> users, string lessonID)
    {
        UserListData data = new UserListData
        {
            maxPlayers = maxPlayers,
            users = users,
            currentCourseID = lessonID
        };

        string jsonData = JsonConvert.SerializeObject(data);

        string url = GlobalVariables.serverURL + "photon/roomInfo";

        // The using block disposes the request when the coroutine finishes or is stopped.
        using (UnityWebRequest request = new UnityWebRequest(url, "POST"))
        {
            byte[] bodyRaw = Encoding.UTF8.GetBytes(jsonData);
            request.uploadHandler = new UploadHandlerRaw(bodyRaw);
            request.downloadHandler = new DownloadHandlerBuffer();
            request.SetRequestHeader("Content-Type", "application/json");

            yield return request.SendWebRequest();

            if (request.result == UnityWebRequest.Result.ConnectionError || request.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError(request.error);
            }
            else
            {
                Debug.Log($"{lessonID} closed");
            }
        }
    }
}
