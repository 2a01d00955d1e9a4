/*
 * Forwards slider and manipulation events to an ObjectScaler, mapping slider values to scale
 * factors.
 */
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;

public class ObjectScalerCallback : MonoBehaviour
{
    public ObjectScaler objectScaler;

    bool isFirst = true;
    
    public void OnSliderMove(SliderEventData data)
    {
        // The first event only refits the collider; later values become a factor of value × 1.5,
        // so 0.5 gives 0.75.
        if (!isFirst)
            objectScaler.ChangeScale(data.NewValue * 1.5f);

        // On WebGL the collider is refitted after every scale change.
        if (isFirst || GlobalVariables.instance.isWebGL)
        {
            objectScaler.FitCollider();
            isFirst = false;
        }
    }

    public void OnManipulationDone()
    {
        objectScaler.FitCollider();
    }
}
