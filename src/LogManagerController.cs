/*
 * Flips a private flag on each ObjectActiveSwitch call and copies it into the enabled state of
 * this object's SolverHandler.
 */
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using UnityEngine;

public class LogManagerController : MonoBehaviour
{
    private bool objectActive;
    public GameObject pauseButton;

    public void ObjectActiveSwitch()
    {
        objectActive = !objectActive;
        SetObjectActive();
    }

    private void SetObjectActive()
    {
        gameObject.GetComponent<SolverHandler>().enabled = objectActive;
    }
}
