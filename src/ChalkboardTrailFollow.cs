/*
 * Drags existing trail points along with this transform so trails stay attached when the object
 * moves. Each frame, the movement since the last frame is added to every point of every listed
 * trail renderer.
 */
using System.Collections.Generic;
using UnityEngine;

public class ChalkboardTrailFollow : MonoBehaviour
{
    /// <summary>
    /// Set in Awake with no duplicate check, so the last instance to wake is the one stored.
    /// </summary>
    public static ChalkboardTrailFollow instance;
    public List<TrailRenderer> trailRenderers;
    private Vector3 lastPosition;

    private void Awake()
    {
        instance = this;
    }

    void Start()
    {
        lastPosition = transform.position;
    }

    void Update()
    {
        Vector3 movement = transform.position - lastPosition;

        foreach (var trail in trailRenderers)
        {
            if (trail == null) continue;

            int count = trail.positionCount;
            for (int i = 0; i < count; i++)
            {
                trail.SetPosition(i, trail.GetPosition(i) + movement);
            }
        }

        lastPosition = transform.position;
    }
}
