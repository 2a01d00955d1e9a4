/*
 * Lets a slicer handle be dragged by hand and keeps the slider values in step with it.
 * ObjectManipulator start and end events set and clear the shared MrManager.IsMovingSlicerWithHand
 * flag. While the flag is set, Update sends MrManager one local coordinate of the handle each
 * frame, chosen by slicerName. The slider OnSliderMove handlers return early while the flag is
 * set, so their value changes do not move the slicer back.
 */
using UnityEngine;


using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Input;

public class MrSlicerUpdateSlider : MonoBehaviour 
{
    public string slicerName;

    private void Start()
    {
        ObjectManipulator manipulator = GetComponent<ObjectManipulator>();
        // Without an ObjectManipulator on the same object, no listener is attached and the flag is
        // never set from this handle.
        if (manipulator != null)
        {
            manipulator.OnManipulationStarted.AddListener(OnObjectHandled);
            manipulator.OnManipulationEnded.AddListener(OnObjectStoppedHandling);
        }
        else
        {
            Debug.LogError("Slider Updater manipulator is null");
        }

    }

    private void OnObjectStoppedHandling(ManipulationEventData eventData)
    {
        MrManager.instance.UpdateIsMovingSlicerWithHand(false);
    }

    private void OnObjectHandled(ManipulationEventData eventData)
    {
        MrManager.instance.UpdateIsMovingSlicerWithHand(true);
    }

    void Update()
    {
        // The flag is shared by every handle, so each handle's Update reports its own position
        // while any one of them is held.
        if (MrManager.instance.IsMovingSlicerWithHand)
        {
            // Update the slider values based on the handle and plane
            switch (slicerName)
            {
                // Each plane moves along its normal axis: xy along local y, xz along local z, zy
                // along local x. Any other name reports nothing.
                case "xy":
                    MrManager.instance.UpdateSliderValues(slicerName, transform.localPosition.y);
                    break;
                case "xz":
                    MrManager.instance.UpdateSliderValues(slicerName, transform.localPosition.z);
                    break;
                case "zy":
                    MrManager.instance.UpdateSliderValues(slicerName, transform.localPosition.x);
                    break;
                default:
                    break;
            }
        }
    }

    void OnDestroy()
    {
        // Detaches the same two listeners that Start attached.
        ObjectManipulator manipulator = GetComponent<ObjectManipulator>();
        if (manipulator != null)
        {
            manipulator.OnManipulationStarted.RemoveListener(OnObjectHandled);
            manipulator.OnManipulationEnded.RemoveListener(OnObjectStoppedHandling);
        }
    }
}
