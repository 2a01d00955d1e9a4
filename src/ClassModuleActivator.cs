/*
 * On start, shows or hides the MR, quiz and minigame hand-menu buttons according to
 * ModuleManager's module flags. It then asks the grid collection to lay out its children again, so
 * the arrangement follows the new visibility. ModuleManager.instance must already be set when this
 * Start runs.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;

public class ClassModuleActivator : MonoBehaviour
{
    public GameObject handMenuQuizButton;
    public GameObject handMenuMrButton;
    public GameObject handMenuMinigameButton;
    
    public GridObjectCollection objectCollection;

    private void Start()
    {
        bool isClassModuleActive = ModuleManager.instance.isClassModuleActive;
        bool isQuizModuleActive = ModuleManager.instance.isQuizModuleActive;
        bool isMinigameModuleActive = ModuleManager.instance.isMinigameModuleActive;
        
        handMenuMrButton.SetActive(ModuleManager.instance.isMrModuleActive);
        handMenuQuizButton.SetActive(isQuizModuleActive);
        handMenuMinigameButton.SetActive(isMinigameModuleActive);
        
        objectCollection.UpdateCollection();
    }
}
