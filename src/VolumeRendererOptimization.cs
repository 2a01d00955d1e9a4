/*
 * Each frame, scales the sampling rate of an assigned volume-rendered object by its distance from
 * the camera, except on Android and WebGL. Start picks a field-of-view value by device and falls
 * back to the main camera.
 */
using UnityEngine;
using UnityVolumeRendering;

public class VolumeRendererOptimization : MonoBehaviour
{
    public Camera mainCamera;
    public float fieldOfView = 30f;

    MeshRenderer meshRenderer;
    public VolumeRenderedObject renderedObject;

    void Start()
    {
        if (GlobalVariables.instance.isHololens)
        {
            fieldOfView = 55;
        }
        else
        { 
            fieldOfView = 120; 
        }

        if (mainCamera == null )
            mainCamera = Camera.main;
        
        meshRenderer = GetComponent<MeshRenderer>();
    }

    void Update()
    {
        // Nothing happens until renderedObject is assigned in the Inspector.
        if (meshRenderer == null || mainCamera == null || renderedObject == null)
            return;

        // Get vector from camera to object
        Vector3 toObject = transform.position - mainCamera.transform.position;

        float angle = Vector3.Angle(mainCamera.transform.forward, toObject);
        // The bias is -0.3 + 1.2 × min(distance × 0.75, 1): at 0 units it is -0.3, at 1 unit 0.6,
        // and from about 1.33 units on it stays at 0.9.
        float distance = toObject.magnitude;

        // Remap distance to lod [-0.3 to 0.9]
        float lodBias = Mathf.Lerp(-0.3f, 0.9f, Mathf.Lerp(0, 1, distance * 0.75f));

        // Not applied on Android or WebGL
        if (GlobalVariables.instance.isAndroid == false && GlobalVariables.instance.isWebGL == false)
            renderedObject.SetSamplingRateMultiplier(lodBias);
    }
}
