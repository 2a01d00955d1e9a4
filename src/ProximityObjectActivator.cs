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
        // Shown only within the distance of the main camera. This object must keep updating, so
        // when it is its own target only its renderers are hidden.
        bool isNear = Vector3.Distance(objectToHide.transform.position, Camera.main.transform.position) < distance;
        if (objectToHide != gameObject)
            objectToHide.SetActive(isNear);
        else
            foreach (Renderer part in GetComponentsInChildren<Renderer>())
                part.enabled = isNear;
    }
}
