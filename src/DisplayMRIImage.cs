using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Shows one texture from a Resources folder at a time on this object's material, chosen by a
/// whole-number UI slider.
/// </summary>
public class DisplayMRIImage : MonoBehaviour
{
    public Slider slider;
    public string imagesFolderName = "Braindata";
    public Vector3 scale = new Vector3(1f, 1f, 1f);

    private Texture2D[] images;
    private Material material;

    void Start()
    {
        // Renderer.material gives this object its own instance, so swapping textures leaves other
        // users of the material untouched.
        material = GetComponent<Renderer>().material;
        Object[] rawImages = Resources.LoadAll(imagesFolderName, typeof(Texture2D));
        Debug.Log("Loaded images count: " + rawImages.Length);
        transform.localScale = scale; // Set Scale

        images = new Texture2D[rawImages.Length];
        for (int i = 0; i < rawImages.Length; i++)
        {
            images[i] = (Texture2D)rawImages[i];
        }

        slider.minValue = 0;
        // With N images the slider spans 0..N-1. An empty folder gives a maximum of -1, and
        // SetImage then rejects every index.
        slider.maxValue = images.Length - 1;
        slider.wholeNumbers = true;
        slider.onValueChanged.AddListener(OnSliderValueChanged);
        slider.value = 0;

        // Set the camera and quad's position
        SetCameraAndQuadPosition();
    }

    /// <summary>
    /// Moves the main camera to (0,0,-10) and puts this quad 2 units along its forward. The 3x3
    /// scale replaces the scale set in Start.
    /// </summary>
    private void SetCameraAndQuadPosition()
    {
        // Ensure the camera points at the quad
        Camera.main.transform.position = new Vector3(0, 0, -10); // Pozisyon
        Camera.main.transform.LookAt(transform);

        // Position the quad in front of the camera
        Transform quadTransform = transform;
        quadTransform.position = new Vector3(0, 0, 0);

        // Set distance from camera
        float distanceFromCamera = 2f;
        quadTransform.position = Camera.main.transform.position + Camera.main.transform.forward * distanceFromCamera;

        // Set the scale of the quad
        float quadWidth = 3f;
        float quadHeight = 3f;
        quadTransform.localScale = new Vector3(quadWidth, quadHeight, 1);
    }

    void OnSliderValueChanged(float value)
    {
        Debug.Log("Slider value changed: " + value);
        SetImage((int)value);
    }

    void SetImage(int index)
    {
        if (index >= 0 && index < images.Length)
        {
            Debug.Log("Setting image at index: " + index);
            material.mainTexture = images[index];
        }
        else
        {
            Debug.LogWarning("Invalid image index: " + index);
        }
    }
}
