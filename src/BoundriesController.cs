/*
 * Snaps the view back to a set point when the main camera's collider enters this trigger.
 */
using Microsoft.MixedReality.Toolkit;
using UnityEngine;

public class BoundriesController : MonoBehaviour
{
    [SerializeField] private Transform defaultPosition;

    private void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.CompareTag("MainCamera"))
        {
            Debug.Log("MainCamera entered the boundary trigger.");
            // The chained assignment puts the MRTK playspace and the camera at the same world
            // position.
            other.transform.position = MixedRealityPlayspace.Transform.position = defaultPosition.position;
        }
    }
}
