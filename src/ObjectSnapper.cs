/*
 * Snaps one GameObject onto this transform in one of two modes. In the default mode, Update polls
 * the distance to an inspector-assigned snapObj, and LateUpdate clears hasSnapped once that object
 * drifts beyond snapDistance. With isEnvironmentKit set, trigger contacts choose the object
 * instead, filtered by ignoreObject, a name, ignoreSnapLayer and a SnapableObject size class.
 * SnapObject ends any hand manipulation, rests the object's combined renderer bottom on the point
 * plus snapOffset, sets its rotation and hides this point's mesh. SnappedObjectPositionProtection
 * tracks the last kit object and releases it, restoring its layer and the mesh, once it is more
 * than 0.4 units away.
 */
using Microsoft.MixedReality.Toolkit.UI;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ObjectSnapper : MonoBehaviour
{
    public float snapDistance = 0.1f;

    public bool isEnvironmentKit;

    public GameObject snapObj;
    public Vector3 snapOffset;

    private bool hasSnapped = false;

    public bool isSnapToTransform;
    public GameObject ignoreObject;
    public LayerMask ignoreSnapLayer;

    [Space]
    public bool useSnapRotation;
    public Vector3 snapRotation;

    public MeshRenderer meshRenderer;
    public bool isSmallObjectSnapper;
    private bool canEnableMeshRenderer = true;

    public SnapPointChildControl childControlVisual;

    private void Update()
    {
        // While snapped in transform mode, the object is pinned to this point's position and
        // rotation every frame, so it cannot be moved away.
        if (isSnapToTransform && hasSnapped)
        {
            snapObj.transform.position = this.transform.position;
            snapObj.transform.rotation = this.transform.rotation;
        }

        // Called here with no SnapableObject, so only the release check runs; the branches that
        // record an object are reached only through SnapObject.
        if (!isSnapToTransform)
            SnappedObjectPositionProtection();

        if (isEnvironmentKit)
            return;

        // Default mode only. hasSnapped is set before SnapObject runs, so this snap happens once
        // until LateUpdate clears the flag.
        if (!hasSnapped && Vector3.Distance(snapObj.transform.position, transform.position) <= snapDistance)
        {
            hasSnapped = true;
            SnapObject();
        }
    }

    private void OnTriggerEnter(Collider other)
    {
        if (!isEnvironmentKit)
            return;

        if (ignoreObject != null && other.gameObject == ignoreObject)
        {
            return;
        }

        if (other.name == "box display")
            return;

        // Layer bitmask test: an object on layer 8 gives 1 << 8 = 256, and a nonzero AND with the
        // mask means that layer is ignored.
        if (((1 << other.gameObject.layer) & ignoreSnapLayer) != 0)
        {
            return;
        }

        // An object whose pivot, lowered by offsetY, already lies within snapDistance is treated
        // as resting here and is left alone. For example, pivot y 1.05 with offsetY 0.05 gives
        // 1.0, which is distance 0 from a point at y 1.0.
        if (other.gameObject.TryGetComponent<SnapableObject>(out SnapableObject snapableObject))
        {
            // Adjust for pivot offset by subtracting the offsetY
            Vector3 adjustedObjectPosition = other.gameObject.transform.position - Vector3.up * snapableObject.offsetY;

            // Check the distance to the snap point
            if (Vector3.Distance(adjustedObjectPosition, transform.position) <= snapDistance)
            {
                return;
            }
        }

        // Only one object is held at a time; later entries are ignored until OnTriggerExit or the
        // distance release clears hasSnapped.
        if (hasSnapped)
            return;

        Debug.Log($"Snapped: {other.gameObject}");
        // Whatever passed the filters becomes the candidate; SnapObject may still reject it and
        // set snapObj back to null.
        snapObj = other.gameObject;

        SnapObject();
    }

    private void OnTriggerExit(Collider other)
    {
        if (!isEnvironmentKit)
            return;

        if (ignoreObject != null && other.gameObject == ignoreObject)
        {
            return;
        }

        if (((1 << other.gameObject.layer) & ignoreSnapLayer) != 0)
        {
            return;
        }
        // If exiting the current snapObj, mark as not snapped
        if (hasSnapped && other.gameObject == snapObj)
        {
            hasSnapped = false;
        }

    }

    /// <summary>
    /// Selects the facing direction that GetDirection returns for AdjustPositionAccordingToWall.
    /// </summary>
    public enum WallPosition
    {
        None,
        Left,
        Right,
        Front,
        Back,
    }

    public WallPosition wallPosition;

    /// <summary>
    /// Holds a small object's layer from before it was moved to layer 31, so it can be put back on
    /// release.
    /// </summary>
    [SerializeField] private int snapObjBaseLayer;

    /// <summary>
    /// The kit object last accepted through SnapObject; while it is set, the distance release below
    /// is checked every frame.
    /// </summary>
    [SerializeField] private GameObject previouslySnapObj;
    private void SnappedObjectPositionProtection(SnapableObject snapableObject = null)
    {
        // A fixed 0.4-unit limit, separate from snapDistance, decides when a kit object counts as
        // taken away.
        if (previouslySnapObj != null)
        {
            // Calculate the distance between the current snapper and the previously snapped kit
            float distance = Vector3.Distance(previouslySnapObj.transform.position, transform.position);

            // If either the current snapper or the previously snapped kit is moved far away (> 0.4f)
            if (distance > 0.4f)
            {
                // Reset snapObj and mark as not snapped
                snapObj = null;
                hasSnapped = false;
            }
        }

        // Release path: this object's own MeshRenderer is shown again and the object's saved layer
        // is restored.
        if (snapObj == null && previouslySnapObj != null)
        {
            gameObject.GetComponent<MeshRenderer>().enabled = true;
            previouslySnapObj.gameObject.layer = snapObjBaseLayer;
            previouslySnapObj = null;
        }
        else if (snapObj != null && snapableObject != null && snapableObject.isSmallObject)
        {
            // A small object is moved to layer 31 while it sits here; its previous layer is kept
            // in snapObjBaseLayer.
            snapObjBaseLayer = snapObj.gameObject.layer;
            previouslySnapObj = snapObj;
            snapObj.gameObject.layer = 31;
        }
        else if (snapObj != null && snapableObject != null && !snapableObject.isSmallObject)
        {
            // A large object is only remembered; its layer is not changed.
            previouslySnapObj = snapObj;
        }
    }

    /// <summary>
    /// Applies the snap: filters kits by small or large, ends any hand grab, places the object with
    /// its lowest renderer bound on the point, then sets the rotation.
    /// </summary>
    private void SnapObject()
    {
        SnapableObject snapableObject = null;

        if (isEnvironmentKit)
        {
            if (snapObj.TryGetComponent<SnapableObject>(out SnapableObject _snapableObject))
            {
                snapableObject = _snapableObject;
            }

            // A kit takes only SnapableObjects whose size class matches this snapper; anything
            // else stays in the hand and snapObj is cleared.
            if (snapableObject == null || snapableObject.isSmallObject != isSmallObjectSnapper)
            {
                snapObj = null;
                return;
            }

            // Records the accepted kit object, and moves it to layer 31 if it is small, before it
            // is placed.
            SnappedObjectPositionProtection(snapableObject);
        }

        // In default mode snapObj is the assigned object, and this check is the only guard before
        // it is used.
        if (snapObj == null)
            return;

        // Ending the grab before the object is placed stops the hand from pulling it back off the
        // point in the same frame.
        ForceReleaseObject(snapObj);

        if (!isSnapToTransform)
        {
            // Sets the wall-facing rotation before the bounds are read, so the measured bottom
            // reflects that orientation.
            AdjustPositionAccordingToWall(snapObj);
        }

        Renderer[] renderers = snapObj.GetComponentsInChildren<Renderer>();

        // Without renderers, the method returns before placing anything, and the hasSnapped
        // assignment at the end is skipped.
        if (renderers.Length == 0)
            return;

        Bounds combinedBounds = renderers[0].bounds;
        for (int i = 1; i < renderers.Length; i++)
        {
            combinedBounds.Encapsulate(renderers[i].bounds);
        }

        float boundsBottomY = combinedBounds.min.y;

        float pivotY = snapObj.transform.position.y;

        // Worked example: bounds min.y 0.8 and pivot y 1.0 give 0.2; with the point at y 0.5 and
        // no offset, the pivot goes to 0.7, so the bottom rests at 0.5.
        float pivotToBottom = pivotY - boundsBottomY;

        Debug.Log($"[SnapObject Debug] boundsBottomY: {boundsBottomY}, pivotY: {pivotY}, pivotToBottom: {pivotToBottom}");

        // Calculate target position adding pivot-to-bottom offset
        Vector3 desiredSnapPosition = transform.position + snapOffset;
        desiredSnapPosition.y += pivotToBottom;

        // In transform mode the position comes from the final step below and from Update instead.
        if (!isSnapToTransform)
        {
            snapObj.transform.position = desiredSnapPosition;
        }
        // Set on every snap that gets past the renderer check.
        WebGLController.instance.leftClickInhibiting = true;


        if (snapableObject != null && snapableObject.isSmallObject)
        {
            // Small objects are reparented to this point's grandparent, which makes the
            // localRotation below relative to that parent.
            snapObj.transform.parent = transform.parent.parent;

        }
        if (snapableObject != null)
        {
            if (snapableObject.childSnapperParent != null)
            {
                snapableObject.childSnapperParent.SetActive(true);
            }

            if (snapableObject.enableMoveButton != null)
            {
                snapableObject.enableMoveButton.SetActive(true);
            }

            // Marks the object's own cso component as snapped.
            snapableObject.cso.hasSnapped = true;
        }



        // Apply the configured snap rotation in local space
        if (useSnapRotation)
        {
            snapObj.transform.localRotation = Quaternion.Euler(snapRotation);
        }

        // Match the snap point's rotation exactly
        if (isSnapToTransform)
        {
            snapObj.transform.rotation = transform.rotation;
        }

        // Runs after the snap rotation, so in kit mode the point's world rotation always wins.
        if (isEnvironmentKit)
        {
            snapObj.transform.rotation = transform.rotation;
        }

        // Hides this point's marker; the release path in SnappedObjectPositionProtection shows it
        // again.
        meshRenderer.enabled = false;

        // Hosted on GlobalVariables.instance, so the timer keeps running even if this object is
        // disabled.
        GlobalVariables.instance.StartCoroutine(DelayMeshRendererEnable());

        // Ensure final position is applied after rotation
        if (isSnapToTransform)
        {
            snapObj.transform.position = transform.position;
            snapObj.transform.rotation = transform.rotation;
        }

        hasSnapped = true;
    }

    /// <summary>
    /// Clears canEnableMeshRenderer for half a second after each snap.
    /// </summary>
    IEnumerator DelayMeshRendererEnable()
    {
        canEnableMeshRenderer = false;
        yield return new WaitForSeconds(0.5f);
        canEnableMeshRenderer = true;
    }

    /// <summary>
    /// Ends the current grab, then keeps the manipulator disabled for 0.025 s, so the hand cannot
    /// pick the object up again in that short window.
    /// </summary>
    private void ForceReleaseObject(GameObject obj)
    {
        var manipulator = obj.GetComponent<ObjectManipulator>();
        if (manipulator != null)
        {
            manipulator.ForceEndManipulation();
            manipulator.enabled = false;

            GlobalVariables.instance.StartCoroutine(ReenableManipulator(manipulator));
        }
    }

    private IEnumerator ReenableManipulator(ObjectManipulator manipulator)
    {
        yield return new WaitForSeconds(0.025f);
        manipulator.enabled = true;
    }

    /// <summary>
    /// Only the rotation changes here: the object looks along the wall direction.
    /// </summary>
    private void AdjustPositionAccordingToWall(GameObject objToRotate)
    {
        Vector3 direction = GetDirection(wallPosition);

        print("Wall Position: " + wallPosition.ToString());

        objToRotate.transform.rotation = Quaternion.LookRotation(direction);


        print("Adjusted Rotation: " + transform.rotation.eulerAngles.ToString());
    }


    /// <summary>
    /// Each wall maps to the direction pointing away from it; for example, Left gives +x. None
    /// gives a zero vector, and Back or any unlisted value gives forward.
    /// </summary>
    private Vector3 GetDirection(WallPosition side)
    {
        switch (side)
        {
            case WallPosition.None:
                return Vector3.zero;
            case WallPosition.Left:
                return Vector3.right;
            case WallPosition.Right:
                return Vector3.left;
            case WallPosition.Front:
                return Vector3.back;
            case WallPosition.Back:
            default:
                return Vector3.forward;
        }
    }


    /// <summary>
    /// Runs after Update. Once the object is more than snapDistance away, the flag clears so Update
    /// can snap it again when it comes back; for example, with 0.1, a gap of 0.15 releases it.
    /// </summary>
    private void LateUpdate()
    {
        // Prefab logic
        if (isEnvironmentKit)
            return;

        // Regular snapper logic
        if (hasSnapped && Vector3.Distance(snapObj.transform.position, transform.position) > snapDistance)
        {
            hasSnapped = false;
        }
    }
}
