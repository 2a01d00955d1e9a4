/*
 * Scales a child visual by a factor of its remembered original scale and keeps this object's
 * BoxCollider wrapped around the child's mesh renderers. Awake records the original scale and the
 * child's initial world size. Increase, decrease and direct scale changes all end in FitCollider,
 * which recomputes the collider and label position, and onScaleChanged reports the factor.
 * ApplyReferenceCollider fits the child to a reference collider chosen by the SnapableObject flags
 * and then makes the result the new original scale.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;

public class ObjectScaler : MonoBehaviour
{
    public Transform toScaleObject;
    public Transform toScaleObjectLabel;
    public float labelMoveAmount;

    // Store the initial scale
    [HideInInspector] public Vector3 originalScale;
    public bool isTinyObject;

    /// <summary>
    /// Step counter used only by IncreaseScale and DecreaseScale; a direct ChangeScale call does
    /// not update it, so the next step continues from the old factor.
    /// </summary>
    private float currentScaleFactor = 1f;

    [Header("Scale Ayarları")]
    [Tooltip("Artırma/Azaltma işlemlerinde kullanılacak step değeri")]
    public float scaleStep = 0.1f;
    /// <summary>
    /// From 1.0 with a step of 0.1, ten increases reach 2 and further ones stay there; the sixth
    /// decrease gives 0.4, which is clamped to 0.45.
    /// </summary>
    const float minScale = 0.45f;
    const float maxScale = 2f;
    
    private SnapableObject snapable;
    
    private BoxCollider ownCollider;
    private Vector3 initialWorldSize;

    [Tooltip("Stand objeleri için referans prefab üzerindeki BoxCollider")]
    public BoxCollider standReferenceCollider;
    [Tooltip("Small objeler için referans prefab üzerindeki BoxCollider")]
    public BoxCollider smallReferenceCollider;

    public event Action<float> onScaleChanged;

    void Awake()
    {
        snapable = GetComponent<SnapableObject>();
        ownCollider = GetComponent<BoxCollider>();
        if (toScaleObject != null)
        {
            originalScale = toScaleObject.localScale;

            var renderers = toScaleObject.GetComponentsInChildren<MeshRenderer>();
            if (renderers.Length > 0)
            {
                // Starting from the first renderer's bounds keeps the world origin out of the
                // union, which an empty Bounds would include.
                Bounds b = renderers[0].bounds;
                foreach (var r in renderers)
                    b.Encapsulate(r.bounds);

                // Set only when at least one renderer exists; otherwise it stays zero, and
                // ApplyReferenceCollider stops before dividing by it.
                initialWorldSize = b.size;
            }
        }
    }

    void Start()
    {
        FitCollider();
    }

    public void IncreaseScale()
    {
        currentScaleFactor += scaleStep;
        currentScaleFactor = Mathf.Clamp(currentScaleFactor, minScale, maxScale);
        ChangeScale(currentScaleFactor);
    }

    public void DecreaseScale()
    {
        currentScaleFactor -= scaleStep;
        currentScaleFactor = Mathf.Clamp(currentScaleFactor, minScale, maxScale);
        ChangeScale(currentScaleFactor);
    }

    void OnValidate()
    {
        if (toScaleObject != null)
        {
            // This is an editor callback, so the original scale follows the child's current scale
            // whenever Inspector values change.
            originalScale = toScaleObject.localScale;
        }
    }

    public void ChangeScale(float value)
    {
        // Scales relative to the original scale, not the current one, so repeated calls with 1.5
        // do not compound.
        toScaleObject.localScale = originalScale * value;
        FitCollider();
        onScaleChanged?.Invoke(value);
    }
    
    [ContextMenu("Fit Collider")]
    public void FitCollider()
    {
        if (toScaleObject == null)
            return;

        var renderers = toScaleObject.GetComponentsInChildren<MeshRenderer>();
        if (renderers.Length == 0)
            return;

        Bounds worldBounds = renderers[0].bounds;
        foreach (var r in renderers)
            worldBounds.Encapsulate(r.bounds);

        // World bounds are converted into this object's local space because BoxCollider center and
        // size are local.
        ownCollider.center = transform.InverseTransformPoint(worldBounds.center);
        
        var worldSize = worldBounds.size; 
        // InverseTransformVector can return negative components under a mirrored scale, so the
        // absolute values are taken.
        var localSize = transform.InverseTransformVector(worldSize);
        ownCollider.size = new Vector3(
            Mathf.Abs(localSize.x),
            Mathf.Abs(localSize.y),
            Mathf.Abs(localSize.z)
        );

        if (toScaleObjectLabel != null)
        {
            // The label sits above the collider's top; this is computed before the tiny-object
            // stretch, so the label ignores that stretch.
            float topY = ownCollider.center.y + ownCollider.size.y * 0.5f;
            toScaleObjectLabel.localPosition = new Vector3(0, topY + labelMoveAmount, 0);
        }

        if (isTinyObject)
        {
            // Makes tiny objects four times as tall to hit; for example, a height of 0.05 becomes
            // 0.2.
            ownCollider.size = new Vector3(ownCollider.size.x, ownCollider.size.y * 4f, ownCollider.size.z);
        }
    }
    
    [ContextMenu("Apply Reference Scale")]
    public void ApplyReferenceCollider()
    {
        // A stand takes priority over a small object; if neither flag is set, the result is null
        // and the method does nothing.
        BoxCollider referenceCollider = snapable.isStand ? standReferenceCollider : 
                                        snapable.isSmallObject ? smallReferenceCollider : null;
        if (referenceCollider == null || toScaleObject == null)
            return;
        
        ownCollider.center = referenceCollider.center;
        ownCollider.size = referenceCollider.size;
        
        if (initialWorldSize == Vector3.zero)
            return;
        
        // The smallest ratio makes the child fit on all three axes; for example, a 1×2×1 collider
        // over a 0.5×0.5×2 size gives min(2, 4, 0.5) = 0.5.
        float scale = Mathf.Min(
            ownCollider.size.x / initialWorldSize.x,
            ownCollider.size.y / initialWorldSize.y,
            ownCollider.size.z / initialWorldSize.z
        );
        
        toScaleObject.localScale = originalScale * scale;
        
        FitCollider();
        // Makes the fitted size the new base, so later ChangeScale factors apply on top of it.
        originalScale = toScaleObject.localScale;
    }
}
