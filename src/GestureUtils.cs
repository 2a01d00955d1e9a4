using Microsoft.MixedReality.Toolkit.Utilities;

/// <summary>
/// Pinch and grab each read the same hand, and the two thresholds are tuned separately.
/// </summary>
public static class GestureUtils
{
    private const float PinchThreshold = 0.7f;  // Threshold for detecting pinch
    private const float GrabThreshold = 0.4f;   // Threshold for detecting grab


    public static bool IsPinching(Handedness trackedHand)
    {

        // Strictly greater than 0.7, so a reading of exactly 0.7 is not a pinch.
        return HandPoseUtils.CalculateIndexPinch(trackedHand) > PinchThreshold;
    }

    /// <summary>
    /// All five finger curls must exceed 0.4, so one straightened finger means no grab.
    /// </summary>
    public static bool IsGrabbing(Handedness trackedHand)
    {
        // Measure finger curls to determine if the fist is formed
        return HandPoseUtils.IndexFingerCurl(trackedHand) > GrabThreshold && HandPoseUtils.MiddleFingerCurl(trackedHand) > GrabThreshold && HandPoseUtils.RingFingerCurl(trackedHand) > GrabThreshold && HandPoseUtils.PinkyFingerCurl(trackedHand) > GrabThreshold && HandPoseUtils.ThumbFingerCurl(trackedHand) > GrabThreshold;
    }
}
