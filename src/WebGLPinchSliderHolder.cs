/*
 * Links a PinchSlider-tagged collider to the PinchSlider that clicks should move.
 */
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;

public class WebGLPinchSliderHolder : MonoBehaviour
{
    public PinchSlider pinchSlider;
}
