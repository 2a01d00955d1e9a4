/*
 * Detects hand poses for both hands every frame by matching live pinch and finger curl readings
 * against inspector-listed gestures, and on a change runs a delayed action that can create or
 * destroy a paint brush for the right hand. Update feeds HandleGestureChange, which checks wrist
 * tracking, calls RecognizeGestureData for the nearest match and compares it with the last pose
 * kept for that hand. Each hand keeps its own last pose and pending coroutine, so the two hands
 * never cancel each other. Unlike YeniGestureDetection, there is no PhotonView ownership check and
 * no animator update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Microsoft.MixedReality.Toolkit.Utilities;
public class yenigesture : MonoBehaviour
{
    /// <summary>
    /// With 0.1, a live reading of 0.9 against a stored 0.75 (difference 0.15) rules that gesture
    /// out even if the other five match exactly.
    /// </summary>
    public float threshold = 0.1f;
    public List<GestureData> gestures;
    public bool debugCurlRates;
    public KeyCode saveKey = KeyCode.K;
    public bool saveGestureOnClick;
    /// <summary>
    /// Hand whose readings are logged and saved; detection itself always covers both hands.
    /// </summary>
    public Handedness selectedHand = Handedness.Left;

    /// <summary>
    /// Compared against each new match; default until the first gesture is found for that hand.
    /// </summary>
    private GestureData leftPreviousGestureData;
    private GestureData rightPreviousGestureData;

    private Coroutine leftGestureCoroutineCounter;
    private Coroutine rightGestureCoroutineCounter;


    // Start is called before the first frame update
    void Start()
    {
        leftPreviousGestureData = new GestureData();
        rightPreviousGestureData = new GestureData();
    }

    // Update is called once per frame
    void Update()
    {
        if (debugCurlRates)
        {
            Debug.Log("CalculateIndexPinch " + HandPoseUtils.CalculateIndexPinch(selectedHand).ToString());

            Debug.Log("ThumbFingerCurl " + HandPoseUtils.ThumbFingerCurl(selectedHand).ToString());
            Debug.Log("IndexFingerCurl " + HandPoseUtils.IndexFingerCurl(selectedHand).ToString());
            Debug.Log("MiddleFingerCurl " + HandPoseUtils.MiddleFingerCurl(selectedHand).ToString());
            Debug.Log("RingFingerCurl " + HandPoseUtils.RingFingerCurl(selectedHand).ToString());
            Debug.Log("PinkyFingerCurl " + HandPoseUtils.PinkyFingerCurl(selectedHand).ToString());
        }

        if (saveGestureOnClick && Input.GetKeyDown(saveKey))
        {
            SaveGestureData(selectedHand);
        }

        // Check for gestures on both hands
        HandleGestureChange(Handedness.Left);
        HandleGestureChange(Handedness.Right);
    }

    /// <summary>
    /// Captures the pose when the save key is pressed; the entry takes part from the next
    /// RecognizeGestureData call and, named "New Gesture", takes the non-Pinch path for the right
    /// hand.
    /// </summary>
    private void SaveGestureData(Handedness hand)
    {
        GestureData gestureData = new GestureData();

        gestureData.name = "New Gesture";
        // Gesture just recorded
        gestureData.indexPinch = HandPoseUtils.CalculateIndexPinch(hand);

        gestureData.thumbFingerCurl = HandPoseUtils.ThumbFingerCurl(hand);

        gestureData.indexFingerCurl = HandPoseUtils.IndexFingerCurl(hand);

        gestureData.middleFingerCurl = HandPoseUtils.MiddleFingerCurl(hand);

        gestureData.ringFingerCurl = HandPoseUtils.RingFingerCurl(hand);

        gestureData.pinkyFingerCurl = HandPoseUtils.PinkyFingerCurl(hand);

        gestures.Add(gestureData);
    }

    /// <summary>
    /// Scans every stored gesture, keeps those within threshold on all six readings and returns the
    /// one with the lowest sum of absolute differences. Sums of 0.20 and 0.12 pick the second; with
    /// no survivors or an empty list the default GestureData comes back, which HandleGestureChange
    /// reads as no gesture.
    /// </summary>
    private GestureData RecognizeGestureData(Handedness hand)
    {
        GestureData currentGesture = new GestureData();

        // Set to infinity so that we can catch the minimum gesture
        float currentMin = Mathf.Infinity;

        foreach (GestureData gesture in gestures)
        {
            // Each difference is live minus stored, so its sign shows direction; only its
            // magnitude is used below.
            float sumDistance = 0f;
            bool isDiscarded = false;

            // Check for Index Finger Pinch
            float distanceIndexPinch = HandPoseUtils.CalculateIndexPinch(hand) - gesture.indexPinch;

            float distanceThumb = HandPoseUtils.ThumbFingerCurl(hand) - gesture.thumbFingerCurl;

            float distanceIndex = HandPoseUtils.IndexFingerCurl(hand) - gesture.indexFingerCurl;

            float distanceMiddle = HandPoseUtils.MiddleFingerCurl(hand) - gesture.middleFingerCurl;

            float distanceRing = HandPoseUtils.RingFingerCurl(hand) - gesture.ringFingerCurl;

            float distancePinky = HandPoseUtils.PinkyFingerCurl(hand) - gesture.pinkyFingerCurl;

            // If any of the distances are higher than the threshold then those gesture can never be the one so we can safely discard it
            if (Mathf.Abs(distanceIndexPinch) > threshold || Mathf.Abs(distanceThumb) > threshold || Mathf.Abs(distanceIndex) > threshold || Mathf.Abs(distanceMiddle) > threshold || Mathf.Abs(distanceRing) > threshold || Mathf.Abs(distancePinky) > threshold)
            {
                isDiscarded = true;
            }
            else
            {
                sumDistance += Mathf.Abs(distanceIndexPinch);
                sumDistance += Mathf.Abs(distanceThumb);
                sumDistance += Mathf.Abs(distanceIndex);
                sumDistance += Mathf.Abs(distanceMiddle);
                sumDistance += Mathf.Abs(distanceRing);
                sumDistance += Mathf.Abs(distancePinky);

                // Find the gesture with smallest distance
                if (!isDiscarded && sumDistance < currentMin)
                {
                    // Strict less-than keeps the first of two equally close gestures.
                    currentMin = sumDistance;
                    // If new gesture is closer then the current being found then assign it
                    currentGesture = gesture;
                }
            }
        }

        return currentGesture;
    }

    /// <summary>
    /// Called once per hand per frame; acts only on a tracked hand whose best match is a real
    /// gesture different from the last one handled.
    /// </summary>
    private void HandleGestureChange(Handedness hand)
    {
        // If hand has been lost previously then return
        MixedRealityPose mixedRealityPose = new MixedRealityPose();
        // An untracked wrist skips recognition for that hand this frame and leaves its last pose
        // unchanged.
        bool isHandTracked = HandJointUtils.TryGetJointPose(TrackedHandJoint.Wrist, hand, out mixedRealityPose);

        if (!isHandTracked)
        {
            return;
        }


        GestureData recognizedGesture = RecognizeGestureData(hand);
        bool isGestureFound = !recognizedGesture.Equals(new GestureData());


        GestureData previousGesture;

        if (hand == Handedness.Left)
        {
            previousGesture = leftPreviousGestureData;
        }
        else if (hand == Handedness.Right)
        {
            previousGesture = rightPreviousGestureData;
        }
        else
        {
            // Any other Handedness value has no stored pose and is ignored.
            return;
        }

        // If there is no gesture at all, then return
        if (!isGestureFound)
        {
            // Losing a match keeps the last pose, so returning to that same pose later triggers
            // nothing.
            return;
        }


        // Check if previous same as the new one then return
        if (recognizedGesture.Equals(previousGesture))
        {
            // Repeated matches of one list entry are equal struct copies, so a held pose acts only
            // once.
            return;
        }

        Debug.Log("New Gesture Found " + hand.ToString() + " " + recognizedGesture.name);

        // Update the new gesture data
        if (hand == Handedness.Left)
        {
            if (leftGestureCoroutineCounter != null)
            {
                // A newer gesture within the 0.1 s wait cancels the earlier one's action.
                StopCoroutine(leftGestureCoroutineCounter);
            }
            leftGestureCoroutineCounter = StartCoroutine(InvokeGestureSpecialEvent(hand, recognizedGesture, previousGesture));
            // previousGesture was already passed to the coroutine, so updating the stored pose
            // here does not affect it.
            leftPreviousGestureData = recognizedGesture;
        }
        else if (hand == Handedness.Right)
        {
            if (rightGestureCoroutineCounter != null)
            {
                StopCoroutine(rightGestureCoroutineCounter);
            }
            rightGestureCoroutineCounter = StartCoroutine(InvokeGestureSpecialEvent(hand, recognizedGesture, previousGesture));
            rightPreviousGestureData = recognizedGesture;
        }
    }

    /// <summary>
    /// Waits 0.1 s and logs the new gesture, then for the right hand creates a brush on "Pinch"
    /// (only in paint mode outside chalkboard mode) or destroys it on any other gesture.
    /// </summary>
    private IEnumerator InvokeGestureSpecialEvent(Handedness hand, GestureData currentGestureData, GestureData previousGesture)
    {
        // Wait for a one tenth of second before invoking event
        yield return new WaitForSeconds(.1f);

        Debug.Log("Updated to the new gesture: " + currentGestureData.name);

        if (hand == Handedness.Left)
        {
        }
        else if (hand == Handedness.Right)
        {
            if (currentGestureData.name == "Pinch")
            {
                if (PaintBrushController.paintMode && !PaintBrushController.instance.isChalkboardMode)
                {
                    PaintBrushController.instance.BrushFactory();
                }
            }
            else
            {
                PaintBrushController.instance.BrushDestroyer();
            }
        }
    }
}
