/*
 * Locks a single MRTK button, rather than hiding it, when the module it leads to is inactive. The
 * button stops accepting interaction and gets a locked label and icon. The check runs once in
 * Start against ModuleManager's flag for the configured moduleType, falling back to components on
 * the same GameObject when none are assigned.
 */
using Microsoft.MixedReality.Toolkit.UI;
using UnityEngine;
using UnityEngine.UI;

public class ModuleAccessManager : MonoBehaviour
{
    [SerializeField] private Interactable interactableButton;
    [SerializeField] private ButtonConfigHelper buttonConfig;

    [SerializeField] private ModuleType moduleType;
    [SerializeField] private Texture lockedSprite;
    [SerializeField] private Image lockedImage;

    private void Start()
    {
        // Eğer atama inspector'da yapılmadıysa, aynı GameObject üzerindeki bileşenleri al
        if (interactableButton == null)
            interactableButton = GetComponent<Interactable>();

        if (buttonConfig == null)
            buttonConfig = GetComponent<ButtonConfigHelper>();

        if (ModuleManager.instance == null)
        {
            Debug.LogWarning("ModuleManager.instance bulunamadı!");
            return;
        }

        // A moduleType outside these four cases leaves the button untouched.
        switch (moduleType)
        {
            case ModuleType.MR:
                if (!ModuleManager.instance.isMrModuleActive)
                    DisableButton();
                break;
            case ModuleType.Class:
                if (!ModuleManager.instance.isClassModuleActive)
                    DisableButton();
                break;
            case ModuleType.Quiz:
                if (!ModuleManager.instance.isQuizModuleActive)
                    DisableButton();
                break;
            case ModuleType.Minigame:
                if (!ModuleManager.instance.isMinigameModuleActive)
                    DisableButton();
                break;
        }
    }

    /// <summary>
    /// Each part is optional: a missing Interactable or ButtonConfigHelper is skipped. The label
    /// starts with the enum name, for example MR or Quiz.
    /// </summary>
    private void DisableButton()
    {
        if (interactableButton != null)
        {
            interactableButton.IsEnabled = false;
        }

        if (buttonConfig != null)
        {
            buttonConfig.MainLabelText = $"{moduleType} Erişim Yok.";
            buttonConfig.SetQuadIconByName("locked");
            
            // Applied after the named icon, so lockedSprite is the last icon set.
            buttonConfig.SetQuadIcon(lockedSprite);
        }
    }
}
