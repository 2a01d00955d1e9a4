/*
 * Shows, hides or flips the active state of one assigned object. Each method only logs a warning
 * when no target is assigned.
 */
using UnityEngine;

public class QuadTransformActivate : MonoBehaviour
{
    [Header("Aktif/Pasif edilecek Transform")]
    public Transform targetTransform;

    public void EnableTarget()
    {
        if (targetTransform != null)
        {
            targetTransform.gameObject.SetActive(true);
        }
        else
        {
            Debug.LogWarning("Target Transform atanmamış!");
        }
    }

    public void DisableTarget()
    {
        if (targetTransform != null)
        {
            targetTransform.gameObject.SetActive(false);
        }
        else
        {
            Debug.LogWarning("Target Transform atanmamış!");
        }
    }

    public void ToggleTarget()
    {
        if (targetTransform != null)
        {
            // activeSelf is the object's own flag, so toggling flips it even while an inactive
            // parent keeps it hidden.
            bool isActive = targetTransform.gameObject.activeSelf;
            targetTransform.gameObject.SetActive(!isActive);
        }
        else
        {
            Debug.LogWarning("Target Transform atanmamış!");
        }
    }
}
