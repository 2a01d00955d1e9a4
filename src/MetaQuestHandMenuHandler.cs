/*
 * On Meta Quest, points the hand menu's solver at the head instead of a palm-up hand and switches
 * to Follow so the menu stays in view. It exposes OnToggle, which MetaQuestControls calls on the X
 * button. On other devices the component removes itself, and a second instance removes its whole
 * object. GlobalVariables.instance must exist before Awake.
 */
using Microsoft.MixedReality.Toolkit.Input;
using Microsoft.MixedReality.Toolkit.Utilities;
using Microsoft.MixedReality.Toolkit.Utilities.Solvers;
using UnityEngine;

public class MetaQuestHandMenuHandler : MonoBehaviour
{
    public static MetaQuestHandMenuHandler instance;
    
    public GameObject handMenuObject;
    
    public SolverHandler solverHandler;
    public HandConstraintPalmUp handConstraintPalmUp;
    public Follow follow;
    
    private void Awake()
    {
        if (!GlobalVariables.instance.isMetaQuest)
        {
            Destroy(this);
            return;
        }
        
        if (instance != null)
        {
            Destroy(gameObject);
            return;
        }
        
        instance = this;
    }

    private void Start()
    {
        if (!GlobalVariables.instance.isMetaQuest)
        {
            return;
        }
        
        solverHandler.TrackedTargetType = TrackedObjectType.Head;
        
        handConstraintPalmUp.enabled = false;
        follow.enabled = true;
    }
    
    public void OnToggle()
    {
        handMenuObject.SetActive(!handMenuObject.activeSelf);
    }
}
