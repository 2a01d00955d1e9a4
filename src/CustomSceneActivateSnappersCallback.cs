/*
 * Forwards an activation flag to the snapper singleton, which must already exist.
 */
using UnityEngine;

public class CustomSceneActivateSnappersCallback : MonoBehaviour
{
    public void OnActivateSnappers(bool isActive)
    {
        CustomSceneActivateSnappers.instance.SetState(isActive);
    }
}
