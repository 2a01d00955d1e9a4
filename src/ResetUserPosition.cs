/*
 * Keeps the user near a fixed start point. Start records the playspace transform, and Update
 * measures the main camera's offset from it each frame, calling ResetPosition once the camera
 * leaves a cylinder of set radius and half-height. ResetPosition puts camera and playspace back
 * and starts a coroutine that resets the AR session and moves the XR origin's camera to the start
 * point. A flag stops these coroutines from overlapping. On Meta Quest the distance check is
 * skipped, and a reset runs once in Start.
 */
using Microsoft.MixedReality.Toolkit;
using System.Collections;
using UnityEngine;
using UnityEngine.XR.ARFoundation;
using Unity.XR.CoreUtils;

public class ResetUserPosition : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so with several instances the last one to wake is kept.
    /// </summary>
    public static ResetUserPosition instance;
    private Vector3 initialPosition;
    private Quaternion initialRotation;
    /// <summary>
    /// Both limits are measured from initialPosition in world units: horizontal is a radius on the
    /// XZ plane, vertical is a distance above or below.
    /// </summary>
    [SerializeField] private float maxHorizontalDistance = 2f;
    [SerializeField] private float maxVerticalDistance = 1f;
    public ARSession arSession;
    public XROrigin xrOrigin;
    /// <summary>
    /// True while ResetSessionRoutine runs, so ResetPosition does not start a second, overlapping
    /// routine.
    /// </summary>
    private bool isResetting;

    private IEnumerator ResetSessionRoutine()
    {
        if (GlobalVariables.instance.isWebGL)
        {
            yield break; // Skip on WebGL
        }

        // On WebGL the routine ends before this flag is set, so resets there only move the camera
        // and playspace.
        isResetting = true;
        yield return new WaitForSeconds(0.5f);

        arSession.Reset();

        yield return new WaitForSeconds(0.5f);

        // Restore position
        xrOrigin.MoveCameraToWorldLocation(initialPosition);
        isResetting = false;
    }

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        if (GlobalVariables.instance.isMetaQuest)
        {
            ResetPosition();
        }
        
        initialPosition = MixedRealityPlayspace.Transform.position;
        initialRotation = MixedRealityPlayspace.Transform.rotation;
    }

    void Update()
    {
        if (Camera.main == null) return;
        // On Meta Quest the check never runs, so only the reset in Start and outside calls move
        // the user.
        if (GlobalVariables.instance.isMetaQuest) return;

        Vector3 displacement = Camera.main.transform.position - initialPosition;
        // The horizontal check uses distance on the XZ plane, not each axis: a displacement of
        // (1.5, 0.2, 1.5) gives about 2.12, which is over the default limit of 2 and triggers a
        // reset.
        float horizontalDistance = new Vector2(displacement.x, displacement.z).magnitude;
        float verticalDistance = Mathf.Abs(displacement.y);

        if (horizontalDistance > maxHorizontalDistance || verticalDistance > maxVerticalDistance)
        {
            ResetPosition();
        }
    }

    /// <summary>
    /// Playspace and main camera are both set to the same start transform, then the session reset
    /// follows unless one is already under way.
    /// </summary>
    public void ResetPosition()
    {
        // Reset camera and playspace to initial transform
        Camera.main.transform.position = MixedRealityPlayspace.Transform.position = initialPosition;
        Camera.main.transform.rotation = MixedRealityPlayspace.Transform.rotation = initialRotation;

        if (!isResetting)
            StartCoroutine(ResetSessionRoutine());
    }

    private void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;

        // Visualize horizontal distance (XZ plane) with 4 spheres in a circle
        Vector3[] directions = {
            Vector3.forward,
            Vector3.back,
            Vector3.left,
            Vector3.right
        };

        foreach (Vector3 dir in directions)
        {
            // Gizmos are centred on this object's transform, not on initialPosition, so they match
            // the checked region only when the component sits at the start point.
            Vector3 point = transform.position + new Vector3(dir.x, 0, dir.z) * maxHorizontalDistance;
            Gizmos.DrawLine(transform.position, point);
            Gizmos.DrawSphere(point, 0.05f);
        }

        // Visualize vertical distance on Y axis
        Vector3 upPoint = transform.position + Vector3.up * maxVerticalDistance;
        Vector3 downPoint = transform.position + Vector3.down * maxVerticalDistance;

        Gizmos.DrawLine(transform.position, upPoint);
        Gizmos.DrawSphere(upPoint, 0.05f);

        Gizmos.DrawLine(transform.position, downPoint);
        Gizmos.DrawSphere(downPoint, 0.05f);
    }
}
