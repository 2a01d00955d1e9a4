using UnityEngine;

/// <summary>
/// Eases the object's Y rotation to the nearest quarter turn once no input has arrived for
/// maxCooldownTime seconds.
/// </summary>
public class RotationController : MonoBehaviour
{
    /// <summary>
    /// Starts at 2 so the snap can happen on the first frame.
    /// </summary>
    public float cooldownTimer = 2.0f;
    public float maxCooldownTime = 2f;

    void Update()
    {
        cooldownTimer += Time.deltaTime;

        // If no user input for 2 seconds (or whatever you set it to), snap to nearest rotation
        if (cooldownTimer >= maxCooldownTime)
        {
            // Runs every frame after the timeout; the early return in the snap stops repeated
            // tweens once aligned.
            SnapToNearestYRotation();
        }
    }

    // Call this function to reset the cooldown timer
    public void ResetCooldown()
    {
        cooldownTimer = 0f;
    }

    private void SnapToNearestYRotation()
    {
        float currentYRotation = transform.eulerAngles.y;
        float[] snapAngles = { 0f, 90f, 180f, 270f };

        foreach (float angle in snapAngles)
        {
            // Within 0.1 degrees counts as already aligned.
            if (Mathf.Abs(Mathf.DeltaAngle(currentYRotation, angle)) < 0.1f)
            {
                // Already within snapping threshold
                return;
            }
        }

        // DeltaAngle handles wraparound, e.g. 350 degrees is 10 from 0, not 350.
        float closestAngle = snapAngles[0];
        float smallestDifference = Mathf.Abs(Mathf.DeltaAngle(currentYRotation, closestAngle));

        foreach (float angle in snapAngles)
        {
            float diff = Mathf.Abs(Mathf.DeltaAngle(currentYRotation, angle));
            if (diff < smallestDifference)
            {
                smallestDifference = diff;
                closestAngle = angle;
            }
        }

        // Tween takes a quarter second; a new one can start each frame while the angle is still
        // outside the threshold.
        LeanTween.rotateY(gameObject, closestAngle, 0.25f)
         .setEase(LeanTweenType.easeOutQuad);
    }
}
