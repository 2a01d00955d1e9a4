/*
 * Keeps the last-awakened instance as a static singleton and toggles the triggerParent object on
 * request.
 */
using UnityEngine;

public class CustomSceneActivateSnappers : MonoBehaviour
{
    public static CustomSceneActivateSnappers instance;
    public GameObject triggerParent;

    private void Awake()
    {
        instance = this;
    }

    public void SetState(bool isActive)
    {
        triggerParent.SetActive(isActive);
    }
}
