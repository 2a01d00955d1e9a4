using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

/// <summary>
/// Draws on the chalkboard with a physical marker while its tip is inside a Chalkboard-tagged
/// trigger.
/// </summary>
public class BrushMarkerTrigger : MonoBehaviour
{
    bool isInTrigger = false;
    [Range(0.001f, 0.1f)]
    public float brushSampleInterval = 0.025f;

    public Transform tip;
    public float tipRaycastDistance;

    private Collider chalkboardCollider;

    public LayerMask chalkboardLayer; // Layer to hit against all items

    private void Update()
    {
        if (PaintBrushController.instance != null)
        {
            // Outside the board in chalkboard mode, the brush follows the tip.
            if (!isInTrigger && PaintBrushController.instance.isChalkboardMode)
            {
                PaintBrushController.instance.transform.position = tip.position;
            }
        }
    }


    private void OnTriggerEnter(Collider other)
    {
        Debug.LogError("Triggered");
        if (other.CompareTag("Chalkboard"))
        {
            isInTrigger = true;
            chalkboardCollider = other;
            // Each entry starts a new sampling loop.
            StartCoroutine(CallBrushFactory());
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (other.CompareTag("Chalkboard"))
        {
            isInTrigger = false;
            chalkboardCollider = null;

            StopCoroutine(CallBrushFactory());
            PaintBrushController.instance.BrushDestroyer();
        }
    }

    /// <summary>
    /// The loop checks isInTrigger only after each wait, so it ends at its first wake after the
    /// marker exits.
    /// </summary>
    IEnumerator CallBrushFactory()
    {
        while (isInTrigger)
        {
            Debug.LogError("Marker In Trigger");

            // Ensure the chalkboard collider is detected
            if (chalkboardCollider != null)
            {
                Vector3 tipDirection = tip.forward;
                RaycastHit hit;

                // Use the layer mask in the Raycast and ignore trigger colliders
                if (Physics.Raycast(tip.position, tipDirection, out hit, tipRaycastDistance, chalkboardLayer, QueryTriggerInteraction.Ignore))
                {
                    Debug.LogError(hit.collider.name);
                    if (hit.collider.CompareTag("Chalkboard") && PaintBrushController.instance != null)
                    {
                        PaintBrushController.instance.transform.position = hit.point;
                        PaintBrushController.instance.BrushFactory();
                    }
                }
            }
            else
            {
                PaintBrushController.instance.BrushDestroyer();
            }

            yield return new WaitForSeconds(brushSampleInterval);
        }
    }
}
