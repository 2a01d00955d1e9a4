using Microsoft.MixedReality.Toolkit.Input;
using UnityEngine;

/// <summary>
/// Erases drawn trails, either all at once or only the points near where a ray from this object
/// hits a trail's collider.
/// </summary>
public class EraserController : MonoBehaviour, IMixedRealityPointerHandler
{
    public void EraseAllTrails()
    {
        // Finds only active trails in loaded scenes.
        TrailRenderer[] allTrails = FindObjectsOfType<TrailRenderer>();
        foreach (TrailRenderer trail in allTrails)
        {
            trail.Clear();
        }
    }

    public void OnPointerClicked(MixedRealityPointerEventData eventData)
    {
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hitInfo))
        {
            TrailRenderer trailRenderer = hitInfo.collider.GetComponent<TrailRenderer>();
            if (trailRenderer != null)
            {
                ErasePoints(trailRenderer, hitInfo.point);
            }
        }
    }

    /// <summary>
    /// Both pointer down and click erase, so one tap may run ErasePoints twice on the same spot.
    /// </summary>
    public void OnPointerDown(MixedRealityPointerEventData eventData)
    {
        if (Physics.Raycast(transform.position, transform.forward, out RaycastHit hitInfo))
        {
            TrailRenderer trailRenderer = hitInfo.collider.GetComponent<TrailRenderer>();
            if (trailRenderer != null)
            {
                ErasePoints(trailRenderer, hitInfo.point);
            }
        }
    }

    public void OnPointerDragged(MixedRealityPointerEventData eventData)
    {
    }

    public void OnPointerUp(MixedRealityPointerEventData eventData)
    {
    }

    /// <summary>
    /// Points within 0.1 units of the hit are moved to the world origin rather than removed, so the
    /// point count stays the same.
    /// </summary>
    private void ErasePoints(TrailRenderer trailRenderer, Vector3 erasePoint)
    {
        Vector3[] positions = new Vector3[trailRenderer.positionCount];
        trailRenderer.GetPositions(positions);

        for (int i = 0; i < positions.Length; i++)
        {
            if (Vector3.Distance(erasePoint, positions[i]) <= 0.1f)
            {
                positions[i] = Vector3.zero;
            }
        }

        trailRenderer.SetPositions(positions);
    }
}
