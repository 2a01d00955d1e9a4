/*
 * Moves this object to the midpoint between two tracked joints, such as thumb tip and index tip,
 * of one hand, with the rotation halfway between their two poses. It registers as a global
 * hand-joint handler while enabled, so it gets joint updates without needing focus. On each update
 * it turns hand line pointers on when modelToToggle is inactive and off when it is active.
 * ToggleModel flips that object, and the next joint update then applies the new pointer state.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class PinchFollowFixedRotation : MonoBehaviour, IMixedRealityHandJointHandler
{
    public Handedness trackedHand = Handedness.Right;
    public TrackedHandJoint firstJoint = TrackedHandJoint.ThumbTip;
    public TrackedHandJoint secondJoint = TrackedHandJoint.IndexTip;

    public GameObject modelToToggle;

    private void OnEnable()
    {
        // The null-conditional skips registration when no input system is present; OnDisable
        // mirrors this.
        CoreServices.InputSystem?.RegisterHandler<IMixedRealityHandJointHandler>(this);
    }

    private void OnDisable()
    {
        CoreServices.InputSystem?.UnregisterHandler<IMixedRealityHandJointHandler>(this);
    }

    public void ToggleModel()
    {
        if (modelToToggle != null)
        {
            bool currentState = modelToToggle.activeSelf;
            modelToToggle.SetActive(!currentState);
        }
    }

    public void OnHandJointsUpdated(InputEventData<IDictionary<TrackedHandJoint, MixedRealityPose>> eventData)
    {
        // The pose is updated only when the event is for the tracked hand and both joints are
        // present in the data.
        if (eventData.Handedness == trackedHand &&
            eventData.InputData.TryGetValue(firstJoint, out MixedRealityPose pose1) &&
            eventData.InputData.TryGetValue(secondJoint, out MixedRealityPose pose2))
        {
            // Position in between thumb and index
            transform.position = (pose1.Position + pose2.Position) * 0.5f;

            // Rotation that is the slerp of both hand poses
            transform.rotation = Quaternion.Slerp(pose1.Rotation, pose2.Rotation, 0.5f);

            // Toggle right-hand ray visibility based on TransparentModel state
            SetRightHandRayEnabled(!modelToToggle.activeSelf);
        }
    }

    /// <summary>
    /// Goes through every hand input source, whichever hand it is, and changes each LinePointer it
    /// finds.
    /// </summary>
    void SetRightHandRayEnabled(bool enabled)
    {
        var inputSources = CoreServices.InputSystem?.DetectedInputSources;
        if (inputSources == null) return;

        foreach (var inputSource in inputSources)
        {
            if (inputSource.SourceType != InputSourceType.Hand)
                continue;

            var pointers = inputSource.Pointers;
            foreach (var pointer in pointers)
            {
                // Only LinePointer instances, including derived pointer types, are switched; other
                // pointers are left as they are.
                var rayPointer = pointer as LinePointer;
                if (rayPointer != null)
                {
                    // Both the GameObject and the pointer's IsActive flag are set, so the ray is
                    // hidden and stops acting.
                    rayPointer.gameObject.SetActive(enabled);
                    rayPointer.IsActive = enabled;
                }
            }
        }
    }
}
