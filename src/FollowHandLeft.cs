/*
 * Each frame, copies the left wrist's position and rotation from the MRTK hand joint service onto
 * this object. The object stays where it is when the service or the joint is unavailable.
 */
using UnityEngine;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Utilities;

public class FollowHandLeft : MonoBehaviour
{
    void Update()
    {
        var jointService = CoreServices.GetInputSystemDataProvider<IMixedRealityHandJointService>();
        if (jointService != null)
        {
            var joint = jointService.RequestJointTransform(TrackedHandJoint.Wrist, Handedness.Left);
            if (joint != null)
            {
                transform.position = joint.position;
                transform.rotation = joint.rotation;
            }
        }
    }
}
