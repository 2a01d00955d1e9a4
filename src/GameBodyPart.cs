using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Grabbable body part that remembers its local start transform and original parent so it can be
/// restored.
/// </summary>
public class GameBodyPart : MonoBehaviour
{
    public Rigidbody rb;
    public Microsoft.MixedReality.Toolkit.UI.ObjectManipulator om;
    public BoneType boneType;
    List<MeshRenderer> meshRenderers;
    public Material opaque;
    public Material translucent;
    public string partName;
    [TextArea(15, 20)]
    public string description;


    [Space, Header("Local Space Positions")]
    public Vector3 startPos;
    public Vector3 startRot;
    public Vector3 startScale;

    [Header("Parent")]
    public Transform initialParent; 
    public int siblingIndex;


    void Start()
    {
        // Captured at Start, which overwrites any parent or sibling index set in the inspector.
        initialParent = transform.parent;
        siblingIndex = transform.GetSiblingIndex();

        meshRenderers = GetComponentsInChildren<MeshRenderer>().ToList();
        if(TryGetComponent(out MeshRenderer mr))
        {
            meshRenderers.Add(mr);
        }

        // This is a global physics setting: objects on layer 9 stop colliding with each other
        // everywhere. Repeating it for each part changes nothing.
        Physics.IgnoreLayerCollision(9, 9);
        // Inspector values are kept unless both are zero. A part meant to start at the origin with
        // no rotation therefore takes its current transform.
        if (startPos == Vector3.zero && startRot == Vector3.zero)
        {
            startPos = transform.localPosition;
            startRot = transform.localRotation.eulerAngles;
        }

        // Scale is always taken from the scene, never from the inspector.
        startScale = transform.localScale;
    }

    [ContextMenu("Save Current Local Transform")]
    public void SaveCurrentLocalTransform()
    {
        startPos = transform.localPosition;
        startRot = transform.localRotation.eulerAngles;
        Debug.Log($"{name} - Local Pos: {startPos}, Local Rot: {startRot}");
    }

    [ContextMenu("Find References")]
    public void FindReferences()
    {
        if (gameObject.TryGetComponent(out Microsoft.MixedReality.Toolkit.UI.ObjectManipulator _om))
        {
            om = _om;
        }
        if (gameObject.TryGetComponent(out Rigidbody _rb))
        {
            rb = _rb;
        }
    }

    /// <summary>
    /// Opaque marks a placed part and disables its collider. Translucent enables the collider again
    /// so the part can be grabbed and placed.
    /// </summary>
    public void SwapMaterial(bool isOpaque)
    {
        foreach (var mr in meshRenderers)
        {
            if (mr != null)
            {
                // Swap to opaque or translucent material based on the parameter
                mr.sharedMaterial = isOpaque ? opaque : translucent;
            }
        }
        var col = gameObject.GetComponent<Collider>();

        if (col != null)
        {
            col.enabled = !isOpaque;
        }
    }


    /// <summary>
    /// Waits time seconds, then swaps the material. The swap is abandoned if scattering starts
    /// meanwhile.
    /// </summary>
    public IEnumerator SwapMaterialRoutine(bool isOpaque, float time)
    {
        float elapsed = 0f;
        while (elapsed < time && !BoneGameManager.instance.isScattering)
        {
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Only swap if scattering has not started
        if (!BoneGameManager.instance.isScattering)
        {
            // During a game the result is always translucent, whatever isOpaque says.
            SwapMaterial(isOpaque && !BoneGameManager.instance.isInGame);
        }
    }

    public void UpdateDescription()
    {
        if (BoneGameManager.instance != null)
        {
            BoneGameManager.instance.UpdateDescription(partName, description);
        }
    }

    // Method to reset to start position
    public void ResetToStartPosition()
    {
        transform.localPosition = startPos;
        transform.localRotation = Quaternion.Euler(startRot);
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
    }

    // Coroutine to lerp to the start position over a duration
    public IEnumerator LerpToStartPosition(float duration = 1f)
    {
        Vector3 initialPos = transform.localPosition;
        Quaternion initialRot = transform.localRotation;
        Vector3 targetPos = startPos;
        Quaternion targetRot = Quaternion.Euler(startRot);

        float elapsed = 0f;
        while (elapsed < duration)
        {
            float t = elapsed / duration;
            transform.localPosition = Vector3.Lerp(initialPos, targetPos, t);
            transform.localRotation = Quaternion.Slerp(initialRot, targetRot, t);
            elapsed += Time.deltaTime;
            yield return null;
        }

        transform.localPosition = targetPos;
        transform.localRotation = targetRot;
        if (rb != null)
        {
            rb.velocity = Vector3.zero;
            rb.angularVelocity = Vector3.zero;
        }
    }

    public void ResetToStartPositionByLerping(float duration = 1)
    {
        // This stops every coroutine on this component, including a pending SwapMaterialRoutine,
        // not only an earlier lerp.
        StopAllCoroutines();
        StartCoroutine(LerpToStartPosition(duration));
    }
}
