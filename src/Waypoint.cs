/*
 * Draws editor gizmos marking this point: a sphere of the set colour and radius and, when enabled,
 * a half-unit line along the forward axis that ends in a small white sphere.
 */
using UnityEngine;

public class Waypoint : MonoBehaviour
{
    public Color gizmoColor = Color.red;
    public bool isShowForward = true;
    public float gizmoRadius = 0.1f;

    private void OnDrawGizmos()
    {
        Gizmos.color = gizmoColor;
        Gizmos.DrawSphere(transform.position, gizmoRadius);

        if (isShowForward)
        {
            Gizmos.DrawLine(transform.position, transform.position + transform.forward * 0.5f);
            Gizmos.color = Color.white;
            Gizmos.DrawSphere(transform.position + transform.forward * 0.5f, 0.025f);
        }
    }
}
