/*
 * Detects a left-hand thumbs-up from MRTK hand joint poses and toggles two objects to opposite
 * states. IsThumbsUp requires the palm, thumb tip and index tip to be tracked and the thumb to
 * point mostly upward in world space. It then uses IsFingerExtended to reject the pose if any of
 * the other four fingertips points along the palm's up axis. OnLeftHandThumbsUp is the entry
 * point, and Quit closes the application.
 */
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Utilities;
using Unity.XR.CoreUtils;
using UnityEngine;

public class ThumbsUpDetector : MonoBehaviour
{
    public GameObject objectToActivate;// Reference to the object to activate
    public GameObject objectToDeactivate;

    private bool IsThumbsUp(Handedness hand)
    {
        // Check if thumb is extended upwards

        MixedRealityPose palmPose = new MixedRealityPose();
        // If the palm, thumb tip or index tip is untracked, the result is false. The index tip
        // pose must be tracked but is not otherwise used.
        if (!HandJointUtils.TryGetJointPose(TrackedHandJoint.Palm, hand, out palmPose))
        {
            return false;
        }

        MixedRealityPose thumbTipPose = new MixedRealityPose();
        if (!HandJointUtils.TryGetJointPose(TrackedHandJoint.ThumbTip, hand, out thumbTipPose))
        {
            return false;
        }

        MixedRealityPose indexTipPose = new MixedRealityPose();
        if (!HandJointUtils.TryGetJointPose(TrackedHandJoint.IndexTip, hand, out indexTipPose))
        {
            return false;
        }

        Vector3 thumbDirection = (thumbTipPose.Position - palmPose.Position).normalized;
       
        float thumbAngleUp = Vector3.Dot(thumbDirection, Vector3.up);
        

        // The dot product with world up is the cosine of the thumb's angle from vertical, so the
        // 0.7 threshold allows about 45 degrees of tilt. A thumb 30 degrees off vertical gives
        // about 0.87 and passes, while 60 degrees gives 0.5 and fails.
        if (thumbAngleUp < 0.7f)
        {
            return false;
        }

        // Check if other fingers are curled
        // check if index is extended
        if (IsFingerExtended(TrackedHandJoint.IndexTip, hand))
        {
            return false;
        }

        // check if middle is extended
        if (IsFingerExtended(TrackedHandJoint.MiddleTip, hand))
        {
            return false;
        }

        // check if ring finger is extended
        if (IsFingerExtended(TrackedHandJoint.RingTip, hand))
        {
            return false;
        }

        // check if pinky is extended
        if (IsFingerExtended(TrackedHandJoint.PinkyTip, hand))
        {
            return false;
        }

        return true;
    }

    private bool IsFingerExtended(TrackedHandJoint joint, Handedness hand)
    {
        MixedRealityPose jointPose = new MixedRealityPose();
        MixedRealityPose palmPose = new MixedRealityPose();
        // If either pose is missing, the finger counts as curled, so losing track of a fingertip
        // does not by itself block a thumbs-up.
        if (HandJointUtils.TryGetJointPose(joint, hand, out jointPose) && HandJointUtils.TryGetJointPose(TrackedHandJoint.Palm, hand, out palmPose))
        {
            Vector3 fingerDirection = (jointPose.Position - palmPose.Position).normalized;
            // Unlike the thumb test, this compares against the palm's own up axis, so it follows
            // hand rotation. A fingertip 60 degrees from that axis gives 0.5 and counts as
            // extended.
            float fingerAngle = Vector3.Dot(fingerDirection, palmPose.Up);
            return fingerAngle > 0.3f; // Adjust threshold as needed
        }
        return false;
    }

    public void OnLeftHandThumbsUp(bool isActivate)
    {
        // When isActivate is false, objectToActivate is hidden and objectToDeactivate is shown
        // whatever the hand does.
        bool isThumbsUp = IsThumbsUp(Handedness.Left) && isActivate;

        if (objectToActivate != null)
        {
            objectToActivate.SetActive(isThumbsUp);
        }
        if(objectToDeactivate != null)
        {
            objectToDeactivate.SetActive(!isThumbsUp);
        }
    }

    public void Quit()
    {
        Application.Quit();
    }

}
