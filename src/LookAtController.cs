/*
 * Turns this object every frame according to lookMode. FaceCamera and FaceTarget only choose a
 * world position and then reach the shared yaw step below the switch. Forward, Backward and
 * UseLocalForward set the rotation themselves and return early.
 */
using UnityEngine;

public class LookAtController : MonoBehaviour
{
    public LookMode lookMode = LookMode.None;

    private Transform targetTransform;
    private Camera mainCamera;
    /// <summary>
    /// This is set after the first FaceTarget lookup whether it succeeds or not, so the scene
    /// search and its warning run once per component and are never retried.
    /// </summary>
    private bool targetSearched = false;

    void Start()
    {
        mainCamera = Camera.main;
    }

    void Update()
    {
        if (lookMode == LookMode.None)
            return;

        Vector3 targetPosition = Vector3.zero;
        switch (lookMode)
        {
            case LookMode.FaceCamera:
                if (mainCamera == null)
                    return;
                targetPosition = mainCamera.transform.position;
                break;
            case LookMode.FaceTarget:
                if (!targetSearched)
                {
                    GameObject go = GameObject.Find("MainCenterTargetObject");
                    if (go != null)
                    {
                        targetTransform = go.transform;
                    }
                    else
                    {
                        Debug.LogWarning("MainCenterTargetObject sahnede bulunamadı!");
                    }
                    targetSearched = true;
                }
                if (targetTransform == null)
                    return;
                targetPosition = targetTransform.position;
                break;
            case LookMode.Forward:
                transform.rotation = Quaternion.LookRotation(Vector3.forward);
                return;
            case LookMode.Backward:
                transform.rotation = Quaternion.LookRotation(Vector3.back);
                return;

            case LookMode.UseLocalForward:
                if (mainCamera == null)
                    return;
                Vector3 cameraDirection = mainCamera.transform.position - transform.position;
                cameraDirection.y = 0f; // Sadece yatay düzlemde hesaplama yapmak için

                // The correction is multiplied on the left, so it is applied in world space on top
                // of the current rotation instead of replacing it.
                Quaternion targetRotation = Quaternion.FromToRotation(transform.forward, cameraDirection.normalized);
                transform.rotation = targetRotation * transform.rotation; // Lokal yönü koruyup kamera yönüne döndürür

                return;

            default:
                break;

           
        }
       

        Vector3 direction = targetPosition - transform.position;
        // Zeroing y keeps only yaw. For example, an object at (0,0,0) with its target at (3,5,4)
        // gets direction (3,0,4) and turns about 37 degrees from +z toward +x without tilting.
        direction.y = 0f;
        // A target straight above or below, or at the same spot, leaves a zero vector that
        // LookRotation cannot turn into a heading, so the last rotation is kept.
        if (direction == Vector3.zero)
            return;
        transform.rotation = Quaternion.LookRotation(direction);
    }
}
