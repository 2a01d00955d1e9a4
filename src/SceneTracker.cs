/*
 * Keeps one persistent instance across scene loads. On each scene load it resumes Photon's message
 * queue, and on the master client it passes the scene name to UpdateRoomScene.
 */
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;

public class SceneTracker : MonoBehaviourPunCallbacks
{
    private static SceneTracker Instance;

    void Awake()
    {
        // A duplicate made by a later scene destroys itself and returns before it can replace
        // Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);
    }
    void Start()
    {
        if (PhotonNetwork.IsMasterClient)
        {
            UpdateRoomScene(SceneManager.GetActiveScene().name);
        }

        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        PhotonNetwork.IsMessageQueueRunning = true;
      
        if (PhotonNetwork.IsMasterClient)
        {
            UpdateRoomScene(scene.name);
        }
    }

    void UpdateRoomScene(string sceneName)
    {
      
    }
}
