using UnityEngine;

/// <summary>
/// Grows the object linearly with camera distance, from its start scale at minDistance to (1 +
/// scaleMultiplier) times that at maxDistance.
/// </summary>
public class DistanceScaler : MonoBehaviour
{
    public Camera targetCamera;
    public float scaleMultiplier = 1.0f;
    public float minDistance = 5f;
    public float maxDistance = 20f;

    private Vector3 initialScale;

    void Start()
    {
        if (targetCamera == null)
        {
            targetCamera = Camera.main;
        }
        // Captured once, so any other change to localScale is overwritten on the next frame.
        initialScale = transform.localScale;
    }

    void Update()
    {
        if (targetCamera == null)
        {
            return;
        }

        float distance = Vector3.Distance(transform.position, targetCamera.transform.position);

        if (distance <= minDistance)
        {
            // Below or at minimum distance, set scale to initial
            transform.localScale = initialScale;
        }
        else if (distance >= maxDistance)
        {
            // At or beyond maximum distance, set scale to the maximum allowed
            transform.localScale = initialScale * (1 + scaleMultiplier);
        }
        else
        {
            // Scale based on the distance
            float distanceFactor = (distance - minDistance) / (maxDistance - minDistance);
            // With the defaults (5, 20, multiplier 1), a distance of 12.5 gives a factor of 0.5
            // and a size of 1.5x. When min equals max, this branch is never reached.
            float newSize = 1 + scaleMultiplier * distanceFactor;
            transform.localScale = initialScale * newSize;
        }
    }
}
