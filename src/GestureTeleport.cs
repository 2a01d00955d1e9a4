using System.Collections.Generic;
using System.Linq;
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holding the "Victory" gesture aims a target along the hand pointer. Releasing it glides the MRTK
/// playspace to that target on the XZ plane.
/// </summary>
public class GestureTeleport : MonoBehaviour
{
    public float fixedTeleportDistance = 2f;
    public float teleportSpeed = 2f; // Adjust the speed as needed
    public GameObject teleportIndicatorPrefab;

    private GameObject teleportIndicatorInstance;
    private bool isTeleporting = false;
    private Vector3 teleportStartPosition;
    private Vector3 teleportTargetPosition;
    private float teleportProgress = 0f;

    public float threshold = 0.1f;
    public float teleportDistanceMult;

    [Space]
    public List<GestureData> gestures;

    /// <summary>
    /// True only when the best-matching gesture is named "Victory".
    /// </summary>
    public bool IsTeleporting(Handedness trackedHand)
    {
        GestureData recognizedGesture = RecognizeGestureData(trackedHand);
        if(recognizedGesture.name == "Victory")
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private void Start()
    {
        if (teleportIndicatorPrefab != null)
        {
            teleportIndicatorInstance = Instantiate(teleportIndicatorPrefab);
            teleportIndicatorInstance.SetActive(false);
        }
    }

    private void Update()
    {
        if (!ClassRoomController.MovementAllowed)
            return;
        var leftIndexPinch = HandPoseUtils.CalculateIndexPinch(Handedness.Left);
        var leftThumbCurl = HandPoseUtils.ThumbFingerCurl(Handedness.Left);
        if (isTeleporting)
        {
            // If teleporting, lerp the playspace towards the target position in the XZ plane only
            Debug.Log("Teleporting");
            // Progress grows at teleportSpeed per second. At 2, the glide takes 0.5 s.
            teleportProgress += Time.deltaTime * teleportSpeed;

            // Height always comes from the current playspace, so teleports never change y.
            Vector3 currentTargetXZ = new Vector3(teleportTargetPosition.x,
                                                   MixedRealityPlayspace.Transform.position.y,
                                                   teleportTargetPosition.z);

            // The lerp runs from a fixed start with a growing t, giving linear motion.
            // Vector3.Lerp clamps t, so a last step past 1 lands exactly on the target.
            Vector3 newPosition = Vector3.Lerp(teleportStartPosition, currentTargetXZ, teleportProgress);
            MixedRealityPlayspace.Transform.position = newPosition;

            if (teleportProgress >= 1f)
            {
                isTeleporting = false;

                if (teleportIndicatorInstance != null && teleportIndicatorInstance.activeSelf)
                {
                    teleportIndicatorInstance.SetActive(false);
                }
            }
        }
        else if (IsTeleporting(Handedness.Any))
        {
            Debug.Log("Preparing to Teleport");

            LinePointer pointer = PointerUtils.GetPointer< LinePointer>(Handedness.Any);
            if (pointer != null && pointer.IsInteractionEnabled)
            {
                // The target lies teleportDistanceMult × fixedTeleportDistance along the pointer.
                // A multiplier of 1.5 with a distance of 2 gives 3 m.
                Vector3 rayDirection = pointer.Rotation * Vector3.forward * teleportDistanceMult;

                teleportTargetPosition = pointer.Position + rayDirection * fixedTeleportDistance;

                if (teleportIndicatorInstance != null)
                {
                    teleportIndicatorInstance.transform.position = teleportTargetPosition;
                    teleportIndicatorInstance.transform.rotation = Quaternion.LookRotation(rayDirection);
                    teleportIndicatorInstance.SetActive(true);
                }
            }
        }
        else
        {
            // An active indicator means the gesture was held with a valid pointer until the last
            // frame. Releasing it starts the glide toward the last aimed target.
            if (teleportIndicatorInstance != null && teleportIndicatorInstance.activeSelf)
            {
                teleportStartPosition = MixedRealityPlayspace.Transform.position;
                teleportProgress = 0f;
                isTeleporting = true;

                teleportIndicatorInstance.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A gesture qualifies only if all six measures are within threshold of it. Among those that
    /// qualify, the smallest sum of absolute deviations wins. With threshold 0.1 and each deviation
    /// 0.05, the sum is 0.3. When nothing qualifies, or the list is empty, a new empty GestureData
    /// is returned.
    /// </summary>
    private GestureData RecognizeGestureData(Handedness hand)
    {
        float minDeviation = Mathf.Infinity;
        GestureData recognizedGesture = new GestureData();

        foreach (GestureData gesture in gestures)
        {
            float totalDeviation = 0f;
            bool isViolation = false;

            float indexPinchDev = HandPoseUtils.CalculateIndexPinch(hand) - gesture.indexPinch;
            float thumbFingerCurlDev = HandPoseUtils.ThumbFingerCurl(hand) - gesture.thumbFingerCurl;
            float indexFingerCurlDev = HandPoseUtils.IndexFingerCurl(hand) - gesture.indexFingerCurl;
            float middleFingerCurlDev = HandPoseUtils.MiddleFingerCurl(hand) - gesture.middleFingerCurl;
            float ringFingerCurlDev = HandPoseUtils.RingFingerCurl(hand) - gesture.ringFingerCurl;
            float pinkyFingerCurlDev = HandPoseUtils.PinkyFingerCurl(hand) - gesture.pinkyFingerCurl;

            if (Mathf.Abs(indexPinchDev) > threshold || Mathf.Abs(thumbFingerCurlDev) > threshold || Mathf.Abs(indexFingerCurlDev) > threshold
            || Mathf.Abs(middleFingerCurlDev) > threshold || Mathf.Abs(ringFingerCurlDev) > threshold || Mathf.Abs(pinkyFingerCurlDev) > threshold)
            {
                isViolation = true;
            }
            else
            {
                totalDeviation += Mathf.Abs(indexPinchDev);
                totalDeviation += Mathf.Abs(thumbFingerCurlDev);
                totalDeviation += Mathf.Abs(indexFingerCurlDev);
                totalDeviation += Mathf.Abs(middleFingerCurlDev);
                totalDeviation += Mathf.Abs(ringFingerCurlDev);
                totalDeviation += Mathf.Abs(pinkyFingerCurlDev);

                if (!isViolation && totalDeviation < minDeviation)
                {
                    minDeviation = totalDeviation;
                    recognizedGesture = gesture;
                }
            }
        }

        return recognizedGesture;
    }
}
