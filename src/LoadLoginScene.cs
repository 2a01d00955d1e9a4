/*
 * Waits two seconds after start, sets the session tracker's preventLoad flag if a tracker exists,
 * and then loads LoginScene asynchronously.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadLoginScene : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(LoadSceneWithDelay());
    }

    IEnumerator LoadSceneWithDelay()
    {
        yield return new WaitForSeconds(2);

        if (RoomSessionTracker.Instance != null)
        {
            RoomSessionTracker.Instance.preventLoad = true;
        }

        SceneManager.LoadSceneAsync("LoginScene");
    }
}
