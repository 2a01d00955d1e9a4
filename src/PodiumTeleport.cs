/*
 * Sends anything entering the trigger back to defaultPosition; a MainCamera collider moves both
 * the main camera and the MRTK playspace there.
 */
using UnityEngine;
using Photon.Pun;
using Microsoft.MixedReality.Toolkit;

public class PodiumTeleport : MonoBehaviourPun
{
    [SerializeField]
    private Transform defaultPosition;

    private void OnTriggerEnter(Collider other)
    {
        // Check if the collider belongs to a player
        if (other.gameObject.CompareTag("MainCamera"))
        {
            // The chained assignment sets the playspace first, then the camera, to the same point.
            Camera.main.transform.position = MixedRealityPlayspace.Transform.position = defaultPosition.position;
        }
        else
        {
            other.transform.position = defaultPosition.position; 
        }
    }
}
