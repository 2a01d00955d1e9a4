using UnityEngine;

/// <summary>
/// Spins the object around its own up axis at 25 degrees per second, independent of frame rate.
/// </summary>
public class ObjectRotator : MonoBehaviour
{
    private float rotationSpeed = 25.0f; // Rotation speed in degrees per second

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Rotate the object around its up (y-axis) axis
        transform.Rotate(Vector3.up, Time.deltaTime * rotationSpeed);
    }
}
