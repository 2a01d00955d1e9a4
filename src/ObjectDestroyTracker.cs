/*
 * Destroys its own GameObject when no object named targetObjectName exists at Start, or when that
 * object is destroyed later, which Unity reports as null.
 */
using UnityEngine;

public class ObjectDestroyTracker : MonoBehaviour
{
    public string targetObjectName;
    private GameObject targetObject;

    void Start()
    {
        targetObject = GameObject.Find(targetObjectName);

        if (targetObject == null)
        {
            Destroy(gameObject);
        }
    }

    void Update()
    {
        if (targetObject == null)
        {
            Destroy(gameObject);
        }
    }
}
