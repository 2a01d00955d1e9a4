/*
 * Each call moves the camera and playspace to the next point in the list, wrapping at the end, and
 * blocks further calls for 0.2 seconds after each jump.
 */
using Microsoft.MixedReality.Toolkit;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TeleportController : MonoBehaviour
{
    public List<Transform> teleportPoints;

    private int currentIndex = 0;

    // Call this method to move to the next spot (e.g. called by button press)
    public void IncrementAndTeleport()
    {
        if (canTeleport == false)
            return;

        if (teleportPoints == null || teleportPoints.Count == 0)
        {
            Debug.LogWarning("No teleport points assigned.");
            return;
        }

        // Starting from index 0, three points are visited as 1, 2, 0, so the first call skips the
        // first point.
        currentIndex = (currentIndex + 1) % teleportPoints.Count;

        Debug.Log("Teleporting to index: " + currentIndex);

        // Only the position is copied; the rotation stays as it was.
        Camera.main.transform.position = MixedRealityPlayspace.Transform.position = teleportPoints[currentIndex].position;

        StartCoroutine(TeleportCooldown());
    }

    private bool canTeleport = true;
    IEnumerator TeleportCooldown()
    {
        canTeleport = false;
        yield return new WaitForSeconds(0.2f);
        canTeleport = true;
    }
}
