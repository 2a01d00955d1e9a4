/*
 * Passes a pinch slider's value, scaled by 0.1, to the tagged brush controller as its new size.
 */
using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;

public class SphereResizer : MonoBehaviour
{
    public PinchSlider slider;

    public void ResizeSphere()
    {
        // The tagged object is looked up on every call, and a slider value of 0.5 becomes size
        // 0.05.
        GameObject.FindGameObjectWithTag("BrushController").GetComponent<PaintBrushController>().ChangeSize(slider.SliderValue * .1f);
    }
}
