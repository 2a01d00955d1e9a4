using UnityEngine;
using Microsoft.MixedReality.Toolkit.UI;

public class DisplayMRIImageMRTK : MonoBehaviour
{
    public PinchSlider slider;
    public string imagesFolderName = "Braindata";
    public Vector3 scale = new Vector3(1f, 1f, 1f);

    private Texture2D[] images;
    private Material material;

    void Start()
    {
        material = GetComponent<Renderer>().material;
        Object[] rawImages = Resources.LoadAll(imagesFolderName, typeof(Texture2D));
        transform.localScale = scale; // Atanan boyutu ayarla

        images = new Texture2D[rawImages.Length];
        for (int i = 0; i < rawImages.Length; i++)
        {
            images[i] = (Texture2D)rawImages[i];
        }

        slider.OnValueUpdated.AddListener(OnSliderValueUpdated);
        slider.SliderValue = 0;
    }

    /// <summary>
    /// PinchSlider values run from 0 to 1 and are truncated to an index. With 10 images, 0.5 maps
    /// to 4, and only 1.0 reaches 9.
    /// </summary>
    void OnSliderValueUpdated(SliderEventData eventData)
    {
        SetImage((int)(eventData.NewValue * (images.Length - 1)));
    }

    /// <summary>
    /// Out-of-range indices are ignored, which covers every value when the folder is empty.
    /// </summary>
    void SetImage(int index)
    {
        if (index >= 0 && index < images.Length)
        {
            material.mainTexture = images[index];
        }
    }
}
