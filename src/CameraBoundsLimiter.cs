/*
 * Keeps this object inside a box each frame by clamping its position in LateUpdate, after other
 * scripts have moved it in Update.
 */
using UnityEngine;

public class CameraBoundsLimiter : MonoBehaviour
{
    [Tooltip("Kamera alanın merkezi")] public Vector3 areaCenter = Vector3.zero;

    [Tooltip("Kamera alanın boyutları")] public Vector3 areaSize = new Vector3(10f, 5f, 10f);

    private Bounds movementBounds;

    private void Start()
    {
        // The box is built once here, so changing areaCenter or areaSize at runtime does not
        // change the limits.
        movementBounds = new Bounds(areaCenter, areaSize);
    }

    private void LateUpdate()
    {
        var clampedPosition = transform.position;

        clampedPosition.x = Mathf.Clamp(clampedPosition.x, movementBounds.min.x, movementBounds.max.x);
        clampedPosition.z = Mathf.Clamp(clampedPosition.z, movementBounds.min.z, movementBounds.max.z);
        clampedPosition.y = Mathf.Clamp(clampedPosition.y, movementBounds.min.y, movementBounds.max.y);

        transform.position = clampedPosition;
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.cyan;
        // Draws from the public fields, so the gizmo can differ from the cached bounds if those
        // fields change after Start.
        Gizmos.DrawWireCube(areaCenter, areaSize);
    }
}
