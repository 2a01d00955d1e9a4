/*
 * Pushes an offset stored in PIPManager.instance.pipCameraRepel away from colliders on chosen
 * layers while they sit deep inside this trigger. Trigger callbacks grow the offset with
 * SmoothDamp. Update eases it back to zero whenever repelling stops or an avatar is being
 * followed. The active flag lets other code switch the push on or off.
 */
using UnityEngine;

public class CameraRepel : MonoBehaviour
{
    public LayerMask repelLayer;

    public float repelForce = 5f;

    public float smoothTime = 0.1f;
    public float triggerSizeMultiplier = 0.8f;
    /// <summary>
    /// A single SmoothDamp velocity is shared by the push and the return, so momentum carries over
    /// when one takes over from the other.
    /// </summary>
    private Vector3 velocity = Vector3.zero;
    private bool isRepelling = false;

    public bool isRepelActive = false;

    void OnTriggerStay(Collider other)
    {
        if (PIPManager.instance.followAvatar != null || !isRepelActive)
        {
            isRepelling = false;
            return;
        }

        Debug.LogError("Triggered");

        // Tests the other object's layer bit against the mask; for example, layer 8 gives 1 << 8 =
        // 256.
        if ((1 << other.gameObject.layer & repelLayer) != 0)
        {
            Debug.LogError("Is Correct Layer");

            Vector3 playerCenter = GetComponent<Collider>().bounds.center;
            Vector3 objCenter = other.bounds.center;

            float distance = Vector3.Distance(playerCenter, objCenter);
            float playerExtent = GetComponent<Collider>().bounds.extents.magnitude;

            // Repels only once the centers are closer than a fraction of this collider's extent
            // diagonal; with an extent length of 1 and a multiplier of 0.8, the cutoff is 0.8.
            if (distance < playerExtent * triggerSizeMultiplier)
            {
                isRepelling = true;
                // The direction points from the other object toward this one, scaled by force and
                // frame time so the push does not depend on frame rate.
                Vector3 displacement = (playerCenter - objCenter).normalized * repelForce * Time.deltaTime;
                PIPManager.instance.pipCameraRepel =
                    Vector3.SmoothDamp(PIPManager.instance.pipCameraRepel,
                        PIPManager.instance.pipCameraRepel + displacement, ref velocity, smoothTime);
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        if ((1 << other.gameObject.layer & repelLayer) != 0)
        {
            isRepelling = false;
        }
    }

    void Update()
    {
        // Also returns the offset to zero while an avatar is followed.
        if (!isRepelling || PIPManager.instance.followAvatar != null)
        {
            PIPManager.instance.pipCameraRepel = Vector3.SmoothDamp(PIPManager.instance.pipCameraRepel, Vector3.zero,
                ref velocity, smoothTime * 3);
        }
    }
}
