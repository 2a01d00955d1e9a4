using UnityEngine;

public class HeartbeatScaler : MonoBehaviour
{
    // Properties to control the scaling behavior
    public float maxScale = 1.2f;
    public float minScale = 1.0f;
    public float cycleDuration = 1.0f; // Duration of one heartbeat cycle
    public float pauseDuration = 0.5f; // Duration of the pause between cycles

    private float time;

    void Update()
    {
        time += Time.deltaTime; // Track time

        // Calculate the scale factor as a linear ramp over each cycle
        float t = time % (cycleDuration + pauseDuration) / (cycleDuration + pauseDuration);
        float scaleFactor = Mathf.Lerp(minScale, maxScale, t);

        // Apply the scale factor to the object
        Vector3 newScale = transform.localScale;
        // Only the x axis is written, so y and z keep whatever values they already had.
        newScale.x = scaleFactor;
        transform.localScale = newScale;
    }
}
