/*
 * Binds two MRTK pinch sliders to the brightness and contrast floats of one object's material.
 */
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;

public class XRayPngManager : MonoBehaviour
{
    [SerializeField]
    private GameObject materialObject; // Material transfer

    [SerializeField]
    private PinchSlider brightnessSlider;
    [SerializeField]
    private PinchSlider contrastSlider;

    private Renderer renderer;

    void Start()
    {
        renderer = materialObject.GetComponent<Renderer>();

        // Set default values
        brightnessSlider.SliderValue = 0.5f;
        contrastSlider.SliderValue = 0.5f;

        // Slider event'lerine OnValueUpdated bağlanıyor
        brightnessSlider.OnValueUpdated.AddListener(OnBrightnessChange);
        // The listeners are added after the 0.5 defaults are set, so those defaults are not
        // forwarded to the material.
        contrastSlider.OnValueUpdated.AddListener(OnContrastChange);
    }

    /// <summary>
    /// Slider değeri değiştiğinde çağrılır ve materyalin parlaklığını günceller.
    /// </summary>
    /// <param name="eventData">Sliderdan gelen yeni değer (0 - 1 arasında).</param>
    private void OnBrightnessChange(SliderEventData eventData)
    {
        if (renderer.material != null)
        {
            // Doubles the slider value, so 0.5 maps to 1 and the 0–1 range becomes 0–2.
            // Renderer.material gives this renderer its own material copy and leaves the shared
            // material unchanged.
            float adjustedValue = eventData.NewValue * 2;
            renderer.material.SetFloat("_Brightness", adjustedValue);
        }
    }

    private void OnContrastChange(SliderEventData eventData)
    {
        if (renderer.material != null)
        {
            float adjustedValue = eventData.NewValue * 2; // Ölçekleme işlemi
            renderer.material.SetFloat("_Contrast", adjustedValue);
        }
    }
}
