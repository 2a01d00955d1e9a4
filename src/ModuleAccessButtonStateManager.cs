/*
 * Shows or hides each inspector-listed group of buttons once at start, according to the matching
 * ModuleManager module flag. Null list entries are skipped. If ModuleManager has no instance yet,
 * an error is logged and every button keeps its current state. Later changes to the flags are not
 * picked up.
 */
using System.Collections.Generic;
using UnityEngine;

public class ModuleAccessButtonStateManager : MonoBehaviour
{
    public List<GameObject> mrButtons;
    public List<GameObject> classButtons;
    public List<GameObject> quizButtons;
    public List<GameObject> minigameButtons;

    private void Start()
    {
        if (ModuleManager.instance == null)
        {
            Debug.LogError("ModuleManager instance is null!");
            return;
        }

        // MR butonları için
        foreach (var button in mrButtons)
        {
            if (button != null)
                button.SetActive(ModuleManager.instance.isMrModuleActive);
        }
        
        // Class butonları için
        foreach (var button in classButtons)
        {
            if (button != null)
                button.SetActive(ModuleManager.instance.isClassModuleActive);
        }

        // Quiz butonları için
        foreach (var button in quizButtons)
        {
            if (button != null)
                button.SetActive(ModuleManager.instance.isQuizModuleActive);
        }

        // Minigame butonları için
        foreach (var button in minigameButtons)
        {
            if (button != null)
                button.SetActive(ModuleManager.instance.isMinigameModuleActive);
        }
    }
}
