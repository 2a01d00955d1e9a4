using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Door trigger: with isEnterTrigger set it makes an entering avatar transparent; without it, it
/// makes a leaving avatar opaque again.
/// </summary>
public class AvatarMaterialSwap : MonoBehaviour
{
    public LayerMask materialSwapLayer; // using the avatars layer ( the layer each model itself is in, not the representing layer that is needed for to avoid colliders. )
    public bool isEnterTrigger; // use individually for each door. This helps with not taking over two triggers.

    private void Start()
    {
        // The whole object is disabled in the Lansman scene, so no swaps happen there.
        if (SceneManager.GetActiveScene().name == "Lansman")
        {
            gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!isEnterTrigger || other.isTrigger) // Ignore trigger colliders and non-matching triggers
        {
            return;
        }

        if (other.TryGetComponent<AvatarMaterialSwap>(out var swap)) // Ignore other door colliders
        {
            if (swap.isEnterTrigger)
            {
                return;
            }
        }

        // Shift binds tighter than &, so layer 8 tests bit 256 of the mask.
        if ((1 << other.gameObject.layer & materialSwapLayer.value) == 0)
        {
            // Ignore layers that are not listed in the LayerMask 
            return;
        }

        if (TryGetRig(other, out var rig))
        {
            rig.SwapMaterial(true); // make transparent
            Debug.Log($"[MaterialSwap] Made Transparent: {other.name}");
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (isEnterTrigger || other.isTrigger) // Ignore trigger colliders and non-matching triggers
        {
            return;
        }

        if (other.TryGetComponent<AvatarMaterialSwap>(out var swap))// Ignore other door colliders
        {
            if (!swap.isEnterTrigger)
            {
                return;
            }
        }

        if ((1 << other.gameObject.layer & materialSwapLayer.value) == 0)
        {
            // Ignore layers that are not listed in the LayerMask 
            return;
        }

        if (TryGetRig(other, out var rig))
        {
            rig.SwapMaterial(false); // make opaque
            Debug.Log($"[MaterialSwap] Reverted Material: {other.name}");
        }
    }

    private bool TryGetRig(Collider other, out IKTargetFollowVRRig rig)
    {
        rig = null;
        // Checks the parent first, then the collider itself; a rig on the parent wins.
        if (other.transform.parent != null)
        {
            rig = other.transform.parent.GetComponent<IKTargetFollowVRRig>();
        }

        if (rig == null)
        {
            rig = other.GetComponent<IKTargetFollowVRRig>();
        }

        return rig != null;
    }
}
