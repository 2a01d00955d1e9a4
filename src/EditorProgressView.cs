/*
 * Implements IProgressView by writing each start, update and finish event to the Unity console.
 * UpdateProgress treats both fractions as 0 to 1 and multiplies them by 100, so 0.25 logs as 25%.
 */
using UnityEngine;
using UnityVolumeRendering;

public class EditorProgressView : IProgressView
{
    public void FinishProgress(ProgressStatus status = ProgressStatus.Succeeded)
    {
        Debug.Log($"Progress finished with status: {status}");
    }

    public void StartProgress(string title, string description)
    {
        Debug.Log($"Progress started: {title} - {description}");
    }

    public void UpdateProgress(float totalProgress, float currentStageProgress, string description)
    {
        Debug.Log($"Total progress: {totalProgress * 100}%, Current stage progress: {currentStageProgress * 100}% - {description}");
    }
}
