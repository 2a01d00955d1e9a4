/*
 * Handles a rotate button. In scene designer mode, OnRotate tweens the object three levels above
 * the button directly. Otherwise it passes the step to PIPManager or MrManager, depending on
 * isClassRoom. Update can turn the button's parent to face the main camera on the horizontal plane
 * only.
 */
using UnityEngine;

public class VolumeRotateButton : MonoBehaviour
{
    /// <summary>
    /// Length in seconds of each eased rotation tween.
    /// </summary>
    private const float RotationStepDuration = 0.25f;

    public float rotateValue;
    public bool isClassRoom;
    public bool isLookAtPlayer;

    public RotationAxis axis;

    [Header("Scene Designer")] public bool isSceneDesigner;

    private void Update()
    {
        if (isLookAtPlayer)
        {
            var dst = Camera.main.transform.position;
            dst.y = transform.parent.position.y; // to not look down or up
            transform.parent.LookAt(dst);
        }
    }

    public void OnRotate()
    {
        if (isSceneDesigner)
        {
            RotateObject(rotateValue, axis);
            // The same great-grandparent that RotateObject turns is checked for a
            // RotationController, and its cooldown is reset when one is present.
            var parentRotationController = transform.parent.parent.parent.GetComponent<RotationController>();
            if (parentRotationController != null)
            {
                parentRotationController.ResetCooldown();
            }
        }
        else
        {
            if (isClassRoom)
            {
                PIPManager.instance.RotateLastItem(rotateValue,axis);
            }
            else
            {
                MrManager.instance.RotateVolumeContainer(rotateValue, axis);
            }
        }
    }


    private void RotateObject(float rotateValue, RotationAxis axis)
    {
        GameObject targetObject = transform.parent.parent.parent.gameObject;
        
        // Check if the target object has a Collider component
        var collider = targetObject.GetComponent<Collider>();
        if (collider != null && targetObject.transform == null)
        {
            targetObject.transform.position = collider.bounds.center;
        }

        // The Euler angles are read before tweening, so the Y and Z targets add rotateValue to the
        // current world angle. For example, a y of 350 plus 20 gives 370, which is passed to
        // rotateY as is.
        Vector3 eulerRotation = targetObject.transform.eulerAngles;

        switch (axis)
        {
            // X multiplies the current rotation by the step, which turns the object about its own
            // local X axis, unlike Y and Z, which add to world Euler angles.
            case RotationAxis.X:
                // Quaternion rotation
                Quaternion rotationQuaternion = Quaternion.Euler(rotateValue, 0, 0);
                Quaternion newRotation = targetObject.transform.rotation * rotationQuaternion;

                // Smoothly rotate using LeanTween
                LeanTween.rotate(targetObject, newRotation.eulerAngles, RotationStepDuration)
                    .setEase(LeanTweenType.easeOutQuad);
                break;
            case RotationAxis.Y:
                float newYRotation = eulerRotation.y + rotateValue;
                LeanTween.rotateY(targetObject, newYRotation, RotationStepDuration)
                    .setEase(LeanTweenType.easeOutQuad);
                break;
            case RotationAxis.Z:
                float newZRotation = eulerRotation.z + rotateValue;
                LeanTween.rotateZ(targetObject, newZRotation, RotationStepDuration)
                    .setEase(LeanTweenType.easeOutQuad);
                break;
            default:
                break;
        }
    }
}
