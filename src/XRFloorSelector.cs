/*
 * Moves the content root vertically to the height of the first detected AR plane, then resets the
 * AR session. The plane-manager subscription follows the component's enabled state.
 */
using UnityEngine;
using UnityEngine.XR.ARFoundation;

public class XRFloorSelector : MonoBehaviour
{
    [Header("Scene Root")]
    public Transform contentRoot; // Parent of all 3D content

    [Header("AR Plane Manager")]
    public ARPlaneManager arPlaneManager;

    public ARSession arSession;

    private bool floorSet = false;

    void OnEnable()
    {
        arPlaneManager.planesChanged += OnPlanesChanged;
    }

    void OnDisable()
    {
        arPlaneManager.planesChanged -= OnPlanesChanged;
    }

    void OnPlanesChanged(ARPlanesChangedEventArgs args)
    {
        // The first plane added in the first event that adds any is used, whatever its
        // orientation. floorSet is set even when contentRoot is null, so in that case the floor is
        // never applied.
        if (floorSet || args.added.Count == 0)
            return;
        SetFloorToPlane(args.added[0]);
        floorSet = true;
    }

    void SetFloorToPlane(ARPlane plane)
    {
        if (contentRoot != null)
        {
            Vector3 newPos = contentRoot.position;
            newPos.y = plane.transform.position.y;
            contentRoot.position = newPos;
            arSession.Reset();

            Debug.Log($"Floor set to AR Plane at Y = {newPos.y:F2}");
        }
    }
}
