using System;
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;

/// <summary>
/// Picks a colour with its red, green and blue sliders and tells its listeners of each change.
/// </summary>
public class ColorPicker : MonoBehaviour
{
    public PinchSlider redSlider;
    public PinchSlider greenSlider;
    public PinchSlider blueSlider;

    public event Action<Color> onColorChanged;

    void Start()
    {
        redSlider.OnValueUpdated.AddListener(OnSliderUpdated);
        greenSlider.OnValueUpdated.AddListener(OnSliderUpdated);
        blueSlider.OnValueUpdated.AddListener(OnSliderUpdated);
    }

    void OnSliderUpdated(SliderEventData eventData)
    {
        onColorChanged?.Invoke(new Color(redSlider.SliderValue, greenSlider.SliderValue, blueSlider.SliderValue));
    }
}
