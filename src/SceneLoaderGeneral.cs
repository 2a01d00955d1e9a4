/*
 * Loads a scene by name and makes it the active scene. LoadScene records the current scene's name
 * and then starts a coroutine. The coroutine loads the target in Single mode, logs progress once a
 * frame, and calls SetActiveScene on the new scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneLoaderGeneral : MonoBehaviour
{
   
    private string previousSceneName; 
    public void LoadScene(string sceneName)
    {
        previousSceneName = SceneManager.GetActiveScene().name; 
        StartCoroutine(LoadSceneCoroutine(sceneName));
    }

    private IEnumerator LoadSceneCoroutine(string sceneName)
    {
     
        Scene activeScene = SceneManager.GetActiveScene();

        // An invalid active scene stops the coroutine before any load begins.
        if (!activeScene.IsValid())
        {
            Debug.LogError("Active scene is invalid, cannot unload it.");
            yield break;
        }
        Debug.Log("Active scene: " + activeScene.name);

     
        AsyncOperation loadOp = SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Single);
      


        
        while (!loadOp.isDone)
        {
            Debug.Log($"Loading scene: {sceneName}, progress: {loadOp.progress}");
            // Yielding null waits one frame between checks of isDone.
            yield return null;
        }

        
        Scene newScene = SceneManager.GetSceneByName(sceneName);
        // If the name lookup fails, the coroutine ends with an error and SetActiveScene is never
        // called.
        if (!newScene.IsValid())
        {
            Debug.LogError($"The scene '{sceneName}' couldn't be loaded.");
            yield break;
        }

        SceneManager.SetActiveScene(newScene); 
        Debug.Log($"Loaded Newscene: {sceneName}");

    }
}
