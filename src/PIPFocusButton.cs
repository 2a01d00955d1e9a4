/*
 * Button relay that forwards its pin point index, or an MR view flag, to the PIP manager.
 */
using UnityEngine;

public class PIPFocusButton : MonoBehaviour
{
    public int pinPointIndex;

    public void SetCameraToPinPoint()
    {
        PIPManager.instance.SetCameraToPinPoint(pinPointIndex);
    }

    public void ChangeIsViewMR(bool val)
    {
        PIPManager.instance.ChangeIsViewMR(val);
    }
}
