/*
 * Moves a target up or down as a slider changes, and refits an ObjectScaler's collider when
 * manipulation ends.
 */
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;

public class ObjectMover : MonoBehaviour
{
    public Transform targetTransform; // Object parent that will be moved
    public ObjectScaler objectScaler;
    public float positionMult = .1f;

    void Start()
    {
        // Defaults to the grandparent transform when no target is assigned.
        if (targetTransform == null && transform.parent != null && transform.parent.parent != null)
        {
            targetTransform = transform.parent.parent;
        }

        if (objectScaler == null && targetTransform != null)
        {
            objectScaler = targetTransform.GetComponentInChildren<ObjectScaler>();
        }
    }

    public void OnSliderMove(SliderEventData data)
    {
        // Uses the change since the last event, so a slider going from 0.3 to 0.5 with
        // positionMult 0.1 raises the target by 0.02.
        float delta = data.NewValue - data.OldValue;
        Vector3 pos = targetTransform.position;
        pos.y += delta * positionMult;
        targetTransform.position = pos;
    }

    public void OnManipulationDone()
    {
        if (objectScaler != null)
        {
            objectScaler.FitCollider();
        }
    }
}
