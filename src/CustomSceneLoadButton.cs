/*
 * Loads the saved scene at sceneIndex through the scene manager when invoked.
 */
using TMPro;
using UnityEngine;

public class CustomSceneLoadButton : MonoBehaviour
{
    public TextMeshPro sceneName;
    public int sceneIndex;

    public void LoadScene()
    {
        CustomSceneManager.instance.LoadSceneFromSavedJson(sceneIndex);
    }
}
