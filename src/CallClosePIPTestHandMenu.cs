/*
 * Forwards a toggle value from a UI event to the ClosePIPTestHandMenu singleton, and skips the
 * call when that instance is null.
 */
using UnityEngine;

public class CallClosePIPTestHandMenu : MonoBehaviour
{
    public void OnCall(bool value)
    {
        Debug.LogError("Close Test Menu Called");
        if (ClosePIPTestHandMenu.instance != null)
        {
            ClosePIPTestHandMenu.instance.OnValueChanged(value);

        }
    }
}
