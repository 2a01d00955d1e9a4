using Microsoft.MixedReality.Toolkit.UI;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Drives one slicer plane from a PinchSlider and labels its tick marks.
/// </summary>
public class MrSlicerSlider : MonoBehaviour
{
    public string plane;
    public PinchSlider pinchSlider;
    public Slider uiSlider; // Reference to the UnityEngine.UI Slider

    public List<GameObject> tickMarks; // Assuming you have a list of PinchSlider marker objects
    public List<TextMeshPro> tickLabels; // List of text labels to display tick values

    public GameObject container;

    void Start()
    {
        container.SetActive(false);
        // Slightly above the midpoint, so MoveSlicer receives an offset of about 0.001.
        pinchSlider.SliderValue = 0.501f; // Default Value
    }

    // Method called when the slider changes with PinchSlider
    public void OnSliderMove(SliderEventData data)
    {
        // Skipped while the handle is dragged, so values pushed to the slider then are not sent
        // back to MoveSlicer.
        if (MrManager.instance.IsMovingSlicerWithHand) return;

        // Maps slider range 0..1 to a centred offset of -0.5..0.5.
        MrManager.instance.MoveSlicer(plane, data.NewValue - 0.5f);

    }

    // Method to update the number of tick marks based on the slider value
    public void UpdateTickMarkCount(int count)
    {
        // Get the number of tick marks available
        int totalTickMarks = tickLabels.Count;

        if (totalTickMarks == 0)
        {
            Debug.LogError("No tick labels available to update.");
            return;
        }

        // Calculate the increment needed between tick labels
        float increment = (float)count / (totalTickMarks - 1);

        // Update the PinchSlider markers and all tick labels
        for (int i = 0; i < totalTickMarks; i++)
        {
            // Update the PinchSlider marker
            tickMarks[i].transform.parent.gameObject.SetActive(true);

            // Update the text label
            int labelValue = Mathf.RoundToInt(i * increment);
            // Labels spread evenly from 0 to count. For example, count 100 with 5 labels gives 0,
            // 25, 50, 75, 100. tickMarks must hold at least as many entries as tickLabels.
            tickLabels[i].text = labelValue.ToString();
        }
    }
}
