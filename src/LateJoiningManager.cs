/*
 * Keeps a single instance alive across scene loads; a later copy destroys itself in Awake.
 * isLateJoiner is a public flag for other code.
 */
using Photon.Pun;
using Newtonsoft.Json;
using UnityEngine;

public class LateJoiningManager : MonoBehaviour
{
    public static LateJoiningManager instance;

    [Header("Late Joiner State")]
    public bool isLateJoiner;

    private void Awake()
    {
        // Ensure a single instance of LateJoiningManager
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        instance = this;
        DontDestroyOnLoad(gameObject);
    }
}
