using Microsoft.MixedReality.Toolkit.UI;
using TMPro;
using UnityEngine;

public class SphereResizer : MonoBehaviour
{
    public PinchSlider slider;

    public void ResizeSphere()
    {
        float num = slider.SliderValue;
        GameObject.FindGameObjectWithTag("BrushController").GetComponent<PaintBrushController>().ChangeSize(num * .1f);
    }
}
