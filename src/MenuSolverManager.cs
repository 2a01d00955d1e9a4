using Microsoft.MixedReality.Toolkit.Utilities;
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using UnityEngine;

public class MenuSolverManager : MonoBehaviour
{
    public SolverHandler solverHandlerComp;
    public Orbital orbitalComp;
    public SolverHandler menuButtonsSolver;
    public Orbital menuButtonsOrbital;
    public Vector3 additionalOffset;
    public Vector3 additionalRotation;

    public GameObject MrMenu;
    public GameObject MrMenuButton;

    private void Awake()
    {
#if UNITY_ANDROID
        Debug.Log("OS SECILIYOR");
        Debug.Log("ANDROIDDDDD DEGILLL");
#endif
    }
}
