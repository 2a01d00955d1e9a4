using UnityEngine;
using UnityEngine.UI;
using Microsoft.MixedReality.Toolkit.UI;

public class CubeResizer : MonoBehaviour
{

    public PinchSlider slider;
    public GameObject cube;
    public Material white;
    public Material red;
    public Material green;

    /// <summary>
    /// Only Y and Z follow the slider, while X stays at 0.1. A slider value of 0.5 gives a scale of
    /// (0.1, 0.05, 0.05).
    /// </summary>
    public void ResizeCube()
    {
        float scaleMultiplier = slider.SliderValue;
        cube.transform.localScale = new Vector3(0.1f, scaleMultiplier * 0.1f, scaleMultiplier * 0.1f);
    }

    /// <summary>
    /// Any name other than these three leaves the material unchanged. The renderer used is this
    /// object's own, not the cube field's.
    /// </summary>
    public void ChangeColor(string color)
    {
        if (color == "white")
        {
            gameObject.GetComponent<MeshRenderer>().material = white;
        }

        if (color == "red")
        {
            gameObject.GetComponent<MeshRenderer>().material = red;
        }

        if (color == "green")
        {
            gameObject.GetComponent<MeshRenderer>().material = green;
        }
    }
}
