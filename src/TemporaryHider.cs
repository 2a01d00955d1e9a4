using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;

/// <summary>
/// Hides every child renderer and the Interactable for three seconds after Start. It then restores
/// them and removes only this component, not the GameObject.
/// </summary>
public class TemporaryHider : MonoBehaviour
{
    private Renderer[] renderers;
    private Interactable interactable;

    void Start()
    {
        renderers = GetComponentsInChildren<Renderer>();
        interactable = GetComponent<Interactable>();

        // Hide the object initially
        foreach (var rend in renderers)
        {
            rend.enabled = false;
        }

        if (interactable != null)
        {
            interactable.enabled = false; // Disable interactions
        }

        // Schedule revealing in 3 seconds
        Invoke("RevealAndDestroy", 3f);
    }

    private void RevealAndDestroy()
    {
        foreach (var rend in renderers)
        {
            rend.enabled = true; // Make it visible
        }

        if (interactable != null)
        {
            interactable.enabled = true; // Enable interactions
        }

        // Destroy this script
        Destroy(this);
    }
}
