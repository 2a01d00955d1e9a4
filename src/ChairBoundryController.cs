using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Keeps the local player out of the chair's box by pushing them out sideways in code.
/// </summary>
[RequireComponent(typeof(BoxCollider), typeof(Rigidbody))]
public class ChairBoundryController : MonoBehaviour
{
    [SerializeField] BoxCollider chairCollider;
    [SerializeField] Rigidbody chairRB;
    [SerializeField] float pushBackDistance = 0.5f;
    private bool isRepositioning = false;

    // Start is called before the first frame update
    void Start()
    {
        chairCollider = gameObject.GetComponent<BoxCollider>();
        chairRB = gameObject.GetComponent<Rigidbody>();

        // Configure the collider and rigidbody
        chairCollider.isTrigger = true;
        chairRB.isKinematic = true;
        chairRB.useGravity = false;
    }

    private void OnTriggerEnter(Collider other)
    {
        // Blocks re-entry until the next fixed update after a push.
        if (isRepositioning)
        {
            return;
        }

        if (other.gameObject.CompareTag("Player"))
        {
            PhotonView view = other.GetComponent<PhotonView>();

            // Only the owning client moves its player.
            if (view == null || !view.IsMine)
            {
                return;
            }

            isRepositioning = true;

            // Find the closest point on the chair's boundary
            Vector3 closestPoint = chairCollider.ClosestPoint(other.transform.position);
            Vector3 directionToPlayer = (other.transform.position - closestPoint).normalized;

            // Handle the case where the player is already close to the boundary
            if (directionToPlayer.magnitude < 0.1f)
            {
                directionToPlayer = -transform.forward; // Push backward as a fallback
            }

            // Calculate the target position
            Vector3 targetPosition = other.transform.position + new Vector3(directionToPlayer.x, 0, directionToPlayer.z) * pushBackDistance;
            targetPosition.y = other.transform.position.y; // Maintain the original y-position

            // Update the app/player object position
            other.transform.position = targetPosition;

            // Update the Main Camera position to match the player's new position
            if (Camera.main != null && view.IsMine)
            {
                // The camera follows on x and z and keeps its own height.
                Vector3 cameraPosition = Camera.main.transform.position;
                cameraPosition.x = targetPosition.x;
                cameraPosition.z = targetPosition.z;
                Camera.main.transform.position = cameraPosition;
            }

            // Reset the flag after a short delay to allow for processing
            StartCoroutine(ResetRepositioning());
        }
    }

    /// <summary>
    /// Releases the guard after one physics step.
    /// </summary>
    IEnumerator ResetRepositioning()
    {
        yield return new WaitForFixedUpdate();
        isRepositioning = false;
    }
}
