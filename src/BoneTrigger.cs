using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Scoring slot for one bone type. While a game is running, it accepts a matching GameBodyPart,
/// snaps it back to its stored local transform, locks it in place and adds a point.
/// </summary>
public class BoneTrigger : MonoBehaviour
{
    public BoneType boneType;
    AudioSource boneSFX;
    public MeshRenderer meshRenderer;

    void Start()
    {
        boneSFX = GetComponent<AudioSource>();
    }

    private void OnTriggerEnter(Collider other)
    {
        Debug.LogError($"{other.tag}");
        // Parts that touch the slot between rounds are ignored, so they never score.
        if (!BoneGameManager.instance.isInGame)
        {
            return;
        }
        GameBodyPart part;

        if (other.CompareTag("BodyPart") && other.TryGetComponent(out part))
        {
            // A part of a different bone type passes through untouched.
            if (part.boneType != boneType)
            {
                return;
            }


            part.transform.SetParent(null);

            Transform partTransform = other.transform;
            Transform partParent = partTransform.parent;

            if (partTransform == null)
            {
                Debug.LogError("Body part transform is null!");
            }

            // Restore the parent and sibling index first, because startPos, startRot and
            // startScale are local to initialParent.
            part.transform.SetParent(part.initialParent);
            part.transform.SetSiblingIndex(part.siblingIndex); // Optional: if you need to maintain the order
            partTransform.localPosition = part.startPos; // Reset position to start
            partTransform.localRotation = Quaternion.Euler(part.startRot); // Reset rotation to start
            partTransform.localScale = part.startScale;

            // End the grab before disabling the manipulator so the hand no longer holds the part.
            if (part.TryGetComponent(out Microsoft.MixedReality.Toolkit.UI.ObjectManipulator manipulator))
            {
                manipulator.ForceEndManipulation();
                manipulator.enabled = false;
                if(WebGLController.instance != null)
                {
                    WebGLController.instance.ReleaseObject();
                }
            }

            if (part.rb != null)
            {
                part.rb.velocity = Vector3.zero;
                part.rb.angularVelocity = Vector3.zero;
                // All position and rotation axes are frozen so physics can no longer move the
                // placed part.
                part.rb.constraints = RigidbodyConstraints.FreezeRotation | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezePositionZ;
            }

            BoneGameManager.instance.points++;
            BoneGameManager.instance.UpdateDescription(part.partName, part.description);
            // SwapMaterial(true) also disables the part's own collider, so the same part cannot
            // enter again and score twice.
            part.SwapMaterial(true);
            if (boneSFX != null && boneSFX.clip != null)
            {
                boneSFX.PlayOneShot(boneSFX.clip);
            }

            // Hide the slot's marker once it is filled.
            if (meshRenderer != null)
            {
                meshRenderer.enabled = false;
            }
            if (transform.childCount > 0)
            {
                transform.GetChild(0).gameObject.SetActive(false);
            }
        }
    }
}
