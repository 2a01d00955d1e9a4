/*
 * Scales the object by a sine wave around its starting scale; with pulseAmount 0.1 the scale
 * swings between 0.9x and 1.1x.
 */
using UnityEngine;

public class SnapPointPulseAnimation : MonoBehaviour
{
    public float pulseSpeed = 1.5f;
    public float pulseAmount = 0.1f;

    private Vector3 originalScale;

    void Start()
    {
        originalScale = transform.localScale;
    }

    void Update()
    {
        float scale = 1 + Mathf.Sin(Time.time * pulseSpeed) * pulseAmount;
        transform.localScale = originalScale * scale;
    }
}
