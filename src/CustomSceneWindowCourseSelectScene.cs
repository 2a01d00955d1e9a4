/*
 * Picks which of three panels shows at start based on the user's role, then switches panels when
 * the custom-scene option or a scene is chosen.
 */
using UnityEngine;

public class CustomSceneWindowCourseSelectScene : MonoBehaviour
{
    public Transform coursesTransform;
    public GameObject sceneSelector;
    public GameObject defaultOrCustomWindow;

    void Start()
    {
        if (!UserRoleManager.instance.isStudent)
        {
            // Panels are hidden by scaling them to zero, so their objects stay active while
            // invisible.
            coursesTransform.localScale = Vector3.zero;
        }
        else
        {
            defaultOrCustomWindow.SetActive(false);
        }

        sceneSelector.transform.localScale = Vector3.zero;

    }

    public void OnCustomScene()
    {
        defaultOrCustomWindow.SetActive(false);
        sceneSelector.transform.localScale = Vector3.one;
    }

    public void OnSceneSelected()
    {
        coursesTransform.localScale = Vector3.one;
        sceneSelector.transform.localScale = Vector3.zero;
        defaultOrCustomWindow.SetActive(false);
    }
}
