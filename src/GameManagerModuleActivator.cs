/*
 * Shows the minigame button only when ModuleManager's minigame flag is set, then re-lays out the
 * grid collection to match.
 */
using Microsoft.MixedReality.Toolkit;
using Microsoft.MixedReality.Toolkit.UI;
using Microsoft.MixedReality.Toolkit.Utilities;
using UnityEngine;

public class GameManagerModuleActivator : MonoBehaviour
{
    public GameObject minigameButton;
    
    public GridObjectCollection objectCollection;

    private void Start()
    {
        minigameButton.SetActive(ModuleManager.instance.isMinigameModuleActive);
        
        objectCollection.UpdateCollection();
    }
}
