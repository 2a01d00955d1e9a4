/*
 * Requests one use of its configured activity from ActivityLimitManager, counting it when allowed
 * and notifying the user when the limit is reached. In the editor it renames its GameObject after
 * the chosen activity, for example "Activity: scatter".
 */
using UnityEngine;

public class ActivityPerformer : MonoBehaviour
{
    public ActivityLimitManager.ActivityName activityName;

    public void PerformActivity()
    {
        if (ActivityLimitManager.instance != null)
        {
            if (ActivityLimitManager.instance.CanPerformActivity(activityName))
            {
                ActivityLimitManager.instance.PerformActivity(activityName);
                Debug.Log($"Performed activity: {activityName}");
            }
            else
            {
                UserNotification.instance.ShowMessage($"Cannot perform activity: {activityName}. Limit reached.", true);
            }
        }
        else
        {
            Debug.LogError("ActivityLimitManager instance is not set.");
        }
    }

    private void OnValidate()
    {
        gameObject.name = "Activity: " + activityName.ToString();
    }
}
