/*
 * Each OnToggle call flips the collider's enabled state and sets the button's material to match
 * it.
 */
using UnityEngine;

public class ToggleCollider : MonoBehaviour
{
    public Collider collider;

    public Material toggledMaterial;
    public Material untoggledMaterial;
    public MeshRenderer buttonRenderer;

    public void OnToggle()
    {
        collider.enabled = !collider.enabled;

        // toggledMaterial shows while the collider is enabled.
        buttonRenderer.sharedMaterial = collider.enabled ? toggledMaterial : untoggledMaterial;
    }
}
