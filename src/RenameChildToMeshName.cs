/*
 * Editor tools run from the component's context menu that walk every descendant of this transform
 * depth-first. One renames each child to its MeshFilter's shared mesh name, and the other removes
 * meshes and materials from MeshFilter, MeshRenderer and SkinnedMeshRenderer components. The root
 * transform itself is never changed; only its children are.
 */
using UnityEngine;

public class RenameChildToMeshName : MonoBehaviour
{
    [ContextMenu("Rename Children To Mesh Names Recursively")]
    private void RenameChildren()
    {
        RenameRecursive(transform);
    }

    private void RenameRecursive(Transform parent)
    {
        // Each child is handled before its own children, so every level below the root is visited.
        foreach (Transform child in parent)
        {
            var meshFilter = child.GetComponent<MeshFilter>();
            // Children without a mesh keep their names but are still searched.
            if (meshFilter != null && meshFilter.sharedMesh != null)
            {
                Debug.Log(child.name + " renamed to " + meshFilter.sharedMesh.name);
                child.name = meshFilter.sharedMesh.name;
            }

            RenameRecursive(child); // Recurse into children
        }
    }


    [ContextMenu("Clear Meshes and Materials From Children")]
    private void ClearMeshesAndMaterials()
    {
        ClearRecursive(transform);
    }

    private void ClearRecursive(Transform parent)
    {
        foreach (Transform child in parent)
        {
            // Clear mesh from MeshFilter
            var meshFilter = child.GetComponent<MeshFilter>();
            if (meshFilter != null)
            {
                // Only the reference is cleared; the mesh asset itself is not destroyed.
                meshFilter.sharedMesh = null;
                Debug.Log($"Cleared mesh from {child.name}");
            }

            // Clear materials from MeshRenderer
            var meshRenderer = child.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                // Assigning an empty array leaves the renderer with no material slots.
                meshRenderer.sharedMaterials = new Material[0];
                Debug.Log($"Cleared materials from {child.name}");
            }

            // Clear mesh and materials from SkinnedMeshRenderer
            var skinnedMeshRenderer = child.GetComponent<SkinnedMeshRenderer>();
            if (skinnedMeshRenderer != null)
            {
                // Skinned renderers hold their own mesh reference, separate from MeshFilter, so it
                // is cleared here as well.
                skinnedMeshRenderer.sharedMesh = null;
                skinnedMeshRenderer.sharedMaterials = new Material[0];
                Debug.Log($"Cleared skinned mesh and materials from {child.name}");
            }

            ClearRecursive(child); // Recurse into child
        }
    }

}
