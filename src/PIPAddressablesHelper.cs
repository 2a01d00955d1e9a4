/*
 * Attached to objects that open PIP: grabbing the object asks the PIP manager to follow its
 * transform, while a separate public method points the PIP camera at the configured pin point
 * index.
 */
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.Events;

public class PIPAddressablesHelper : MonoBehaviour
{
    [Header("This Script goes on objects that trigger PIP")]
    public int pinPointIndex;

    void Awake()
    {
        SetupObjectManipulator();
    }

    void SetupObjectManipulator()
    {
        ObjectManipulator objectManipulator = GetComponent<ObjectManipulator>();
        if (objectManipulator != null)
        {
            // Clearing listeners first drops any inspector-assigned handlers, so starting a
            // manipulation only creates the follow point.
            objectManipulator.OnManipulationStarted.RemoveAllListeners();
            objectManipulator.OnManipulationStarted.AddListener((ManipulationEventData eventData) => OnCreateFollowPoint());
        }
        else
        {
            Debug.LogWarning("ObjectManipulator not found on " + gameObject.name);
        }
    }

    public void OnCreateFollowPoint()
    {
        Debug.LogError("OnCreateFollowPoint");
        PIPManager.instance.CreateFollowPoint(transform);
    }

    public void OnFocusCamera()
    {
        Debug.LogError("OnFocusCamera");
        PIPManager.instance.SetCameraToPinPoint(pinPointIndex);
    }
}
