/*
 * On a button press, asks the SceneLoader found at Start to load the HandMenuLayoutExamples scene.
 */
using UnityEngine;

public class MainPage : MonoBehaviour
{
    private SceneLoader sceneLoader;

    private void Start()
    {
        sceneLoader = FindObjectOfType<SceneLoader>();
    }

    private void Update()
    {

    }

    public void OnPressableButtonClicked()
    {
        Debug.LogError("Loading Hand Menu Layout Examples Scene");
        sceneLoader.LoadScene("HandMenuLayoutExamples");
    }


}
