/*
 * Each press first turns all slicers off. The button then alternates: the first press asks
 * MrManager to load the segment, and the next toggles the view at segmentIdx.
 */
using UnityEngine;

public class SegmentButton : MonoBehaviour
{
    public int segmentIdx;
    private bool isToggled;
    
    public void CreateOrToggleSegmentView(string filePath)
    {
        MrManager.instance.ToggleAllSlicersOff(true);
        if (!isToggled)
        {
            isToggled = true;
            MrManager.instance.SegmentButtonListener(filePath);
        }
        else
        {
            isToggled = false;  
            MrManager.instance.ToggleSegmentView(segmentIdx); 
        }
    }
    /// <summary>
    /// Works the same way, but loads by file name from streaming assets.
    /// </summary>
    public void CreateOrToggleSegmentViewLocal(string fileName)
    {
        MrManager.instance.ToggleAllSlicersOff(true);
        if (!isToggled)
        {
            isToggled = true;
            MrManager.instance.LoadSegmentNiftiFromStreamingAssets(fileName);
        }
        else
        {
            isToggled = false;  
            MrManager.instance.ToggleSegmentView(segmentIdx); 
        }
    }
}
