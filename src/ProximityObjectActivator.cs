using UnityEngine;

public class ProximityObjectActivator : MonoBehaviour
{
    public float distance = 1f;
    public GameObject objectToHide;

    /// <summary>
    /// Falls back to this object in the editor only, when the field is empty.
    /// </summary>
    void OnValidate()
    {
        // Assign default if none is provided
        if (objectToHide == null)
        {
            objectToHide = this.gameObject;
        }
    }

    void Update()
    {
        // Shown only within the distance of the main camera. If objectToHide is this object, it
        // stops updating once hidden.
        objectToHide.SetActive(Vector3.Distance(objectToHide.transform.position, Camera.main.transform.position) < distance);
    }
}
