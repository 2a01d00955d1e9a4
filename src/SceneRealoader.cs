/*
 * Reloads the active scene once per run, because the static flag blocks every later Start from
 * reloading.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneRealoader : MonoBehaviour
{
    private static bool hasReloaded = false; 

    void Start()
    {
        DontDestroyOnLoad(gameObject); 
        if (!hasReloaded)
        {
            hasReloaded = true;
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }
    }
}
