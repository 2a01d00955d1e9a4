using UnityEngine;

public class MrSlicerSliderUI : MonoBehaviour
{
    public string plane;

    // Method called when value change with UnityEngine.UI Slider
    public void OnSliderMove(float value)
    {
        if (MrManager.instance.IsMovingSlicerWithHand) return;

        // The offset is clamped to ±0.48. For example, value 1 gives 0.48 instead of 0.5.
        MrManager.instance.MoveSlicer(plane, Mathf.Clamp(value - 0.5f, -0.48f, 0.48f));
    }
}
