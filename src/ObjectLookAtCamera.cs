/*
 * Turns this object each frame to face the main camera around the vertical axis only, then applies
 * an extra Euler offset.
 */
using UnityEngine;

public class ObjectLookAtCamera : MonoBehaviour
{
    public Vector3 offset;

    void Update()
    {
        if (Camera.main == null) return;
        
        Vector3 directionToCamera = Camera.main.transform.position - transform.position;
        
        directionToCamera.y = 0f;
        
        // Skips turning when the camera is almost straight above or below, where the flattened
        // direction is too short to give a rotation.
        if (directionToCamera.sqrMagnitude > 0.001f)
        {
            Quaternion lookRotation = Quaternion.LookRotation(directionToCamera);
            transform.rotation = lookRotation * Quaternion.Euler(offset);
        }
        
    }
}
